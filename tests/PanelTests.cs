/*
 * The Twitch panel (TwitchUI) as the main window's button opens it: a quote added through the
 * new-item dialog and its edit applied, a chat command added, applied, renamed and deleted, and its settings saved to
 * Config.ini. The dialogs are answered by a WinForms timer while they run.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AllaVia.Services;
using AllaVia.UI;
using AllaVia.Utils;
using Xunit;

namespace AllaVia.Tests
{
    /// <summary>
    /// Drives the Twitch panel through its private event handlers and fields by reflection, as if
    /// its buttons had been clicked.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// following GetValue call then throws.
        /// </summary>
        static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        static void Click(object target, string handler)
        {
            // The handler is called directly with a null sender and empty event args.
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, System.EventArgs.Empty });
        }

        // Runs the handler; the dialog titled so it opens gets the text and the named button pressed
        static void ClickAnswering(object target, string handler, string title, string text, string button)
        {
            // The WinForms timer ticks on the UI thread, so it can run while the dialog the
            // handler opens is running; each tick looks for a visible form with the given title.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                var controls = dialog.Controls.Cast<Control>();
                if (text != null)
                    controls.First(c => c.Name == "item_text").Text = text;
                ((Button)controls.First(c => c.Name == button || c.Text.Replace("&", "") == button)).PerformClick();
            };
            timer.Start();
            Click(target, handler);
            // The handler has returned once the dialog is closed; if no dialog opened, the timer
            // is simply disposed.
            timer.Dispose();
        }

        static string[] Lines(string file)
        {
            // The files live in the program's data folder, which Harness.Start emptied at the
            // start of the run.
            return File.ReadAllLines(FileSystem.GetDataFolder() + file);
        }

        [Fact]
        public void PanelAddsQuotesEditsChatCommandsAndSavesSettings()
        {
            Harness.Start();
            // The first click opens the panel and stores it in twitchUI; the second must keep that
            // same instance rather than open another.
            Click(Harness.Form, "btn_twitch_panel_Click");
            var panel = (TwitchUI)Field(Harness.Form, "twitchUI");
            Click(Harness.Form, "btn_twitch_panel_Click");
            Assert.Same(panel, Field(Harness.Form, "twitchUI"));
            // The bot username is saved here so the finally block can write it back to Config.ini.
            string username = Config.Read("BotUsername", "TwitchAPI");
            try
            {
                ClickAnswering(panel, "addQuoteToolStripMenuItem_Click", "Create New Item", "Panel quote one", "btn_ok");
                Assert.Equal("Panel quote one", Lines("quotes.txt").Last());
                // The new quote is also shown in txt_alert, which the edit below goes through.
                Assert.Equal("Panel quote one", ((Control)Field(panel, "txt_alert")).Text);
                ClickAnswering(panel, "addQuoteToolStripMenuItem_Click", "Create New Item", "Cancelled quote", "btn_cancel");
                // Cancelling, and pressing OK with empty text, must both leave the last quote
                // unchanged.
                ClickAnswering(panel, "addQuoteToolStripMenuItem_Click", "Create New Item", "", "btn_ok");
                Assert.Equal("Panel quote one", Lines("quotes.txt").Last());
                ((Control)Field(panel, "txt_alert")).Text = "Panel quote edited";
                // Applying replaces the shown quote's line in quotes.txt.
                Click(panel, "applychanges_alerts_Click");
                Assert.Equal("Panel quote edited", Lines("quotes.txt").Last());
                ClickAnswering(panel, "quote_delete_btn_Click", "Remove Current Quote", null, "Yes");
                Assert.DoesNotContain("Panel quote edited", Lines("quotes.txt"));

                // A new command is stored as "name;response;help", with the response and help
                // empty until they are applied.
                ClickAnswering(panel, "newToolStripMenuItem_Click", "Create New Item", "panelcmd", "btn_ok");
                Assert.Contains("panelcmd;;", Lines("chatcommands.txt"));
                ((Control)Field(panel, "chat_response")).Text = "Panel hello %name%";
                ((Control)Field(panel, "chat_hlp")).Text = "Says hello";
                Click(panel, "btn_chat_apply_Click");
                Assert.Contains("panelcmd;Panel hello %name%;Says hello", Lines("chatcommands.txt"));
                Harness.Say("PanelViewer", "!panelcmd");
                // The bot's reply has %name% replaced by the viewer's display name.
                Assert.NotNull(Harness.BotSays("Panel hello PanelViewer"));

                // A rename leaves no trace of the old name in the bot's commands
                ((Control)Field(panel, "chat_command")).Text = "panelcmd2";
                // Applying with a changed command name renames the command in place.
                Click(panel, "btn_chat_apply_Click");
                Assert.Null(TwitchBot.cvars.Find("panelcmd"));
                Assert.NotNull(TwitchBot.cvars.Find("panelcmd2"));
                ClickAnswering(panel, "btn_chat_delete_Click", "Remove Current Chat Command", null, "Yes");
                Assert.DoesNotContain(Lines("chatcommands.txt"), line => line.StartsWith("panelcmd"));
                Assert.Null(TwitchBot.cvars.Find("panelcmd2"));

                ((Control)Field(panel, "bot_username")).Text = "panelbot";
                ((Control)Field(panel, "quote_syntx")).Text = "%quote% (panel)";
                // Saving writes the panel's settings into Config.ini, including the quote syntax
                // as Syntax=.
                Click(panel, "botauth_save_Click");
                string ini = File.ReadAllText(Harness.Root + "Config.ini");
                Assert.Contains("BotUsername=panelbot", ini);
                Assert.Contains("Syntax=%quote% (panel)", ini);
            }
            finally
            {
                ((Control)Field(panel, "bot_username")).Text = username;
                ((Control)Field(panel, "quote_syntx")).Text = "";
                // The original values are saved again so later tests see the usual bot username
                // and an empty quote syntax.
                Click(panel, "botauth_save_Click");
                panel.Close();
            }
            // Closing the panel clears the main window's reference to it.
            Assert.Null(Field(Harness.Form, "twitchUI"));
        }
    }
}
