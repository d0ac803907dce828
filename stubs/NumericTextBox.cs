// Stand-in for the third-party NumericTextBox control, which no package registry serves:
// a TextBox that takes digits only.
using System.Windows.Forms;

namespace CodeProject.DaveyM69.WinForms.Controls
{
	public class NumericTextBox : TextBox
	{
		public string DefaultText { get; set; }

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
			base.OnKeyPress(e);
		}
	}
}
