/*
 * Renders the control-panel Discord page into the template string passed by reference. With no
 * "page" value it shows an introduction and buttons for three subpages. Otherwise it reads paging
 * values from the POST body, picks a subpage through GetPageEnum and builds its HTML. The setup
 * subpage also writes posted fields into the "Discord" and "Discord-StreamAnnounce" config
 * sections, saves the config file, and can start the Discord thread on the main form. The roles
 * and chat-commands subpages list ten entries at a time from DiscordCommands. Every branch fills
 * "%table_body_pagenav%", and all branches end by filling "%content%".
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Timers;
using AllaVia.Services.Chat;
using AllaVia.Singleton;
using AllaVia.UI;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;

namespace AllaVia.Services.WebService
{
	// Discord
	class Discord : PageModule
	{
		public Discord()
		{
		}

		/// <summary>
		/// utfString is the page template and is edited in place; urlfragments holds the query
		/// values and post is the raw form body. The finished HTML is collected in content and
		/// written into "%content%" once, at the end.
		/// </summary>
		static public void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, LoggedInUser user)
		{
			string content = "";
			// "page" is read from the URL fragments, not from the POST body; an empty result
			// selects the landing view.
			GetPostInformation(urlfragments, "page", out string retValue);
			string currentPage = retValue;

			if (currentPage.Equals(""))
			{
				content += DivStart(true) + "<h3>Discord Integration</h3><p>Here you can setup Discord Integration for your twitch channel.</p><p>To get the bot working on Discord, make sure you have \"developer mode\" activated. Once acticvated, you can grab the Server ID and user ID's. You can find it under <b>User Settings &rsaquo; Advanced</b>.</p><p>Once enabled, right click on any server (their icon) to grab their ID. The same applies for user's and chat/voice channels.</p>" + DivEnd();

				content += DivStart(true) + "<h3>Settings</h3>" +
				ButtonItem("?page=setup", "Bot Setup") +
				ButtonItem("?page=roles", "Discord Roles") +
				ButtonItem("?page=commands", "Chat Commands") +
				DivEnd();

				Common.ReplaceString(ref utfString, "%table_body_pagenav%", "");
			}
			else
			{
				// navStart is the index of the first list row shown. navSelect is passed to
				// Common.DisplayList as the selected pagination entry. Both stay 0 unless a
				// positive number is posted.
				int navStart = 0;
				int navSelect = 0;

				// The form body is split into its key=value pairs so the lookups below can search
				// them.
				string[] postItems = post.Split('&');

				GetPostInformation(postItems, "id", out retValue);
				if (!retValue.Equals(""))
				{
					// A parse failure is swallowed, so index stays -1. Only positive values
					// replace the default: "id=abc", "id=0" and "id=-5" all start at row 0, while
					// "id=20" starts at row 20.
					int index = -1;

					try
					{
						index = int.Parse(retValue);
					}
					catch { }

					if (index > 0)
					{
						navStart = index;
					}
				}

				GetPostInformation(postItems, "navid", out retValue);
				if (!retValue.Equals(""))
				{
					int index = -1;

					try
					{
						index = int.Parse(retValue);
					}
					catch { }

					if (index > 0)
					{
						navSelect = index;
					}
				}

				content += DivStart(true) + ButtonItem("discord.shtml", "Go Back") + DivEnd() + DivStart(true) + DivEnd();

				switch (GetPageEnum(currentPage))
				{
					case Pages.Page_Setup:
						{
							// update=0 arrives from the first form's action URL. ServerID and
							// Token are stored under the "Discord" section, and the file is saved
							// so they persist.
							GetPostInformation(urlfragments, "update", out retValue);
							if (retValue.Equals("0"))
							{
								string configSection = "Discord";
								UpdateConfig(user, postItems, "ServerID", configSection, "Server ID");
								UpdateConfig(user, postItems, "Token", configSection, "Bot Token");
								ConsoleCommandsHooks.SaveConfigFile();
							}

							GetPostInformation(urlfragments, "start", out retValue);
							// start=true comes from the "Restart Bot" form. The action is written
							// to the audit log and the config is saved before the main form starts
							// the Discord thread.
							if (retValue.Equals("true"))
							{
								AuditLog.Write(user.username, "Discord", "Restarted the bot");
								ConsoleCommandsHooks.SaveConfigFile();
								UIMainForm.GetSingleton().GetMainForm().StartThread(MainForm.ThreadType.Discord);
							}

							// The two forms post back to this page with update=0 or start=true in
							// their action URL, which is where the checks above read them. Each
							// Input is tied to a field key and the config section it belongs to.
							string output = DivStart(true) + "<h3>Settings</h3>" +
									"<form method=\"post\" action=\"" + "discord.shtml" + "?page=setup?update=0\">" +

									DivStart(true) + Input(InputType.Text, "ServerID", "Discord", "Server ID", "0", 0, 100) + DivEnd() +
									DivStart(true) + Input(InputType.Text, "Token", "Discord", "Token", "", 0, 100) + DivEnd() +

									"<h3></h3><div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Save Settings\" class=\"primary small\" /></li></ul></div></form>" +

									"<form method=\"post\" action=\"" + "discord.shtml" + "?page=setup?start=true\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Restart Bot\" class=\"primary small\" /></li></ul></form>" +
									DivEnd();

							content += output;

							// update=1 is sent by the stream announcement form below. Its nine
							// fields go into the "Discord-StreamAnnounce" section, followed by one
							// save.
							GetPostInformation(urlfragments, "update", out retValue);
							if (retValue.Equals("1"))
							{
								string configSection = "Discord-StreamAnnounce";
								UpdateConfig(user, postItems, "ChannelID", configSection, "Channel ID");
								UpdateConfig(user, postItems, "Title", configSection, "Title");
								UpdateConfig(user, postItems, "Description", configSection, "Description");
								UpdateConfig(user, postItems, "ImageSmall", configSection, "Small Image Preview");
								UpdateConfig(user, postItems, "EmbeddColor_Red", configSection, "Embedded Border Color (R)");
								UpdateConfig(user, postItems, "EmbeddColor_Green", configSection, "Embedded Border Color (G)");
								UpdateConfig(user, postItems, "EmbeddColor_Blue", configSection, "Embedded Border Color (B)");
								UpdateConfig(user, postItems, "thumbsize_width", configSection, "Image Thumbnail [Width]");
								UpdateConfig(user, postItems, "thumbsize_height", configSection, "Image Thumbnail [Height]");
								ConsoleCommandsHooks.SaveConfigFile();
							}

							// The three sliders run from 0 to 255, one for each of the red, green
							// and blue parts of the embed border colour. Their inline background
							// tints each slider toward its colour.
							output = DivStart(true) + "<h3>Stream Announcement</h3>" +
									"<form method=\"post\" action=\"" + "discord.shtml" + "?page=setup?update=1\">" +

									DivStart(true) + Input(InputType.Text, "ChannelID", "Discord-StreamAnnounce", "Channel ID", "", 0, 100) + DivEnd() +
									DivStart(true) + Input(InputType.Text, "Title", "Discord-StreamAnnounce", "Title", "", 0, 100) + DivEnd() +
									DivStart(true) + Input(InputType.Text, "Description", "Discord-StreamAnnounce", "Description", "", 0, 100) + DivEnd() +
									DivStart(true) + Input(InputType.Text, "ImageSmall", "Discord-StreamAnnounce", "Small Image Preview", "", 0, 100) + DivEnd() +

									"<h3></h3>" +
									DivStart(true) + Input(InputType.Slider, "EmbeddColor_Red", "Discord-StreamAnnounce", "", "", 0, 255, "background: #540000;") +
									Input(InputType.Slider, "EmbeddColor_Green", "Discord-StreamAnnounce", "", "", 0, 255, "background: #00540e;") +
									Input(InputType.Slider, "EmbeddColor_Blue", "Discord-StreamAnnounce", "", "", 0, 255, "background: #000354;") + DivEnd() +

									"<h3></h3>" +
									DivStart(true) + Input(InputType.Text, "thumbsize_width", "Discord-StreamAnnounce", "Image Thumbnail [Width]", "", 0, 100) +
									Input(InputType.Text, "thumbsize_height", "Discord-StreamAnnounce", "Image Thumbnail [Height]", "", 0, 100) + DivEnd() +

									"<h3></h3><div class=\"col-12\"><ul class=\"actions\"><li><input type=\"submit\" value=\"Update Stream Announcement\" class=\"primary small\" /></li></ul></div></form>" +
									DivEnd();

							content += output;

							Common.ReplaceString(ref utfString, "%table_body_pagenav%", "");
						}
						break;
					case Pages.Page_Roles:
						{
							// When an "edit" value is present, only the pagination placeholder is
							// cleared, so the page holds nothing but the Go Back button.
							GetPostInformation(urlfragments, "edit", out retValue);
							if (retValue.Equals(""))
							{
								content += "<blockquote>To execute the command, you need to write <b>!role</b> with the desired role's input.<br />Make sure the desired role you want to assign exist on the server.</blockquote>";

								string templateStr = "<table><thead><tr><th>Input</th><th>Role</th><th>Action</th></tr></thead><tbody>%table_body%</tbody></table>";

								var rolesList = DiscordCommands.AvailableRolesList;
								string displayContent = "";

								int itemCount = rolesList.Count;
								try
								{
									// This shows a window of at most ten rows starting at
									// navStart. For example, navStart 20 with 25 roles shows
									// indices 20 to 24 and then stops at the itemCount check.
									for (int i = navStart; i < navStart + 10; i++)
									{
										if (i >= itemCount)
											break;

										var item = rolesList[i];
										// Each row's form posts back with edit set to the row's
										// absolute list index, not its position on the current
										// page.
										string editForm = String.Format("<form method=\"post\" action=\"{0}?page={1}?edit={2}\">", "discord.shtml", currentPage, i) +
													   "<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Edit\" class=\"primary\" /> " +
													   "<input type=\"submit\" name=\"type\" class=\"button primary icon solid fa-pen small\" value=\"Delete\" />" +
													   "</form>";

										displayContent += "<tr><td>" + item.Input + "</td><td>" + item.Role + "</td><td>" + editForm + "</td></tr>";
									}

									Common.ReplaceString(ref templateStr, "%table_body%", displayContent);
								}
								catch
								{
									// Any exception while building rows leaves the table with an
									// empty body instead of failing the whole page.
									Common.ReplaceString(ref templateStr, "%table_body%", "");
								}

								// The pagination links point back to this same subpage and are
								// built from navSelect and the total item count.
								Common.DisplayList(ref utfString, "discord.shtml?page=" + currentPage, "%table_body_pagenav%", navSelect, itemCount, false);

								content += templateStr;
							}
							else
							{
								Common.ReplaceString(ref utfString, "%table_body_pagenav%", "");
							}
						}
						break;
					case Pages.Page_ChatCommands:
						{
							GetPostInformation(urlfragments, "edit", out retValue);
							if (retValue.Equals(""))
							{
								string templateStr = "<table><thead><tr><th>Command</th><th>Help</th><th>Required Role</th></tr></thead><tbody>%table_body%</tbody></table>";

								// This uses the same ten-row window and fallbacks as the roles
								// list, but over the chat command list and without edit forms.
								var commandsList = DiscordCommands.AvailableChatCommands;
								string displayContent = "";

								int itemCount = commandsList.Count;
								try
								{
									for (int i = navStart; i < navStart + 10; i++)
									{
										if (i >= itemCount)
											break;

										var item = commandsList[i];

										displayContent += "<tr><td>" + item.Input + "</td><td>" + item.Role + "</td><td>" + item.Reply + "</td></tr>";
									}

									Common.ReplaceString(ref templateStr, "%table_body%", displayContent);
								}
								catch
								{
									Common.ReplaceString(ref templateStr, "%table_body%", "");
								}

								Common.DisplayList(ref utfString, "discord.shtml?page=" + currentPage, "%table_body_pagenav%", navSelect, itemCount, false);

								content += templateStr;
							}
							else
							{
								Common.ReplaceString(ref utfString, "%table_body_pagenav%", "");
							}
						}
						break;
					default:
						{
							Common.ReplaceString(ref utfString, "%table_body_pagenav%", "");
							// The page name comes from the request URL, so it is HTML-encoded
							// before it is echoed back into the page.
							content += "<p>The page <b>" + WebUtility.HtmlEncode(currentPage) + "</b> does not exist. It may have been moved, renamed, and/or removed. If this is an error, please contact the author of the bot about the issue.</p>";
						}
						break;
				}
			}

			// This runs for every branch, so "%content%" is always replaced, even by the landing
			// view.
			Common.ReplaceString(ref utfString, "%content%", content);
		}
	}
}
