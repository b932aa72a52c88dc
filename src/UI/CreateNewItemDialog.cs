/*
 * A small modal dialog that asks for the text of a new item (a quote or a chat command) in the
 * Twitch panel.
 */
using System.Windows.Forms;

namespace AllaVia.UI
{
	public partial class CreateNewItemDialog : Form
	{
		public CreateNewItemDialog()
		{
			InitializeComponent();
		}

		// Shows the dialog and returns the typed text, or an empty string when cancelled
		public string DisplayPopup()
		{
			string text = (ShowDialog() == DialogResult.OK) ? item_text.Text : "";
			Dispose();
			return text;
		}
	}
}
