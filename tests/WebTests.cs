/*
 * The web server's pages as Program starts it: each control panel job through HTTP on
 * Harness.WebPort, signed in through /cp (root with Harness.Password, or a created account), with
 * the public pages and the OBS overlays that show what the Twitch bot hands on.
 */
#pragma warning disable xUnit1031 // the program under test is driven synchronously
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AllaVia.Services;
using AllaVia.Services.Chat;
using AllaVia.Services.Chat.Commands;
using AllaVia.Services.Chat.Commands.PointSystem;
using AllaVia.Services.WebService;
using AllaVia.Utils;
using Xunit;

namespace AllaVia.Tests
{
    // A browser's part: a client with its own cookie jar, form posts, and the pages' forms
    public static class Web
    {
        /// <summary>
        /// Each client gets its own cookie jar unless one is passed in, so a test can inspect the
        /// cookies. The ten-second timeout keeps a stuck request from hanging the run.
        /// </summary>
        public static HttpClient Client(CookieContainer jar = null) => new HttpClient(new HttpClientHandler { CookieContainer = jar ?? new CookieContainer() })
        { BaseAddress = new Uri("http://127.0.0.1:" + Harness.WebPort), Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Posting the credentials to /cp stores the session cookies in this client's jar. The
        /// client is returned whether or not sign-in succeeded.
        /// </summary>
        public static HttpClient SignIn(string user = "root", string password = Harness.Password)
        {
            var client = Client();
            Post(client, "/cp", "username", user, "password", password);
            return client;
        }

        /// <summary>
        /// f holds field names and values in turn, as name, value, name, value. A trailing odd item
        /// is dropped by the integer halving. The call blocks on Result.
        /// </summary>
        public static HttpResponseMessage Post(HttpClient client, string path, params string[] f) =>
            client.PostAsync(path, new FormUrlEncodedContent(Enumerable.Range(0, f.Length / 2).Select(i => new KeyValuePair<string, string>(f[2 * i], f[2 * i + 1])))).Result;

        public static string Text(this HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Without fields this is a GET. With fields it posts them and returns the response body.
        /// </summary>
        public static string Page(HttpClient client, string path, params string[] f) => f.Length == 0 ? client.GetStringAsync(path).Result : Post(client, path, f).Text();

        /// <summary>
        /// Pages redirect through the refresh header; a missing header gives an empty string.
        /// </summary>
        public static string Refresh(this HttpResponseMessage response) => response.Headers.TryGetValues("refresh", out var v) ? v.First() : "";

        // Through the accounts page; returns the account's index
        public static int CreateAccount(HttpClient root, string name, string password, WebServer.UserType type)
        {
            // AccountID -1 asks for a new account, and the type goes as its numeric value. The
            // index is found by name afterwards, so it is -1 if nothing was created.
            Post(root, "/cp/accounts.shtml", "AccountID", "-1", "username", name, "password", password, "usertype", ((int)type).ToString());
            return WebServer.AvailableUsers.FindIndex(u => u.username == name);
        }

        /// <summary>
        /// Looks the index up by name at call time, because indexes shift whenever an earlier
        /// account is removed.
        /// </summary>
        public static void DeleteAccount(HttpClient root, string name) =>
            Post(root, "/cp/accounts_edit.shtml", "item", WebServer.AvailableUsers.FindIndex(u => u.username == name).ToString(), "type", "Delete");
    }

    /// <summary>
    /// All tests share one running program and its data files. Each creates items under unique
    /// names, from Stamp or a fixed web prefix, and removes them or writes back saved settings at
    /// its end.
    /// </summary>
    public class WebTests
    {
        // Before a test method touching WebServer is compiled, which runs its static initializer (it reads Config.ini)
        public WebTests() { Harness.Start(); }

        /// <summary>
        /// Ticks at class load give names that differ from run to run, so leftovers from an earlier
        /// run never match.
        /// </summary>
        static readonly string Stamp = DateTime.Now.Ticks.ToString();

        [Fact]
        public void SignInAndOut()
        {
            var jar = new CookieContainer();
            var client = Web.Client(jar);
            // A wrong password sets no cookie and shows the sign-in form again.
            var wrong = Web.Post(client, "/cp", "username", "root", "password", "not-the-password");
            Assert.Empty(jar.GetCookies(client.BaseAddress));
            Assert.Contains("name=\"password\"", wrong.Text());

            // The redirect query chooses the refresh target. The userdata cookie carries the
            // account name and usersession a token whose value is not checked here.
            var right = Web.Post(client, "/cp?redirect=/cp/user.shtml", "username", "root", "password", Harness.Password);
            // Cookie names are sorted; userdata is compared with its value, usersession by name
            // only.
            Assert.Equal(new[] { "userdata=root", "usersession" }, jar.GetCookies(client.BaseAddress).Cast<System.Net.Cookie>().Select(c => c.Name == "userdata" ? c.ToString() : c.Name).OrderBy(c => c));
            Assert.Equal("0.1; URL=cp/user.shtml", right.Refresh());
            var home = client.GetAsync("/cp/index.shtml").Result;
            Assert.Contains("Signed in as <b>" + WebServer.RootAdmin.DisplayName + "</b>", home.Text());
            Assert.Contains("<td>" + Harness.Channel + "</td>", home.Text());

            // Logout redirects to the home page, after which the same client is sent back to
            // sign-in.
            Assert.Equal("0.1; URL=cp/index.shtml", client.GetAsync("/logout").Result.Refresh());
            Assert.Equal("0.1; URL=../cp?ret=/cp/index.shtml", client.GetAsync("/cp/index.shtml").Result.Refresh());
        }

        [Fact]
        public void NewsPostsAreCreatedEditedDeletedAndShown()
        {
            var root = Web.SignIn();
            // Item -1 creates a post; the image field may be empty.
            Web.Post(root, "/cp/newsposts.shtml", "item", "-1", "title", "Older " + Stamp, "img", "images/avatars/heart.png", "desc", "First text");
            Web.Post(root, "/cp/newsposts.shtml", "item", "-1", "title", "Newer " + Stamp, "img", "", "desc", "Second text");
            // New articles go to the front, so the one posted last is at index 0.
            Assert.Equal("Newer " + Stamp, NewsPosts.NewsArticles[0].Title);

            int older = NewsPosts.NewsArticles.FindIndex(a => a.Title == "Older " + Stamp);
            // The edit form is fetched by posting the item index, and it carries that index back
            // in a field.
            string form = Web.Page(root, "/cp/newsposts_edit.shtml", "item", older.ToString());
            Assert.Contains("name=\"item\" value=\"" + older + "\"", form);
            Assert.Contains("value=\"Older " + Stamp + "\"", form);
            // Posting with an existing index edits in place. The text has a plus, a semicolon and
            // parentheses, so the form decoding is checked on the way in.
            Web.Post(root, "/cp/newsposts.shtml", "item", older.ToString(), "title", "Edited " + Stamp, "img", "images/avatars/heart.png", "desc", "Now at 9; C++ (more)!");
            Assert.Equal("Now at 9; C++ (more)!", NewsPosts.NewsArticles[older].Description);

            // The front page links the newest article as postid=latest, and a numbered postid
            // shows that article.
            Assert.Contains("news.shtml?postid=latest\">Newer " + Stamp, Harness.Get("/"));
            Assert.Contains("<h1>Edited " + Stamp + "</h1>", Harness.Get("/news.shtml?postid=" + older));

            // Deleting index 0 removes the newer article and redirects to the list.
            Assert.Equal("0.1; URL=newsposts.shtml", Web.Post(root, "/cp/newsposts_edit.shtml", "item", "0", "type", "Delete").Refresh());
            Assert.DoesNotContain(NewsPosts.NewsArticles, a => a.Title == "Newer " + Stamp);
        }

        [Fact]
        public void AccountsAreCreatedEditedAndDeleted()
        {
            var root = Web.SignIn();
            // Both indexes come from AvailableUsers and are used for the edit form and the delete
            // below.
            int mod = Web.CreateAccount(root, "webmod", "modpass", WebServer.UserType.Moderator);
            int none = Web.CreateAccount(root, "webnone", "nonepass", WebServer.UserType.None);
            // Creating an account under an existing name leaves exactly one account with that
            // name.
            Web.CreateAccount(root, "webmod", "other", WebServer.UserType.FullAccess);
            Assert.Single(WebServer.AvailableUsers, u => u.username == "webmod");

            string form = Web.Page(root, "/cp/accounts_edit.shtml", "item", mod.ToString());
            Assert.Contains("Modifying the user: webmod", form);
            // The form preselects the stored type, Moderator being value 1.
            Assert.Contains("<option value=\"1\" selected>Moderator</option>", form);
            // Posting an existing AccountID edits that account. usertype 0 turns it into full
            // access.
            Web.Post(root, "/cp/accounts.shtml", "AccountID", mod.ToString(), "displayname", "Web Mod", "password", "", "usertype", "0");
            Assert.Equal("Web Mod", WebServer.AvailableUsers[mod].DisplayName);
            Assert.Equal(WebServer.UserType.FullAccess, WebServer.AvailableUsers[mod].Type);

            Assert.Equal("0.1; URL=accounts.shtml", Web.Post(root, "/cp/accounts_edit.shtml", "item", none.ToString(), "type", "Delete").Refresh());
            Assert.Null(WebServer.GetUser("webnone"));
            // Deletion is also written to userdata.dat in the data folder.
            Assert.DoesNotContain("webnone", File.ReadAllText(FileSystem.GetDataFolder() + "userdata.dat"));
            Web.DeleteAccount(root, "webmod");
        }

        [Fact]
        public void AuditLogIsListedAndCleared()
        {
            var root = Web.SignIn();
            // Control panel changes add an audit entry, newest first at index 0. The name holds <
            // and " so the escaping on the log page can be checked.
            Web.Post(root, "/cp/commands.shtml", "item", "-1", "command", "weblog<3" + Stamp, "helpmsg", "h", "response", "r");
            Assert.Equal("Created a new chat command \"weblog<3" + Stamp + "\"", AuditLog._LogData[0].Message);
            string logs = Web.Page(root, "/cp/logs.shtml");
            Assert.Contains(">" + WebServer.RootAdmin.DisplayName + "</span>", logs);
            // The log page HTML-escapes the message.
            Assert.Contains("Created a new chat command &quot;weblog&lt;3" + Stamp + "&quot;", logs);

            // clear=0 neither clears nor redirects; clear=1 empties the log and redirects to it.
            Assert.Equal("", root.GetAsync("/cp/logs.shtml?clear=0").Result.Refresh());
            Assert.NotEmpty(AuditLog._LogData);
            Assert.Equal("0.1; URL=logs.shtml", root.GetAsync("/cp/logs.shtml?clear=1").Result.Refresh());
            Assert.Empty(AuditLog._LogData);
            Assert.DoesNotContain("<tr><td style=\"width: 20%\">", Web.Page(root, "/cp/logs.shtml"));
            // The command is removed directly through CustomCmds, since the audit log was the
            // subject here.
            CustomCmds.Remove(CustomCmds.List.FindIndex(c => c.command == "weblog<3" + Stamp));
        }

        [Fact]
        public void DiscordSettingsAreSavedAndTheBotRestarts()
        {
            var root = Web.SignIn();
            // The path's query is split on '?': page=setup picks the page, and update=0 saves the
            // posted fields to the Discord section of Config.ini.
            Web.Post(root, "/cp/discord.shtml?page=setup?update=0", "ServerID", "910000000000000001", "Token", "discord-token-web");
            Assert.Equal("discord-token-web", Config.Read("Token", "Discord"));
            Assert.Contains("does not exist", Web.Page(root, "/cp/discord.shtml?page=nosuch"));

            // start=true restarts the bot. WaitUntil polls until the fake gateway has seen a login
            // carrying the new token.
            Web.Post(root, "/cp/discord.shtml?page=setup?start=true");
            Assert.True(Harness.WaitUntil(() => Harness.Gateway.Received.Any(l => l.Contains("\"login\"") && l.Contains("discord-token-web"))), "the Discord bot did not log in again");
            // Writes the earlier token back for the other tests.
            Config.Write("Token", "discord-token", "Discord");
        }

        [Fact]
        public void TwitchSettingsAreSavedAndTheBotRestarts()
        {
            var root = Web.SignIn();
            // update=0 on the Twitch page saves to the TwitchAPI section. update=1 on the chat
            // page saves to TwitchChat, with empty values standing for unticked boxes.
            Web.Post(root, "/cp/twitch.shtml?update=0", "AccessToken", "token", "ClientId", "client", "BotUsername", "allaviabot",
                "BotAuth", "oauth:secret", "AutoConnect", Harness.Channel, "Timeout", "6");
            Assert.Equal("6", Config.Read("Timeout", "TwitchAPI"));
            Web.Post(root, "/cp/chat.shtml?update=1", "NoUserDisplay", "", "ChatTime", "7", "SevenTV", "");
            Assert.Equal("7", Config.Read("ChatTime", "TwitchChat"));

            // A restart replaces Program.Bot with a new object, and the fake chat server sees one
            // more JOIN than before.
            var bot = Program.Bot;
            int joins = Harness.Chat.Received.Count(l => l.StartsWith("JOIN"));
            Web.Post(root, "/cp/twitch.shtml?start=true");
            Assert.True(Harness.WaitUntil(() => Harness.Chat.Received.Count(l => l.StartsWith("JOIN")) > joins), "the Twitch bot did not join again");
            Assert.NotSame(bot, Program.Bot);
            Config.Write("Timeout", "5", "TwitchAPI");
        }

        [Fact]
        public void UserPageSavesAMultipartPost()
        {
            var root = Web.SignIn();
            Web.CreateAccount(root, "webuser", "oldpass", WebServer.UserType.Moderator);
            var user = Web.SignIn("webuser", "oldpass");
            // Builds the user page's multipart post. pass is the current password and pass_new the
            // one to set.
            Func<string, string, MultipartFormDataContent> form = (current, next) =>
            {
                var parts = new MultipartFormDataContent();
                string[] f = { "item", "webuser", "displayname", "Web User", "pass", current, "pass_new", next, "data_discord", "950000000000000001",
                    "data_discord_enabled", "on", "avatar-choose", "-1", "data_chatstyle", "gold" };
                for (int i = 0; i < f.Length; i += 2)
                    parts.Add(new StringContent(f[i + 1]), f[i]);
                return parts;
            };
            user.PostAsync("/cp/user.shtml", form("wrongpass", "x")).Wait();
            // With a wrong current password the stored password stays unchanged.
            Assert.Equal("oldpass", WebServer.GetUser("webuser").password);

            user.PostAsync("/cp/user.shtml", form("oldpass", "newpass")).Wait();
            var saved = WebServer.GetUser("webuser");
            // Each remaining field lands in the user data under its own key.
            Assert.Equal(new[] { "Web User", "newpass", "950000000000000001", "on", "-1", "gold" }, new[] { saved.DisplayName, saved.password,
                saved.GetUserData("DiscordID").Value, saved.GetUserData("DiscordIDEnabled").Value, saved.GetUserData("AvatarChoice").Value, saved.GetUserData("ChatStyle").Value });
            string page = Web.Page(user, "/cp/user.shtml");
            // With a Discord id given and enabled, the page shows the Discord avatar image, and
            // choice -1 is the checked radio button.
            Assert.Contains("<img src=\"https://cdn.discordapp.com/avatars/950000000000000001/", page);
            Assert.Contains("value=\"-1\" checked", page);
            // A choice of the site's avatars stays chosen without a Discord avatar
            user.PostAsync("/cp/user.shtml", new MultipartFormDataContent { { new StringContent("webuser"), "item" }, { new StringContent("Web User"), "displayname" }, { new StringContent("2"), "avatar-choose" } }).Wait();
            Assert.Contains("id=\"avatar-choice-2\" name=\"avatar-choose\" checked", Web.Page(user, "/cp/user.shtml"));
            // The new password works for signing in, and the display name shows on the home page.
            Assert.Contains("Signed in as <b>Web User</b>", Web.Page(Web.SignIn("webuser", "newpass"), "/cp/index.shtml"));
            Web.DeleteAccount(root, "webuser");
        }

        [Fact]
        public void SpamProtectionEditsReachTheDataFiles()
        {
            var root = Web.SignIn();
            string page = Web.Page(root, "/cp/spamprotection.shtml");
            // Reads a textarea's text by name and undoes the HTML escaping, so the original lists
            // can be posted back in finally.
            Func<string, string> area = name => WebUtility.HtmlDecode(Regex.Match(page, "name=\"" + name + "\"[^>]*>([^<]*)<").Groups[1].Value);
            string[] before = { area("autobans"), area("whitelist"), area("blacklist") };
            string data = FileSystem.GetDataFolder();
            try
            {
                // A post from a client without a session leaves autobans.txt as it was.
                Web.Post(Web.Client(), "/cp/spamprotection.shtml", "autobans", "signed out;1;no", "whitelist", "", "blacklist", "");
                Assert.DoesNotContain("signed out", File.ReadAllText(data + "autobans.txt"));

                // Lists are split into lines on CRLF. An autoban line takes phrase;minutes;reason,
                // and the line without minutes is not kept, so the valid line ends the file. A
                // blacklist line starting with ';' is kept as written.
                Web.Post(root, "/cp/spamprotection.shtml", "autobans", before[0] + "\r\nweb spam;10;No ads\r\nline without minutes",
                    "whitelist", "twitch.tv\r\nweb.example", "blacklist", "webbot\r\n;webkeptbot", "ResponseAudioDelay", "7");
                Assert.Equal("web spam;10;No ads", File.ReadAllLines(data + "autobans.txt").Last());
                    Assert.Equal(new[] { "twitch.tv", "web.example" }, File.ReadAllLines(data + "twitch_url_whitelist.txt"));
                Assert.Equal(new[] { "webbot", ";webkeptbot" }, File.ReadAllLines(data + "blacklist.txt"));
                // The int overload reads the value with 5 as its default.
                Assert.Equal(7, Config.Read(5, "ResponseAudioDelay", "AntiSpam"));
                Assert.Contains(AuditLog._LogData, l => l.Event == "Spam Protection" && l.Message.Contains("web.example"));
            }
            finally
            {
                // Posts the saved lists and delay back, even when an assertion failed.
                Web.Post(root, "/cp/spamprotection.shtml", "autobans", before[0], "whitelist", before[1], "blacklist", before[2], "ResponseAudioDelay", "5");
            }
        }

        [Fact]
        public void QuotesAreListedPagedEditedDeletedAndImported()
        {
            var root = Web.SignIn();
            // The quote syntax is changed by the import below and written back at the end.
            string syntax = Config.Read("Syntax", "Quotes");
            int start = Quote.GetQuotes().Count;
            Web.Post(root, "/cp/quotes.shtml", "item", "-1", "quote", "Web quote " + Stamp);
            Web.Post(root, "/cp/quotes.shtml", "item", "-1", "quote", "C++ is 1+1 " + Stamp);
            // New quotes are appended, and a plus in the text survives form decoding.
            Assert.Equal(new[] { "Web quote " + Stamp, "C++ is 1+1 " + Stamp }, Quote.GetQuotes().Skip(start));

            // The edit form is fetched by posting the quote's index.
            Assert.Contains(">C++ is 1+1 " + Stamp + "</textarea>", Web.Page(root, "/cp/quote_edit.shtml", "item", (start + 1).ToString()));
            Web.Post(root, "/cp/quotes.shtml", "item", start.ToString(), "quote", "Edited quote " + Stamp);
            Assert.Equal("Edited quote " + Stamp, Quote.GetQuotes()[start]);
            Assert.Equal("0.1; URL=quotes.shtml", Web.Post(root, "/cp/quote_edit.shtml", "item", (start + 1).ToString(), "type", "Delete").Refresh());

            // The CSV has a header, eleven numbered quotes, a row 12 with empty text, and a row 13
            // with extra columns ending in CRLF.
            string csv = "ID,Text,Date\n" + string.Join("\n", Enumerable.Range(1, 11).Select(i => i + ",Imported " + i + " " + Stamp)) + "\n12,\n" +
                "13,Documented " + Stamp + ",2023-01-01 10:00:00,Games,testchannel,1001\r\n";
            var file = new ByteArrayContent(Encoding.UTF8.GetBytes(csv));
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
            // The quote field sets the display syntax, which is written to Config.ini.
            var upload = new MultipartFormDataContent { { new StringContent("%quote% (%date%)"), "quote" }, { file, "csv", "quotes.csv" } };
            Assert.Contains("Quotes Added: 12", root.PostAsync("/cp/quotes_settings.shtml", upload).Result.Text());
            Assert.Contains("Syntax=%quote% (%date%)", File.ReadAllText(Harness.Root + "Config.ini"));
            Assert.Equal("Documented " + Stamp, Quote.GetQuotes().Last());
            // A plain-text upload adds no quotes and says so.
            var notCsv = new MultipartFormDataContent { { new StringContent("%quote%"), "quote" }, { new StringContent("hello"), "csv", "notes.txt" } };
            Assert.Contains("Did not contain any quotes", root.PostAsync("/cp/quotes_settings.shtml", notCsv).Result.Text());

            var quotes = Quote.GetQuotes();
            // navid picks the active page button and id the first quote shown, so the page starts
            // at quote 10.
            string second = Web.Page(root, "/cp/quotes.shtml", "navid", "2", "id", "10");
            Assert.Contains(">" + quotes[10] + "</td>", second);
            Assert.Contains("class=\"page active\" value=\"2\"", second);

            // Remove shifts later quotes down, so removing at start repeatedly clears everything
            // added here.
            while (Quote.GetQuotes().Count > start)
                Quote.Remove(start);
            Config.Write("Syntax", syntax ?? "", "Quotes");
        }

        [Fact]
        public void PointSystemSettingsUsersBossesAndSlots()
        {
            var root = Web.SignIn();
            // Point system data is read in the background, so the players and bosses are waited
            // for first.
            Assert.True(Harness.WaitUntil(() => Base.PlayerList != null && Boss.RaidBoss != null), "the raid bosses were not read");
            // With Enable empty, the page still shows the feature as enabled.
            Config.Write("Enable", "", "PointSystem");
            string page = Web.Page(root, "/cp/pointsystem.shtml");
            Assert.Contains("name=\"enable_ps\" checked", page);
            // Collects every input's name and value, plus each checked enable_ box as "on". The
            // whole form can then be posted back with only the points name changed, and restored
            // afterwards.
            var fields = Regex.Matches(page, "name=\"(\\w+)\" value=\"([^\"]*)\"").Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value })
                .Concat(Regex.Matches(page, "name=\"(enable_\\w+)\" checked").Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, "on" })).ToList();
            var changed = new List<string>(fields);
            changed[changed.IndexOf("points_name") + 1] = "WebBuckets";
            Assert.Contains("value=\"WebBuckets\"", Web.Page(root, "/cp/pointsystem.shtml", changed.ToArray()));
            Assert.Contains("PointsName=WebBuckets", File.ReadAllText(Harness.Root + "Config.ini"));
            Web.Post(root, "/cp/pointsystem.shtml", fields.ToArray());

