/*
 * The Discord bot as the program starts it, the test playing Discord's gateway (Harness.Gateway):
 * each job from a member's message or click to what the bot sends back, then the rules they rest
 * on: the roles file, the help texts, the thumbnail link and the stream announcement's settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using AllaVia.Services;
using AllaVia.Services.Chat;
using AllaVia.UI;
using AllaVia.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AllaVia.Tests
{
    /// <summary>
    /// Drives the Discord bot that Program runs through Harness.Gateway. A test sends gateway
    /// frames as JSON, such as message_create, and reads back, parsed, each frame the bot sent
    /// after a mark it took first. Mark, Sent, WaitFor, Reply and Dm all share that received list,
    /// so each wait sees only what came after its own mark. Before every test the constructor sets
    /// the token and server id and adds the program's command modules; Restart starts the bot again
    /// and adds them again. Tests that touch shared users, settings or statics restore them in a
    /// finally block.
    /// </summary>
    public class DiscordTests
    {
        /// <summary>
        /// Only Guild reaches the configuration. The other ids name channels and members in the
        /// frames the tests send and expect.
        /// </summary>
        const string Guild = "910000000000000001", General = "930000000000000001", Announce = "930000000000000002", BotChannel = "930000000000000003";
        const string Alice = "950000000000000001", Bob = "950000000000000002", Carol = "950000000000000003", Dave = "950000000000000004", HelperBot = "950000000000000005";

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one of them.
        /// </summary>
        public DiscordTests()
        {
            Harness.Start();
            Config.Write("Token", "discord-token", "Discord");
            Config.Write("ServerID", Guild, "Discord");
            AddModules();
        }

        // MainAsync adds the modules of the entry assembly, which under the test runner is the
        // runner's: the program's own are added to the bot's command service as when it runs.
        static void AddModules()
        {
            // _commands is private, so reflection takes it from the running bot. The null is the
            // service provider.
            var commands = typeof(DiscordBot).GetField("_commands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.discordbot);
            ((Discord.Commands.CommandService)commands).AddModulesAsync(typeof(Program).Assembly, null).Wait();
        }

        static int Mark() { return Harness.Gateway.Received.Count; }

        // What the bot sent after the mark, parsed
        static JObject[] Sent(int from)
        {
            return Harness.Gateway.Received.Skip(from).Select(JObject.Parse).ToArray();
        }

        /// <summary>
        /// Polls until a frame after the mark matches or the time runs out, 10 seconds by default.
        /// On failure, the message lists every frame sent after the mark.
        /// </summary>
        static JObject WaitFor(int from, Func<JObject, bool> match, int milliseconds = 10000)
        {
            JObject found = null;
            // The assignment inside the condition keeps the match so it can be returned.
            Harness.WaitUntil(() => (found = Sent(from).FirstOrDefault(match)) != null, milliseconds);
            Assert.True(found != null, "the bot did not send what was awaited: " + string.Join("\n", Harness.Gateway.Received.Skip(from)));
            return found;
        }

        // The bot's next post in the channel, after a member said the text there
        static JObject Reply(string member, string channel, string text)
        {
            // The mark comes before Say, so an earlier post in the channel cannot be taken for the
            // reply.
            int from = Mark();
            Say(member, channel, text);
            return WaitFor(from, o => (string)o["op"] == "message" && (string)o["channel_id"] == channel);
        }

        static JObject Dm(string member, string text)
        {
            int from = Mark();
            // The command is said in General, and the answer is awaited as a direct message to the
            // same member.
            Say(member, General, text);
            return WaitFor(from, o => (string)o["op"] == "dm" && (string)o["user_id"] == member);
        }

        static void Say(string member, string channel, string text)
        {
            // Ticks give each message its own id.
            Harness.Gateway.Send(new JObject { ["op"] = "message_create", ["id"] = DateTime.Now.Ticks.ToString(), ["guild_id"] = Guild, ["channel_id"] = channel, ["author_id"] = member, ["content"] = text }.ToString(Newtonsoft.Json.Formatting.None));
        }

        // The main window's and the control panel's restart; back once the new bot has the guild
        static void Restart()
        {
            // Logins are counted first. The bot counts as back once a new login frame has arrived
            // and it can give Alice's avatar; its command modules are then added again.
            int logins = Logins();
            Harness.Form.StartThread(MainForm.ThreadType.Discord);
            Assert.True(Harness.WaitUntil(() => Logins() > logins && Program.discordbot.GetUserIDAvatar(Alice) != ""), "the bot did not come back");
            AddModules();
        }

        static int Logins() { return Harness.Gateway.Received.Count(l => l.Contains("\"op\":\"login\"")); }

        static string Content(JObject o) { return (string)o["content"]; }

        static JObject Embed(JObject o) { return (JObject)o["embeds"][0]; }

        [Fact]
        public void RoleGrantsAListedRoleAndNamesWhatIsWrong()
        {
            // Each line is input;role, with an optional reply. gamer has a reply, artist falls
            // back to the standard text, and ghost names a role the guild does not have. Restart
            // brings the bot up with this file in place.
            File.WriteAllText(Harness.Root + "Data/discord_roles.txt", "gamer;Gamer;Welcome, gamer!\nartist;Artist\nghost;Ghosts\n");
            Restart();
            int from = Mark();
            Assert.Equal("<@" + Carol + ">, Welcome, gamer!", Content(Reply(Carol, General, "!role gamer")));
            var grant = WaitFor(from, o => (string)o["op"] == "add_role");
            Assert.Equal(Carol, (string)grant["user_id"]);
            Assert.Equal("920000000000000002", (string)grant["role_id"]);
            Assert.Equal("<@" + Carol + ">, you have now been assigned to the **Artist** role!", Content(Reply(Carol, General, "!role artist")));
            Assert.Equal("<@" + Carol + ">, **nosuch** is not a valid role option.", Content(Reply(Carol, General, "!role nosuch")));
            Assert.Equal("<@" + Carol + ">, The role **Ghosts** does not exist!", Content(Reply(Carol, General, "!role ghost")));
            // With no argument, the command service's own error is posted instead.
            Assert.StartsWith("error: BadArgCount", Content(Reply(Carol, General, "!role")));
            // Only gamer and artist were granted. The unknown input, the missing role and the bare
            // command add no role.
            Assert.Equal(2, Sent(from).Count(o => (string)o["op"] == "add_role"));
        }

        [Fact]
        public void HelpSendsTheCommandsAndRolesAsADirectMessage()
        {
            File.WriteAllText(Harness.Root + "Data/discord_roles.txt", "painter;Artist\nplayer;Gamer\n");
            // Here the roles are read again directly instead of restarting the bot.
            DiscordCommands.ConstructAvailableRoles();
            var embed = Embed(Dm(Bob, "!help"));
            Assert.Equal("Available Chat Commands", (string)embed["title"]);
            Assert.Contains("**!bucket**", (string)embed["description"]);
            // Roles appear by their inputs, in file order, at the end of the description. Each
            // comes after four em spaces and is followed by a newline.
            Assert.EndsWith("Available Roles:\n\u2003\u2003\u2003\u2003painter\n\u2003\u2003\u2003\u2003player\n", (string)embed["description"]);
        }

        [Fact]
        public void PingAnswersWithAButtonAndTheClickIsAnswered()
        {
            var ping = Reply(Carol, BotChannel, "!ping");
            // The reply carries one row of components, whose first is the button. Style 1 is
            // Discord's primary button.
            var button = ping["components"][0]["components"][0];
            Assert.Equal("Free Buckets", (string)button["label"]);
            Assert.Equal(1, (int)button["style"]);
            int from = Mark();
            // The click is sent as Bob, not as the member who asked, and carries the button's
            // custom_id. The answer must name this interaction's id.
            Harness.Gateway.Send(new JObject { ["op"] = "interaction_create", ["id"] = "970000000000000001", ["guild_id"] = Guild, ["channel_id"] = BotChannel, ["user_id"] = Bob, ["custom_id"] = (string)button["custom_id"] }.ToString(Newtonsoft.Json.Formatting.None));
            var answer = WaitFor(from, o => (string)o["op"] == "interaction_response");
            Assert.Equal("970000000000000001", (string)answer["interaction_id"]);
            Assert.Equal("<:wuffesbucket:981129902071885824>", Content(answer));
        }

        [Fact]
        public void BucketAnswersMembersButNotBots()
        {
            int from = Mark();
            // HelperBot's command must draw no answer, so after 300 ms the single message must be
            // Dave's reply, with its placeholders filled in.
            Say(HelperBot, BotChannel, "!bucket");
            string fact = Content(Reply(Dave, BotChannel, "!bucket"));
            Assert.DoesNotContain("%name%", fact);
            Assert.DoesNotContain("melridorBucket", fact);
            Thread.Sleep(300);
            Assert.Single(Sent(from), o => (string)o["op"] == "message");
        }

        [Fact]
        public void MusicJoinsPlaysTheMusicFolderAndLeavesForMusicPlayersOnly()
        {
            // A quarter second of 8 kHz mono sound: 48000 bytes once decoded to 48 kHz 16-bit stereo
            Directory.CreateDirectory(FileSystem.GetMusicFolder());
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            // Writes the header of a PCM WAV file: format 1, one channel, 8000 samples a second,
            // 16000 bytes a second, 2-byte blocks and 16 bits, then a data chunk of 4000 bytes.
            // The size field is 36 plus the data length.
            w.Write(0x46464952); w.Write(36 + 4000); w.Write(0x45564157); w.Write(0x20746d66); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write(0x61746164); w.Write(4000);
            // 2000 samples of 2 bytes fill the 4000 bytes, which is a quarter second at 8000 Hz.
            for (int i = 0; i < 2000; i++)
                w.Write((short)(8000 * System.Math.Sin(i * 0.3)));
            File.WriteAllBytes(FileSystem.GetMusicFolder() + "dsc_tone.wav", wav.ToArray());
            // Names the voice output file, whose length the test reads as the bytes played.
            string pcm = Environment.GetEnvironmentVariable("DISCORD_VOICE_OUT");

            int from = Mark();
            // Bob is refused both commands and no voice frame is sent. Alice may use the commands
            // but must join before playing.
            Assert.Equal("<@" + Bob + ">, You don't have the permissions to use this command.", Content(Reply(Bob, General, "!join")));
            Assert.Equal("<@" + Bob + ">, You don't have the permissions to use this command.", Content(Reply(Bob, General, "!leave")));
            Assert.DoesNotContain(Sent(from), o => ((string)o["op"]).StartsWith("voice"));
            Assert.Equal("I am not in a voice channel, use **!join** first.", Content(Reply(Alice, General, "!play dsc_tone.wav")));

            Say(Alice, General, "!join");
            Assert.Equal("940000000000000002", (string)WaitFor(from, o => (string)o["op"] == "voice_join")["channel_id"]);
            Thread.Sleep(200);
            Assert.Equal("Now playing **dsc_tone.wav**", Content(Reply(Alice, General, "!play dsc_tone.wav")));
            // Waits for nearly all of the 48000 bytes, leaving room for a small difference in
            // decoding.
            Assert.True(Harness.WaitUntil(() => new FileInfo(pcm).Length >= 47000), "the song was not played");
            Assert.Equal("**nothing.mp3** was not found.", Content(Reply(Alice, General, "!play nothing.mp3")));
            // A missing file adds nothing, so the length stays at that of the single tone.
            long played = new FileInfo(pcm).Length;
            Assert.InRange(played, 47000, 49000);
            Assert.Contains("Now playing **dsc_tone.wav**", Content(Reply(Alice, General, "!music")));
            // !music plays the whole folder; with the tone in it, the output at least doubles.
            Assert.True(Harness.WaitUntil(() => new FileInfo(pcm).Length >= 2 * played), "the Music folder was not played");
            Thread.Sleep(500);
            Say(Alice, General, "!leave");
            var leave = WaitFor(from, o => (string)o["op"] == "voice_leave");
            // The leave frame reports the bytes sent, which must equal all that reached the output
            // file.
            Assert.Equal(new FileInfo(pcm).Length, (long)leave["bytes"]);
        }

        [Fact]
        public void StreamStartIsAnnouncedInTheChannelAndToOptedInUsers()
        {
            Config.Write("ChannelID", Announce, "Discord-StreamAnnounce");
            // Only the user whose DiscordIDEnabled is "on" has opted in; the user set to "false"
            // must get no message.
            var on = new WebServer.LoggedInUser("dsc_on", "x", WebServer.UserType.None);
            on.SetUserData(new WebServer.UserData { Name = "DiscordID", Value = Alice });
            on.SetUserData(new WebServer.UserData { Name = "DiscordIDEnabled", Value = "on" });
            var off = new WebServer.LoggedInUser("dsc_off", "x", WebServer.UserType.None);
            off.SetUserData(new WebServer.UserData { Name = "DiscordID", Value = Bob });
            off.SetUserData(new WebServer.UserData { Name = "DiscordIDEnabled", Value = "false" });
            WebServer.AvailableUsers.Add(on);
            WebServer.AvailableUsers.Add(off);
            try
            {
                // As TwitchBot's poll does when Helix first shows the stream live
                int from = Mark();
                // {width} and {height} in the link are filled in from the settings.
                Program.discordbot.BeginStream("Live for the Discord test", "https://thumbs.test/live-{width}x{height}.jpg");
                var post = WaitFor(from, o => (string)o["op"] == "message" && (string)o["channel_id"] == Announce);
                Assert.Equal("Hey @everyone, " + Harness.Channel + " is now live! Come say hi!", Content(post));
                Assert.Equal("Live for the Discord test", (string)Embed(post)["title"]);
                Assert.Equal("https://twitch.tv/" + Harness.Channel, (string)Embed(post)["url"]);
                var dm = WaitFor(from, o => (string)o["op"] == "dm" && (string)o["user_id"] == Alice);
                Assert.Equal("<@" + Alice + ">, " + Harness.Channel + " is now live on Twitch!", Content(dm));
                // The direct message carries the same embed as the channel post.
                Assert.Equal(Embed(post).ToString(), Embed(dm).ToString());
                // A short pause gives a wrong message to Bob time to arrive before the test checks
                // that none did.
                Thread.Sleep(300);
                Assert.DoesNotContain(Sent(from), o => (string)o["op"] == "dm" && (string)o["user_id"] == Bob);
            }
            finally
            {
                WebServer.AvailableUsers.Remove(on);
                WebServer.AvailableUsers.Remove(off);
            }
        }

        [Fact]
        public void WithoutTokenOrServerIdTheBotSaysSoAndDoesNotConnect()
        {
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is captured through a synchronized writer, since the bot writes its
            // log from another thread.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                int logins = Logins();
                // An empty token, and then a ServerID that is not a number, each stop the start
                // with its own log line, and no login frame is sent.
                Config.Write("Token", "", "Discord");
                Harness.Form.StartThread(MainForm.ThreadType.Discord);
                Assert.True(Harness.WaitUntil(() => log.ToString().Contains("[Discord] Failed to connect to Discord, Token is empty.")));
                Config.Write("Token", "discord-token", "Discord");
                Config.Write("ServerID", "not a number", "Discord");
                Harness.Form.StartThread(MainForm.ThreadType.Discord);
                Assert.True(Harness.WaitUntil(() => log.ToString().Contains("[Discord] Failed to connect to Discord, ServerID has not been properly applied...")));
                Thread.Sleep(300);
                Assert.Equal(logins, Logins());
            }
            finally
            {
                Console.SetOut(console);
                Config.Write("Token", "discord-token", "Discord");
                Config.Write("ServerID", Guild, "Discord");
            }
            // With the settings back, the bot is started again for the other tests.
            Restart();
        }

        [Fact]
        public void UserPageShowsTheMembersDiscordAvatar()
        {
            WebServer.CreateUser("dsc_page", "pagepw", WebServer.UserType.None);
            var user = WebServer.GetUser("dsc_page");
            var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(10) };
            // Logging in posts the form to /cp. The usersession cookie is taken from the answer
            // and sent by hand, with userdata naming the user, because UseCookies is off.
            var login = client.PostAsync("http://127.0.0.1:" + Harness.WebPort + "/cp", new StringContent("username=dsc_page&password=pagepw")).Result;
            string session = login.Headers.GetValues("Set-Cookie").First(c => c.StartsWith("usersession=")).Split(';')[0];
            client.DefaultRequestHeaders.Add("Cookie", "userdata=dsc_page; " + session);
            try
            {
                user.SetUserData(new WebServer.UserData { Name = "DiscordID", Value = Alice });
                // Alice's id gives the Discord CDN avatar. Dave's id, a short number and plain
                // text each show the default picture instead.
                Assert.Contains("<img src=\"https://cdn.discordapp.com/avatars/" + Alice + "/", Harness.Get("/cp/user.shtml", client));
                foreach (var id in new[] { Dave, "12345", "not a number" })
                {
                    user.SetUserData(new WebServer.UserData { Name = "DiscordID", Value = id });
                    Assert.Contains("<img src=\"../images/avatars/discord_default.png\"", Harness.Get("/cp/user.shtml", client));
                }
            }
            finally
            {
                WebServer.AvailableUsers.Remove(user);
            }
        }

        [Fact]
        public void RolesFileSkipsCommentsBlankAndOneFieldLinesAndMatchesInputExactly()
        {
            // Lines starting with //, blank lines and lines with only one field are skipped, and a
            // fourth field is ignored.
            File.WriteAllText(Harness.Root + "Data/discord_roles.txt", "// a comment;Gamer\n\nsolo\nart;Artist\nmod;Moderator;Hi there;extra\n");
            DiscordCommands.ConstructAvailableRoles();
            Assert.Equal(new[] { "art", "mod" }, DiscordCommands.AvailableRolesList.Select(r => r.Input));
            Assert.True(DiscordCommands.GetRole("art", out var role, out var reply));
            Assert.Equal(("Artist", ""), (role, reply));
            Assert.True(DiscordCommands.GetRole("mod", out role, out reply));
            Assert.Equal(("Moderator", "Hi there"), (role, reply));
            // Inputs match case-sensitively, and a miss sets both outputs to empty strings.
            Assert.False(DiscordCommands.GetRole("Art", out role, out reply));
            Assert.Equal(("", ""), (role, reply));
            Assert.False(DiscordCommands.GetRole("solo", out _, out _));
        }

        [Fact]
        public void HelpTopicsHaveTheirOwnTextsAndUnknownOnesTheList()
        {
            string twitch = "";
            // The Twitch topic's text is the one PrintCommandsToDiscord builds, so the embed must
            // match it exactly.
            TwitchBot.cvars.PrintCommandsToDiscord(ref twitch);
            var embed = Embed(Dm(Dave, "!help twitch"));
            Assert.Equal(("Available Twitch Chat Commands", twitch), ((string)embed["title"], (string)embed["description"]));
            embed = Embed(Dm(Dave, "!help music"));
            Assert.Equal("MusicPlayer Information", (string)embed["title"]);
            Assert.StartsWith("If you have the role **MusicPlayer**", (string)embed["description"]);
            Assert.Equal("Roles Information", (string)Embed(Dm(Dave, "!help roles"))["title"]);
            // An unknown topic falls back to the general command list.
            Assert.Equal("Available Chat Commands", (string)Embed(Dm(Dave, "!help nothing"))["title"]);
        }

        [Fact]
        public void ThumbRandomAppendsDayMonthSecondAndANumberFromTheYear()
        {
            // The bot shares the thumbnail link as a static, so it is put back afterwards.
            string saved = DiscordBot.TwitchThumbnailURL;
            DiscordBot.TwitchThumbnailURL = "https://thumbs.test/a.jpg";
            try
            {
                var now = DateTime.Now;
                string url = DiscordBot.GetTwitchThumbRandom();
                // After ?r= come the day and month without padding, then the second as one or two
                // digits. Last comes a four-digit number between the year plus 250 and the year
                // plus 650, so 5 or 6 characters follow the day and month.
                Assert.StartsWith("https://thumbs.test/a.jpg?r=" + now.Day + now.Month, url);
                Assert.InRange(int.Parse(url.Substring(url.Length - 4)), now.Year + 250, now.Year + 650);
                Assert.InRange(url.Length - "https://thumbs.test/a.jpg?r=".Length - (now.Day + "" + now.Month).Length, 5, 6);
            }
            finally
            {
                DiscordBot.TwitchThumbnailURL = saved;
            }
        }

        [Fact]
        public void BeginStreamTakesColourSizeAndChannelFromTheSettings()
        {
            // The setting keys, in the order Set takes their values.
            string[] keys = { "ChannelID", "EmbeddColor_Red", "EmbeddColor_Green", "EmbeddColor_Blue", "thumbsize_width", "thumbsize_height", "Description", "ImageSmall" };
            void Set(params string[] values)
            {
                for (int i = 0; i < keys.Length; i++)
                    Config.Write(keys[i], values[i], "Discord-StreamAnnounce");
            }
            JObject Post(string channel)
            {
                int from = Mark();
                // After the post, a pause lets any further frame arrive, so SingleOrDefault also
                // fails on a second post.
                Program.discordbot.BeginStream("Title", "https://thumbs.test/t-{width}x{height}.jpg").Wait();
                Thread.Sleep(300);
                return Sent(from).SingleOrDefault(o => (string)o["op"] == "message" && (string)o["channel_id"] == channel);
            }

            try
            {
                Set(BotChannel, "1", "2", "3", "640", "360", "Desc", "https://img.test/small.png");
                var embed = Embed(Post(BotChannel));
                // Red 1, green 2 and blue 3 make the colour 0x010203.
                Assert.Equal(0x010203, (int)embed["color"]);
                Assert.StartsWith("https://thumbs.test/t-640x360.jpg?r=", (string)embed["image"]["url"]);
                Assert.Equal(("Desc", "https://img.test/small.png"), ((string)embed["description"], (string)embed["thumbnail"]["url"]));
                // The bot keeps the link with the size filled in but without the ?r= part.
                Assert.Equal("https://thumbs.test/t-640x360.jpg", DiscordBot.TwitchThumbnailURL);

                Set(General, "", "", "", "", "", "", "");
                embed = Embed(Post(General));
                // Empty settings fall back to the colour 0x00FFFF and a 600x350 thumbnail.
                Assert.Equal(0x00FFFF, (int)embed["color"]);
                Assert.StartsWith("https://thumbs.test/t-600x350.jpg?r=", (string)embed["image"]["url"]);

                int before = Mark();
                // With channel id 1, no post is made there and no frame of any kind is sent.
                Set("1", "1", "2", "3", "640", "360", "", "");
                Assert.Null(Post("1"));
                Assert.Empty(Sent(before));
            }
            finally
            {
                // Clears every announce setting so other tests start without them.
                Set("", "", "", "", "", "", "", "");
            }
        }
    }
}
