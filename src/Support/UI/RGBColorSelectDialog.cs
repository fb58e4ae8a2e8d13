using System.Drawing;
using System.Windows.Forms;

namespace Support.UI
{
	/// <summary>
	/// The colour picker of the chat's Text Color; ColorDialog does the work.
	/// </summary>
	public class RGBColorSelectDialog : ColorDialog
	{
		public void SetColor(Color zColor)
		{
			Color = zColor;
		}
	}
}
