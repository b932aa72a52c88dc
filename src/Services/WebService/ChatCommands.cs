/*
 * Fills %chat_commands% with a table row for each chat command from TwitchBot.cvars, showing its
 * name after a "!" and its help text, and skips moderator-only commands. Any failure leaves the
 * table empty, and the page renders without checking validCookie.
 */
using AllaVia.Utils;

namespace AllaVia.Services.WebService
{
    class ChatCommands
    {
        #region Read and Update Information
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {

            //Construct the Input Form
            try 
            {
                string data = "";
                foreach (var c in TwitchBot.cvars.GetConCommands())
                {
                    if (c.IsModeratorOnly())
                        continue;

                    data += 
                        $"<tr><td>!{c.GetName()}</td><td>{c.GetHelp()}</td></tr>";
                }

                Common.ReplaceString(ref utfString, "%chat_commands%", data);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%chat_commands%", "");
            }
            
        }
        #endregion
    }
}
