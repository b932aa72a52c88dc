/*
 * Fills the control panel pages for the signed-in user's profile, quotes and custom chat commands,
 * and applies the form posts that change them. The `Read*` methods take the page template by
 * reference, return early without a valid cookie, and replace `%...%` placeholders with HTML built
 * from `Quote`, `CustomCmds`, `ResponseCommands` and the user's stored data. The `Post*` methods
 * read the raw post body, either as `&`-separated fields or as multipart form data, and pass the
 * values to those same stores. Lists are shown ten entries per page, starting from a posted `id`
 * index. A hidden `item` field carries the index of the entry being edited, with -1 meaning a new
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HttpMultipartParser;
using AllaVia.Utils;
using AllaVia.Services.Chat;
using AllaVia.Services.Chat.Commands;

namespace AllaVia.Services.WebService
{
    class ControlPanel
    {
        /// <summary>
        /// The position in this array is the value of each avatar radio button and is stored as the
        /// user's `AvatarChoice`. Reordering the array therefore changes which picture every saved
        /// choice shows.
        /// </summary>
        public static string[] avatarsofchoice = new string[]
        {
            @"default.png",
            @"bucket.png",
            @"heart.png"
        };

        /// <summary>
        /// Returns the data of the first multipart parameter whose name matches exactly. When none
        /// matches, `output` is an empty string and the result is false, so callers can use
        /// `output` without a null check.
        /// </summary>
        public static bool GrabParserInformation(MultipartFormDataParser parser, string find, out string output)
        {
            output = "";
            foreach (ParameterPart param in parser.Parameters)
            {
                if (param.Name.Equals(find))
                {
                    output = param.Data;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Encodes the text into a memory stream and rewinds it. The writer is not disposed because
        /// disposing a `StreamWriter` would close the stream handed back to the caller.
        /// </summary>
        public static Stream StringToStream(string input, Encoding encoding)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream, encoding);
            writer.Write(input);
            writer.Flush();

            // Rewinding is needed because writing leaves the position at the end, and a reader
            // would then see no data.
            stream.Position = 0;
            return stream;
        }

        public static Stream ByteToStream(byte[] input)
        {
            MemoryStream stream = new MemoryStream();
            // A null array gives an empty stream instead of an exception.
            if (input != null)
            {
                stream.Write(input, 0, input.Length);
            }

            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Copies 8192 bytes at a time until `Read` returns 0. Neither stream is rewound, flushed
        /// or closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// The raw post body is turned back into a stream so the multipart parser can read the
        /// profile form. Fields absent from the form come back as empty strings and overwrite the
        /// stored values.
        /// </summary>
        public static void PostUserInfo(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            try
            {
                // The body is encoded with the request's encoding and decoded by the parser with
                // `Encoding.Default`.
                MultipartFormDataParser parser = MultipartFormDataParser.Parse(StringToStream(post, req.ContentEncoding), Encoding.Default);

                string output;
                // Validate is required
                if (GrabParserInformation(parser, "item", out output))
                {
                    // The stored record is looked up by name so the changes land on the entry that
                    // `WebServer.SaveUsers` writes.
                    WebServer.LoggedInUser tempUserInfo = WebServer.GetUser(user.username);

                    GrabParserInformation(parser, "data_discord_enabled", out output);
                    WebServer.UserData tempdata = tempUserInfo.GetUserData("DiscordIDEnabled");
                    tempdata.Name = "DiscordIDEnabled";
                    // A browser sends an unchecked checkbox as no field at all. Anything other
                    // than "on" is therefore stored as "false".
                    tempdata.Value = output.Equals("on") ? "on" : "false";
                    tempUserInfo.SetUserData(tempdata);

                    // Discord ID
                    GrabParserInformation(parser, "data_discord", out output);
                    tempdata = tempUserInfo.GetUserData("DiscordID");
                    tempdata.Name = "DiscordID";
                    tempdata.Value = output;
                    tempUserInfo.SetUserData(tempdata);

                    // Avatar Choice
                    GrabParserInformation(parser, "avatar-choose", out output);
                    tempdata = tempUserInfo.GetUserData("AvatarChoice");
                    tempdata.Name = "AvatarChoice";
                    tempdata.Value = output;
                    tempUserInfo.SetUserData(tempdata);

                    // Chat Style
                    GrabParserInformation(parser, "data_chatstyle", out output);
                    tempdata = tempUserInfo.GetUserData("ChatStyle");
                    tempdata.Name = "ChatStyle";
                    tempdata.Value = output;
                    tempUserInfo.SetUserData(tempdata);

                    // Display name
                    GrabParserInformation(parser, "displayname", out output);
                    tempUserInfo.DisplayName = output;

                    // Update password
                    if (GrabParserInformation(parser, "pass", out output))
                    {
                        string currentPass = output;
                        GrabParserInformation(parser, "pass_new", out output);
                        string newPass = output;

                        bool emptyString = newPass.Equals("");
                        if (currentPass.Equals(tempUserInfo.password) && !emptyString)
                        {
                            tempUserInfo.password = newPass;
                        }
                    }

                    // Saved once, after all fields have been applied.
                    WebServer.SaveUsers();
                }

            }
            catch (Exception e)
            {
                Program.PrintToConsole(false, @"[WebServer] [Users] Exception: " + e.Message);
            }
        }

        public static void QuoteSettingsChanges(ref string utfString, WebServer.LoggedInUser user, string post, HttpListenerRequest req, HttpListenerResponse resp)
        {
            try
            {
                BinaryReader br = new BinaryReader(req.InputStream);
                // The multipart body is parsed from the already-read post string, with the
                // request's encoding used both ways.
                MultipartFormDataParser parser = MultipartFormDataParser.Parse(StringToStream(post, req.ContentEncoding), req.ContentEncoding);

                // Only the first uploaded file is considered.
                FilePart file = parser.Files.FirstOrDefault();

                if (file != null && file.Data.Length > 0)
                {
                    int quoteCount = 0;
                    // A file of any other content type adds nothing, so `quoteCount` stays 0 and
                    // the failure message is written.
                    if (file.ContentType.Equals(@"text/csv"))
                    {
                        StreamReader reader = new StreamReader(file.Data);

                        // First line: ID,Text(quote),Date & Time (timestamp),Category (category),Channel (combinator),Channel ID (userid)
                        string[] csvLine = reader.ReadToEnd().Split('\n');

                        // Lines are split on `\n` only, so a trailing `\r` can remain on each
                        // line. The unquoted pattern below stops before `\r`.
                        foreach (string csvEntry in csvLine)
                        {
                            string[] individualData = csvEntry.Split(new char[] { ',' }, 2);
                            // Each line is split at its first comma into the ID and the rest. The
                            // text column is then matched either as a double-quoted field with
                            // `""` as an escaped quote, or as plain text up to the next comma. For
                            // example, the rest `"Hi, ""you""",x` yields `Hi, ""you""`.
                            if (individualData.Length > 1)
                            {
                                // The text column, in double quotes when it holds a comma or a quote
                                string quoteString = Regex.Match(individualData[1], "^\"(?<text>(?:[^\"]|\"\")*)\"|^(?<text>[^,\r]*)").Groups["text"].Value;

                                // Make sure it's not an empty or invalid string
                                // \"\" = " (double quote)
                                if (!individualData[0].Equals("") && !individualData[0].Equals("ID"))
                                {
                                    // Turns the CSV escape `""` into one `"`, so the example above
                                    // becomes `Hi, "you"`. Rows with an empty ID and the `ID`
                                    // header row never reach here.
                                    Common.ReplaceString(ref quoteString, "\"\"", "\"");
                                    // Blank or single-space quotes are skipped and not counted.
                                    if (!quoteString.Equals(" ") && !quoteString.Equals(""))
                                    {
                                        Quote.AddNewQuote(quoteString, true, "", false);
                                        quoteCount++;
                                    }
                                }
                            }
                        }
                    }

                    string temp_output;
                    // The import result is both written to the audit log and shown on the page.
                    if (quoteCount > 0)
                    {
                        temp_output = string.Format(@"Imported quotes from ""{0}""<br />Quotes Added: {1}", file.FileName, quoteCount);
                    }
                    else
                    {
                        temp_output = @"Failed to import quotes from """ + file.FileName + @"""<br />Did not contain any quotes.";
                    }

                    AuditLog.Write(user.username, "Quotes", temp_output);
                    Common.ReplaceString(ref utfString, "%qoute_import%", "<p>" + temp_output + "</p>");
                }
                else
                {
                    Common.ReplaceString(ref utfString, "%qoute_import%", "");
                }

                string strValue;
                // The quote syntax is saved from the `quote` field on every settings post, whether
                // or not a file was uploaded.
                GrabParserInformation(parser, "quote", out strValue);
                WebServer.FixOutputStrings(ref strValue); 
                Config.Write("Syntax", strValue, "Quotes");
                ConsoleCommandsHooks.SaveConfigFile();
            }
            catch (Exception err)
            {
                Program.PrintToConsole(false, @"[WebServer] [Quotes Settings] Exception: " + err.Message);
            }
        }

        public static void PostQuoteInfo(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            // Acts only on posts to the quotes pages.
            if (!path.Contains("quotes.shtml"))
            {
                return;
            }

            string[] postItems = post.Split('&');
            string strValue;
            // A post carrying `navid` is a pagination click, so nothing is saved.
            if (WebServer.GrabPostInformation(postItems, "navid", out strValue)) { return; }

            try
            {
                // Both `item` and `quote` must be present. `item` -1 adds a new quote, and any
                // other value is the index of the quote to modify.
                if (WebServer.GrabPostInformation(postItems, "item", out strValue))
                {
                    int itemIndex = int.Parse(strValue);

                    if (WebServer.GrabPostInformation(postItems, "quote", out strValue))
                    {
                        string msg = strValue;
                        WebServer.FixOutputStrings(ref msg);

                        // Add new quote
                        if (itemIndex == -1)
                        {
                            Quote.AddNewQuote(msg, true, user.username, true);
                        }
                        else
                        {
                            Quote.ModifyQuote(itemIndex, msg, user.username);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.PrintToConsole(false, @"[WebServer] [Quotes] Exception: " + e.Message);
            }
        }

        public static void PostCommandsInfo(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            // Acts only on posts to the commands pages.
            if (!path.Contains("commands.shtml"))
            {
                return;
            }

            try
            {
                string[] postItems = post.Split('&');
                string strValue;
                // Only `item` is required. Missing command, help or response fields are passed on
                // as empty strings.
                if (WebServer.GrabPostInformation(postItems, "item", out strValue))
                {
                    int itemIndex = int.Parse(strValue);

                    WebServer.GetPostInformation(postItems, "command", out strValue);
                    string command = strValue;
                    WebServer.FixOutputStrings(ref command);

                    WebServer.GetPostInformation(postItems, "helpmsg", out strValue);
                    string help = strValue;
                    WebServer.FixOutputStrings(ref help);

                    WebServer.GetPostInformation(postItems, "response", out strValue);
                    string msg = strValue;
                    WebServer.FixOutputStrings(ref msg);

                    // Add new command
                    if (itemIndex == -1)
                    {
                        CustomCmds.AddNew(command, msg, help, user.username);
                    }
                    else
                    {
                        CustomCmds.Modify(itemIndex, command, msg, help, user.username);
                    }
                }
            }
            catch (Exception e)
            {
                Program.PrintToConsole(false, @"[WebServer] [Commands Add/Edit] Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Builds both the quote list and the quote edit page from one list taken at the start. It
        /// also handles deletion, and it runs the CSV import when the settings page is posted.
        /// </summary>
        public static void ReadQuotes(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if (!validCookie) { return; }

            List<string> quotesList = Quote.GetQuotes();

            int navStart = 0;
            int navSelect = 0; // Pagination navigation

            string[] postItems = post.Split('&');
            WebServer.GetPostInformation(postItems, "id", out string strValue);
            if (!strValue.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(strValue);
                }
                catch { }

                // Only positive values move the first shown index or the selected page. Anything
                // else keeps 0.
                if (temp > 0)
                {
                    navStart = temp;
                }
            }

            // Check for navigation ID, update pagination
            WebServer.GetPostInformation(postItems, "navid", out strValue);
            if (!strValue.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(strValue);
                }
                catch { }

                if (temp > 0)
                {
                    navSelect = temp;
                }
            }

            // Read current page of quotes
            string customArray = "";
            int listCount = quotesList.Count;
            try
            {
                // At most ten rows from `navStart`, stopping at the end of the list.
                for (int i = navStart; i < navStart + 10; i++)
                {
                    if (i >= listCount) { break; }

                    string quote_text = quotesList[i];
                    string actionString = @"<form method=""post"" action=""quote_edit.shtml"">" +
                                        string.Format(@"<input type=""text"" name=""item"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", i) +
                                        @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Edit"" class=""primary"" /> " +
                                        @"<input type=""submit"" name=""type"" class=""button primary icon solid fa-pen small"" value=""Delete"" /></form>";

                    customArray += @"<tr><td style=""width: 70%"">" + quote_text + @"</td>" +
                        @"<td>" + actionString + @"</td></tr>";
                } // End of for loop
                // Any exception while building rows blanks the whole table.
                Common.ReplaceString(ref utfString, "%quotes%", customArray);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%quotes%", "");
            }

            // List pagination
            Common.DisplayList(ref utfString, "quotes.shtml", "%quotes_pagenav%", navSelect, listCount);

            try
            {
                string HTMLStr = @"<form method=""post"" action=""quote_edit.shtml"">" + @"<input type=""text"" name=""item"" value=""-1"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >" + @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Create Quote"" class=""primary"" /></form>";
                Common.ReplaceString(ref utfString, "%quotes_buttons%", HTMLStr);
            }
            catch { }

            // Quote count
            try
            {
                string amountStr = string.Format(@"{0}", quotesList.Count);
                Common.ReplaceString(ref utfString, "%quotes_amount%", amountStr);
            }
            catch { }

            // Stays -1 unless the request is a POST to the edit page with a numeric `item`.
            int quote_id = -1;
            if (req.HttpMethod == "POST")
            {
                if (req.Url.AbsolutePath.ToLower().Contains("quote_edit.shtml"))
                {
                    WebServer.GetPostInformation(postItems, "item", out strValue);
                    try
                    {
                        quote_id = int.Parse(strValue);
                    }
                    catch
                    {
                        quote_id = -1;
                    }

                    // Check if we need to do a specific function (Verify current login)
                    try
                    {
                        WebServer.GetPostInformation(postItems, "type", out strValue);
                        
                        // Deletion
                        if (strValue.Equals("Delete"))
                        {
                            // The audit entry is written before `Quote.Remove` so it records the
                            // text being deleted. With -1 the lookup throws, and the catch skips
                            // the delete.
                            AuditLog.Write(user.username, "Quotes", "Deleted quote \"" + quotesList[quote_id] + "\"");
                            Quote.Remove(quote_id);
                            resp.AddHeader("refresh", "0.1; URL=quotes.shtml");
                        }
                    }
                    catch
                    { }
                }
            }

            try
            {
                string string_quote_id = string.Format(@"Modifying the quote ID: {0}", quote_id);
                // -1 shows the create heading. Any other number is shown as the ID being modified.
                if(quote_id == -1)
                {
                    string_quote_id = @"Create new Quote";
                }

                Common.ReplaceString(ref utfString, "%quote_edit_id%", string_quote_id);
            } catch { }

            try
            {
                // With -1 or an out-of-range index the lookup throws, and the catch leaves the
                // edit box empty.
                Common.ReplaceString(ref utfString, "%quote_edit_txt%", quotesList[quote_id]);
            } catch
            {
                Common.ReplaceString(ref utfString, "%quote_edit_txt%", "");
            }

            try
            {
                string HTMLStr = string.Format(@"<input type=""text"" name=""item"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", quote_id);
                Common.ReplaceString(ref utfString, "%quote_edit_id_form%", HTMLStr);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%quote_edit_id_form%", "");
            }

            // On the settings page, a POST runs the import and syntax save. A plain view only
            // clears the import message placeholder.
            if (req.Url.AbsolutePath.ToLower().Contains("quotes_settings.shtml")) // Quote Settings
            {
                if (req.HttpMethod == "POST")
                {
                    QuoteSettingsChanges(ref utfString, user, post, req, resp);
                }
                else
                {
                    Common.ReplaceString(ref utfString, "%qoute_import%", "");
                }
            }
            // Fills the current quote syntax setting into the page on every request, using the
            // format string given here in the call to `Config.Read`.
            Common.ReplaceString(ref utfString, "%quote_string%", Config.Read(@"%quote% [%stream_game%] [%date%]", "Syntax", "Quotes"));
        }

        /// <summary>
        /// Renders the custom command list and its edit page, and handles deletion of both commands
        /// and chat responses. `editIndex` is -1 unless an edit page was posted with a numeric
        /// `item`.
        /// </summary>
        public static void ReadCommandList(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if (!validCookie) { return; }

            List<CustomCmds.CustomVariable> commandList = CustomCmds.List;
            List<ResponseCommands.CustomResponses> responseList = ResponseCommands.List;

            int editIndex = -1; // Current editted value
            int navStart = 0; // Current command navigation
            int navSelect = 0; // Pagination navigation

            string[] postItems = post.Split('&');
            WebServer.GetPostInformation(postItems, "id", out string strValue);
            if (!strValue.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(strValue);
                }
                catch { }

                // Only positive values change the first shown index or the selected page.
                if (temp > 0)
                {
                    navStart = temp;
                }
            }

            // Check for navigation ID, update pagination
            WebServer.GetPostInformation(postItems, "navid", out strValue);
            if (!strValue.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(strValue);
                }
                catch { }

                if (temp > 0)
                {
                    navSelect = temp;
                }
            }

            // Read current page of commands
            string customArray = "";
            int listCount = commandList.Count;
            try
            {
                // At most ten commands per page. Each row shows the command with a `!` prefix and
                // its help text.
                for (int i = navStart; i < navStart + 10; i++)
                {
                    if (i >= listCount) { break; }

                    CustomCmds.CustomVariable customCommand = commandList[i];

                    string actionString = @"<form method=""post"" action=""commands_edit.shtml"" style=""margin:unset;"">" +
                                        string.Format(@"<input type=""text"" name=""item"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", i) +
                                        @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Edit"" /> " +
                                        @"<input type=""submit"" name=""type"" class=""button primary icon solid fa-pen small"" value=""Delete"" /></form>";

                    customArray += @"<tr><td style=""width: 70%"">!" + customCommand.command + @"</br>" +
                        @"<blockquote style=""font-size: small;"">" + customCommand.help + @"</blockquote></td>" +
                        @"<td>" + actionString + @"</td></tr>";
                } // End of for loop
                Common.ReplaceString(ref utfString, "%commands%", customArray);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%commands%", "");
            }

            // List pagination
            Common.DisplayList(ref utfString, "commands.shtml", "%commands_pagenav%", navSelect, listCount);

            if (req.HttpMethod == "POST") // Specific actions
            {
                // Commands and responses are separate lists, told apart by the page the form was
                // posted to. Each has its own audit category and delete call.
                if (req.Url.AbsolutePath.ToLower().Contains("commands_edit.shtml")) // Command Settings
                {
                    WebServer.GetPostInformation(postItems, "item", out strValue);
                    try
                    {
                        editIndex = int.Parse(strValue);
                    } 
                    catch
                    {
                        editIndex = -1;
                    }

                    // Check if we need to do a specific function (Verify current login)
                    try
                    {
                        WebServer.GetPostInformation(postItems, "type", out strValue);

                        // Deletion
                        if (strValue.Equals("Delete"))
                        {
                            // The audit entry names the command before `CustomCmds.Remove` deletes
                            // it. An invalid index throws before the removal.
                            AuditLog.Write(user.username, "Chat Commands", "Deleted Chat Command \"" + commandList[editIndex].command + "\"");
                            CustomCmds.Remove(editIndex);

                            resp.AddHeader("refresh", "0.1; URL=commands.shtml");
                        }
                    }
                    catch
                    { }
                } // End of command settings
                else if (req.Url.AbsolutePath.ToLower().Contains("commands_resp_edit.shtml")) // Response Settings
                {
                    WebServer.GetPostInformation(postItems, "item", out strValue);
                    try
                    {
                        editIndex = int.Parse(strValue);
                    }
                    catch
                    {
                        editIndex = -1;
                    }

                    // Check if we need to do a specific function (Verify current login)
                    try
                    {
                        WebServer.GetPostInformation(postItems, "type", out strValue);

                        // Deletion
                        if (strValue.Equals("Delete"))
                        {
                            AuditLog.Write(user.username, "Chat Response", "Deleted Chat Response \"" + responseList[editIndex].command + "\"");
                            ResponseCommands.Remove(editIndex);

                            // Returns to the commands page at its `chat_resp` anchor.
                            resp.AddHeader("refresh", "0.1; URL=commands.shtml#chat_resp");
                        }
                    }
                    catch
                    { }
                } // End of response settings
            }

            try
            {
                string HTMLStr = @"<form method=""post"" action=""commands_edit.shtml"">" + @"<input type=""text"" name=""item"" value=""-1"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >" + @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Create Command"" /></form>";
                Common.ReplaceString(ref utfString, "%commands_buttons%", HTMLStr);
            }
            catch { }

            try
            {
                // With `editIndex` -1 the lookup throws, and the catch shows the create heading.
                // The field fills below fall back to empty text the same way.
                string id_text = @"Modifying the Command ID " + commandList[editIndex].command;
                Common.ReplaceString(ref utfString, "%command_edit_id%", id_text);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%command_edit_id%", @"Create new Command");
            }

            try
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_command%", commandList[editIndex].command);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_command%", "");
            }

            try
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_help%", commandList[editIndex].help);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_help%", "");
            }

            try
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_response%", commandList[editIndex].response);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_response%", "");
            }

            try
            {
                // The hidden field carries the edited index back to `PostCommandsInfo`, where -1
                // adds a new command.
                string HTMLStr = string.Format(@"<input type=""text"" name=""item"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", editIndex);
                Common.ReplaceString(ref utfString, "%command_edit_id_form%", HTMLStr);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%command_edit_id_form%", "");
            }
        }

        /// <summary>
        /// Builds the sign-in form for visitors. A signed-in visitor sees only "Signing in..." in
        /// its place.
        /// </summary>
        public static void ReadInformation_Public(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            string retLine = "";
            WebServer.GetPostInformation(urlfragments, "ret", out retLine);
            // Passes a `ret` value from the URL fragments on as a `redirect` query on the login
            // form's action.
            if (!retLine.Equals(""))
            {
                retLine = "?redirect=" + retLine;
            }

            string HTMLStr = @"<form method=""post"" action=""cp" + retLine + @"""><div class=""row gtr-uniform""><div class=""col-6 col-12-xsmall""><input type=""text"" name=""username"" placeholder=""Username"" /></div><div class=""col-6 col-12-xsmall""><input type=""password"" name=""password"" placeholder=""Password"" /></div><div class=""col-12""><ul class=""actions""><li><input type=""submit"" value=""Login"" class=""primary"" /></li><li><input type=""reset"" value=""Reset"" /></li></ul></div></div></form>";
            Common.ReplaceString(ref utfString, "%user_control_panel%", validCookie ? @"<h2>Signing in...</h2>" : HTMLStr);
        }

        /// <summary>
        /// Fills the dashboard and profile placeholders for a signed-in user. These are the stream
        /// status, display name, Discord data and the avatar picker whose values `PostUserInfo`
        /// later stores.
        /// </summary>
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if(!validCookie)
            {
                return;
            }

            Common.ReplaceString(ref utfString, "%stream_user%", Program.GetTwitchChannel());

            string HTMLString = TwitchBot.IsStreaming ? @"<span style=""color:#00af0d"">Online</span>" : @"<span style=""color:#af0000"">Offline</span>";
            Common.ReplaceString(ref utfString, "%stream_status%", HTMLString);
            // When `Program.Bot` is null, a null value is passed as the replacement text.
            Common.ReplaceString(ref utfString, "%stream_title%", Program.Bot?.TitleText);
            Common.ReplaceString(ref utfString, "%stream_game%", Program.Bot?.CategoryText);

            try
            {
                if (user != null)
                {
                    // The hidden `item` field holds the username. `PostUserInfo` changes nothing
                    // unless this field is present.
                    string HTMLStr = @"<input type=""text"" name=""item"" value=""" + user.username + @""" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >";
                    Common.ReplaceString(ref utfString, "%user_id_form%", HTMLStr);
                    Common.ReplaceString(ref utfString, "%user_displayname%", user.DisplayName);

                    // User discord ID + picture
                    string discordID = user.GetUserData("DiscordID").Value;
                    Common.ReplaceString(ref utfString, "%user_data_discord%", discordID);

                    string chatStyle = user.GetUserData("ChatStyle").Value;
                    Common.ReplaceString(ref utfString, "%user_data_chatstyle%", chatStyle);

                    // Without a Discord bot, or when no Discord avatar is found, the path stays
                    // empty and the default Discord image is shown.
                    string discordpath = "";
                    if(Program.discordbot != null)
                    {
                        discordpath = Program.discordbot.GetUserIDAvatar(discordID);
                    }

                    if (discordpath.Equals(""))
                    {
                        Common.ReplaceString(ref utfString, "%discord_avatar%", "../images/avatars/discord_default.png");
                    }
                    else
                    {
                        Common.ReplaceString(ref utfString, "%discord_avatar%", discordpath);
                    }

                    bool discordEnabled = user.GetUserData("DiscordIDEnabled").Value.Equals("on");
                    Common.ReplaceString(ref utfString, "%user_data_discord_enabled%", discordEnabled ? "checked" : "");

                    string checkString = @"images/avatars/" + user.username.ToLower() + @".png";
                    // Uses a per-user picture named after the lowercased username if one exists
                    // under the web root. Otherwise the default avatar is used.
                    if (!System.IO.File.Exists(FileSystem.GetBaseRoot() + "Web/" + checkString))
                    {
                        checkString = @"images/avatars/default.png";
                    }
                    Common.ReplaceString(ref utfString, "%avatar%", checkString);

                    // Avatar choices
                    string avatars = "";
                    // Stays 0, the first built-in avatar, when the stored choice is missing or not
                    // a number.
                    int currentAvatarChoice = 0;
                    try
                    {
                        currentAvatarChoice = int.Parse(user.GetUserData("AvatarChoice").Value);
                    }
                    catch { }

                    // The Discord radio is disabled only when a built-in avatar is chosen and no
                    // Discord avatar exists. Otherwise it is checked only for choice -1. For
                    // example, choice 1 with no Discord picture gives "disabled", and choice -1
                    // gives "checked".
                    if (currentAvatarChoice > -1 && discordpath.Equals(""))
                    {
                        Common.ReplaceString(ref utfString, "%avatar_choices_discord%", @"disabled");
                    }
                    else
                    {
                        Common.ReplaceString(ref utfString, "%avatar_choices_discord%", currentAvatarChoice == -1 ? @"checked" : "");
                    }

                    // Each radio's value is its array index, so the checked one is the one
                    // matching the stored choice.
                    for(int i = 0; i < avatarsofchoice.Length; i++)
                    {
                        string shouldCheck = i == currentAvatarChoice ? "checked" : "";

                        avatars += string.Format(@"<input type=""radio"" id=""avatar-choice-{0}"" name=""avatar-choose"" {1} value=""{2}"">", i, shouldCheck, i) +
                                    string.Format(@"<label for=""avatar-choice-{0}""><img src=""../images/avatars/{1}"" class=""icon small"" /></label>", i, avatarsofchoice[i]);
                    }

                    Common.ReplaceString(ref utfString, "%avatar_choices%", avatars);
                }
                else
                {
                    // When `user` is null the display name reads "Invalid Cookie" and the other
                    // user placeholders are left as they are.
                    Common.ReplaceString(ref utfString, "%user_displayname%", "Invalid Cookie");
                }
            }
            catch
            { }
        }
    }
}
