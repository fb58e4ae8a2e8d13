/*
 * Wraps a QueryPanel in a fixed-border Form whose Panel is built in the public constructors and
 * handed both to the base class and to the form. The form starts at its largest height, and
 * ShowDialog then shrinks it to the rows added in between. Because the panel is anchored on all
 * four sides, it shrinks with the form, and AutoScroll scrolls any rows that lie below 480 px.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Support.UI
{
	/// <summary>
	/// A dialog holding a QueryPanel, with OK and Cancel. The panel scrolls when the inputs are
	/// taller than the dialog may grow.
	/// </summary>
	public class QueryPanelDialog : QueryPanel
	{
		private const int BUTTON_AREA_HEIGHT = 40;
		private const int MAX_PANEL_HEIGHT = 480;

		private Form m_zForm;

		/// <summary>
		/// The label column takes half the width. A 400 px dialog gets 200 px labels.
		/// </summary>
		public QueryPanelDialog(string sTitle, int nWidth, bool bStretchControls)
			: this(sTitle, nWidth, nWidth / 2, bStretchControls)
		{
		}

		public QueryPanelDialog(string sTitle, int nWidth, int nLabelWidth, bool bStretchControls)
			: this(new Panel(), sTitle, nWidth, nLabelWidth, bStretchControls)
		{
		}

		/// <summary>
		/// This private step exists so one Panel instance reaches both the base class and this
		/// form's Controls.
		/// </summary>
		private QueryPanelDialog(Panel zPanel, string sTitle, int nWidth, int nLabelWidth, bool bStretchControls)
			: base(zPanel, nLabelWidth, bStretchControls)
		{
			m_zForm = new Form();
			m_zForm.Text = sTitle;
			m_zForm.FormBorderStyle = FormBorderStyle.FixedDialog;
			m_zForm.StartPosition = FormStartPosition.CenterParent;
			m_zForm.MaximizeBox = false;
			m_zForm.MinimizeBox = false;
			m_zForm.ShowInTaskbar = false;
			// The form starts at full height so the panel has room while rows are added;
			// ShowDialog sets the final height.
			m_zForm.ClientSize = new Size(nWidth, MAX_PANEL_HEIGHT + BUTTON_AREA_HEIGHT);

			zPanel.AutoScroll = true;
			zPanel.Bounds = new Rectangle(0, 0, nWidth, MAX_PANEL_HEIGHT);
			zPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			// OK sits 168 px and Cancel 84 px from the right edge. Both are anchored bottom-right,
			// so they follow the bottom edge when ShowDialog shrinks the form.
			btnOK.Location = new Point(nWidth - 168, MAX_PANEL_HEIGHT + 8);
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(nWidth - 84, MAX_PANEL_HEIGHT + 8);
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			m_zForm.Controls.Add(zPanel);
			m_zForm.Controls.Add(btnOK);
			m_zForm.Controls.Add(btnCancel);
			// Enter presses OK and Esc presses Cancel. Each button's DialogResult ends the modal
			// loop with that value.
			m_zForm.AcceptButton = btnOK;
			m_zForm.CancelButton = btnCancel;
		}

		public void SetIcon(Icon zIcon)
		{
			m_zForm.Icon = zIcon;
		}

		public DialogResult ShowDialog(IWin32Window zOwner)
		{
			// shrink to the inputs, up to the height past which the panel scrolls
			m_zForm.ClientSize = new Size(m_zForm.ClientSize.Width, Math.Min(ContentHeight, MAX_PANEL_HEIGHT) + BUTTON_AREA_HEIGHT);
			// For example, a ContentHeight of 200 gives a 240 px client area. A ContentHeight of
			// 700 is capped at 480 + 40 = 520, and the panel scrolls.
			return m_zForm.ShowDialog(zOwner);
		}
	}
}
