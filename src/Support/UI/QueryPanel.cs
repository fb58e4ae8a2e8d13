/*
 * Stacks a right-aligned label and an input in rows down a panel, moving a running y offset (m_nY)
 * past each row, and keeps each keyed input in a dictionary so the Get methods can read it back
 * with a cast. Rows only ever go downward. ContentHeight exposes the bottom of the last row, so a
 * subclass can size its window to the rows added so far.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Support.UI
{
	/// <summary>
	/// Lays out labelled inputs one under another from the top of a panel and reads them back by
	/// key.
	/// </summary>
	public class QueryPanel
	{
		/// <summary>
		/// AddRow moves down 26 px for each row, while its label is 22 px tall, which leaves 4 px
		/// between rows.
		/// </summary>
		private const int ROW_HEIGHT = 26;
		private const int MARGIN = 8;

		private Panel m_zPanel;
		private int m_nLabelWidth;
		private bool m_bStretchControls;
		/// <summary>
		/// Y position of the next row or label. Every Add method moves it down, and nothing moves
		/// it back up.
		/// </summary>
		private int m_nY = MARGIN;
		/// <summary>
		/// Assigning through the indexer means a repeated key silently replaces the earlier
		/// control, and later reads then see only the newest one.
		/// </summary>
		private Dictionary<string, Control> m_dictionaryControls = new Dictionary<string, Control>();

		/// <summary>
		/// bStretchControls anchors the inputs to the panel's right edge so they grow with it.
		/// </summary>
		public QueryPanel(Panel zPanel, int nLabelWidth, bool bStretchControls)
		{
			m_zPanel = zPanel;
			m_nLabelWidth = nLabelWidth;
			m_bStretchControls = bStretchControls;
		}

		public void AddVerticalSpace(int nHeight)
		{
			m_nY += nHeight;
		}

		public void AddLabel(string sText, int nHeight)
		{
			Label zLabel = new Label();
			zLabel.Text = sText;
			zLabel.Location = new Point(MARGIN, m_nY);
			// The label spans the panel's client width less a margin on each side. For a 400 px
			// panel it is 384 px wide.
			zLabel.Size = new Size(m_zPanel.ClientSize.Width - (2 * MARGIN), nHeight);
			m_zPanel.Controls.Add(zLabel);
			m_nY += nHeight;
		}

		public TextBox AddTextBox(string sLabel, string sDefault, bool bPassword, string sKey)
		{
			TextBox zText = new TextBox();
			zText.Text = sDefault;
			zText.UseSystemPasswordChar = bPassword;
			AddRow(sLabel, zText, sKey);
			return zText;
		}

		public void AddButton(string sText, int nWidth, EventHandler zHandler, string sKey)
		{
			Button zButton = new Button();
			zButton.Text = sText;
			zButton.Click += zHandler;
			AddRow(string.Empty, zButton, sKey);
			// The width is set after AddRow, because AddRow overwrites Width with the stretched
			// input width.
			zButton.Width = nWidth;
		}

		public void AddNumericBox(string sLabel, decimal dValue, decimal dMin, decimal dMax, string sKey)
		{
			NumericUpDown zNumeric = new NumericUpDown();
			zNumeric.Minimum = dMin;
			zNumeric.Maximum = dMax;
			// Value is set after Minimum and Maximum, because NumericUpDown throws when Value
			// falls outside the current range. The default range is 0 to 100, so setting a value
			// of 500 first would fail.
			zNumeric.Value = dValue;
			AddRow(sLabel, zNumeric, sKey);
		}

		public void AddCheckBox(string sLabel, bool bChecked, string sKey)
		{
			CheckBox zCheck = new CheckBox();
			zCheck.Checked = bChecked;
			AddRow(sLabel, zCheck, sKey);
		}

		public string GetString(string sKey)
		{
			// An unknown key, or one given as null or empty when the row was added, throws
			// KeyNotFoundException.
			return m_dictionaryControls[sKey].Text;
		}

		public decimal GetDecimal(string sKey)
		{
			// The cast throws InvalidCastException if the key was stored for a different kind of
			// control.
			return ((NumericUpDown)m_dictionaryControls[sKey]).Value;
		}

		public bool GetBool(string sKey)
		{
			return ((CheckBox)m_dictionaryControls[sKey]).Checked;
		}

		/// <summary>
		/// Bottom of the last row, for sizing a dialog around the inputs.
		/// </summary>
		protected int ContentHeight { get { return m_nY + MARGIN; } }

		private void AddRow(string sLabel, Control zControl, string sKey)
		{
			Label zLabel = new Label();
			zLabel.Text = sLabel;
			zLabel.TextAlign = ContentAlignment.MiddleRight;
			zLabel.Location = new Point(MARGIN, m_nY);
			zLabel.Size = new Size(m_nLabelWidth, ROW_HEIGHT - 4);
			m_zPanel.Controls.Add(zLabel);

			// Inputs start one margin past the label column. With a label width of 100, nX is 8 +
			// 100 + 8 = 116.
			int nX = MARGIN + m_nLabelWidth + MARGIN;
			zControl.Location = new Point(nX, m_nY);
			// In a 400 px panel with nX at 116, the width is 400 - 116 - 24 = 260. A very narrow
			// panel still gets a 40 px input.
			zControl.Width = Math.Max(40, m_zPanel.ClientSize.Width - nX - (3 * MARGIN));
			if(m_bStretchControls)
			{
				zControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			}
			m_zPanel.Controls.Add(zControl);

			// Rows added with no key are laid out but can never be read back.
			if(!string.IsNullOrEmpty(sKey))
			{
				m_dictionaryControls[sKey] = zControl;
			}
			m_nY += ROW_HEIGHT;
		}
	}
}
