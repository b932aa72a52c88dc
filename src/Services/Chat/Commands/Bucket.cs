/*
 * Answers the bucket command. It builds a bucket-facts text for the first argument, and that text
 * depends on whether the caller is the broadcaster. It then fills in client and %target%
 * placeholders and posts the result to chat.
 */
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class Bucket
    {
        public static void OnCallback(CArgumentClient client, CArguments args)
        {
            string text = "";
            string target = args.GetArg(1);

            Common.BucketFacts(ref text, target, client.IsBroadcaster());

            Common.ReplaceClientArguments(client, ref text);
            Common.ReplaceString(ref text, "%target%", target);
            Program.Bot.SendChatMessage(text);
        }
    }
}
