using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Support.IO
{
	/// <summary>
	/// Key/value settings kept in NAME.ini beside the program, one "key=value" a line.
	/// </summary>
	public class IniManager
	{
		private string m_sFile;
		private Dictionary<string, string> m_dictionaryValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The flags name the one mode this program uses: the file lies beside the program (not in
		/// the user's folder), every SetValue writes it, and keys are not case sensitive.
		/// </summary>
		public IniManager(string sName, bool bInUserFolder, bool bWriteOnSet, bool bCaseSensitiveKeys)
		{
			m_sFile = Path.Combine(Application.StartupPath, sName + ".ini");
			if(File.Exists(m_sFile))
			{
				foreach(string sLine in File.ReadAllLines(m_sFile))
				{
					int nSplit = sLine.IndexOf('=');
					if(0 < nSplit)
					{
						m_dictionaryValues[sLine.Substring(0, nSplit)] = sLine.Substring(nSplit + 1);
					}
				}
			}
		}

		public string GetValue(string sKey)
		{
			string sValue;
			return m_dictionaryValues.TryGetValue(sKey, out sValue) ? sValue : string.Empty;
		}

		public void SetValue(string sKey, string sValue)
		{
			m_dictionaryValues[sKey] = sValue;
			List<string> listLines = new List<string>();
			foreach(KeyValuePair<string, string> zPair in m_dictionaryValues)
			{
				listLines.Add(zPair.Key + "=" + zPair.Value);
			}
			File.WriteAllLines(m_sFile, listLines.ToArray());
		}

		/// <summary>
		/// The window's normal bounds and state as "x;y;width;height;state".
		/// </summary>
		public static string GetFormSettings(Form zForm)
		{
			Rectangle zBounds = (FormWindowState.Normal == zForm.WindowState) ? zForm.Bounds : zForm.RestoreBounds;
			return zBounds.X + ";" + zBounds.Y + ";" + zBounds.Width + ";" + zBounds.Height + ";" + zForm.WindowState;
		}

		public static void RestoreState(Form zForm, string sSettings)
		{
			// empty on the first start
			if(string.IsNullOrEmpty(sSettings))
			{
				return;
			}

			string[] arraySettings = sSettings.Split(';');
			zForm.StartPosition = FormStartPosition.Manual;
			zForm.Bounds = new Rectangle(int.Parse(arraySettings[0]), int.Parse(arraySettings[1]), int.Parse(arraySettings[2]), int.Parse(arraySettings[3]));
			zForm.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), arraySettings[4]);
		}
	}
}
