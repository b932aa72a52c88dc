using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AllaVia.Utils;
using static AllaVia.Services.WebServer;
using System.Net;

namespace AllaVia.Services.WebService
{
    //A Serialized Log, that stores its users, and their actions.
    class AuditLog
    {
        #region Serialized Log Data
        private static string _saveloc = FileSystem.GetDataFolder()+"auditlog.dat";
        [Serializable]
        public class LogData
        {
            public LogData(string user, string message, string @event, DateTime timestamp)
            {
                User = user;
                Message = message;
                Event = @event;
                Timestamp = timestamp;
            }

            public string User { get; set; }
            public string Message { get; set; }
            public string Event { get; set; }
            public DateTime Timestamp { get; set; }
        }
        public static List<LogData> _LogData = null;

        /// <summary>
        /// Loads a log into the system
        /// </summary>
        public static void Load()
        {
            //When there was an error grabbing the loads from the serialized data
            //Create new list nonetheless.

            FileStream fs = null;

            try
            {
                fs = new FileStream(_saveloc, FileMode.OpenOrCreate, System.IO.FileAccess.Read);

                if (fs.Length > 0)
                    _LogData = ReadLog(fs);
            }
            catch
            {
                Program.PrintToConsole(false, "Failed to read audit log at the destination: [" + _saveloc + "].");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }

            if (_LogData == null)
                _LogData = new List<LogData>();
        }
        /// <summary>
        /// Saves a log
        /// </summary>
        public static void Save()
        {
            //Try to overwrite the log data
            try
            {
                SaveSafe();
            }
            catch
            {

            }
            

        }

        /// <summary>
        /// Saves the log; a file problem is printed to the console.
        /// </summary>
        public static void SaveSafe()
        {
            FileStream fs = null;

            try
            {
                fs = File.Create(_saveloc);
                WriteLog(fs, _LogData);
            }
            catch
            {
                Program.PrintToConsole(false, "Failed to save audit log to file at the destination: [" + _saveloc + "].");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Reads the log entries from a stream
        /// </summary>
        private static List<LogData> ReadLog(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int count = reader.ReadInt32();
                var list = new List<LogData>();
                for (int i = 0; i < count; i++)
                {
                    string user = ReadText(reader);
                    string message = ReadText(reader);
                    string @event = ReadText(reader);
                    DateTime timestamp = DateTime.FromBinary(reader.ReadInt64());
                    list.Add(new LogData(user, message, @event, timestamp));
                }
                return list;
            }
        }

        /// <summary>
        /// Writes the log entries to a stream
        /// </summary>
        private static void WriteLog(Stream stream, List<LogData> data)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(data == null ? 0 : data.Count);
                if (data == null)
                    return;

                foreach (var log in data)
                {
                    WriteText(writer, log.User);
                    WriteText(writer, log.Message);
                    WriteText(writer, log.Event);
                    writer.Write(log.Timestamp.ToBinary());
                }
            }
        }

        private static string ReadText(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text != null);
            if (text != null)
                writer.Write(text);
        }
        #endregion
        /// <summary>
        /// Writes a log to the website
        /// </summary>
        /// <param name="User">null means its from a bot</param>
        /// <param name="Event">In which category</param>
        /// <param name="Message">The Message</param>
        public static void Write(string User, string Event, string Message) {
            try
            {
                _LogData.Insert(0, new LogData(User, Message, Event, DateTime.Now));
                Save();
            }
            catch //If the user modifies the log while the program is running.
            {
                
            }
        }
        /// <summary>
        /// Clears the Log Data
        /// </summary>
        public static void Clear()
        {
            try
            {
                _LogData.Clear();
                Save();
            }
            catch //If the user modifies the log while the program is running.
            {

            }
        }
        #region Reading User Input
        public static void DisplayPosts(ref string utfString, string page, string post)
        {
            //Get The Previous Page
            int current_nav = 0;

            //Print The Log Information
            List<LogData> log_list = _LogData;

            //Grab ID and nav from Url
            string[] post_array = post.Split('&');

            //Get Nav
            GetPostInformation(post_array, "navid", out string result);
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

            int listsize = log_list.Count;

            Common.DisplayList(ref utfString, page, "%log_pagenav%", current_nav, listsize, false);
        }

        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse resp, string post, LoggedInUser user)
        {
            if (!validCookie)
                return;

            //Clear Data
            string item;
            WebServer.GetPostInformation(urlfragments, "clear", out item);
            if (item.Equals("1"))
            {
                Clear();
                resp.AddHeader("refresh", "0.1; URL=logs.shtml");
                return;
            }


            //Display The Pages
            DisplayPosts(ref utfString, "logs.shtml", post);

            //Print The Log Information
            List<LogData> log_list = _LogData;
            try
            {
                string data = "";
                for (int i = 0; i < log_list.Count; i++)
                {
                    var log = log_list[i];
                    string user_tag = "";

                    //If There was no user, then it was the bots fault :)
                    if (string.IsNullOrEmpty(log.User))
                    {
                        user_tag = $"<span style=\"position: relative;left: 20px;\">AllaVia</span>";
                    }
                    else
                    {
                        //If this exists, then we can use this user's data
                        LoggedInUser user_grab = GetUser(log.User);
                        

                        if(user_grab != null)
                            user_tag = $"<span style=\"position: relative;left: 20px;\">{WebUtility.HtmlEncode(user_grab.DisplayName)}</span>";
                        else
                            user_tag = $"<a href=\"//twitch.tv/{WebUtility.HtmlEncode(log.User)}\"><i class=\"fa-brands fa-twitch\"></i>{WebUtility.HtmlEncode(log.User)}</a>";
                    }

                    // The message keeps the bold and line breaks its writers add; all else in it is shown as text
                    string message = WebUtility.HtmlEncode(log.Message);
                    foreach (string tag in new[] { "<b>", "</b>", "<br />", "<br/>" })
                        message = message.Replace(WebUtility.HtmlEncode(tag), tag);

                    data += $"<tr><td style=\"width: 20%\">{user_tag}</td><td><label for=\"toggle{i}\"><a style=\"cursor: pointer\"><i class=\"fa-solid fa-circle-info\"></i> {WebUtility.HtmlEncode(log.Event)}</a></label><input type=\"checkbox\" id=\"toggle{i}\" class=\"visually-hidden\"><span class=\"log-msg\">{message}</span></td><td style=\"width: 30%\">{log.Timestamp.ToString("MMMM dd, yyyy")}</td></tr>";
                }

                Common.ReplaceString(ref utfString, "%logs%", data);
            }
            catch (Exception ex)
            {
                Common.ReplaceString(ref utfString, "%logs%", ex.Message);
            }

        }
        #endregion
    }
}
