/*
 * The main window: the console log, the state of the web server, Twitch and Discord services with a
 * start/restart button each, the OBS browser URLs, the Twitch panel and a test alert. Other threads
 * call in here; work for the controls waits until the window has loaded and then runs on its thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using AllaVia.Services;
using AllaVia.Utils;

namespace AllaVia.UI
{
	public partial class MainForm : Form
	{
		public enum ThreadType
		{
			WebServer,
			Twitch,
			Discord
		}

		public enum ConsolePrintType
		{
			PrintTypeDefault
		}

		public struct OBSBrowserData
		{
			public string chatbox;
			public string alertbox;
		}

		private readonly List<Action> pending = new List<Action>();
		private readonly object startLock = new object();
		private bool loaded;
		private WebServer webServer;
		private TwitchUI twitchUI;

		public MainForm()
		{
			InitializeComponent();

			Text = $"AllaVia {Program.version}";
			foreach (WebServer.AlertBoxValue value in Enum.GetValues(typeof(WebServer.AlertBoxValue)))
			{
				if (value != WebServer.AlertBoxValue.None)
					alert_type.Items.Add(value);
			}
			alert_type.SelectedIndex = 0;
		}

		// Runs an action on the window's thread, or keeps it until the window has loaded
		private void RunOnUI(Action action)
		{
			lock (pending)
			{
				if (!loaded)
				{
					pending.Add(action);
					return;
				}
			}

			if (IsDisposed)
				return;

			try
			{
				if (InvokeRequired)
					BeginInvoke(action);
				else
					action();
			}
			catch (InvalidOperationException)
			{
				// The window is closing
			}
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			lock (pending)
			{
				foreach (Action action in pending)
				{
					action();
				}
				pending.Clear();
				loaded = true;
			}
		}

		public void ConsolePrint(ConsolePrintType type, string message, bool error)
		{
			RunOnUI(() =>
			{
				console_output.SelectionStart = console_output.TextLength;
				console_output.SelectionLength = 0;
				console_output.SelectionColor = error ? Color.FromArgb(255, 96, 96) : Color.White;
				console_output.AppendText(message + Environment.NewLine);
				console_output.ScrollToCaret();
			});
		}

		public void UpdateSericeStatus(ThreadType type, bool running)
		{
			RunOnUI(() =>
			{
				Label status = (type == ThreadType.WebServer) ? status_webserver : (type == ThreadType.Twitch) ? status_twitch : status_discord;
				Button button = (type == ThreadType.WebServer) ? btn_webserver : (type == ThreadType.Twitch) ? btn_twitch : btn_discord;

				status.Text = running ? "Running" : "Stopped";
				status.ForeColor = running ? Color.LightGreen : Color.FromArgb(255, 96, 96);
				button.Text = running ? "Restart" : "Start";
			});
		}

		// Starts the service, or restarts it when it runs; the service reports itself running
		public void StartThread(ThreadType type)
		{
			lock (startLock)
			{
				UpdateSericeStatus(type, false);

				switch (type)
				{
					case ThreadType.WebServer:
						webServer?.Shutdown();
						webServer = new WebServer(Config.Read(8080, "Port", "WebServer"));
						break;
					case ThreadType.Twitch:
						Program.Bot?.Disconnect();
						Program.Bot = new TwitchBot();
						Program.Bot.Connect();
						break;
					case ThreadType.Discord:
						Program.discordbot?.Shutdown();
						Program.discordbot = new DiscordBot();
						Task.Run(() => Program.discordbot.MainAsync());
						break;
				}
			}
		}

		public void ApplyOBSBrowserInfo(OBSBrowserData data)
		{
			RunOnUI(() =>
			{
				obs_chatbox.Text = data.chatbox;
				obs_alertbox.Text = data.alertbox;
			});
		}

		// A child window of the service has closed
		public void DisposeOfUI(ThreadType type)
		{
			if (type == ThreadType.Twitch)
			{
				twitchUI = null;
			}
		}

		private void StartFromButton(ThreadType type)
		{
			Task.Run(() =>
			{
				try
				{
					StartThread(type);
				}
				catch (Exception ex)
				{
					Program.PrintToConsole(true, $"Failed to start {type}: {ex.Message}");
				}
			});
		}

		private void btn_webserver_Click(object sender, EventArgs e)
		{
			StartFromButton(ThreadType.WebServer);
		}

		private void btn_twitch_Click(object sender, EventArgs e)
		{
			StartFromButton(ThreadType.Twitch);
		}

		private void btn_discord_Click(object sender, EventArgs e)
		{
			StartFromButton(ThreadType.Discord);
		}

		private void btn_twitch_panel_Click(object sender, EventArgs e)
		{
			if (twitchUI == null)
			{
				twitchUI = new TwitchUI();
				twitchUI.Show();
			}
			else
			{
				twitchUI.Activate();
			}
		}

		private void btn_test_alert_Click(object sender, EventArgs e)
		{
			WebServer.TestAlertBox((WebServer.AlertBoxValue)alert_type.SelectedItem, "TestUser", 100, "This is a test alert!");
		}
	}
}
