/*
 * The program's entry point: loads or creates Config.ini and Data/, opens the main window and
 * starts the web server and the Twitch and Discord bots that are configured. Also the shared
 * console log and the running bots.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AllaVia.Services;
using AllaVia.Singleton;
using AllaVia.UI;
using AllaVia.Utils;

namespace AllaVia
{
    internal static class Program
    {
        public static TwitchBot Bot;
        public static DiscordBot discordbot;
        public static bool IsDebug;
        public static string version = "1.0.0";

        [STAThread]
        static void Main(string[] args)
        {
            IsDebug = args.Contains("-debug");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Start());
            // The web server's and the bots' threads keep the process alive after the window closes.
            Environment.Exit(0);
        }

        // Everything Main does before it hands the window to Windows Forms.
        internal static MainForm Start()
        {
            Directory.CreateDirectory(FileSystem.GetDataFolder());
            if (!File.Exists(FileSystem.GetBaseRoot() + "Config.ini"))
                Config.CreateFile();
            Config.LoadFile();

            MainForm form = new MainForm();
            UIMainForm.GetSingleton().SetMainForm(form);
            // Off the window's thread: the web server waits on asynchronous work while it starts.
            Task.Run(() => StartServices(form));
            return form;
        }

        static void StartServices(MainForm form)
        {
            try
            {
                form.StartThread(MainForm.ThreadType.WebServer);
                if (new[] { "BotUsername", "BotAuth", "AutoConnect", "ClientId", "AccessToken" }.All(key => Config.Read("", key, "TwitchAPI") != ""))
                    form.StartThread(MainForm.ThreadType.Twitch);
                if (Config.Read("", "Token", "Discord") != "" && Config.Read((ulong)0, "ServerID", "Discord") != 0)
                    form.StartThread(MainForm.ThreadType.Discord);
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

        public static void PrintToConsole(bool error, string message)
        {
            if (error)
                Console.Error.Write(message.EndsWith("\n") ? message : message + "\n");
            else
                Console.Write(message.EndsWith("\n") ? message : message + "\n");
            UIMainForm.GetSingleton().GetMainForm()?.ConsolePrint(MainForm.ConsolePrintType.PrintTypeDefault, message, error);
        }

        public static void Error(string message)
        {
            PrintToConsole(true, "[ERROR] " + message);
        }

        public static string GetTwitchChannel()
        {
            string channel = Config.Read("", "AutoConnect", "TwitchAPI").ToLower();
            return channel != "" ? channel : TwitchBot.twitch_channel;
        }
    }
}
