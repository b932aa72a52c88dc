/*
 * Keeps a registry that maps interaction custom IDs to callbacks. AddReply and AddReplyV2 register
 * an ID only if it is not already present, so the first callback registered for an ID stays.
 * GetReply looks up the first matching entry. It calls the SocketMessageComponent callback when
 * the interaction is a message component and that callback is set, and otherwise it falls back to
 * the SocketInteraction callback.
 */
using Discord;
using Discord.WebSocket;
using System.Collections.Generic;
using static AllaVia.Services.Discord.CommandStruct;

namespace AllaVia.Services.Discord
{
    class Commands
    {
        public List<CommandStruct> List;

        public Commands()
        {
            this.List = new List<CommandStruct>();
        }

        public void AddReply(string CommandID, CommandCallback Callback)
        {
            if (HasCommand(CommandID))
                return;

            this.List.Add(new CommandStruct(CommandID, Callback));
        }

        public void AddReplyV2(string CommandID, CommandCallbackV2 CallbackV2)
        {
            if (HasCommand(CommandID))
                return;

            this.List.Add(new CommandStruct(CommandID, CallbackV2));
        }

        /// <summary>
        /// Linear, exact, case-sensitive comparison of IDs.
        /// </summary>
        public bool HasCommand(string CommandID)
        {
            foreach(var Cmd in List)
            {
                if(Cmd.CommandID.Equals(CommandID))
                    return true;
            }
            return false;
        }

        public void GetReply(string CommandID, SocketInteraction interaction)
        {
            foreach (var Cmd in List)
            {
                if (Cmd.CommandID.Equals(CommandID))
                {
                    var component = interaction as SocketMessageComponent;
                    // A component interaction for an entry that has only a plain callback still
                    // reaches that callback through the else branch.
                    if (component != null && Cmd.CallbackV2 != null)
                        Cmd.CallbackV2(component);
                    else if (Cmd.Callback != null)
                        Cmd.Callback(interaction);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Holds exactly one of the two callback kinds; the constructor chosen sets the other one to
    /// null.
    /// </summary>
    public class CommandStruct
    {
        public delegate void CommandCallback(SocketInteraction interaction);
        public delegate void CommandCallbackV2(SocketMessageComponent interaction);

        public CommandCallback Callback;
        public CommandCallbackV2 CallbackV2;

        public string CommandID { get; private set; }

        public CommandStruct(string CommandID, CommandCallback Callback) 
        {
            this.CommandID = CommandID;
            this.Callback = Callback;
            CallbackV2 = null;
        }

        public CommandStruct(string CommandID, CommandCallbackV2 CallbackV2)
        {
            this.CommandID = CommandID;
            Callback = null;
            this.CallbackV2 = CallbackV2;
        }

    }
}