            // Chat messages from the fake chat server make these two chatters players.
            Harness.Say("webplayera", "hello");
            Harness.Say("webplayerb", "hello");
            Assert.True(Harness.WaitUntil(() => Base.PlayerList.ToArray().Count(p => p.GetUser().StartsWith("webplayer")) == 2), "the chatters got no points");
            Web.Page(root, "/cp/pointsystem_users.shtml");
            int a = Base.PlayerList.FindIndex(p => p.GetUser() == "webplayera");
            // An empty points value is posted first; only the later numeric value is checked.
            Web.Post(root, "/cp/pointsystem_users.shtml", "id", a.ToString(), "points", "");
            Web.Post(root, "/cp/pointsystem_users.shtml", "id", a.ToString(), "points", "987654321");
            Assert.Equal(987654321, Base.GetPlayer("webplayera", false).GetPoints());
            // The leaderboard ranks by points and groups digits with dots.
            Assert.Matches("<td>#1</td><td>webplayera</td><td>987.654.321", Harness.Get("/leaderboard.shtml"));
            Assert.Contains("<li>webplayera [", Web.Page(root, "/cp/pointsystem.shtml"));
            int b = Base.PlayerList.FindIndex(p => p.GetUser() == "webplayerb");
            Web.Post(root, "/cp/pointsystem_users_edit.shtml", "id", b.ToString(), "type", "Delete");
            Assert.DoesNotContain(Base.PlayerList, p => p.GetUser() == "webplayerb");

