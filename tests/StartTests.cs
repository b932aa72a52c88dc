/*
 * The program's start: the window is built, the web server answers on its port, and the Twitch
 * and Discord bots connect with the settings of Config.ini.
 */
using System.Linq;
using Xunit;

namespace AllaVia.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheWindowAndStartsEveryConfiguredService()
        {
            Harness.Start();
            Assert.NotNull(Singleton.UIMainForm.GetSingleton().GetMainForm());
            Assert.Contains("<", Harness.Get("/"));
            Assert.Contains(Harness.Chat.Received, line => line == "JOIN #" + Harness.Channel);
            Assert.Contains(Harness.Gateway.Received, line => line.Contains("discord-token"));
            Assert.True(System.IO.Directory.Exists(Harness.Root + "Data"));
        }
    }
}
