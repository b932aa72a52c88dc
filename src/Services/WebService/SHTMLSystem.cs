/*
 * Dispatches web page requests to registered handlers. Each SHTML entry holds path fragments plus
 * a render callback and a post callback. The static RunCallBack and RunPostCallBack walk SHTMLs in
 * registration order and stop at the first entry that claims the page, so an earlier, broader
 * fragment hides later ones. Paths starting with /cp are claimed only by entries marked as control
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AllaVia.Services.Chat;

namespace AllaVia.Services.WebService
{
    class SHTMLSystem
    {
        public delegate void SHTMLCallbackFunction(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user);
        public delegate void SHTMLPostCallbackFunction(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req);

        /// <summary>
        /// Shared registry, read in list order by both dispatch methods.
        /// </summary>
        public static List<SHTML> SHTMLs = new List<SHTML>();

        public class SHTML
        {
            public SHTML(string[] list, SHTMLCallbackFunction callbackFunction, SHTMLPostCallbackFunction postCallback, bool isControlPanel)
            {
                foreach (var item in list)
                {
                    navItems.Add(item);
                }

                Callback = callbackFunction;
                PostCallback = postCallback;
                IsControlPanel = isControlPanel;
            }

            public List<string> navItems = new List<string>();
            public SHTMLCallbackFunction Callback { get; private set; }
            public SHTMLPostCallbackFunction PostCallback { get; private set; }
            public bool IsControlPanel { get; private set; }

            /// <summary>
            /// IsDefault also lets the entry claim the root path "/". MustEqual additionally
            /// requires the page to equal a fragment exactly, case included.
            /// </summary>
            public bool IsDefault = false;
            public bool MustEqual = false;

            /// <summary>
            /// Pages outside /cp are open to every entry; /cp pages are open only to control-panel
            /// entries.
            /// </summary>
            public bool CanViewPage(string page)
            {
                return !page.StartsWith("/cp") || IsControlPanel;
            }

            public bool RunCallBack(string page, ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
            {
                if (!CanViewPage(page))
                {
                    return false;
                }

                foreach (var navItem in navItems)
                {
                    // The page is lower-cased for the Contains test but not for the MustEqual
                    // test, so with MustEqual a fragment matches only a path with the same case.
                    if (page.ToLower().Contains(navItem) || (IsDefault && page.Equals("/")))
                    {
                        if (!MustEqual || page.Equals(navItem))
                        {
                            // A matching entry returns true even without a callback, which still
                            // ends the dispatch.
                            if (Callback != null)
                            {
                                Callback(ref utfString, urlfragments, validCookie, req, resp, post, user);
                            }
                            return true;
                        }
                    }
                }

                return false;
            }

            public bool RunPostCallBack(string page, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
            {
                if (!CanViewPage(page))
                {
                    return false;
                }

                foreach (var navItem in navItems)
                {
                    if (page.ToLower().Contains(navItem) || (IsDefault && page.Equals("/")))
                    {
                        if (!MustEqual || page.Equals(navItem))
                        {
                            if (PostCallback != null)
                            {
                                PostCallback(page, user, post, req);
                            }
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gives a form post to the first entry that claims the page; the entries after it are not
        /// tried.
        /// </summary>
        public static void RunPostCallBack(string page, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            foreach (var sht in SHTMLs)
            {
                if (sht.RunPostCallBack(page, user, post, req))
                {
                    return;
                }
            }
        }

        public static void RunCallBack(string page, ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            foreach (var sht in SHTMLs)
            {
                if (sht.RunCallBack(page, ref utfString, urlfragments, validCookie, req, resp, post, user))
                {
                    return;
                }
            }
        }
    }
}