            var bosses = Boss.RaidBoss.BossList;
            // id -1 creates a boss. The data file is written in the background, hence the polling
            // in saved.
            Web.Post(root, "/cp/pointsystem_boss.shtml", "id", "-1", "name", "Web Slime", "fail", "lost", "win", "won %points%", "points", "777", "diff", "7");
            int slime = bosses.FindIndex(x => x.GetBossName() == "Web Slime");
            Assert.Equal(777, bosses[slime].GetPoints());
            Func<string, bool> saved = name => Harness.WaitUntil(() => File.ReadAllText(FileSystem.GetDataFolder() + "pointsystem_boss.dat").Contains(name));
            Assert.True(saved("Web Slime"), "the boss was not saved");
            Web.Post(root, "/cp/pointsystem_boss.shtml", "id", slime.ToString(), "name", "Web Slime King", "fail", "lost", "win", "won", "points", "900", "diff", "10");
            // Waits for the renamed boss to be saved before reading it back.
            saved("Web Slime King");
            Assert.Equal("Web Slime King", Boss.RaidBoss.BossList[slime].GetBossName());
            Assert.Equal(10, Boss.RaidBoss.BossList[slime].GetDifficulty());
            Web.Post(root, "/cp/pointsystem_boss_edit.shtml", "id", slime.ToString(), "type", "Delete");
            // The delete is likewise checked by polling the saved file.
            Assert.True(Harness.WaitUntil(() => !File.ReadAllText(FileSystem.GetDataFolder() + "pointsystem_boss.dat").Contains("Web Slime")), "the boss delete was not saved");

