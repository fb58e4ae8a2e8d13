using System;

namespace Support.IO
{
	/// <summary>
	/// Static front of the program's log. Lines may come from any thread; the LoggerI handles
	/// its own marshalling.
	/// </summary>
	public static class Logger
	{
		private static LoggerI s_zLogger;
		private static bool s_bEchoToConsole;

		public static void InitLogger(LoggerI zLogger, bool bEchoToConsole)
		{
			s_zLogger = zLogger;
			s_bEchoToConsole = bEchoToConsole;
		}

		public static void AddLogLine(string sLine)
		{
			AddLogLines(new string[] { sLine });
		}

		public static void AddLogLines(string[] arrayLines)
		{
			if(s_bEchoToConsole)
			{
				foreach(string sLine in arrayLines)
				{
					Console.WriteLine(sLine);
				}
			}

			if(null != s_zLogger)
			{
				s_zLogger.AddLogLines(arrayLines);
			}
		}

		public static void Clear()
		{
			if(null != s_zLogger)
			{
				s_zLogger.ClearLog();
			}
		}
	}
}
