/*
 * Answers the eight-ball command with one of a fixed set of replies picked at random. Get8Ball
 * writes the picked reply into the caller's string, and both OnCallback and the %cmd_8ball%
 * placeholder in CustomCmds use it. OnCallback answers only when a question follows the command,
 * and it prefixes the reply with the caller's display name.
 */
using System;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class EightBall
    {
        public static void Get8Ball(ref string response)
        {
            // The cases cover 0 through 18. Whether 18 can come up depends on whether
            // Utils.Math.Random includes its upper bound. A value with no matching case leaves
            // response as it was passed in, which is "" from both callers.
            var eightRandom = Utils.Math.Random(0, 18);

            switch (eightRandom)
            {
                case 0:
                    response = "Yes!";
                    break;

                case 1:
                    response = "No.";
                    break;

                case 2:
                    response = "Yeah, sure. Let's go with that. Kappa";
                    break;

                case 3:
                    response = "....No Kappa";
                    break;

                case 4:
                    response = "It is certain.";
                    break;

                case 5:
                    response = "It is decidedly so.";
                    break;

                case 6:
                    response = "Without a doubt.";
                    break;

                case 7:
                    response = "You may rely on it.";
                    break;

                case 8:
                    response = "Most likely!";
                    break;

                case 9:
                    response = "Probably.";
                    break;

                case 10:
                    response = "It's not a bucket.";
                    break;

                case 11:
                    response = "The answer lies within the bucket. melridorAYAYA";
                    break;

                case 12:
                    response = "Better not tell you now!";
                    break;

                case 13:
                    response = "Cannot predict now.";
                    break;

                case 14:
                    response = "Concentrate and ask again.";
                    break;

                case 15:
                    response = "Don't count on it. KEKW";
                    break;

                case 16:
                    response = "My sources say no.";
                    break;

                case 17:
                    response = "Outlook not so good.";
                    break;
                case 18:
                    response = "Very doubtful. Kappa";
                    break;
            }
        }

        public static void OnCallback(CArgumentClient client, CArguments args)
        {
            // With no question after the command, the bot stays silent.
            if (args.GetArg(1).Equals(""))
                return;

            string text = "";
            Get8Ball(ref text);
            Program.Bot.SendChatMessage(client.GetDisplayname() + ", the 8-ball says... " + text);
        }
    }
}
