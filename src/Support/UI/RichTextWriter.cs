/*
 * Collects runs of text into m_zBody as RTF groups, adding each new colour to m_listColors as it
 * is first used. GetRichText then writes the header, a one-entry font table, the colour table and
 * the body. The body is never cleared, so each call returns everything added so far, and FontName
 * can change right up to that call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Support.UI
{
	/// <summary>
	/// Builds RTF text, with its font and colour tables, for RichTextBox.Rtf.
	/// </summary>
	public class RichTextWriter
	{
		private StringBuilder m_zBody = new StringBuilder();
		/// <summary>
		/// A colour's position in this list is its colour table entry minus one, because entry 0 is
		/// left as the default.
		/// </summary>
		private List<Color> m_listColors = new List<Color>();

		public string FontName { get; set; }

		public RichTextWriter()
		{
			FontName = "Arial";
		}

		public void AddText(string sText)
		{
			AddRun(sText, false, null, false);
		}

		public void AddBoldText(string sText)
		{
			AddRun(sText, true, null, false);
		}

		public void AddBoldLine(string sText)
		{
			AddRun(sText, true, null, true);
		}

		public void AddColorLine(string sText, Color zColor)
		{
			AddRun(sText, false, zColor, true);
		}

		public void AddBoldColorLine(string sText, Color zColor)
		{
			AddRun(sText, true, zColor, true);
		}

		public void AddBoldColorText(string sText, Color zColor)
		{
			AddRun(sText, true, zColor, false);
		}

		public void AddNewLine()
		{
			m_zBody.Append("\\par\r\n");
		}

		public void AddNewLine(string sText)
		{
			AddRun(sText, false, null, true);
		}

		public string GetRichText()
		{
			StringBuilder zRtf = new StringBuilder();
			zRtf.Append("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 ").Append(Escape(FontName)).Append(";}}\r\n{\\colortbl ;");
			foreach(Color zColor in m_listColors)
			{
				// For example, red (255, 0, 0) is written as "\red255\green0\blue0;".
				zRtf.Append("\\red").Append(zColor.R).Append("\\green").Append(zColor.G).Append("\\blue").Append(zColor.B).Append(";");
			}
			// The \fs value counts half-points, so 17 sets 8.5 pt text.
			zRtf.Append("}\r\n\\f0\\fs17 ").Append(m_zBody).Append("}");
			return zRtf.ToString();
		}

		private void AddRun(string sText, bool bBold, Color? zColor, bool bEndLine)
		{
			// Each run is its own brace group, so its bold and colour end with it and never spill
			// into the next run.
			m_zBody.Append("{");
			if(bBold)
			{
				m_zBody.Append("\\b");
			}
			if(zColor.HasValue)
			{
				// Color equality also compares how the colour was made, so Color.Red and
				// Color.FromArgb(255, 0, 0) become two table entries.
				int nIndex = m_listColors.IndexOf(zColor.Value);
				if(-1 == nIndex)
				{
					m_listColors.Add(zColor.Value);
					nIndex = m_listColors.Count - 1;
				}
				// index 0 of the table is the default colour
				m_zBody.Append("\\cf").Append(nIndex + 1);
			}
			if(bBold || zColor.HasValue)
			{
				// ends the control word
				m_zBody.Append(" ");
			}
			m_zBody.Append(Escape(sText)).Append("}");
			if(bEndLine)
			{
				AddNewLine();
			}
		}

		private static string Escape(string sText)
		{
			StringBuilder zEscaped = new StringBuilder();
			foreach(char cChar in sText)
			{
				// Braces and backslashes are RTF syntax, so a backslash is put in front of each of
				// them.
				if('\\' == cChar || '{' == cChar || '}' == cChar)
				{
					zEscaped.Append('\\').Append(cChar);
				}
				else if(127 < cChar)
				{
					zEscaped.Append("\\u").Append((short)cChar).Append('?');
				}
				else
				{
					zEscaped.Append(cChar);
				}
			}
			return zEscaped.ToString();
		}
	}
}
