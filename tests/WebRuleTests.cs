/*
 * The web server's rules the pages rest on: sessions and cookies, the control panel's navigation
 * per user type, the 401/404 choice for missing files, GetContentType, FixOutputStrings and
 * GetPostInformation.
 */
#pragma warning disable xUnit1031 // the program under test is driven synchronously
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using AllaVia.Services;
using Xunit;

namespace AllaVia.Tests
{
    /// <summary>
    /// Runs against the live web server that Harness starts. Sign-in state is judged from the
    /// refresh header that control panel pages send back.
    /// </summary>
    public class WebRuleTests
    {
        // Before a test method touching WebServer is compiled, which runs its static initializer (it reads Config.ini)
        public WebRuleTests() { Harness.Start(); }

        /// <summary>
        /// This refresh header is what a control panel page answers with when no valid session is
        /// found. It sends the browser to sign-in and passes the page to return to.
        /// </summary>
        const string LoginPage = "0.1; URL=../cp?ret=/cp/index.shtml";

        /// <summary>
        /// Sends a hand-written Cookie header with no jar. UseCookies is false, so the header goes
        /// out exactly as given. Returns the home page's refresh header, where an empty string
        /// means the session was accepted.
        /// </summary>
        static string Home(string cookies)
        {
            var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri("http://127.0.0.1:" + Harness.WebPort) };
            client.DefaultRequestHeaders.Add("Cookie", cookies);
            return client.GetAsync("/cp/index.shtml").Result.Refresh();
        }

        [Fact]
        public void SessionsAndCookiesDecideWhoIsSignedIn()
        {
            var root = Web.SignIn();
            Web.CreateAccount(root, "websession", "pw", WebServer.UserType.Moderator);
            // A user cookie alone is refused, and so is a user cookie paired with a made-up
            // session token.
            Assert.Equal(LoginPage, Home("userdata=websession"));
            Assert.Equal(LoginPage, Home("userdata=websession; usersession=00"));

            var first = Web.SignIn("websession", "pw");
            // A fresh sign-in is accepted, so no refresh header comes back.
            Assert.Equal("", first.GetAsync("/cp/index.shtml").Result.Refresh());
            var jar = new CookieContainer();
            // A second client signs in as the same account and gets its own usersession token in
            // its jar.
            var second = Web.Client(jar);
            Web.Post(second, "/cp", "username", "websession", "password", "pw");
            string token = jar.GetCookies(second.BaseAddress)["usersession"].Value;
            // After the later sign-in, the first client's older session is sent to sign-in, so
            // only the latest session counts.
            Assert.Equal(LoginPage, first.GetAsync("/cp/index.shtml").Result.Refresh());
            // The token works with its own user name and is refused when paired with another
            // account's name.
            Assert.Equal("", Home("userdata=websession; usersession=" + token));
            Assert.Equal(LoginPage, Home("userdata=root; usersession=" + token));
            // Idle for over an hour
            WebServer.GetUser("websession").LastOnline = DateTime.Now.AddHours(-2);
            // Moving LastOnline two hours back makes the same token expire.
            Assert.Equal(LoginPage, Home("userdata=websession; usersession=" + token));

            // IsUserLoggedIn ties a name to the address the session came from. Root signed in from
            // the loopback address, so any other address gives false.
            Assert.True(WebServer.IsUserLoggedIn("root", "127.0.0.1"));
            Assert.False(WebServer.IsUserLoggedIn("root", "10.0.0.9"));
            // Logging out from the second client ends that token too, even for a hand-built
            // request.
            second.GetAsync("/logout").Wait();
            Assert.Equal(LoginPage, Home("userdata=websession; usersession=" + token));
            // Removes the account so the test can run again.
            Web.DeleteAccount(root, "websession");
        }

