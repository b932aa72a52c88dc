/*
 * Answers the cookie command with a fixed emote line and ignores all arguments.
 */
namespace AllaVia.Services.Chat.Commands
{
    class Cookie
    {
        public static void OnCallback(CArguments args)
        {
            Program.Bot.SendChatMessage("NomNom KannaNom");
        }
    }
}
