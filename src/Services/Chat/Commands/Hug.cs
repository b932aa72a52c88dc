/*
 * Posts a hug from the caller's display name to the first argument. It does nothing when no target
 * is given.
 */
using System;

namespace AllaVia.Services.Chat.Commands
{
    class Hug
    {
        public static void OnCallback(CArgumentClient client, CArguments args)
        {
            if (args.GetArg(1).Equals(""))
                return;

            Program.Bot.SendChatMessage(client.GetDisplayname() + " gave " + args.GetArg(1) + " a big hug! melridorAYAYA");
        }
    }
}
