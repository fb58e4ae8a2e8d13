/*
 * Shows one connection's status as rich text in a topmost tool window at the bottom right of the
 * primary screen. UpdateStatus always refreshes the title and text, but shows the window only when
 * asked; each time it does, it restarts a timer that hides the window after the configured
 * timeout. Initialize lets the same popup be reused for another connection, and Shutdown is the
 * only way to really close it.
 */
namespace StatusBoard
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Support.UI;

	/// <summary>
	/// A small window near the bottom right of the screen with the board's fields and, when asked,
	/// the last chat messages. Closing it by hand only hides it.
	/// </summary>
	public class StatusPopup : Form
	{
		private ClientInfo					m_zClientInfo;
		private bool						m_bShutdown = false;
		private System.Windows.Forms.Timer	m_zHideTimer = new System.Windows.Forms.Timer();
		private RichTextBox					richTextStatus;

		public StatusPopup(ClientInfo zInfo)
		{
			InitializeComponent();
			m_zHideTimer.Tick += new EventHandler(m_zHideTimer_Tick);
			Initialize(zInfo);
		}

		/// <summary>
		/// Lets the popup appear without taking focus from the window the user is working in.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		public void Initialize(ClientInfo zInfo)
		{
			m_zClientInfo = zInfo;
			m_zHideTimer.Enabled = false;
			richTextStatus.Text = string.Empty;
		}

		public void UpdateStatus(string sBoardName, RichTextWriter zWriter, bool bShowPopup, bool bAutoHide)
		{
			Text = sBoardName + " [" + m_zClientInfo.IPAddress + ":" + m_zClientInfo.Port + "]";
			richTextStatus.Rtf = zWriter.GetRichText();

			if (false == bShowPopup)
			{
				return;
			}

			Rectangle zArea = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(zArea.Right - Width, zArea.Bottom - Height);
			Show();

			// The timer restarts on each update, so the popup stays while changes keep coming.
			m_zHideTimer.Enabled = false;
			if (bAutoHide)
			{
				// The timeout is in seconds and the timer counts milliseconds, so a timeout of 10
				// becomes an interval of 10000.
				m_zHideTimer.Interval = ClientInfoSet.Instance.PopupTimeout * 1000;
				m_zHideTimer.Enabled = true;
			}
		}

		public void Shutdown()
		{
			m_bShutdown = true;
			m_zHideTimer.Enabled = false;
			Close();
		}

		private void m_zHideTimer_Tick(object sender, EventArgs e)
		{
			m_zHideTimer.Enabled = false;
			Hide();
		}

		private void StatusPopup_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (false == m_bShutdown && CloseReason.UserClosing == e.CloseReason)
			{
				e.Cancel = true;
				Hide();
			}
		}

		private void InitializeComponent()
		{
			this.richTextStatus = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// richTextStatus
			// 
			this.richTextStatus.BackColor = System.Drawing.Color.White;
			this.richTextStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextStatus.Name = "richTextStatus";
			this.richTextStatus.ReadOnly = true;
			this.richTextStatus.TabStop = false;
			// 
			// StatusPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(320, 180);
			this.Controls.Add(this.richTextStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "StatusPopup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StatusPopup_FormClosing);
			this.ResumeLayout(false);
		}
	}
}
