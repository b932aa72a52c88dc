/*
 * Builds two navigation menus for each request and writes them into the page template. The
 * control-panel menu goes under "%cp_nav%" and is filtered by the logged-in user's type; the
 * public menu goes under "%nav%". Each entry is stored as a list item whose li tag holds a
 * placeholder unique to its index. When the entry is emitted, that placeholder becomes
 * class="active" if the request path contains one of the entry's match strings, and is cleared
 * otherwise. The user is looked up from the "userdata" cookie.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;

namespace AllaVia.Services.WebService
{

	// Navigation bar
	class Navigation
	{
		/// <summary>
		/// NavItem holds one menu entry: the user type required to see it, its li markup, and the
		/// fragments matched against the request path.
		/// </summary>
		private class NavItem
		{
			public UserType userType { get; set; }
			public string NavString { get; set; }

			public List<string> navItems;

			public NavItem()
			{
				navItems = new List<string>();
			}

			/// <summary>
			/// Only the path is lowercased, so fragments must be lowercase to match. Because this
			/// is a substring test, "/quote_edit.shtml" matches "quote_edit", and
			/// "/newsposts_edit.shtml" also matches "newsposts".
			/// </summary>
			public bool HasItem(string text)
			{
				foreach (string item in navItems)
				{
					if (text.ToLower().Contains(item))
					{
						return true;
					}
				}

				return false;
			}
		}
		/// <summary>
		/// The placeholder uses navlist.Count before the add, so it equals the index the entry will
		/// have; the third entry gets "%cp_active_nav_2%". The emit loops substitute by that same
		/// index, so entries must keep their order between adding and emitting.
		/// </summary>
		static private void AddNavigationURL(List<NavItem> navlist, string active, string href, string name, string[] navcheck, UserType userType = UserType.None)
		{
			NavItem navigation = new NavItem();

			navigation.userType = userType;
			navigation.NavString = String.Format("<li %{0}_{1}%><a href=\"{2}\">{3}</a></li>", active, navlist.Count, href, name);

			foreach (var navText in navcheck)
			{
				navigation.navItems.Add(navText);
			}

			navlist.Add(navigation);
		}

		/// <summary>
		/// An entry of type None is visible to everyone, and a user of type None or FullAccess sees
		/// every entry. Otherwise the types must match exactly, so a Moderator sees Moderator and
		/// None entries but not FullAccess ones.
		/// </summary>
		static public bool IsValidUserType(UserType nav, UserType user)
		{
			if (nav == UserType.None)
			{
				return true;
			}

			if (user == UserType.None || user == UserType.FullAccess)
			{
				return true;
			}

			if (nav == user)
			{
				return true;
			}

			return false;
		}

		static public void ReadInformation(ref string utfString, HttpListenerRequest req, HttpListenerResponse resp, string post)
		{
			LoggedInUser user = null;

			Cookie cookieUserData = req.Cookies["userdata"];
			// Without the cookie, the display name is set to "Invalid Cookie" and user stays null.
			if (cookieUserData == null)
			{
				Common.ReplaceString(ref utfString, "%user_displayname%", "Invalid Cookie");
			}
			else
			{
				user = WebServer.GetUser(cookieUserData.Value);
			}

			string navString = "";
			List<NavItem> navList = new List<NavItem>();

			AddNavigationURL(navList, "cp_active_nav", "index.shtml", "Home", new[] { "index" });
			AddNavigationURL(navList, "cp_active_nav", "../logout", "Logout", new[] { "logout" });

			AddNavigationURL(navList, "cp_active_nav", "newsposts.shtml", "News", new[] { "newsposts" }, UserType.FullAccess);
			AddNavigationURL(navList, "cp_active_nav", "accounts.shtml", "Accounts", new[] { "accounts" }, UserType.FullAccess);
			AddNavigationURL(navList, "cp_active_nav", "logs.shtml", "Audit Log", new[] { "logs" }, UserType.Moderator);
			AddNavigationURL(navList, "cp_active_nav", "discord.shtml", "Discord", new[] { "discord" }, UserType.FullAccess);
			AddNavigationURL(navList, "cp_active_nav", "twitch.shtml", "Twitch", new[] { "twitch" }, UserType.FullAccess);
			AddNavigationURL(navList, "cp_active_nav", "user.shtml", "User Settings", new[] { "user" }, UserType.None);

			AddNavigationURL(navList, "cp_active_nav", "spamprotection.shtml", "Spam Protection", new[] { "spamprotection" }, UserType.Moderator);
			AddNavigationURL(navList, "cp_active_nav", "quotes.shtml", "Quotes", new[] { "quotes", "quote_edit" }, UserType.Moderator);
			AddNavigationURL(navList, "cp_active_nav", "pointsystem.shtml", "Point System", new[] { "pointsystem" }, UserType.Moderator);
			AddNavigationURL(navList, "cp_active_nav", "commands.shtml", "Commands", new[] { "commands" }, UserType.Moderator);
			AddNavigationURL(navList, "cp_active_nav", "chattimers.shtml", "Chat Timers", new[] { "chattimers" }, UserType.Moderator);

			string requestPage = req.Url.AbsolutePath;
			for (int i = 0; i < navList.Count; i++)
			{
				var item = navList[i];
				// A null user passes this check, so every control-panel entry is listed when no
				// user was found.
				if (user == null || IsValidUserType(item.userType, user.Type))
				{
					string active = "";
					if (item.HasItem(requestPage))
					{
						active = "class=\"active\"";
					}

					navString += item.NavString;
					// The placeholder is unique to index i, so this replacement only touches the
					// entry just appended.
					Common.ReplaceString(ref navString, String.Format("%cp_active_nav_{0}%", i), active);
				}
			}


			Common.ReplaceString(ref utfString, "%cp_nav%", navString);

			navString = "";
			navList.Clear();
			AddNavigationURL(navList, "active_nav", "index.shtml", "News", new[] { "index", "news" });
			AddNavigationURL(navList, "active_nav", "commands.shtml", "Chat Commands", new[] { "commands" });
			AddNavigationURL(navList, "active_nav", "leaderboard.shtml", "Leaderboard", new[] { "leaderboard" });
			AddNavigationURL(navList, "active_nav", "cp", "Control Panel", new[] { "cp" });

			for (int i = 0; i < navList.Count; i++)
			{
				var item = navList[i];
				string active = "";
				// Index 0, the News entry, is also marked active for the site root "/", whose path
				// contains no fragment.
				if (item.HasItem(requestPage) || (i == 0 && requestPage.Equals("/")))
				{
					active = "class=\"active\"";
				}

				navString += item.NavString;
				Common.ReplaceString(ref navString, String.Format("%active_nav_{0}%", i), active);
			}

			Common.ReplaceString(ref utfString, "%nav%", navString);
		}


	}
}
