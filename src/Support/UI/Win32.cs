using System;
using System.Windows.Forms;

namespace Support.UI
{
	/// <summary>
	/// Window helpers, done through Windows Forms so that no user32.dll is needed.
	/// </summary>
	public static class Win32
	{
		public static void ShowTopmost(IntPtr hWnd)
		{
			Form zForm = Control.FromHandle(hWnd) as Form;
			if(null != zForm)
			{
				zForm.TopMost = true;
				zForm.BringToFront();
				zForm.Activate();
				zForm.TopMost = false;
			}
		}
	}
}
