/*
 * Renders and handles the account admin pages from one handler. The list page shows ten users at a
 * time from WebServer's user list, each with edit and delete forms. The edit page fills a form for
 * an existing user, or a blank one for a new user. Posted values are read from the '&'-split body
 * with WebServer.GetPostInformation. Deleting, editing or creating a user changes the shared list,
 * writes an audit entry, calls SaveUsers and sends a refresh header back to accounts.shtml. A
 * failing step is caught so the rest of the page still renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;

namespace AllaVia.Services.WebService
{
    class Accounts
    {
        #region Read and Update Information
        /// <summary>
        /// Serves both accounts.shtml and accounts_edit.shtml, and the request path picks the
        /// branch. Without a valid cookie nothing is replaced, so the template placeholders stay as
        /// they are. `user` is the admin acting, and is named as the author of every audit entry
        /// written here.
        /// </summary>
        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse resp, string post, LoggedInUser user)
        {
            if (!validCookie)
                return;

            //Create Users When Ready
            List<LoggedInUser> users = AvailableUsers;
            int current_index = 0;
            int current_nav = 0;

            //Grab ID and nav from Url
            string[] post_array = post.Split('&');

            // "id" sets the first user listed. Only values above zero are taken, so a missing or
            // non-numeric value, or -1, keeps the list starting at 0.
            WebServer.GetPostInformation(post_array, "id", out string result);
            if (!result.Equals(""))
            {
                int temp_index = -1;
                try
                {
                    temp_index = int.Parse(result);
                }
                catch { }

                if (temp_index > 0)
                    current_index = temp_index;
            }

            //Get Nav
            WebServer.GetPostInformation(post_array, "navid", out result);
            // "navid" is handled the same way: only positive values count, and the result is
            // passed to DisplayList as the current page, 0 by default.
            if (!result.Equals(""))
            {
                int temp_index = -1;
                try
                {
                    temp_index = int.Parse(result);
                }
                catch { }

                if (temp_index > 0)
                    current_nav = temp_index;
            }

            //Get All People Listed and Store them in the Website
            string data = "";

            //Temporary Values
            int AccountSize = users.Count;

            try
            {
                // Lists at most ten users from current_index. For example, id=20 with 25 users
                // shows rows 20 to 24 and then stops at AccountSize.
                for (int i = current_index; i < current_index + 10; i++)
                {
                    if (i >= AccountSize)
                        break;

                    //Sequenced Values
                    LoggedInUser user_c = users[i];

                    //Edit and Delete buttons
                    string editForm = "<form method=\"post\" action=\"accounts_edit.shtml\">" + $"<input type=\"text\" name=\"item\" value=\"{i}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Edit\" class=\"primary\" /> <input type=\"submit\" name=\"type\" class=\"button primary icon solid fa-pen small\" value=\"Delete\" /></form>";

                    // The row's hidden "item" field carries the list index i to
                    // accounts_edit.shtml. The Delete button also posts type=Delete, which the
                    // edit branch acts on.
                    data += $"<tr><td style=\"width: 30%\">{user_c.DisplayName}</td><td style=\"width: 20%\">{user_c.Type}</td><td>{editForm}</td></tr>";
                }

                //Replace the Account List
                Common.ReplaceString(ref utfString, "%users%", data);
            }
            catch
            {
                //Error with getting accounts
                Common.ReplaceString(ref utfString, "%users%", "");
            }

            //Display Page list
            Common.DisplayList(ref utfString, "accounts.shtml", "%users_pagenav%", current_nav, AccountSize, false);


            // Edit page: "item" is the list index of the user to edit. If it doesn't parse it
            // becomes -1, which means creating a new user.
            if (req.Url.AbsolutePath.ToLower().Contains("accounts_edit.shtml"))
            {
                //Currently In Selection Menu

                //Get Current Selection
                int user_index = 0;
                WebServer.GetPostInformation(post_array, "item", out result);
                try
                {
                    user_index = int.Parse(result);
                }
                catch //returned post wasnt a valid form? probably changed the page or something. 
                {
                    user_index = -1;
                }

                //Delete User
                try
                {
                    WebServer.GetPostInformation(post_array, "type", out result);
                    // The audit entry is written before RemoveUser so that users[user_index] still
                    // names the deleted account. The list is then saved and the browser
                    // redirected. An index out of range throws into the catch and nothing is
                    // removed.
                    if (result.Equals("Delete"))
                    {
                        AuditLog.Write(user.username, "Accounts", $"Deleted account \"<b>{users[user_index].username}</b>\"");

                        WebServer.RemoveUser(user_index);
                        WebServer.SaveUsers();

                        //Redirect
                        resp.AddHeader("refresh", "0.1; URL=accounts.shtml");
                    }
                }
                catch
                {
                    
                }

                //First we update the title
                try
                {
                    // The title holds the %user_edit_username% placeholder, so this step must run
                    // before the username replacement below, which then fills in the edited user's
                    // name.
                    string pageADD = "Modifying the user: %user_edit_username%";
                    if (user_index == -1)
                        pageADD = "Create new User";
                    Common.ReplaceString(ref utfString, "%user_edit_id%", pageADD);
                }
                catch
                {

                }




                //Then we update the Input boxes
                try
                {
                    // With -1 or any index out of range the lookup throws and the catch blanks the
                    // field, which is how the create form gets empty inputs; the same applies to
                    // the display name below.
                    Common.ReplaceString(ref utfString, "%user_edit_username%", users[user_index].username);
                }
                catch
                {
                    Common.ReplaceString(ref utfString, "%user_edit_username%", "");
                }

                try
                {
                    Common.ReplaceString(ref utfString, "%user_edit_displayname%", users[user_index].DisplayName);
                }
                catch
                {
                    Common.ReplaceString(ref utfString, "%user_edit_displayname%", "");
                }

                //Form Input
                try
                {
                    // The hidden AccountID carries user_index back to accounts.shtml: -1 creates a
                    // user, any other value modifies that list entry. Only create mode adds a
                    // username box, so an existing username isn't edited here.
                    string item = $"<input type=\"text\" name=\"AccountID\" value=\"{user_index}\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >";

                    //Textboxes
                    if (user_index == -1)
                    {
                        item +=
                    "\n<label for=\"username\">Username</label>" +
                    "\n<input type=\"text\" name=\"username\" id=\"username\">"
                    ;
                    }

                    Common.ReplaceString(ref utfString, "%user_edit_form%", item);
                }
                catch
                {
                    Common.ReplaceString(ref utfString, "%user_edit_form%", "");
                }




                //Then update the specifics
                try
                {
                    string item = "";
                    int user_type_select = -1;
                    bool once = false;

                    //Grab the Current Selected
                    if (user_index > -1)
                        user_type_select = (int)users[user_index].Type;

                    //Grab all types of users
                    var valueList = Enum.GetValues(typeof(UserType));

                    //Enumarated the Types
                    for (int i = 0; i < valueList.Length; i++)
                    {
                        var type = (UserType)valueList.GetValue(i);

                        //Loop until we have a value, 1st item
                        string selected = "";

                        // Option values are positions i, which the save step casts back to
                        // UserType. The first position at or above the user's type value gets "
                        // selected", and `once` stops any later match. For example, a type value
                        // of 2 marks option 2. In create mode user_type_select stays -1, so no
                        // option is preselected.
                        if (user_type_select <= i && user_type_select > -1 && once == false)
                        {
                            once = true;
                            selected = " selected";
                        }



                        item += $"<option value=\"{i}\"{selected}>{type}</option>";
                    }
                    Common.ReplaceString(ref utfString, "%user_usertype%", item);
                }
                catch
                {

                }


            }
            else if (req.Url.AbsolutePath.ToLower().Contains("accounts.shtml"))
            {
                //Currently Browsers Accounts

                //Construct the Button
                try
                {
                    // Posts id=-1 to the edit page. With no "item" value there, parsing fails and
                    // the page opens in create mode.
                    string custom_button = "<form method=\"post\" action=\"accounts_edit.shtml\"><input type=\"text\" name=\"id\" value=\"-1\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" ><input type=\"submit\" class=\"button primary icon solid fa-pen small\" value=\"Create Account\" class=\"primary\" /></form>";
                    Common.ReplaceString(ref utfString, "%users_buttons%", custom_button);
                }
                catch
                {
                    
                }

                //Create or Edit User
                try
                {
                    // Runs only when the edit form posted AccountID. A non-numeric id throws to
                    // the catch and nothing is saved. Text fields pass through FixOutputStrings
                    // before use.
                    if (WebServer.GrabPostInformation(post_array, "AccountID", out var account))
                    {
                        int user_id_edit = int.Parse(account);

                        WebServer.GetPostInformation(post_array, "username", out account);
                        WebServer.FixOutputStrings(ref account);
                        string username = account;

                        WebServer.GetPostInformation(post_array, "password", out account);
                        WebServer.FixOutputStrings(ref account);
                        string password = account;

                        WebServer.GetPostInformation(post_array, "displayname", out account);
                        WebServer.FixOutputStrings(ref account);
                        string displayname = account;

                        WebServer.UserType usertype = WebServer.UserType.None;
                        WebServer.GetPostInformation(post_array, "usertype", out account);
                        try
                        {
                            // usertype stays None when the posted value isn't a number.
                            usertype = (WebServer.UserType)int.Parse(account);
                        }
                        catch
                        {
                            
                        }

                        // Modify: the display name and role are always replaced with the posted
                        // values, even empty ones. An empty password keeps the stored one.
                        if (user_id_edit > -1)
                        {
                            //Modify
                            LoggedInUser user_mod = WebServer.AvailableUsers[user_id_edit];
                            AuditLog.Write(user.username, "Accounts", $"Updated <b>{user_mod.username}</b> account information.");

                            
                            //Assign Values if possible
                            user_mod.DisplayName = displayname;
                            user_mod.Type = usertype;

                            //Check Password
                            if(!password.Equals(""))
                                user_mod.password = password;
                        }
                        else
                        {
                            //Create New User

                            AuditLog.Write(user.username, "Accounts", $"Created a new account \"<b>{username}</b>\" with the User Role <b>{usertype}</b>");

                            // The count taken before CreateUser is the index used for the new user
                            // if the list grew. For example, 5 users before means index 5. Only a
                            // non-empty display name is then set.
                            int count = WebServer.AvailableUsers.Count;
                            WebServer.CreateUser(username, password, usertype);
                            if (WebServer.AvailableUsers.Count > count && !displayname.Equals(""))
                                WebServer.AvailableUsers[count].DisplayName = displayname;
                        }

                        //Then save users to file
                        WebServer.SaveUsers();

                        //Redirect
                        resp.AddHeader("refresh", "0.1; URL=accounts.shtml");
                    }
                }
                catch 
                {
                    
                }
            }
        }
        #endregion
    }
}
