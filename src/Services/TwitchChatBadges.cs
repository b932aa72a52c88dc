/*
 * Holds one chat badge's name and its list of string key-value types.
 */
using System.Collections.Generic;

namespace AllaVia.Services
{
    public class TwitchChatBadges
    {
        public string badge_name;
        public List<KeyValuePair<string, string>> types;
    }
}
