/*
 * Renders the chat timer pages of the web control panel and applies the edits posted from them,
 * filling `%...%` placeholders in the page template held in `utfString`. `ReadInformation` is the
 * entry point and returns at once without a valid cookie. It hands requests for the edit page to
 * `PostEdit`. For other pages it builds one ten-row page of `ChatTimer.TimerList` and the
 * pagination, and on POST it saves a timer. `PostEdit` reads the posted `item` index, removes that
 * timer when `type` is `Delete`, and fills the edit form. The hidden `timerid` field it writes is
 * the value that the save branch in `ReadInformation` reads to choose between adding and
 * modifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using AllaVia.Utils;
using AllaVia.Services.Chat;

namespace AllaVia.Services.WebService
{
    class ChatTimers
    {
        /// <summary>
        /// The posted `item` index drives every field on the edit page. An index of -1, a missing
        /// index or an index outside the list makes each list lookup throw. Each lookup has its own
        /// catch, which writes an empty value, so the form comes out blank for creating a new
        /// timer.
        /// </summary>
        public static void PostEdit(ref string utfString, WebServer.LoggedInUser user, string post, HttpListenerRequest req, HttpListenerResponse resp, bool bIsPost)
        {
            string[] postItems = post.Split('&');
            string output;

            WebServer.GetPostInformation(postItems, "item", out output);
            // Stays -1 when `item` is missing or not a number, and -1 selects the "Create new"
            // heading below.
            int timerIndex = -1;
            try
            {
                timerIndex = int.Parse(output);
            }
            catch { }

            List<ChatTimerType> timerList = ChatTimer.TimerList;

            try
            {
                WebServer.GetPostInformation(postItems, "type", out output);
                // The Delete button sends both `item` and `type=Delete`, while the Edit button
                // sends only `item`, so only Delete reaches this branch.
                if (output.Equals("Delete"))
                {
                    // The audit text is read before `ChatTimer.Remove` so the log records the text
                    // of the timer being deleted.
                    AuditLog.Write(user.username, "Chat Timers", "Deleted chat timer \"" + timerList[timerIndex].text + "\"");
                    ChatTimer.Remove(timerIndex);

                    // Sends the browser back to the list page after 0.1 seconds so it shows the
                    // list without the deleted timer.
                    resp.AddHeader("refresh", "0.1; URL=chattimers.shtml");
                }
            }
            catch { }

            try
            {
                // With index -1 the lookup throws, and the catch leaves the message box empty.
                Common.ReplaceString(ref utfString, "%timers_edit_id_msg%", timerList[timerIndex].text);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%timers_edit_id_msg%", "");
            }

            try
            {
                Common.ReplaceString(ref utfString, "%timers_edit_id_delay%", timerList[timerIndex].delay.ToString());
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%timers_edit_id_delay%", "");
            }

            try
            {
                // A hidden input carries the index into the save. The save branch reads -1 as "add
                // new" and any other number as "modify that entry".
                string HTMLStr = string.Format(@"<input type=""text"" name=""timerid"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", timerIndex);
                Common.ReplaceString(ref utfString, "%timers_edit_id_form%", HTMLStr);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%timers_edit_id_form%", "");
            }

            // Any index of 0 or above shows the modify heading, even when that index has no timer.
            Common.ReplaceString(ref utfString, "%timers_edit_id%", timerIndex > -1 ? "Modifying the Chat Timer" : "Create new Chat Timer");
        }

        /// <summary>
        /// Without a valid cookie the template is left untouched, placeholders included.
        /// </summary>
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if (!validCookie) { return; }

            if (req.Url.AbsolutePath.ToLower().Contains("chattimers_edit.shtml"))
            {
                // The edit page is built entirely by `PostEdit`. Returning here skips the list
                // rendering and the save branch for that page.
                PostEdit(ref utfString, user, post, req, resp, req.HttpMethod == "POST");
                return;
            }

            try
            {
                // This button posts `item=-1` to the edit page, which `PostEdit` treats as
                // creating a new timer.
                string HTMLStr = @"<form method=""post"" action=""chattimers_edit.shtml""><input type=""text"" name=""item"" value=""-1"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >" + @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Create Message Timer"" /></form>";
                Common.ReplaceString(ref utfString, "%timers_buttons%", HTMLStr);
            }
            catch { }

            List<ChatTimerType> timerList = ChatTimer.TimerList;

            // `navStart` is the first list index shown. `navSelect` is the page number passed to
            // `Common.DisplayList`.
            int navStart = 0;
            int navSelect = 0; // Pagination navigation

            string[] postItems = post.Split('&');
            string strValue;

            WebServer.GetPostInformation(postItems, "id", out strValue);
            if (!strValue.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(strValue);
                } catch { }

                // Only positive numbers are taken. Zero, negatives and unparsable text leave the
                // first page at index 0.
                if(temp > 0)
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

                // Same rule as for `id`: only a positive `navid` changes the selected page.
                if (temp > 0)
                {
                    navSelect = temp;
                }
            }

            // Read current page of timers
            string tableRows = "";
            int listCount = timerList.Count;
            try
            {
                // Shows at most ten rows from `navStart`. For example, with `navStart` 20 and 25
                // timers, the rows are indices 20 to 24 and the loop breaks at 25.
                for (int i = navStart; i < navStart + 10; i++)
                {
                    if (i >= listCount) { break; }

                    ChatTimerType data = timerList[i];

                    string delayString = "";
                    // Delays under 60 are written in seconds. Larger delays use the minutes and
                    // hours returned by `Common.IntToTimeString`.
                    if (data.delay < 60)
                    {
                        delayString = string.Format("{0} seconds", data.delay);
                    }
                    else
                    {
                        Common.IntToTimeString(data.delay, out int outMinutes, out int outHours);

                        string workingMins = @"minute";
                        // A unit becomes plural only for values above 1, so 1 reads "1 minute".
                        if (outMinutes > 1)
                        {
                            workingMins = @"minutes";
                        }

                        string workingHours = @"hour";
                        if (outHours > 1)
                        {
                            workingHours = @"hours";
                        }

                        // The hour part ends in ", " and the minute part is appended after it. One
                        // hour and thirty minutes reads "1 hour, 30 minutes".
                        if (outHours > 0)
                        {
                            delayString = string.Format("{0} {1}, ", outHours, workingHours);
                        }

                        if (outMinutes > 0)
                        {
                            delayString += string.Format("{0} {1}", outMinutes, workingMins);
                        }
                    }

                    // Each row's form posts its list index `i` as `item` to the edit page.
                    string editString = @"<form method=""post"" action=""chattimers_edit.shtml"" style=""margin:unset;"">" +
                                        string.Format(@"<input type=""text"" name=""item"" value=""{0}"" style=""block-size: 0;visibility: hidden;position: absolute;z-index: -5;"" >", i) +
                                        @"<input type=""submit"" class=""button primary icon solid fa-pen small"" value=""Edit"" /> " +
                                        @"<input type=""submit"" name=""type"" class=""button primary icon solid fa-pen small"" value=""Delete"" /></form>";

                    tableRows += @"<tr><td style=""width: 70%"">Delay: <b>" + delayString + @"</b></br>" +
                        @"<blockquote style=""font-size: small;"">" + data.text + @"</blockquote></td>" +
                        @"<td>" + editString + @"</td></tr>";
                } // End of for loop
                // The whole table is built before a single replacement. An exception in any row
                // blanks the table.
                Common.ReplaceString(ref utfString, "%timers%", tableRows);
            }
            catch
            {
                Common.ReplaceString(ref utfString, "%timers%", "");
            }

            // List pagination
            Common.DisplayList(ref utfString, "chattimers.shtml", "%timers_pagenav%", navSelect, listCount);

            // This save branch runs only when the post holds `timerid`, which the edit page's
            // hidden field supplies.
            if (req.HttpMethod == "POST") // Specific actions
            {
                try
                {
                    if (WebServer.GrabPostInformation(postItems, "timerid", out strValue))
                    {
                        int timerID = int.Parse(strValue);

                        WebServer.GetPostInformation(postItems, "msg", out strValue);
                        // An empty message becomes "Example Message", and an empty delay becomes
                        // 100.
                        if (strValue.Equals("")) { strValue = "Example Message"; }
                        WebServer.FixOutputStrings(ref strValue);
                        string message = strValue;

                        WebServer.GetPostInformation(postItems, "delay", out strValue);
                        if (strValue.Equals("")) { strValue = "100"; }
                        int delayValue = int.Parse(strValue);
                        // Delays below 30 are raised to 30. A posted delay of 10 is stored as 30.
                        if (delayValue < 30) { delayValue = 30; }

                        // -1 comes from the create path. Any other value is passed to
                        // `ChatTimer.Modify` as the list index.
                        if (timerID == -1)
                        {
                            ChatTimer.AddNew(message, delayValue, user.username);
                        }
                        else
                        {
                            ChatTimer.Modify(timerID, message, delayValue, user.username);
                        }

                        resp.AddHeader("refresh", "0.1; URL=chattimers.shtml");
                    }
                }
                catch (Exception e)
                {
                    // A parse failure, such as a non-numeric delay, is logged here. No refresh
                    // header is added, so the page is not redirected.
                    Program.PrintToConsole(false, @"[WebServer] [Timers Add/Edit] Exception: " + e.Message);
                }
            }
        }
    }
}
