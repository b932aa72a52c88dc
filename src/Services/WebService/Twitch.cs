/*
 * Builds the two Twitch settings pages. Each handler first applies a form submitted to its own
 * URL, chat.shtml?update=1 or twitch.shtml?update=0. UpdateConfig writes each field and logs
 * changed values, then the config file is saved. The page then renders a form whose inputs read
 * the config back through Input, so a save shows in the same response. A %commands_buttons% button
 * links each page to the other. The Restart Bot form on both pages posts to
 * twitch.shtml?start=true, which only ReadInformation handles.
 */
using System;
using System.IO;
using System.Linq;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;

namespace AllaVia.Services.WebService
{
    /// <summary>
    /// Deriving from PageModule lets the handlers call UpdateConfig, DivStart, Input and DivEnd
    /// unqualified.
    /// </summary>
    class Twitch : PageModule
    {
        /// <summary>
        /// Chat box settings page. The trigger flag comes from urlfragments, while the field values
        /// come from the post body split on '&amp;'.
        /// </summary>
        public static void ChatReadInformation(ref string utfString, string[] urlfragments, bool validCookie, System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse resp, string post, LoggedInUser user)
        {
            string item;
            string[] post_array = post.Split('&');




            //Update The Settings Form
            WebServer.GetPostInformation(urlfragments, "update", out item);
            // Only this page's form action sets update=1. Each field is written under TwitchChat,
            // with an audit entry naming its label when a stored value exists and differs from the
            // posted one.
            if (item.Equals("1"))
            {
                //Update All The Bot Settings
                string Category = "TwitchChat";
                UpdateConfig(user, post_array, "NoUserDisplay", Category , "Muted Chatters");
                UpdateConfig(user, post_array, "ChatTime", Category , "ChatBox Message Time");
                UpdateConfig(user, post_array, "SevenTV", Category, "7TV Emote Sets");

                //Save To File
                ConsoleCommandsHooks.SaveConfigFile();
            }


            //Construct the Button
            try
            {
                // Posts to twitch.shtml, the main Twitch settings page.
                string custom_button = "<form method=\"post\" action=\"twitch.shtml\"><input type=\"text\" name=\"item\" value=\"-1\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" ><input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Twitch Settings\" /></form>";
                Common.ReplaceString(ref utfString, "%commands_buttons%", custom_button);
            }
            catch
            {

            }

            //Construct the Input Form
            string html_content =
                DivStart(true) +
                "<h3>Settings</h3>" +
                "<form method=\"post\" action=\"chat.shtml?update=1\">" +
                DivStart(true) +
                    Input(InputType.TextBox, "NoUserDisplay", "TwitchChat", "Muted Chatters", "Hide users from chat, 1 user per line.") +
                DivEnd() +
                DivStart(true) +
                    Input(InputType.Slider, "ChatTime", "TwitchChat", "ChatBox Message Time", "5", 0, 60)+
                DivEnd() +
                DivStart(true) +
                    Input(InputType.Text, "SevenTV", "TwitchChat", "7TV Emote Sets", "6293d1dce81cfdc30c907460")+
                DivEnd() +
                "<h3></h3><div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Save Settings\" class=\"primary small\" /></li></ul></div>" +
                "</form>" +
                "<form method=\"post\" action=\"twitch.shtml?start=true\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Restart Bot\" class=\"primary small\" /></li></ul></form>" +
                DivEnd();

            // For the ChatTime slider, Input passes the "5" argument to Config.Read instead of
            // using it as a placeholder attribute. The Restart Bot form inside this block posts to
            // twitch.shtml, so ReadInformation handles a restart started from here.
            Common.ReplaceString(ref utfString, "%content%", html_content);
        }
        /// <summary>
        /// Twitch API settings page. It follows the same flow as ChatReadInformation, but its form
        /// posts update=0 and the fields are stored under TwitchAPI.
        /// </summary>
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse resp, string post, LoggedInUser user)
        {
            string item;
            string[] post_array = post.Split('&');




            //Update The Settings Form
            WebServer.GetPostInformation(urlfragments, "update", out item);
            // Every field in the form is written back on save, even an unchanged one. Audit
            // entries are added only for values that changed.
            if (item.Equals("0"))
            {
                //Update All The Bot Settings
                string Category = "TwitchAPI";
                UpdateConfig(user, post_array, "AccessToken", Category , "Access Token");
                UpdateConfig(user, post_array, "ClientId", Category , "Client ID");
                UpdateConfig(user, post_array, "BotUsername", Category , "Bot Username");
                UpdateConfig(user, post_array, "BotAuth", Category , "Bot Authkey");
                UpdateConfig(user, post_array, "AutoConnect", Category , "Twitch Channel");
                UpdateConfig(user, post_array, "Timeout", Category , "Connection Timeout");

                //Save To File
                ConsoleCommandsHooks.SaveConfigFile();
            }


            //Start the bot?
            WebServer.GetPostInformation(urlfragments, "start", out item);
            // Either page's Restart Bot form sets start=true. The restart is logged and the config
            // file saved before the main form is asked to start the Twitch thread, so the file on
            // disk matches the current settings when the thread starts.
            if (item.Equals("true"))
            {
                //Update All The Bot Settings
                AuditLog.Write(user.username, "Twitch", "Restarted the bot");


                //Save To File
                ConsoleCommandsHooks.SaveConfigFile();

                AllaVia.Singleton.UIMainForm.GetSingleton().GetMainForm().StartThread(UI.MainForm.ThreadType.Twitch);
            }

            //Construct the Input Form
            string html_content =
                DivStart(true) +
                "<h3>Settings</h3>" +
                "<form method=\"post\" action=\"twitch.shtml?update=0\">" +
                DivStart(true) +
                Input(InputType.Text, "AccessToken", "TwitchAPI", "Access Token")+
                DivEnd() +
                DivStart(true) +
                Input(InputType.Text, "ClientId", "TwitchAPI", "Client ID") +
                DivEnd() +
                DivStart(true) +
                Input(InputType.Text, "BotUsername", "TwitchAPI", "Bot Username") +
                DivEnd() +
                DivStart(true) +
                Input(InputType.Text, "BotAuth", "TwitchAPI", "Bot Authkey") +
                DivEnd() +
                DivStart(true) +
                    Input(InputType.Text, "AutoConnect", "TwitchAPI", "Twitch Channel") +
                DivEnd() +
                DivStart(true) +
                    Input(InputType.Slider, "Timeout", "TwitchAPI", "Connection Timeout", "", 30, 60) +
                DivEnd() +
                "<h3></h3><div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Save Settings\" class=\"primary small\" /></li></ul></div>" +
                "</form>" +
                "<form method=\"post\" action=\"twitch.shtml?start=true\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Restart Bot\" class=\"primary small\" /></li></ul></form>" +
                DivEnd();


            //Construct a Helping Section
            html_content +=
                DivStart(true) +
                 "<h3>Twitch Integration</h3>" +
                 "<blockquote>Apply the bot login for the \"bot username\", login into your bot account on twitch, and click on the OAuth Token Generator, to grab the login auth for it." +
                "<br /><br />" +
                "Once that is done, login back into your streaming account. Now you need to make sure you have selected \"channel:manage:broadcast\" first, before you generate the token. Once the token has been generated, grab the Token and Client ID. Don't forget to also write your twitch channel name." +
                "<br /><br />" +
                 "Twitch Chat OAuth Token Generator: <a target=\"_blank\" href=\"https://twitchapps.com/tmi/\">Click Here</a>" +
                "<br />" +
                 "Twitch Token Generator: <a target=\"_blank\" href=\"https://twitchtokengenerator.com/\">Click Here</a></blockquote>" +
                DivEnd();

            //Construct the Button
            try
            {
                // Posts to chat.shtml, the chat box settings page.
                string custom_button = "<form method=\"post\" action=\"chat.shtml\"><input type=\"text\" name=\"item\" value=\"-1\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" ><input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Chat Box\" /></form>";
                Common.ReplaceString(ref utfString, "%commands_buttons%", custom_button);
            }
            catch
            {

            }

            // The Timeout slider ranges from 30 to 60 and passes an empty string as the first
            // argument to Config.Read.
            Common.ReplaceString(ref utfString, "%content%", html_content);
        }
    }
}
