/*
 * Handles commands for moderators only; messages from anyone else are ignored. "title" and "game"
 * store the text from argument 1 on the bot, write an audit entry and start the stream update on a
 * background task without waiting for it. "command" passes add, edit and delete to CustomCmds,
 * using argument 2 as the command name and the text from argument 3 as its body. Any other
 * subcommand gets a usage reply. Command names that have no case fall through the switch and do
 * nothing.
 */
using System;
using System.Threading.Tasks;
using AllaVia.Services.WebService;

namespace AllaVia.Services.Chat.Commands
{
    class ModCommands
    {
        public static void OnCallback(CArgumentClient client, CArguments args)
        {
            string command = args.GetArg(0);
            string token1 = args.GetArg(1);

            if(!client.IsModerator())
                return;

          
            switch (command)
            {
                // Change Stream Title
                // !title Title of Stream
                case "title":
                    token1 = args.GetArgC(1);
                    Program.Bot.TitleText = token1;

                    AuditLog.Write(client.GetUsername(), "Stream Update", "Updated the stream title to \"" + token1 + "\"");
                    // Only the title slot is filled; the game and third slots receive "". The task
                    // is not awaited, so any failure inside it does not reach this handler.
                    Task.Run(() => TwitchBot.UpdateStreamInformationAsyc("", token1, ""));
                    break;

                // Change Stream Category/Game
                // !game Game Name
                case "game":
                    token1 = args.GetArgC(1);
                    Program.Bot.CategoryText = token1;

                    AuditLog.Write(client.GetUsername(), "Stream Update", "Updated the game category to \"" + token1 + "\"");
                    Task.Run(() => TwitchBot.UpdateStreamInformationAsyc(token1, "", ""));
                    break;

                // Add/Modify a new chat command
                // !command add|edit|delete [command name] [command text]
                case "command":
                    string key = args.GetArg(2);
                    string value;

                    if (token1.Equals("add"))
                    {
                        // Add
                        value = args.GetArgC(3);
                        // The same text is used as both the response and the help message.
                        CustomCmds.AddNew(key, value, value, client.GetUsername());
                        return;
                    }
                    
                    if (token1.Equals("edit"))
                    {
                        // Edit
                        value = args.GetArgC(3);
                        CustomCmds.CMD_Modify(key, value, client.GetUsername());
                        return;
                    }
                    
                    if(token1.Equals("delete"))
                    {
                        // Remove Command
                        CustomCmds.CMD_Remove(key, client.GetUsername());
                        return;
                    }

                    // Reached for an empty or unknown subcommand, for example "!command list".
                    Program.Bot.SendChatMessage(client.GetDisplayname() + ", the value is incorrect. The accepted values are \"add\", \"edit\" and \"delete\". Example \"!command add my_command This is an example command\"");
                    return;
            }
        }
    }
}