        [Fact]
        public void UserTypesChooseTheNavigation()
        {
            var root = Web.SignIn();
            // Creates an account of the given type and reads its home page, then deletes the
            // account before asserting. Returns the text of every link, in page order.
            Func<WebServer.UserType, string[]> nav = type =>
            {
                Web.CreateAccount(root, "webnav" + type, "pw", type);
                string page = Web.Page(Web.SignIn("webnav" + type, "pw"), "/cp/index.shtml");
                Web.DeleteAccount(root, "webnav" + type);
                Assert.Contains("<li class=\"active\"><a href=\"index.shtml\">Home</a></li>", page);
                return Regex.Matches(page, "<a href=\"[^\"]*\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            };
            // Full access and None both get 13 links, while Moderator gets the nine listed, in
            // order.
            Assert.Equal(13, nav(WebServer.UserType.FullAccess).Length);
            Assert.Equal(new[] { "Home", "Logout", "Audit Log", "User Settings", "Spam Protection", "Quotes", "Point System", "Commands", "Chat Timers" },
                nav(WebServer.UserType.Moderator));
            Assert.Equal(13, nav(WebServer.UserType.None).Length);
            // Public pages mark their own menu entry as active too, without sign-in.
            Assert.Contains("<li class=\"active\"><a href=\"leaderboard.shtml\">Leaderboard</a></li>", Harness.Get("/leaderboard.shtml"));
        }

        [Fact]
        public void MissingFilesAnswer401UnderImagesAndAssetsAnd404Elsewhere()
        {
            var client = Web.Client();
            // A missing file answers 404 at the top level and under cp. Under assets and images it
            // answers 401 instead.
            var missing = client.GetAsync("/nosuchpage").Result;
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("<h1>404 Not Found</h1>", missing.Text());
            var asset = client.GetAsync("/assets/secret.txt").Result;
            Assert.Equal(HttpStatusCode.Unauthorized, asset.StatusCode);
            Assert.Contains("<h1>401 Unauthorized</h1>", asset.Text());
            Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync("/images/avatars/nobody.png").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("/cp/nosuch.shtml").Result.StatusCode);

            // Existing files are served with a content type taken from their extension.
            var image = client.GetAsync("/images/avatars/heart.png").Result;
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/assets/alert/example.webp").Result.StatusCode);
        }

        [Fact]
        public void GetContentTypeFollowsTheExtension()
        {
            // The HTML type is used for .shtml pages and for paths without an extension.
            const string html = "text/HTML; charset=utf-8";
            var names = new[] { "cp/index.shtml", "/subathontimer", "a.png", "a.JPG", "a.ico", "a.webp", "a.webm", "a.ogg", "a.mp3", "a.css", "a.js", "a.woff" };
            var types = new[] { html, html, "image/png", "image/jpeg", "image/vnd.microsoft.icon", "image/webp", "video/webm", "audio/ogg", "audio/mpeg",
                "text/css", "text/javascript", "font/woff" };
            // Extensions are matched regardless of case, as a.JPG shows.
            Assert.Equal(types, names.Select(n => WebServer.GetContentType(n, out _)));
            // The out parameter gives the file kind; the alert box path counts as text.
            WebServer.GetContentType("/alertbox", out var type);
            Assert.Equal(WebServer.FileTypes.TypeText, type);
        }

        [Fact]
        public void FixOutputStringsDecodesFormText()
        {
            // Plus becomes a space and percent escapes are decoded once, so %2550 ends as %50
            // rather than P. The four-byte sequence at the end comes out as an HTML numeric
            // character reference, not as the raw character.
            string text = "C%2B%2B+is+1%2B1%3A+%3Cb%3Eyes%3C%2Fb%3E%21%0D%0A%2550+%28%7E%29+%3F%27%22%23%5B%5D%2C%3B%3D+%F0%9F%8C%B8";
            WebServer.FixOutputStrings(ref text);
            Assert.Equal("C++ is 1+1: <b>yes</b>!\r\n%50 (~) ?'\"#[],;= &#x1F338;", text);
        }

        [Fact]
        public void GetPostInformationFindsTheFirstFieldByItsWholeName()
        {
            // username and user share a prefix, and id appears twice, first empty and then with 7.
            string[] post = "username=webuser&user=second&id=&id=7&password=a%3Db".Split('&');
            Func<string, string> get = name => { WebServer.GetPostInformation(post, name, out string value); return value; };
            // Names are matched whole: user finds "second", not the username value. id takes the
            // first, empty entry, the password value stays percent-encoded, and a missing name
            // yields an empty string.
            Assert.Equal(new[] { "webuser", "second", "", "a%3Db", "" }, new[] { "username", "user", "id", "password", "missing" }.Select(get));
            // Grab reports whether the field exists apart from its value. An empty id is still
            // found, while the prefix pass matches nothing.
            Assert.True(WebServer.GrabPostInformation(post, "id", out string found));
            Assert.Equal("", found);
            Assert.False(WebServer.GrabPostInformation(post, "pass", out _));
            // Works on any split array, here a path's query fragments split on '?'.
            string[] fragments = "/cp/discord.shtml?page=setup?update=0".Split('?');
            Assert.True(WebServer.GrabPostInformation(fragments, "update", out found) && found == "0");
        }
    }
}
