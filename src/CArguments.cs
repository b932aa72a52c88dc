/*
 * One chat command line split into its words: argument 0 is the command name without its "!".
 */
using System;

namespace AllaVia
{
    public class CArguments
    {
        private readonly string[] args;
        private readonly CArgumentClient client;

        public CArguments(string line, CArgumentClient client)
        {
            this.client = client;
            args = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length > 0 && args[0].StartsWith("!"))
                args[0] = args[0].Substring(1);
        }

        // The argument at the index, or "" past the end.
        public string GetArg(int index)
        {
            return index >= 0 && index < args.Length ? args[index] : "";
        }

        // The rest of the line from the argument at the index.
        public string GetArgC(int index)
        {
            return index >= 0 && index < args.Length ? string.Join(" ", args, index, args.Length - index) : "";
        }

        public bool IsModerator()
        {
            return client != null && (client.IsModerator() || client.IsBroadcaster());
        }

        public CArgumentClient GetClient()
        {
            return client;
        }
    }
}
