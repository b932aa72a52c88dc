using System;
using System.Collections.Generic;
using System.Linq;
using AllaVia.Utils;

namespace AllaVia.Services.WebService
{
    [Serializable]
    public class ChatStyle {
        public string StyleClass { get; set; }
        public string CSS { get; set; }
        public List<string> Users { get; set; }

        public ChatStyle(string styleClass)
        {
            StyleClass = styleClass;
            CSS = "";
            Users = new List<string>();
        }
    }
    public class PageModule {
        public enum Pages {
            Page_Invalid,
            Page_Setup,
            Page_Roles,
            Page_ChatCommands
        }

        /// <summary>
        /// Depending on the url string, the users get sent to that location
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static Pages GetPageEnum(string page) {
            if (page.Equals("setup"))
                return Pages.Page_Setup;

            if (page.Equals("roles"))
                return Pages.Page_Roles;

            if (page.Equals("commands"))
                return Pages.Page_ChatCommands;

            return Pages.Page_Invalid;
        }
        #region Utility
        /// <summary>
        /// Updates a specific config submitted by the website
        /// </summary>
        /// <param name="args">The Response HTTP</param>
        /// <param name="Variable">The Name of the Response</param>
        /// <param name="Category">The Location you're going to store it</param>
        /// <param name="Name">The Actual Name you're going to write to audit log</param>
        public static void UpdateConfig(WebServer.LoggedInUser user, string[] args, string Variable, string Category, string Name) {
            string value;

            //Get The Post Information, then Update The Config
            WebServer.GetPostInformation(args, Variable, out value);
            WebServer.FixOutputStrings(ref value);

            //Check if we have a a value first, then check for any differences, if there is one, log the change
            string oldValue = Config.Read(Variable, Category);
            if (oldValue != null && !oldValue.Equals(value)) {
                AuditLog.Write(user.username, Category, "Updated the " + Name +" to: " + value);
            }

            Config.Write(Variable, value, Category);
        }
        /// <summary>
        /// Variable displays a start to an HTML div
        /// </summary>
        /// <param name="half">a half sided div</param>
        /// <returns>returns the div key</returns>
        public static string DivStart(bool half = false)
        {
            if(!half)
               return "<div>";

            return "<div class=\"col-6 col-12-small\">";
        }

        /// <summary>
        /// The Tooltip Listed
        /// </summary>
        /// <param name="Name">The Text Anchor</param>
        /// <param name="Content">The Tool Tip</param>
        /// <returns></returns>
        public static string ToolTip(string Name, string Content) {
            return "<div class=\"tooltip\"><i class=\"fa-solid fa-circle-info\"></i> " + Name + "<div class=\"right\" style=\"width: 300%\"><div class=\"text-content\">" + Content + "</div><i></i></div></div>";
        }
        #endregion
        #region Input Elements
        /// <summary>
        /// An Elements Type
        /// </summary>
        public enum InputType {
            Text = 0,
            TextBox = 1,
            CheckBox = 2,
            Slider = 3
        }
        /// <summary>
        /// Create the value from an Input Type
        /// </summary>
        /// <param name="type">Type of Element input</param>
        /// <param name="ConfigID">The Config Variable</param>
        /// <param name="Section">The Config Category</param>
        /// <param name="Name">The Actual Name you're going to write to audit log</param>
        /// <param name="placeholder">Optional Placeholder</param>
        /// <param name="SliderMin">Slider Min Value</param>
        /// <param name="SliderMax">Slider Max Value</param>
        /// <returns>returns the HTML input element key</returns>
        public static string Input(InputType type, string ConfigID, string Section, string Name, string placeholder = "", int SliderMin = 0, int SliderMax = 100, string CustomStyle = "") {

            string html_value = $"<label for=\"{ConfigID}\">{Name}</label>";
            string checkbox_compare = "";

            switch (type)
            {
                case InputType.Text:
                    html_value += $"<input style=\"{CustomStyle}\" type=\"text\" id=\"{ConfigID}\" name=\"{ConfigID}\" placeholder=\"{placeholder}\" value=\"{Config.Read(ConfigID, Section)}\">";
                    break;

                case InputType.TextBox:
                    html_value += $"<textarea style=\"{CustomStyle}\" name=\"{ConfigID}\" id=\"{ConfigID}\" placeholder=\"{placeholder}\" rows=\"4\">{Config.Read("", ConfigID, Section)}</textarea>";
                    break;

                case InputType.CheckBox:
                    checkbox_compare = Config.Read(ConfigID, Section).Equals("true") ? "checked" : "";
                    html_value += $"<input style=\"{CustomStyle}\" type=\"checkbox\" id=\"{ConfigID}\" name=\"{ConfigID}\" {checkbox_compare}>";
                    break;

                case InputType.Slider:
                    html_value += $"<input style=\"width: 100%;{CustomStyle}\" type=\"range\" min=\"{SliderMin}\" max=\"{SliderMax}\" value=\"{Config.Read(placeholder, ConfigID, Section)}\" class=\"slider\" id=\"{ConfigID}\" name=\"{ConfigID}\">";
                    html_value += $"<label for=\"{ConfigID}\"><span id=\"{ConfigID}_output\"></span></label><script>var {ConfigID}slider = document.getElementById(\"{ConfigID}\");var {ConfigID}output = document.getElementById(\"{ConfigID}_output\"); {ConfigID}output.innerHTML = {ConfigID}slider.value; {ConfigID}slider.oninput = function() {{{ConfigID}output.innerHTML = this.value; }}</script>";
                    break;
            }

            return html_value;
        }
        public struct RadioItem {
            public string Value {
                get;
                set;
            }

            public string ConfigID {
                get;
                set;
            }

            public string Section {
                get;
                set;
            }
        }
        /// <summary>
        /// Generates a Radio Button List
        /// </summary>
        /// <param name="items">the list of items which will be defined by the users config, we're returning the ID of the item, used for what we currently have seleced</param>
        /// <param name="ConfigID">the config unique identifier</param>
        /// <param name="Section">the config section</param>
        /// <param name="Name">The Actual Name you're going to write to audit log</param>
        /// <returns></returns>
        public static string InputRadioList(string[] items, string ConfigID, string Section, string Name) {

            //The Name
            string html_value = $"<label for=\"{ConfigID}\">{Name}</label>";

            //Which Item would we like?
            int input = Config.Read(0, ConfigID, Section);

            //Create the Radio List
            for (int i = 0; i < items.Length; i++) {
                string check = i == input ? "checked" : "";

                html_value +=
                    $"<input type=\"radio\" id=\"{ConfigID}-{i}\" name=\"{ConfigID}\" {check} value=\"{i}\">" +
                    $"<label for=\"{ConfigID}-{i}\">{items[i]}</label>";
            }

            //Return the Element
            return html_value;
        }
        #endregion
        #region HTML Elements
        /// <summary>
        /// Generate a Div End
        /// </summary>
        /// <returns></returns>
        public static string DivEnd() {
            return "</div>";
        }

        /// <summary>
        /// Generate an Input or action button
        /// </summary>
        /// <param name="href"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ButtonItem(string href, string name)
        {
            return "<ul class=\"actions fit small\"><li><a href=\"" + href + "\" class=\"button primary fit small\">" + name + "</a></li></ul>";
        }
        #endregion
    }
}
