/*
 * Posts a shoutout with a channel link for the first argument. It does nothing when no name is
 * given.
 */
using System;

namespace AllaVia.Services.Chat.Commands
{
    class Shoutout
    {
        public static void OnCallback(CArguments args)
        {
            if (args.GetArg(1).Equals(""))
                return;

            Program.Bot.SendChatMessage("Go and check out " + args.GetArg(1) + "'s stream over at: twitch.tv/" + args.GetArg(1) + " melridorAYAYA");
        }
    }
}
