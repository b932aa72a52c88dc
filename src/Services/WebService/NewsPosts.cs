/*
 * Stores news articles in a binary data file and renders them on the public index, the
 * single-article page and the control panel. SetupNewsPosts loads the list through a
 * BinaryFormatter limited by NewsArticleBinder; it must run first, because the other methods use
 * NewsArticles directly and it starts as null. CallPostFunction creates or edits articles from
 * form posts, and SaveNewsPosts rewrites the whole file. New articles are inserted at index 0, so
 * index 0 is the featured post and the paged list skips it. Article indexes appear in URLs and
 * hidden form fields, so they shift whenever an article is inserted or removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using AllaVia.Services.Chat;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;

namespace AllaVia.Services.WebService
{
	/// <summary>
	/// Date is set when the article is created. DateModified is reset on every edit in
	/// CallPostFunction.
	/// </summary>
	[Serializable()]
	public class NewsArticle
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Image { get; set; }

		public DateTime Date { get; set; }

		public DateTime DateModified { get; set; }

		public NewsArticle(string title, string description, string image)
		{
			Title = title;
			Description = description;
			Image = image;

			Date = DateTime.Now;
			DateModified = DateTime.Now;
		}
	}

	// Only lets the news posts data file resolve to the news article types
	sealed class NewsArticleBinder : SerializationBinder
	{
		/// <summary>
		/// The assembly and type names are joined into an assembly-qualified name and resolved.
		/// Only the list, the article and the article array are returned; the array is needed
		/// because a List&lt;T&gt; serializes its backing array. Any other type throws, and
		/// SetupNewsPosts reports that as a failed read.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == typeof(List<NewsArticle>) || type == typeof(NewsArticle) || type == typeof(NewsArticle[]))
			{
				return type;
			}

			throw new SerializationException("Unexpected type in news posts data file: " + typeName);
		}
	}

	class NewsPosts
	{
		static string newspost_saveloc = FileSystem.GetDataFolder() + "newsposts.dat";

		/// <summary>
		/// This stays null until SetupNewsPosts runs; after that it is never null.
		/// </summary>
		public static List<NewsArticle> NewsArticles = null;

		/// <summary>
		/// Longer descriptions are cut to this many characters plus "...": a 150-character
		/// description shows its first 100 characters followed by "...".
		/// </summary>
		private const int MAX_DESC_LENGTH = 100;

		public static void SetupNewsPosts()
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new NewsArticleBinder();
			FileStream file = null;
			try
			{
				// OpenOrCreate creates an empty file when none exists, so a first run reads length
				// 0 instead of throwing.
				file = new FileStream(newspost_saveloc, FileMode.OpenOrCreate, FileAccess.Read);

				// An empty file skips deserialization, leaving the list null until the fallback
				// below.
				if (file.Length > 0)
				{
					NewsArticles = (List<NewsArticle>)bf.Deserialize(file);
				}
			}
			catch
			{
				// Any read or type-check failure is only logged, and the articles fall back to an
				// empty list.
				Program.PrintToConsole(false, "[WebServer] Failed to read news posts data file at the destination: [" + newspost_saveloc + "].");
			}
			finally
			{
				if (file != null)
				{
					file.Close();
					file.Dispose();
				}
			}

			// This ensures callers always get a usable list, even after a missing, empty or
			// unreadable file.
			if (NewsArticles == null)
			{
				NewsArticles = new List<NewsArticle>();
			}
		}

		public static void SaveNewsPosts()
		{
			NewsArticles.OrderBy(x => x.Date.TimeOfDay).ToList();

			BinaryFormatter bf = new BinaryFormatter();
			FileStream file = null;
			try
			{
				// File.Create truncates any existing file, so each save writes the full current
				// list. A failure is logged and not rethrown.
				file = File.Create(newspost_saveloc);
				bf.Serialize(file, NewsArticles);
			}
			catch
			{
				Program.PrintToConsole(false, "Failed to save to news posts data file at the destination: [" + newspost_saveloc + "].");
			}
			finally
			{
				if (file != null)
				{
					file.Close();
					file.Dispose();
				}
			}
		}

		/// <summary>
		/// Parses the same "id" and "navid" paging values as the other list pages. It writes up to
		/// ten article cards into "%article_posts%" and the pagination into "%article_pages%", with
		/// page used as the base URL for the links.
		/// </summary>
		public static void DisplayPosts(ref string utfString, string page, string post)
		{
			int navStart = 0;
			int navSelect = 0;
			var navNews = NewsArticles;

			string[] postItems = post.Split('&');

			GetPostInformation(postItems, "id", out string retValue);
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

			int itemCount = navNews.Count;

			try
			{
				string displayContent = "";
				for (int i = navStart; i < navStart + 10; i++)
				{
					if (i >= itemCount)
						break;

					// Only a window starting at 0 contains index 0, so the first page shows
					// indices 1 to 9, which is nine cards.
					if (i != 0) // First one is displayed, so skip it to avoid duplicates
					{
						var item = navNews[i];

						string desc = item.Description;

						if (desc.Length > MAX_DESC_LENGTH)
						{
							desc = desc.Substring(0, MAX_DESC_LENGTH) + "...";
						}
						// The link carries the list index, which ReadInformation_Public resolves
						// back to an article with int.Parse.
						string articleUrl = String.Format("news.shtml?postid={0}", i);
						displayContent += "<article>" +
											"<header>" +
											"<span class=\"date\">" + item.Date.ToString("MMMM dd, yyyy") + "</span>" +
											"<h2><a href=\"" + articleUrl + "\">" + item.Title + "</a></h2>" +
											"</header>" +
											"<a href=\"" + articleUrl + "\" class=\"image fit\"><img src=\"" + item.Image + "\" alt=\"\" /></a>" +
											"<p>" + desc + "</p>" +
											"<ul class=\"actions special\">" +
											"<li><a href=\"" + articleUrl + "\" class=\"button\">Full Story</a></li>" +
											"</ul>" +
										   "</article>";
					}
				}

				Common.ReplaceString(ref utfString, "%article_posts%", displayContent);
			}
			catch
			{
				Common.ReplaceString(ref utfString, "%article_posts%", "");
			}

			Common.DisplayList(ref utfString, page, "%article_pages%", navSelect, itemCount, false);
		}
		/// <summary>
		/// Fills both the index-page placeholders (the list and the featured post) and the
		/// single-article placeholders. Any placeholder the template lacks is simply left alone by
		/// the replacement calls.
		/// </summary>
		public static void ReadInformation_Public(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, LoggedInUser user)
		{
			DisplayPosts(ref utfString, "index.shtml", post);

			try
			{
				// An empty list throws here, and the catch clears the featured placeholder.
				var latestArticle = NewsArticles[0];

				string desc = latestArticle.Description;

				if (desc.Length > MAX_DESC_LENGTH)
				{
					desc = desc.Substring(0, MAX_DESC_LENGTH) + "...";
				}

				string articleUrl = "news.shtml?postid=latest";
				string featuredPost = "<header class=\"major\">" +
						"<span class=\"date\">" + latestArticle.Date.ToString("MMMM dd, yyyy") + "</span>" +
						"<h2><a href=\"" + articleUrl + "\">" + latestArticle.Title + "</a></h2>" +
						"<p>" + desc + "</p>" +
						"</header>" +
						"<a href=\"" + articleUrl + "\" class=\"image main\"><img src=\"" + latestArticle.Image + "\" alt=\"\" /></a>" +
						"<ul class=\"actions special\">" +
						"<li><a href=\"" + articleUrl + "\" class=\"button large\">Full Story</a></li>" +
						"</ul>";

				Common.ReplaceString(ref utfString, "%featured_post%", featuredPost);
			}
			catch
			{
				Common.ReplaceString(ref utfString, "%featured_post%", "");
			}

			// These 404 defaults remain when postid is absent, non-numeric or out of range,
			// because each lookup failure is swallowed by its catch.
			string previewTitle = "404 - Article Not Found";
			string previewDesc = "<p>Sorry, but the article you were trying to read does not exist or have been moved.</p>" +
								 "<p>It looks like this was the result of either a mistyped address or an out-of-date bookmark in your web browser.</p>";

			string previewImg = "";
			string articleDate = "&#160;";

			// "latest" maps to index 0, the newest insert. Any other value is parsed as an index,
			// so postid=3 shows the fourth article.
			if (GrabPostInformation(urlfragments, "postid", out string retValue))
			{
				if (retValue.Equals("latest"))
				{
					try
					{
						var getItem = NewsArticles[0];
						articleDate = getItem.Date.ToString("MMMM dd, yyyy");
						previewTitle = getItem.Title;
						previewDesc = getItem.Description;
						previewImg = getItem.Image;
					}
					catch { }
				}
				else
				{
					try
					{
						var getItem = NewsArticles[int.Parse(retValue)];
						articleDate = getItem.Date.ToString("MMMM dd, yyyy");
						previewTitle = getItem.Title;
						previewDesc = getItem.Description;
						previewImg = getItem.Image;
					}
					catch { }
				}
			}

			Common.ReplaceString(ref utfString, "%article_date%", articleDate);
			Common.ReplaceString(ref utfString, "%article_header%", previewTitle);
			Common.ReplaceString(ref utfString, "%article_content%", previewDesc);
			Common.ReplaceString(ref utfString, "%article_img%", previewImg);
		}
		/// <summary>
		/// Runs only for the edit page. It reads the "item" index from the body, where -1 means a
		/// new article. type=Delete removes that index, saves, and redirects to the list after 0.1
		/// seconds. RemoveAt(-1) throws, and the catch ignores it.
		/// </summary>
		private static void ReadPostArgs(ref string utfString, HttpListenerRequest req, HttpListenerResponse resp, string post)
		{
			int currentItem = -1;

			string[] postItems = post.Split('&');

			if (req.Url.AbsolutePath.ToLower().Contains("newsposts_edit.shtml"))
			{
				GetPostInformation(postItems, "item", out string retValue);

				try
				{
					currentItem = int.Parse(retValue);
				}
				catch
				{
					currentItem = -1;
				}

				try
				{
					GetPostInformation(postItems, "type", out retValue);
					if (retValue.Equals("Delete"))
					{
						NewsArticles.RemoveAt(currentItem);
						SaveNewsPosts();
						resp.AddHeader("refresh", "0.1; URL=newsposts.shtml");
					}
				}
				catch { }
			}

			string retContent = "";

			try
			{
				retContent = String.Format("Modifying Article: {0}", currentItem);

				if (currentItem == -1)
				{
					retContent = "Creating new Article";
				}
				Common.ReplaceString(ref utfString, "%article_edit_id%", retContent);
			}
			catch { }

			// Each field lookup has its own try, so an index of -1 or one out of range leaves that
			// field empty; item=-1 gives an empty title, description and image.
			try
			{
				retContent = NewsArticles[currentItem].Title;
			}
			catch
			{
				retContent = "";
			}
			Common.ReplaceString(ref utfString, "%article_edit_id_title%", retContent);

			try
			{
				retContent = NewsArticles[currentItem].Description;
			}
			catch
			{
				retContent = "";
			}
			Common.ReplaceString(ref utfString, "%article_edit_id_desc%", retContent);


			try
			{
				retContent = NewsArticles[currentItem].Image;
			}
			catch
			{
				retContent = "";
			}
			Common.ReplaceString(ref utfString, "%article_edit_id_img%", retContent);

			try
			{
				// The hidden input carries the index into the form submission, where
				// CallPostFunction reads it as "item".
				retContent = String.Format("<input type=\"text\" name=\"item\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", currentItem);
				Common.ReplaceString(ref utfString, "%article_edit_id_form%", retContent);
			}
			catch
			{
				Common.ReplaceString(ref utfString, "%article_edit_id_form%", "");
			}
		}
		public static void ReadInformation_CP(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, LoggedInUser user)
		{
			// With an invalid cookie, none of the control-panel placeholders are filled.
			if (!validCookie)
			{
				return;
			}

			ReadPostArgs(ref utfString, req, resp, post);

			DisplayPosts(ref utfString, "newsposts.shtml", post);

			var articlesList = NewsArticles;

			try
			{
				string navContent = "";
				// Every article is listed here, without paging. Each row's form posts its index to
				// the edit page, and its Delete button adds type=Delete for ReadPostArgs.
				for (int i = 0; i < articlesList.Count; i++)
				{
					var item = articlesList[i];

					string articleControl = "<form method=\"post\" action=\"" + "newsposts_edit.shtml" + "\">" +
							String.Format("<input type=\"text\" name=\"item\" value=\"{0}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >", i) +
							"<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Edit\" class=\"primary\" /> " +
							"<input type=\"submit\" name=\"type\" class=\"button primary icon solid fa-pen small\" value=\"Delete\" />" +
							"</form>";

					navContent += "<tr><td style=\"width: 50%\">" + item.Title + "</td><td>" + item.Date.ToString("MMMM dd, yyyy") + "</td><td>" + articleControl + "</td></tr>";
				}

				Common.ReplaceString(ref utfString, "%articles%", navContent);
			}
			catch
			{ }

			try
			{
				// "Create Article" posts item=-1, which the edit page and CallPostFunction both
				// treat as a new article.
				string articlesControl = "<form method=\"post\" action=\"" + "newsposts_edit.shtml" + "\">" +
							"<input type=\"text\" name=\"item\" value=\"-1\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" +
							"<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Create Article\" class=\"primary\" />" +
						  "</form>";

				Common.ReplaceString(ref utfString, "%articles_buttons%", articlesControl);
			}
			catch
			{ }
		}
		/// <summary>
		/// Acts only when path contains "newsposts.shtml". An item index above -1 edits that
		/// article in place; -1 or lower inserts a new article at the front, making it the featured
		/// post. Each field passes through FixOutputStrings before it is stored. A missing or
		/// invalid index throws and is logged.
		/// </summary>
		public static void CallPostFunction(string path, LoggedInUser user, string post, HttpListenerRequest req)
		{
			// Check what page it was sent from.
			if (path.ToLower().Contains("newsposts.shtml"))
			{
				try
				{
					string[] postItems = post.Split('&');

					if (GrabPostInformation(postItems, "item", out string retValue))
					{
						int currentItem = int.Parse(retValue);

						GetPostInformation(postItems, "title", out retValue);
						FixOutputStrings(ref retValue);
						string articleTitle = retValue;

						GetPostInformation(postItems, "desc", out retValue);
						FixOutputStrings(ref retValue);
						string articleDesc = retValue;

						GetPostInformation(postItems, "img", out retValue);
						FixOutputStrings(ref retValue);
						string articleImg = retValue;

						if (currentItem > -1)
						{
							var article = NewsArticles[currentItem];

							// The old title is logged before it is overwritten.
							AuditLog.Write(user.username, "News Post", "Updated post <b>" + article.Title + "</b>");

							// We're editing an item
							article.Title = articleTitle;
							article.Description = articleDesc;
							article.Image = articleImg;
							article.DateModified = DateTime.Now;
						}
						else
						{
							AuditLog.Write(user.username, "News Post", "Created post <b>" + articleTitle + "</b>");

							// We're adding a new item
							NewsArticles.Insert(0, new NewsArticle(articleTitle, articleDesc, articleImg));
						}

						// The file is rewritten after each change, so a create or edit is
						// persisted as soon as it is made.
						SaveNewsPosts();
					}
				}
				catch (Exception e)
				{
					Program.PrintToConsole(false, "[WebServer] [Newsposts] Exception: " + e.Message);
				}
			}
		}
	}
}
