/*
 * Serves the point-system pages of the web panel. It fills placeholders such as %ps_user_list% in
 * page text with leaderboards, paged user and raid-boss tables, current settings and edit forms,
 * and it applies form posts that change settings, a user's points or a raid boss. ReadInformation
 * is the entry point for rendering: it first handles a pending user delete, then builds its lists
 * from the point list sorted in place by descending points, so the row indexes the user table
 * posts back match its own qlist[id] lookups. CallPostFunction is the entry point for saving and
 * picks its branch from the request path. The diffarrays table turns raw difficulty numbers into
 * names for display and fills the difficulty drop-down.
 */
using System;
using System.Net;
using AllaVia.Utils;
using AllaVia.Services.Chat;
using AllaVia.Services.Chat.Commands.PointSystem;
using static AllaVia.Utils.Common;
using IntIndex = AllaVia.Utils.Common.IntIndex;

namespace AllaVia.Services.WebService
{
    class PointSystem : PageModule
    {
        /// <summary>
        /// Difficulty bands in ascending order. Each index is the highest raw difficulty that still
        /// gets that name, so a level takes the first entry whose index is at least as large.
        /// GetDifficultyName and the drop-down in ReadBossEdit both walk this table from the start,
        /// so the entries must stay sorted by index.
        /// </summary>
        static IntIndex[] diffarrays = new IntIndex[]
        {
            new IntIndex(0, "Baby Mode"),
            new IntIndex(1, "Easy"),
            new IntIndex(3, "Easy+"),
            new IntIndex(5, "Normal"),
            new IntIndex(7, "Normal+"),
            new IntIndex(10, "Hard"),
            new IntIndex(12, "Hard+"),
            new IntIndex(14, "Extreme"),
            new IntIndex(17, "Extreme+"),
            new IntIndex(18, "Extreme++"),
        };

        /// <summary>
        /// Maps a raw difficulty to a band name by taking the first entry with index &gt;= level.
        /// Example: level 4 fails 0, 1 and 3 and stops at 5, giving "Normal"; level 7 gives
        /// "Normal+"; any negative level gives "Baby Mode".
        /// </summary>
        static string GetDifficultyName(int level)
        {
            for (int i = 0; i < diffarrays.Length; i++)
            {
                var entry = diffarrays[i];
                if (level <= entry.index)
                {
                    return entry.value;
                }
            }

            // Levels above the last bound (over 18) fall back to the highest band instead of
            // failing.
            return diffarrays[diffarrays.Length - 1].value;
        }

        /// <summary>
        /// Tells ApplyConfig how to convert a posted form value before writing it.
        /// </summary>
        enum ApplyConfigType
        {
            String,
            Int,
            Bool
        }

