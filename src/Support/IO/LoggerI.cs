namespace Support.IO
{
	/// <summary>
	/// A sink for log lines; Logger hands every line to the one registered with InitLogger.
	/// </summary>
	public interface LoggerI
	{
		void AddLogLines(string[] arrayLines);
		void ClearLog();
	}
}
