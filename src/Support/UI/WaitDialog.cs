/*
 * Builds a fixed dialog with a status label, one caption and progress bar per bar, and a Cancel
 * button, stacking them downward and then sizing the client area to fit. Once the form is shown,
 * it publishes itself as the static instance and starts the given ThreadStart on a background
 * thread. The worker finds the dialog through Instance() and updates it with the public methods.
 * Each of those methods re-invokes itself on the UI thread when it is called from elsewhere.
 * CloseWaitDialog clears the instance before it closes the form.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Support.UI
{
	/// <summary>
	/// Shows progress bars while a worker thread runs; the worker starts once the dialog is shown
	/// and drives it through the methods below, which may be called from any thread.
	/// </summary>
	public class WaitDialog : Form
	{
		/// <summary>
		/// This is set only in the Shown handler, so Instance() returns null before the dialog is
		/// shown and after CloseWaitDialog.
		/// </summary>
		private static WaitDialog s_zInstance;

		private ThreadStart m_zThreadStart;
		private Label lblStatus;
		private ProgressBar[] m_arrayProgressBars;
		private Button btnCancel;

		/// <summary>
		/// These delegate types let each public method pass itself, with its arguments, to Invoke.
		/// </summary>
		private delegate void NoParameterDelegate();
		private delegate void stringParameterDelegate(string sText);
		private delegate void ProgressResetDelegate(int nBar, int nMin, int nMax, int nValue);
		private delegate void intParameterDelegate(int nBar);

		public WaitDialog(int nBarCount, ThreadStart zThreadStart, string sTitle, string[] arrayBarLabels, int nWidth)
		{
			m_zThreadStart = zThreadStart;
			Text = sTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			ShowInTaskbar = false;

			// Each bar takes 48 px: a 20 px caption, then a bar and 8 px of gap. With two bars,
			// Cancel lands at 32 + 96 = 128, and the client height is 160.
			int nY = 8;
			lblStatus = new Label();
			lblStatus.Bounds = new Rectangle(8, nY, nWidth - 16, 20);
			Controls.Add(lblStatus);
			nY += 24;

			m_arrayProgressBars = new ProgressBar[nBarCount];
			for(int nBar = 0; nBar < nBarCount; nBar++)
			{
				Label zLabel = new Label();
				// Bars with no matching entry in arrayBarLabels, or with no array at all, get an
				// empty caption.
				zLabel.Text = (null != arrayBarLabels && nBar < arrayBarLabels.Length) ? arrayBarLabels[nBar] : string.Empty;
				zLabel.Bounds = new Rectangle(8, nY, nWidth - 16, 20);
				Controls.Add(zLabel);
				nY += 20;

				m_arrayProgressBars[nBar] = new ProgressBar();
				m_arrayProgressBars[nBar].Bounds = new Rectangle(8, nY, nWidth - 16, 20);
				Controls.Add(m_arrayProgressBars[nBar]);
				nY += 28;
			}

			btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.Location = new Point(nWidth - 83, nY);
			// When the form is shown modally, pressing this ends ShowDialog with
			// DialogResult.Cancel.
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.Add(btnCancel);
			nY += 32;

			ClientSize = new Size(nWidth, nY);
			Shown += WaitDialog_Shown;
		}

		public static WaitDialog Instance()
		{
			return s_zInstance;
		}

		public bool CancelButtonVisibile
		{
			get { return btnCancel.Visible; }
			set { btnCancel.Visible = value; }
		}

		private void WaitDialog_Shown(object sender, EventArgs e)
		{
			s_zInstance = this;
			Thread zThread = new Thread(m_zThreadStart);
			// As a background thread, the worker does not keep the process alive after the UI
			// ends.
			zThread.IsBackground = true;
			zThread.Start();
		}

		public void SetStatusText(string sText)
		{
			if(InvokeRequired)
			{
				// Invoke blocks the calling thread until the UI thread has run the update, so
				// worker calls stay in order.
				Invoke(new stringParameterDelegate(SetStatusText), sText);
				return;
			}
			lblStatus.Text = sText;
		}

		public void ProgressReset(int nBar, int nMin, int nMax, int nValue)
		{
			if(InvokeRequired)
			{
				Invoke(new ProgressResetDelegate(ProgressReset), nBar, nMin, nMax, nValue);
				return;
			}
			// Minimum is set, then Maximum, then Value. A Value outside the new range throws
			// ArgumentOutOfRangeException.
			m_arrayProgressBars[nBar].Minimum = nMin;
			m_arrayProgressBars[nBar].Maximum = nMax;
			m_arrayProgressBars[nBar].Value = nValue;
			// With Step at 1, resetting to 0..10 means ten ProgressStep calls fill the bar.
			m_arrayProgressBars[nBar].Step = 1;
		}

		public void ProgressStep(int nBar)
		{
			if(InvokeRequired)
			{
				Invoke(new intParameterDelegate(ProgressStep), nBar);
				return;
			}
			m_arrayProgressBars[nBar].PerformStep();
		}

		public void CloseWaitDialog()
		{
			if(InvokeRequired)
			{
				Invoke(new NoParameterDelegate(CloseWaitDialog));
				return;
			}
			// The instance is cleared first, so a worker that asks for it after this point gets
			// null.
			s_zInstance = null;
			Close();
		}
	}
}