        /// <summary>
        /// Writes one posted value into the configuration under the given key and section,
        /// converting it by type. Any exception is swallowed, so a bad value leaves that key
        /// unchanged while the remaining settings in CallPostFunction are still written.
        /// </summary>
        static void ApplyConfig(string result, string config_value, string config_section, ApplyConfigType type)
        {
            try
            {
                switch (type)
                {
                    case ApplyConfigType.String:
                        Config.Write(config_value, result, config_section);
                        break;
                    case ApplyConfigType.Int:
                        // An empty number field is stored as 0. A non-numeric value such as "12a"
                        // makes int.Parse throw, so nothing is written for that key.
                        if (result.Equals(""))
                        {
                            result = "0";
                        }
                        Config.Write(config_value, int.Parse(result).ToString(), config_section);
                        break;
                    case ApplyConfigType.Bool:
                        // Only the exact checkbox value "on" means true. Every other value,
                        // including an empty one, is stored as false.
                        if (result.Equals("on"))
                        {
                            result = "true";
                        }
                        else
                        {
                            result = "false";
                        }
                        // bool.Parse turns the fixed "true" or "false" into "True" or "False"
                        // before it is written.
                        Config.Write(config_value, bool.Parse(result).ToString(), config_section);
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies a form post, choosing the handler by a case-insensitive substring of the path.
        /// The settings check does not catch the _users or _boss pages, because those have an
        /// underscore where "pointsystem.shtml" has a dot. Each branch catches its own exceptions
        /// and only prints them to the console.
        /// </summary>
        public static void CallPostFunction(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            if (path.ToLower().Contains("pointsystem.shtml"))
            {
                try
                {
                    // The body is split into name=value pairs on '&' for the WebServer lookups
                    // that follow.
                    string[] post_array = post.Split('&');

                    WebServer.GetPostInformation(post_array, "enable_ps", out string result);
                    ApplyConfig(result, "Enable", "PointSystem", ApplyConfigType.Bool);

                    WebServer.GetPostInformation(post_array, "enable_boss", out result);
                    ApplyConfig(result, "EnableBosses", "PointSystem", ApplyConfigType.Bool);

                    WebServer.GetPostInformation(post_array, "enable_timepoints", out result);
                    ApplyConfig(result, "EnableTimePoints", "PointSystem", ApplyConfigType.Bool);

                    WebServer.GetPostInformation(post_array, "timepoints", out result);
                    ApplyConfig(result, "TimePoints", "PointSystem", ApplyConfigType.Int);

                    WebServer.GetPostInformation(post_array, "boss_threat_delay", out result);
                    ApplyConfig(result, "BossThreatDelay", "PointSystem", ApplyConfigType.Int);

                    WebServer.GetPostInformation(post_array, "boss_fight_delay", out result);
                    ApplyConfig(result, "BossFightDelay", "PointSystem", ApplyConfigType.Int);

                    WebServer.GetPostInformation(post_array, "boss_wait_delay", out result);
                    ApplyConfig(result, "BossWait", "PointSystem", ApplyConfigType.Int);

                    WebServer.GetPostInformation(post_array, "starterpoints", out result);
                    ApplyConfig(result, "StarterPoints", "PointSystem", ApplyConfigType.Int);

                    WebServer.GetPostInformation(post_array, "points_name", out result);
                    ApplyConfig(result, "PointsName", "PointSystem", ApplyConfigType.String);

                    WebServer.GetPostInformation(post_array, "point_name", out result);
                    ApplyConfig(result, "PointsNameSingle", "PointSystem", ApplyConfigType.String);


                    // The config is saved and the point system reloaded only after all ten keys
                    // are written, so the reload sees the full set. The save and reload still run
                    // when ApplyConfig silently skipped a key.
                    ConsoleCommandsHooks.SaveConfigFile();
                    Base.ReloadSystem();
                }
                catch (Exception e)
                {
                    Program.PrintToConsole(false, "[WebServer] [PointSystem Settings] Exception: " + e.Message);
                }
            }
            else if (path.ToLower().Contains("pointsystem_users.shtml"))
            {
                try
                {
                    string[] post_array = post.Split('&');

                    // A missing or non-numeric id or points value makes int.Parse throw, which
                    // skips the update and only prints the exception.
                    WebServer.GetPostInformation(post_array, "id", out string result);
                    int id = int.Parse(result);

                    WebServer.GetPostInformation(post_array, "points", out result);
                    int points = int.Parse(result);

                    // Negative ids change nothing; ReadInformation puts -1 in the hidden id field
                    // when no user was picked.
                    if (id > -1)
                    {
                        Points player = Base.GetPlayer(id);
                        // The audit entry is written before UpdateUser so that GetPoints can still
                        // report the old amount next to the newly posted one.
                        AuditLog.Write(user.username, "Pointsystem", $"Updated <b>{WebUtility.HtmlEncode(player.GetUser())}</b> amount of points from \"{player.GetPoints()}\" to \"{WebUtility.HtmlEncode(result)}\"");

                        Base.UpdateUser(id, points);
                    }
                }
                catch (Exception e)
                {
                    Program.PrintToConsole(false, "[WebServer] [PointSystem Edit User] Exception: " + e.Message);
                }
            }
            else if (path.ToLower().Contains("pointsystem_boss.shtml"))
            {
                try
                {
                    string[] post_array = post.Split('&');

                    // The id is the boss's list index from the edit form, or -1 when the form was
                    // opened to create a new boss.
                    WebServer.GetPostInformation(post_array, "id", out string result);
                    var id = int.Parse(result);

                    Chat.Commands.PointSystem.RaidSystem.BossType boss = Boss.GetOrAddBoss(id);

                    // Nothing is changed, logged or saved unless GrabPostInformation reports a
                    // name field in the post.
                    if (WebServer.GrabPostInformation(post_array, "name", out result))
                    {
                        WebServer.FixOutputStrings(ref result);

                        string log = "";
                        // The old name is kept for the audit line, since SetBossName below
                        // overwrites it.
                        string prev_name = boss.GetBossName();

                        // Each field is compared with the stored value before its setter runs, and
                        // any difference is appended to the log as an HTML line. Unchanged fields
                        // add nothing.
                        if (!result.Equals(boss.GetBossName()))
                        {
                            log = "<br />Name changed to \"" + result + "\"";
                        }
                        boss.SetBossName(result);

                        WebServer.GetPostInformation(post_array, "fail", out result);
                        WebServer.FixOutputStrings(ref result);

                        if (!result.Equals(boss.GetFailText()))
                        {
                            log += "<br />Failure Text \"" + boss.GetFailText() + "\" has been changed to \"" + result + "\"";
                        }
                        boss.SetFailText(result);

                        WebServer.GetPostInformation(post_array, "win", out result);
                        WebServer.FixOutputStrings(ref result);
                        if (!result.Equals(boss.GetWinText()))
                        {
                            log += "<br />Victory Text \"" + boss.GetWinText() + "\" has been changed to \"" + result + "\"";
                        }
                        boss.SetWinText(result);

                        WebServer.GetPostInformation(post_array, "points", out result);
                        // Points and difficulty are compared as text against the stored number, so
                        // "050" counts as a change from 50 even though int.Parse stores the same
                        // value.
                        if (!result.Equals(boss.GetPoints().ToString()))
                        {
                            log += "<br />Points \"" + boss.GetPoints() + "\" has been changed to \"" + result + "\"";
                        }
                        // If points or difficulty fails to parse, the name and texts set above
                        // stay on the boss object, but the audit entry and TrySaveToFile are
                        // skipped.
                        boss.SetPoints(int.Parse(result));

                        WebServer.GetPostInformation(post_array, "diff", out result);
                        if (!result.Equals(boss.GetDifficulty().ToString()))
                        {
                            // The log shows band names, not raw numbers. For example, a change
                            // from 6 to 7 reads "Normal+" to "Normal+" because both numbers fall
                            // in the same band.
                            log += "<br />Difficulty \"" + GetDifficultyName(boss.GetDifficulty()) + "\" has been changed to \"" + GetDifficultyName(int.Parse(result)) + "\"";
                        }
                        boss.SetDifficulty(int.Parse(result));

                        if (log.Equals(""))
                        {
                            log = " No changes made.";
                        }

                        // An id of -1 marks a creation; any other id is an edit of an existing
                        // index.
                        if (id > -1)
                        {
                            AuditLog.Write(user.username, "Raid Boss", "Updated <b>" + prev_name + "</b>" + log);
                        }
                        else
                        {
                            AuditLog.Write(user.username, "Raid Boss", "Created raid boss <b>" + boss.GetBossName() + "</b>");
                        }

                        // The boss list is written to file only after every field has been set.
                        Boss.TrySaveToFile();
                    }

                }
                catch (Exception e)
                {
                    Program.PrintToConsole(false, "[WebServer] [Boss Raid] Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Fills %ps_boss_list_edit% with up to ten raid-boss rows, starting at the index given by
        /// the posted id, and adds page navigation for pointsystem_boss.shtml from navid. Example:
        /// with 25 bosses and id=20 it shows rows #21 to #25. An id of 0, a negative id or a
        /// non-numeric id starts at the first boss.
        /// </summary>
        public static void DisplayBossRaidList(ref string utfString, string post)
        {
            int pos_minimum = 0;
            int pos_nav = 0;
            var list = Boss.RaidBoss.BossList;

            string[] post_array = post.Split('&');

            WebServer.GetPostInformation(post_array, "id", out string result);
            if (!result.Equals(""))
            {
                // Only positive values are used; a parse failure leaves temp at -1, so the default
                // of 0 stays.
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_minimum = temp;
                }
            }

            // navid is parsed the same way and is only passed on to DisplayList as the navigation
            // position.
            WebServer.GetPostInformation(post_array, "navid", out result);
            if (!result.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_nav = temp;
                }
            }

            int list_count = list.Count;

            try
            {
                string str = "";

                // The window is ten rows from pos_minimum, and the break stops early at the end of
                // the list.
                for (int i = pos_minimum; i < pos_minimum + 10; i++)
                {
                    if (i >= list_count)
                    {
                        break;
                    }

                    var boss = list[i];
                    // Each row's hidden id holds its list index, which ReadBossEdit uses as
                    // BossList[id]. The Delete button also posts type=Delete, which ReadBossEdit
                    // checks for.
                    string editform = "<form method=\"post\" action=\"pointsystem_boss_edit.shtml\">" +
                                        string.Format("<input type=\"text\" name=\"id\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", i) +
                                        "<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Edit\" class=\"primary\" /> " +
                                        "<input type=\"submit\" name=\"type\" class=\"button primary icon solid fa-pen small\" value=\"Delete\" /></form>";

                    // Row numbers are shown one-based (#1 for index 0). The boss name is
                    // HTML-encoded, and the difficulty is shown as a band name from the fixed
                    // table.
                    str += "<tr>" +
                        string.Format("<td>#{0}</td>", i + 1) +
                        "<td>" + WebUtility.HtmlEncode(boss.GetBossName()) + "</td>" +
                        string.Format("<td>{0}</td>", boss.GetPoints()) +
                        "<td>" + GetDifficultyName(boss.GetDifficulty()) + "</td>" + 
                        "<td>" + editform + "</td>" +
                        "</tr>";
                }

                ReplaceString(ref utfString, "%ps_boss_list_edit%", str);
            }
            catch
            {
                // Any failure while building rows leaves the table empty rather than showing a
                // half-built list.
                ReplaceString(ref utfString, "%ps_boss_list_edit%", "");
            }

            DisplayList(ref utfString, "pointsystem_boss.shtml", "%ps_boss_list_edit_pagenav%", pos_nav, list_count);
        }

        /// <summary>
        /// Uses the same paging as DisplayBossRaidList for the control-panel user table, but over
        /// the caller's list. ReadInformation has already sorted that list by descending points, so
        /// each hidden id is an index into that sorted order, which ReadInformation's later
        /// qlist[id] lookups rely on.
        /// </summary>
        static void DisplayUsers_CP(ref string utfString, System.Collections.Generic.List<Points> qlist, string post)
        {
            int pos_minimum = 0;
            int pos_nav = 0;


            string[] post_array = post.Split('&');

            WebServer.GetPostInformation(post_array, "id", out string result);
            if (!result.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_minimum = temp;
                }
            }

            WebServer.GetPostInformation(post_array, "navid", out result);
            if (!result.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_nav = temp;
                }
            }

            string str = "";
            var count = qlist.Count;

            try
            {
                for (int i = pos_minimum; i < pos_minimum + 10; i++)
                {
                    if (i >= count)
                    {
                        break;
                    }

                    var player = qlist[i];

                    // The form posts to pointsystem_users_edit.shtml, where ReadPostArgs acts on
                    // type=Delete and ReadInformation fills the edit fields from qlist[id].
                    string editform = "<form method=\"post\" action=\"pointsystem_users_edit.shtml\">" +
                                        string.Format("<input type=\"text\" name=\"id\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", i) +
                                        "<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Edit\" class=\"primary\" /> " +
                                        "<input type=\"submit\" name=\"type\" class=\"button primary icon solid fa-pen small\" value=\"Delete\" /></form>";

                    // {0:n0} prints points with group separators and no decimals, for example
                    // 1234567 as "1,234,567" under an en-US culture.
                    str += "<tr>" +
                        string.Format("<td>#{0}</td>", i + 1) +
                        "<td>" + WebUtility.HtmlEncode(player.GetUser()) + "</td>" +
                        "<td>" + string.Format("{0:n0}", player.GetPoints()) + "</td>" +
                        "<td>" + editform + "</td>" +
                        "</tr>";
                }

                ReplaceString(ref utfString, "%ps_user_list_edit%", str);
            }
            catch
            {
                ReplaceString(ref utfString, "%ps_user_list_edit%", "");
            }

            DisplayList(ref utfString, "pointsystem_users.shtml", "%ps_user_list_edit_pagenav%", pos_nav, count);
        }

        /// <summary>
        /// Renders the leaderboard table with the same ten-row paging as the control-panel table.
        /// It sorts the point list itself and shows only rank, name and points, with no edit form.
        /// Navigation links point to leaderboard.shtml.
        /// </summary>
        public static void DisplayUsers(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            int pos_minimum = 0;
            int pos_nav = 0;

            var qlist = Base.PlayerList;
            // Comparing y to x puts higher points first. List.Sort is not stable, so players with
            // equal points may change order between requests.
            qlist.Sort((x, y) => y.GetPoints().CompareTo(x.GetPoints()));

            string[] post_array = post.Split('&');

            WebServer.GetPostInformation(post_array, "id", out string result);
            if (!result.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_minimum = temp;
                }
            }

            WebServer.GetPostInformation(post_array, "navid", out result);
            if (!result.Equals(""))
            {
                int temp = -1;
                try
                {
                    temp = int.Parse(result);
                }
                catch
                {

                }

                if (temp > 0)
                {
                    pos_nav = temp;
                }
            }


            string str = "";
            var count = qlist.Count;

            try
            {
                for (int i = pos_minimum; i < pos_minimum + 10; i++)
                {
                    if (i >= count)
                    {
                        break;
                    }

                    var player = qlist[i];
                    str += "<tr>" +
                        string.Format("<td>#{0}</td>", i + 1) +
                        "<td>" + WebUtility.HtmlEncode(player.GetUser()) + "</td>" +
                        "<td>" + string.Format("{0:n0}", player.GetPoints()) + "</td>" +
                        "</tr>";
                }

                ReplaceString(ref utfString, "%ps_user_list%", str);
            }
            catch
            {
                ReplaceString(ref utfString, "%ps_user_list%", "");
            }

            DisplayList(ref utfString, "leaderboard.shtml", "%ps_user_list_pagenav%", pos_nav, count);
        }

        /// <summary>
        /// Handles a delete request on pointsystem_users_edit.shtml. When the post carries
        /// type=Delete, it removes the user at the posted id and tells the browser to reload the
        /// user list after 0.1 seconds. An id that does not parse becomes -1, and errors from the
        /// lookup or removal are swallowed.
        /// </summary>
        static void ReadPostArgs(ref string utfString, HttpListenerRequest req, HttpListenerResponse resp, string post)
        {
            int id = -1;

            string[] postarray = post.Split('&');
            if (req.Url.AbsolutePath.ToLower().Contains("pointsystem_users_edit.shtml"))
            {
                WebServer.GetPostInformation(postarray, "id", out string result);
                try
                {
                    id = int.Parse(result);
                }
                catch
                {
                    id = -1;
                }

                try
                {
                    WebServer.GetPostInformation(postarray, "type", out result);
                    if (result.Equals("Delete"))
                    {
                        Base.RemoveUser(id);
                        resp.AddHeader("refresh", "0.1; URL=pointsystem_users.shtml");
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Fills the point-system placeholders for a page request; without a valid cookie it
        /// returns at once and leaves them in the page. The order is: the pending user delete, then
        /// either the slots page on its own, or the top-five list, setting values, user table, boss
        /// table, user edit fields and boss edit fields.
        /// </summary>
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if (!validCookie)
            {
                return;
            }

            // Runs first, so a user delete is applied before the point list is read below.
            ReadPostArgs(ref utfString, req, resp, post);

            // The slots page builds its own content and skips every other placeholder.
            if (req.Url.AbsolutePath.ToLower().Contains("pointsystem_slots.shtml"))
            {
                ReadSlotsInformation(ref utfString, urlfragments, req, resp, post, user);

                return;
            }

            var qlist = Base.PlayerList;
            try
            {
                // Sorted in place by descending points; the user table and the qlist[id] lookups
                // below use this same order.
                qlist.Sort((x, y) => y.GetPoints().CompareTo(x.GetPoints()));

                string str = "";
                // Up to five; with no players the first index throws and the catch shows "No users found."
                for (int i = 0; i < System.Math.Min(5, System.Math.Max(1, qlist.Count)); i++)
                {
                    var player = qlist[i];
                    str += "<li>" + WebUtility.HtmlEncode(player.GetUser()) + " [" + string.Format("{0:n0}", player.GetPoints()) + "]</li>";
                }

                ReplaceString(ref utfString, "%ps_leaderboard_top5_list%", str);
            }
            catch
            {
                ReplaceString(ref utfString, "%ps_leaderboard_top5_list%", "<li>No users found.</li>");
            }


            // Enabled settings render as the "checked" attribute on their checkbox; the number and
            // name fields get the configured values as text.
            ReplaceString(ref utfString, "%ps_enable%", (Config.Read(true, "Enable", "PointSystem")) ? "checked" : "");
            ReplaceString(ref utfString, "%ps_enable_boss%", (Config.Read(false, "EnableBosses", "PointSystem")) ? "checked" : "");
            ReplaceString(ref utfString, "%ps_enable_timepoints%", (Config.Read(false, "EnableTimePoints", "PointSystem")) ? "checked" : "");

            ReplaceString(ref utfString, "%ps_timepoints%", Config.Read(150, "TimePoints", "PointSystem").ToString());
            ReplaceString(ref utfString, "%ps_boss_threat_delay%", Config.Read(600000, "BossThreatDelay", "PointSystem").ToString());
            ReplaceString(ref utfString, "%ps_boss_fight_delay%", Config.Read(60000, "BossFightDelay", "PointSystem").ToString());
            ReplaceString(ref utfString, "%ps_boss_wait_delay%", Config.Read(600, "BossWait", "PointSystem").ToString());
            ReplaceString(ref utfString, "%ps_starterpoints%", Config.Read(100, "StarterPoints", "PointSystem").ToString());

            ReplaceString(ref utfString, "%ps_pointsname%", Config.Read("Points", "PointsName", "PointSystem").ToString());
            ReplaceString(ref utfString, "%ps_pointname%", Config.Read("Point", "PointsNameSingle", "PointSystem").ToString());

            DisplayUsers_CP(ref utfString, qlist, post);
            
            DisplayBossRaidList(ref utfString, post);


            string[] post_array = post.Split('&');


            // id stays -1 when no id was posted or it is not a number. The qlist[-1] lookups below
            // then throw, and their fallback text is shown.
            int id = -1;

            WebServer.GetPostInformation(post_array, "id", out string result);
            if (!result.Equals(""))
            {
                try
                {
                    id = int.Parse(result);
                }
                catch
                {

                }
            }

            try
            {
                // The hidden id field carries the chosen index, or -1, into the edit form's post.
                string form = string.Format("<input type=\"text\" name=\"id\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", id);
                ReplaceString(ref utfString, "%ps_user_edit_id_form%", form);
            }
            catch
            {
               ReplaceString(ref utfString, "%ps_user_edit_id_form%", "");
            }

            try
            {
                // An id outside the sorted list throws, which shows "Failed to find the user." and
                // leaves the points field empty.
                string username = "Modifying user " + WebUtility.HtmlEncode(qlist[id].GetUser());
                ReplaceString(ref utfString, "%ps_user_edit_id%", username);
            }
            catch
            {
                ReplaceString(ref utfString, "%ps_user_edit_id%", "Failed to find the user.");
            }

            try
            {
                string points = string.Format("{0}", qlist[id].GetPoints());
                ReplaceString(ref utfString, "%ps_user_edit_points%", points);
            }
            catch
            {
                ReplaceString(ref utfString, "%ps_user_edit_points%", "");
            }

            // Boss deletion happens inside ReadBossEdit, after the boss table above is already
            // built; the refresh header it adds reloads the list page.
            ReadBossEdit(ref utfString, req, resp, post);
        }

        /// <summary>
        /// Saves and renders the slots settings page. The update query value picks which group of
        /// keys to save first: "0" for chance, multipliers and emotes, "1" for the win and fail
        /// responses. The two forms are built afterwards, and each posts back to this page with its
        /// own update value, so saving and redisplay happen in one request.
        /// </summary>
        private static void ReadSlotsInformation(ref string utfString, string[] urlfragments, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            // update is read from the URL fragments rather than the post body, which is why each
            // form's action carries ?update=0 or ?update=1.
            WebServer.GetPostInformation(urlfragments, "update", out string update_form);
            string[] post_array = post.Split('&');
            if (update_form.Equals("0"))
            {
                string name = "PointSystem";
                UpdateConfig(user, post_array, "SlotChance", name, "Slot Chance");
                UpdateConfig(user, post_array, "SlotChanceMin", name, "Win Multiplier (Min)");
                UpdateConfig(user, post_array, "SlotChanceMax", name, "Win Multiplier (Max)");
                UpdateConfig(user, post_array, "SlotEmotes", name, "Slot Emotes");
                // The config file is saved once, after the whole group has been updated.
                ConsoleCommandsHooks.SaveConfigFile();
            }
            else if (update_form.Equals("1"))
            {
                string name = "PointSystem";
                UpdateConfig(user, post_array, "SlotResponse_Win", name, "Win Response");
                UpdateConfig(user, post_array, "SlotResponse_Fail", name, "Fail Response");
                ConsoleCommandsHooks.SaveConfigFile();
            }

            string content = DivStart();
            content += "<h3>Settings</h3>";

            content += "<form method=\"post\" action=\"pointsystem_slots.shtml?update=0\">";

            // Global
            content += DivStart();
            // The last two numbers bound each slider: chance from 10 to 100, minimum multiplier
            // from 3 to 10, maximum from 10 to 20. The minimum therefore cannot be set above the
            // maximum here.
            content += Input(InputType.Slider, "SlotChance", "PointSystem", "Slot Chance", "", 10, 100);
            content += Input(InputType.Slider, "SlotChanceMin", "PointSystem", "Win Multiplier (Min)", "", 3, 10);
            content += Input(InputType.Slider, "SlotChanceMax", "PointSystem", "Win Multiplier (Max)", "", 10, 20);
            content += Input(InputType.TextBox, "SlotEmotes", "PointSystem", "Slot Emotes", "Pog;LUL;Kappa");
            content += DivEnd();
            content += "<h3></h3>";
            content += "<div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Save Settings\" class=\"primary small\" /></li></ul></div></form>";
            content += DivEnd();

            content += DivStart();
            content += "<h3>Slot Response</h3>";
            // The tooltip lists the placeholders that the win and fail responses may use.
            content += ToolTip("Slots Values", "<b>%user%</b> - The name of the user<br />" +
                "<b>%slots_emote%</b> - Shows the results as emotes<br />" +
                "<b>%amount%</b> - How much did the user wager?<br />" +
                "<b>%amount_win%</b> - How much did the user win? (If used in Fail Response, it will just output 0)");
            content += "<form method=\"post\" action=\"pointsystem_slots.shtml?update=1\">";
            content += DivStart();
            content += Input(InputType.TextBox, "SlotResponse_Win", "PointSystem", "Win Response", "%user% waged %amount% of points and won a heafty price of %amount_win%!! Pog");
            content += Input(InputType.TextBox, "SlotResponse_Fail", "PointSystem", "Fail Response", "%user% waged %amount% of points... Results are in, they lost! KEKW");
            content += DivEnd();
            content += "<h3></h3>";
            content += "<div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Save Respones\" class=\"primary small\" /></li></ul></div></form>";
            content += DivEnd();

            ReplaceString(ref utfString, "%content%", content);
        }

        /// <summary>
        /// Fills the raid-boss edit form. Only a POST to pointsystem_boss_edit.shtml sets id from
        /// the form; every other request keeps id at -1, so all BossList[id] lookups throw and the
        /// form comes up empty as "Creating new Raid Boss". A posted type=Delete removes the boss
        /// at that index, saves the list and redirects to the boss list.
        /// </summary>
        static void ReadBossEdit(ref string utfString, HttpListenerRequest req, HttpListenerResponse resp, string post)
        {
            int id = -1;

            if(req.HttpMethod == "POST" && req.Url.AbsolutePath.ToLower().Contains("pointsystem_boss_edit.shtml"))
            {
                var post_new = post.Split('&');
                WebServer.GetPostInformation(post_new, "id", out string result);
                try
                {
                    id = int.Parse(result);
                }
                catch
                {
                    id = -1;
                }


                try
                {
                    WebServer.GetPostInformation(post_new, "type", out result);
                    if (result.Equals("Delete"))
                    {
                        // RemoveAt with an out-of-range index, -1 included, throws and is
                        // swallowed, so nothing is removed or saved.
                        Boss.RaidBoss.BossList.RemoveAt(id);
                        Boss.TrySaveToFile();
                        resp.AddHeader("refresh", "0.1; URL=pointsystem_boss.shtml");
                    }
                }
                catch
                {

                }
            }


            string str = "";

            try
            {
                str = "Modifying Raid Boss";

                if (id == -1)
                {
                    str = "Creating new Raid Boss";
                }

                ReplaceString(ref utfString, "%ps_boss_edit_id%", str);
            }
            catch
            {

            }

            try
            {
                // Each failed lookup yields an empty string for its field; found texts are
                // HTML-encoded.
                str = WebUtility.HtmlEncode(Boss.RaidBoss.BossList[id].GetBossName());
            }
            catch
            {
                str = "";
            }
            ReplaceString(ref utfString, "%ps_boss_edit_name%", str);

            try
            {
                str = WebUtility.HtmlEncode(Boss.RaidBoss.BossList[id].GetFailText());
            }
            catch
            {
                str = "";
            }
            ReplaceString(ref utfString, "%ps_boss_edit_fail%", str);

            try
            {
                str = WebUtility.HtmlEncode(Boss.RaidBoss.BossList[id].GetWinText());
            }
            catch
            {
                str = "";
            }
            ReplaceString(ref utfString, "%ps_boss_edit_win%", str);
            
            try
            {
                str = Boss.RaidBoss.BossList[id].GetPoints().ToString();
            }
            catch
            {
                str = "";
            }
            ReplaceString(ref utfString, "%ps_boss_edit_points%", str);

            try
            {
                // The id, -1 for a new boss, goes back in the hidden field so CallPostFunction can
                // tell an edit from a creation.
                string hidden = string.Format("<input type=\"text\" name=\"id\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", id);
                ReplaceString(ref utfString, "%ps_boss_edit_id_form%", hidden);
            }
            catch
            {
               ReplaceString(ref utfString, "%ps_boss_edit_id_form%", "");
            }

            try
            {
                str = "";
                int diff = -1;
                bool puttedSelected = false;
                if (id > -1)
                {
                    diff = Boss.RaidBoss.BossList[id].GetDifficulty();
                }

                for (int i = 0; i < diffarrays.Length; i++)
                {
                    var entry = diffarrays[i];
                    string selected = "";
                    // Marks only the first band whose index is at least the stored difficulty, the
                    // same rule as GetDifficultyName. Example: difficulty 6 selects "Normal+" (7).
                    // A new boss (-1) selects no option, and neither does a difficulty above 18,
                    // unlike GetDifficultyName's fallback to the last band.
                    if (diff <= entry.index && diff > -1 && !puttedSelected)
                    {
                        puttedSelected = true;
                        selected = " selected";
                    }

                    // Option values are the band bounds, so saving from this list stores 7 for a
                    // boss that had 6.
                    str += string.Format("<option value=\"{0}\"{1}>{2}</option>", entry.index, selected, entry.value);
                }

                ReplaceString(ref utfString, "%ps_boss_edit_diff%", str);
            }
            catch
            {
            }
        }
    }
}
