/*
 * Shows the Twitch panel, which edits three stores: the Twitch settings in Config, quotes through
 * Quote, and chat commands through CustomCmds. Each list box is rebuilt from its store in store
 * order, so a list box index is used directly as the store index. Selecting an item loads it into
 * the editors, and loading sets text that fires the TextChanged handlers, so every load is
 * followed by a reset that disables Apply and Revert again. Chat command creation and refresh stay
 * disabled unless Program.Bot exists when the form is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AllaVia.Utils;
using AllaVia.Services.Chat.Commands;

namespace AllaVia.UI
{
	public partial class TwitchUI : Form
	{
		public TwitchUI()
		{
			InitializeComponent();

			bot_client_id.Text = Config.Read("ClientId", "TwitchAPI");
			bot_access_token.Text = Config.Read("AccessToken", "TwitchAPI");
			bot_auth_key.Text = Config.Read("BotAuth", "TwitchAPI");
			bot_username.Text = Config.Read("BotUsername", "TwitchAPI");
			twitch_channel_connect.Text = Config.Read("AutoConnect", "TwitchAPI");
			quote_syntx.Text = Config.Read("Syntax", "Quotes");

			// The handlers are attached before the lists are filled, so the SelectedIndex
			// assignments below already run the load-and-reset handlers.
			listBox_styles.SelectedIndexChanged += ListBox_styles_SelectedIndexChanged;
			chat_list.SelectedIndexChanged += Chat_list_SelectedIndexChanged;

			// Clearing the list here also removes the sample items that InitializeComponent put in
			// both list boxes.
			LoadQoutes();

			if (Quote.GetQuotes().Count > 0)
			{
				listBox_styles.SelectedIndex = 0; // First item
			}
			else
			{
				listBox_styles.SelectedItem = null; // Nothing
			}
			LoadCurrentSelectedQuote();

			LoadChatCommands();
			// The chat list was just cleared and has no selection yet, so this call disables the
			// command editors; selecting index 0 below fires Chat_list_SelectedIndexChanged, which
			// enables them and loads the first command.
			LoadCurrentChatCommand();

			newToolStripMenuItem.Enabled = false;
			refreshToolStripMenuItem1.Enabled = false;
			
			if (CustomCmds.List.Count > 0)
			{
				chat_list.SelectedIndex = 0; // First item
			}
			else
			{
				chat_list.SelectedItem = null; // Nothing
			}

			if(Program.Bot != null)
			{
				twitch_error.Visible = false;
				twitch_error.Enabled = false;

				newToolStripMenuItem.Enabled = true;
				refreshToolStripMenuItem1.Enabled = true;
			}
		}

		/// <summary>
		/// Tells the main form that the Twitch window is gone.
		/// </summary>
		private void TwitchUI_FormClosed(object sender, FormClosedEventArgs e)
		{
			Singleton.UIMainForm.GetSingleton().GetMainForm().DisposeOfUI(MainForm.ThreadType.Twitch);
		}

		/// <summary>
		/// Edits are only kept after Config.Save runs; closing the form without clicking Save
		/// discards them.
		/// </summary>
		private void botauth_save_Click(object sender, EventArgs e)
		{
			// Save inputs to ini
			Config.Write("ClientId", bot_client_id.Text, "TwitchAPI");
			Config.Write("AccessToken", bot_access_token.Text, "TwitchAPI");
			Config.Write("BotAuth", bot_auth_key.Text, "TwitchAPI");
			Config.Write("BotUsername", bot_username.Text, "TwitchAPI");
			Config.Write("AutoConnect", twitch_channel_connect.Text, "TwitchAPI");
			Config.Write("Syntax", quote_syntx.Text, "Quotes");
			Config.Save();
		}

		private void bot_access_token_reveal_CheckedChanged(object sender, EventArgs e)
		{
			// A PasswordChar of (char)0 shows plain text, and '*' masks it. The channel and
			// username boxes have no mask at start, and their checkboxes start checked to match.
			bot_access_token.PasswordChar = (bot_access_token_reveal.Checked) ? (char)0 : '*';
		}

		private void bot_client_id_reveal_CheckedChanged(object sender, EventArgs e)
		{
			bot_client_id.PasswordChar = (bot_client_id_reveal.Checked) ? (char)0 : '*';
		}

		private void bot_username_reveal_CheckedChanged(object sender, EventArgs e)
		{
			bot_username.PasswordChar = (bot_username_reveal.Checked) ? (char)0 : '*';
		}

		private void twitch_channel_connect_reveal_CheckedChanged(object sender, EventArgs e)
		{
			twitch_channel_connect.PasswordChar = (twitch_channel_connect_reveal.Checked) ? (char)0 : '*';
		}

		private void bot_auth_key_reveal_CheckedChanged(object sender, EventArgs e)
		{
			bot_auth_key.PasswordChar = (bot_auth_key_reveal.Checked) ? (char)0 : '*';
		}

		// QOUTES
		private void LoadQoutes()
		{
			// Clear
			this.listBox_styles.Items.Clear();

			// Get quotes
			List<string> quotes = Quote.GetQuotes();

			// For each item
			for (int i = 0; i < quotes.Count; i++)
			{
				// Labels are 1-based for display, so the quote at store index 0 shows as "Quote
				// #1".
				int number = i + 1;
				listBox_styles.Items.Add(string.Format("Quote #{0}", number));
			}
		}

		private void ListBox_styles_SelectedIndexChanged(object sender, EventArgs e)
		{
			LoadCurrentSelectedQuote();
			QuoteItemButtonsReset();
		}

		private void LoadCurrentSelectedQuote()
		{
			// Clearing the text fires txt_alert_TextChanged, which enables Apply and Revert, so
			// the reset below turns them off again. The title label keeps its last text.
			if (listBox_styles.SelectedItem == null)
			{
				this.txt_alert.Text = "";
				this.txt_alert.ReadOnly = true;
				this.quote_delete_btn.Enabled = false;
				listBox_styles.SelectedItem = null;
				QuoteItemButtonsReset();
				return;
			}
			else
			{
				quote_delete_btn.Enabled = true;
			}

			// Make this editable again
			this.txt_alert.ReadOnly = false;

			// Get text
			this.alert_box_title.Text = ((string)listBox_styles.SelectedItem);
			int index = listBox_styles.SelectedIndex;
			// The list box is built from this same list in the same order, so SelectedIndex gives
			// the matching quote.
			List<string> quotes = Quote.GetQuotes();

			// The listbox selected index matches the index in the list
			txt_alert.Text = quotes.ElementAt(index);
		}

		private void QuoteItemButtonsReset()
		{
			this.revert_alerts.Enabled = false;
			this.applychanges_alerts.Enabled = false;
		}

		private void addQuoteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Get value
			CreateNewItemDialog new_quote_dialog = new CreateNewItemDialog();
			string quote = new_quote_dialog.DisplayPopup();

			if (!String.IsNullOrEmpty(quote))
			{
				// Save value
				Quote.AddNewQuote(quote, true, "", true);

				LoadQoutes();
				// Select last item
				listBox_styles.SelectedIndex = (Quote.GetQuotes().Count - 1);
				LoadCurrentSelectedQuote();
			}
		}

		private void removeQuoteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DeleteCurrentItem();
		}

		private void quote_delete_btn_Click(object sender, EventArgs e)
		{
			DeleteCurrentItem();
		}

		private void DeleteCurrentItem()
		{
			if (listBox_styles.SelectedItem == null)
				return;

			if (MessageBox.Show("You are about to delete the current selected quote, are you sure about this?", "Remove Current Quote", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// The index is read before LoadQoutes clears the list box and loses the selection.
				int index = this.listBox_styles.SelectedIndex;

				// Remove from list
				Quote.Remove(index);

				// Remove from listbox
				LoadQoutes();

				// The previous item is selected after a delete. Deleting index 2 selects index 1.
				// Deleting index 0 gives -1, so no item is selected even when other quotes remain.
				index--;

				if (index < 0)
				{
					// No more items
					listBox_styles.SelectedItem = null; // Nothing
					LoadCurrentSelectedQuote();
				}
				else
				{
					listBox_styles.SelectedIndex = index;
					LoadCurrentSelectedQuote();
				}
			}
		}

		private void applychanges_alerts_Click(object sender, EventArgs e)
		{
			// Writes the editor text to the quote at the selected index. The selection is not
			// changed, so the list label stays the same.
			Quote.ModifyQuote(listBox_styles.SelectedIndex, txt_alert.Text, "");

			QuoteItemButtonsReset();
		}

		private void revert_alerts_Click(object sender, EventArgs e)
		{
			LoadCurrentSelectedQuote();
			QuoteItemButtonsReset();
		}

		/// <summary>
		/// Any edit, including the text set by loading a quote, enables Apply and Revert.
		/// </summary>
		private void txt_alert_TextChanged(object sender, EventArgs e)
		{
			revert_alerts.Enabled = true;
			applychanges_alerts.Enabled = true;
		}

		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Get value
			CreateNewItemDialog new_command_dialog = new CreateNewItemDialog();
			string command = new_command_dialog.DisplayPopup();

			if (!String.IsNullOrEmpty(command))
			{
				// Save value
				CustomCmds.AddNew(command, "", "", "");

				LoadChatCommands();
				// Select last item
				chat_list.SelectedIndex = (CustomCmds.List.Count - 1);
				LoadCurrentChatCommand();
			}
		}

		/// <summary>
		/// The command, help and response boxes all use this handler, so an edit in any of them
		/// enables Apply and Revert.
		/// </summary>
		private void chat_command_TextChanged(object sender, EventArgs e)
		{
			btn_chat_apply.Enabled = true;
			btn_chat_revert.Enabled = true;
		}

		private void btn_chat_delete_Click(object sender, EventArgs e)
		{
			if (chat_list.SelectedItem == null)
				return;

			if (MessageBox.Show("You are about to delete the current selected chat command, are you sure about this?", "Remove Current Chat Command", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				int index = this.chat_list.SelectedIndex;

				// Remove from list
				CustomCmds.Remove(index);

				// Remove from listbox
				LoadChatCommands();

				// Uses the same rule as DeleteCurrentItem: the previous command is selected, and
				// deleting the first command leaves no selection.
				index--;

				if (index < 0)
				{
					// No more items
					chat_list.SelectedItem = null; // Nothing
					LoadCurrentChatCommand();
				}
				else
				{
					chat_list.SelectedIndex = index;
					LoadCurrentChatCommand();
				}
			}
		}

		private void btn_chat_apply_Click(object sender, EventArgs e)
		{
			// Saves all three editor boxes to the command at the selected index. The list label is
			// not rebuilt until the next LoadChatCommands.
			CustomCmds.Modify(chat_list.SelectedIndex, chat_command.Text, chat_response.Text, chat_hlp.Text, "");

			ChatItemButtonsReset();
		}

		private void btn_chat_revert_Click(object sender, EventArgs e)
		{
			LoadCurrentChatCommand();
			ChatItemButtonsReset();
		}

		private void Chat_list_SelectedIndexChanged(object sender, EventArgs e)
		{
			LoadCurrentChatCommand();
			ChatItemButtonsReset();
		}

		private void LoadChatCommands()
		{
			// Clear
			this.chat_list.Items.Clear();

			// Get commands
			List<CustomCmds.CustomVariable> commands = CustomCmds.List;

			// For each item
			for (int i = 0; i < commands.Count; i++)
			{
				CustomCmds.CustomVariable current = commands.ElementAt(i);
				chat_list.Items.Add("!" + current.command);
			}
		}

		private void LoadCurrentChatCommand()
		{
			// With no selection, every button and editor box is disabled, so Apply cannot be
			// clicked with a SelectedIndex of -1.
			if (chat_list.SelectedItem == null)
			{
				this.btn_chat_apply.Enabled = false;
				this.btn_chat_delete.Enabled = false;
				this.btn_chat_revert.Enabled = false;

				this.chat_command.Enabled = false;
				this.chat_hlp.Enabled = false;
				this.chat_response.Enabled = false;

				ChatItemButtonsReset();
				return;
			}
			else
			{
				btn_chat_delete.Enabled = true;
			}

			this.chat_command.Enabled = true;
			this.chat_hlp.Enabled = true;
			this.chat_response.Enabled = true;
			
			// The list entries were added in CustomCmds.List order, so the selected index gives
			// the same command.
			CustomCmds.CustomVariable current = CustomCmds.List.ElementAt(chat_list.SelectedIndex);

			chat_command.Text = current.command;
			chat_hlp.Text = current.help;
			chat_response.Text = current.response;
		}

		private void ChatItemButtonsReset()
		{
			this.btn_chat_apply.Enabled = false;
			this.btn_chat_revert.Enabled = false;
		}

		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The list is rebuilt from the quote store, which clears the selection, so the editor
			// is emptied and locked until a quote is picked.
			LoadQoutes();
			LoadCurrentSelectedQuote();
			QuoteItemButtonsReset();
		}

		private void refreshToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			// Rebuilds the list from CustomCmds.List and leaves no command selected.
			LoadChatCommands();
			LoadCurrentChatCommand();
			ChatItemButtonsReset();
		}
	}
}