            string[] slots = { "SlotChance", "SlotChanceMin", "SlotChanceMax", "SlotEmotes" };
            var old = slots.Select(k => Config.Read(k, "PointSystem")).ToArray();
            Web.Post(root, "/cp/pointsystem_slots.shtml?update=0", "SlotChance", "40", "SlotChanceMin", "4", "SlotChanceMax", "12", "SlotEmotes", "Pog;LUL");
            // Each slot field lands under its own key in the PointSystem section.
            Assert.Equal(new[] { "40", "4", "12", "Pog;LUL" }, slots.Select(k => Config.Read(k, "PointSystem")));
            for (int i = 0; i < slots.Length; i++)
                Config.Write(slots[i], old[i] ?? "", "PointSystem");
        }

        [Fact]
        public void ChatCommandsAreCreatedEditedDeletedAndListedPublicly()
        {
            var root = Web.SignIn();
            // The last six digits of Stamp keep the command name short but unique.
            string name = "webcmd" + Stamp.Substring(Stamp.Length - 6);
            Web.Post(root, "/cp/commands.shtml", "item", "-1", "command", name, "helpmsg", "Web help", "response", "%name% says hi!");
            int i = CustomCmds.List.FindIndex(c => c.command == name);
            Assert.Contains("<td>!" + name + "</td><td>Web help</td>", Harness.Get("/commands.shtml"));
            Harness.Say("webcmduser", "!" + name);
            // The command answers in chat with %name% replaced by the caller's name.
            Assert.NotNull(Harness.BotSays("webcmduser says hi!"));

            // Posting an existing index renames the command in place.
            Web.Post(root, "/cp/commands.shtml", "item", i.ToString(), "command", name + "x", "helpmsg", "Edited help", "response", "edited");
            Assert.Equal(name + "x", CustomCmds.List[i].command);
            Assert.Contains("<td>!" + name + "x</td><td>Edited help</td>", Harness.Get("/commands.shtml"));

            Assert.Equal("0.1; URL=commands.shtml", Web.Post(root, "/cp/commands_edit.shtml", "item", i.ToString(), "type", "Delete").Refresh());
            Assert.DoesNotContain(CustomCmds.List, c => c.command.StartsWith(name));
            Assert.DoesNotContain("!" + name, Harness.Get("/commands.shtml"));
        }

        [Fact]
        public void ChatTimersAreCreatedEditedAndDeleted()
        {
            var root = Web.SignIn();
            // Delay is in seconds: 3700 is 1 hour, 1 minute and 40 seconds, which the page shows
            // as "1 hour, 1 minute".
            Web.Post(root, "/cp/chattimers.shtml", "timerid", "-1", "msg", "Web timer " + Stamp, "delay", "3700");
            // An empty message becomes "Example Message" and a delay of 5 is raised to 30.
            Web.Post(root, "/cp/chattimers.shtml", "timerid", "-1", "msg", "", "delay", "5");
            int i = ChatTimer.TimerList.FindIndex(t => t.text == "Web timer " + Stamp);
            var empty = ChatTimer.TimerList[i + 1];
            Assert.Equal(new object[] { 3700, "Example Message", 30 }, new object[] { ChatTimer.TimerList[i].delay, empty.text, empty.delay });
            Assert.Contains("1 hour, 1 minute</b></br><blockquote style=\"font-size: small;\">Web timer " + Stamp, Web.Page(root, "/cp/chattimers.shtml"));

            Web.Post(root, "/cp/chattimers.shtml", "timerid", i.ToString(), "msg", "Edited timer " + Stamp, "delay", "45");
            // The timer file stores each timer as text;delay.
            Assert.Contains("Edited timer " + Stamp + ";45", File.ReadAllLines(FileSystem.GetDataFolder() + "twitchchat_timer.txt"));

            // The later index i+1 is deleted first, so index i still names the edited timer.
            Web.Post(root, "/cp/chattimers_edit.shtml", "item", (i + 1).ToString(), "type", "Delete");
            Assert.Equal("0.1; URL=chattimers.shtml", Web.Post(root, "/cp/chattimers_edit.shtml", "item", i.ToString(), "type", "Delete").Refresh());
            Assert.DoesNotContain(File.ReadAllLines(FileSystem.GetDataFolder() + "twitchchat_timer.txt"), line => line.Contains(Stamp));
        }

        static void Clear(string queue)
        {
            // Empties a private static list of WebServer by reflection, locking on the list
            // itself. What the overlay returns next then comes from this test.
            var list = (System.Collections.IList)typeof(WebServer).GetField(queue, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (list) list.Clear();
        }

        static string[] Next(string path, string contains)
        {
            string entry = "";
            // Polls the path until its text contains the wanted part, then returns it split into
            // lines.
            Assert.True(Harness.WaitUntil(() => (entry = Harness.Get(path)).Contains(contains)), "nothing on " + path);
            return entry.Split('\n');
        }

        [Fact]
        public void OverlaysShowAChatMessageAndAnAlert()
        {
            // The overlay pages get this server's port filled in, and no %twitch_ placeholder is
            // left.
            string chat = Harness.Get("/chat"), alert = Harness.Get("/alert");
            Assert.Contains("fetch(\"//127.0.0.1:" + Harness.WebPort + "/chatlog\"", chat);
            Assert.Contains("fetch(\"//127.0.0.1:" + Harness.WebPort + "/alertbox\"", alert);
            Assert.DoesNotContain("%twitch_", chat + alert);

            Clear("m_TodaysChatLog");
            // The emote range 13-17 covers "Kappa" in the message, and the badges tag names two
            // badges.
            Harness.Say("WebViewer", "overlay line Kappa", "color=#112233;badges=moderator/1,subscriber/3;mod=1;emotes=25:13-17");
            var line = Next("/chatlog", "overlay line");
            // Field 0 is 0, then the lower-case login and the display name. Field 7 is the mod
            // flag, 11 the text, 12 the colour, 13 the emote name with its image URL, and 14 the
            // badge image URLs joined by ';'.
            Assert.Equal(new[] { "0", "webviewer", "WebViewer" }, line.Take(3));
            Assert.Equal(new[] { "True", "overlay line Kappa", "#112233" }, new[] { line[7], line[11], line[12] });
            Assert.StartsWith("Kappa,http", line[13]);
            Assert.Equal("https://badges.test/mod.png;https://badges.test/sub3.png", line[14]);

            Clear("m_TodaysAlertLog");
            // A sub notice with plan 2000 is announced as Tier 2.
            Harness.Chat.Send("@display-name=WebSubber;login=websubber;msg-id=sub;msg-param-sub-plan=2000;msg-param-cumulative-months=1 :tmi.twitch.tv USERNOTICE #" + Harness.Channel);
            var box = Next("/alertbox", "WebSubber");
            Assert.Equal(new[] { "WebSubber", "is now a Tier 2 subscriber!", "", "", "assets/alert/example.webp" }, box.Take(5));
            // The sixth line is a number that may use a comma as decimal mark, so it is normalised
            // before being compared with 0.8 to three places.
            Assert.Equal(0.8, double.Parse(box[5].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(7, box.Length);
        }
    }
}
