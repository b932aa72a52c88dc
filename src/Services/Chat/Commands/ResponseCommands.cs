/*
 * Answers chat messages that exactly equal a stored trigger, case-sensitively. It can post a text
 * response, with client placeholders filled, and can play a sound file from the sound folder.
 * Entries are read once from the "custom_response" file as "message;response;sound" and kept in a
 * static list, which HasResponse and Reload both lock. Each entry carries its own sound timer, so
 * a sound replays only after the configured AntiSpam delay (default 5 seconds) has passed. AddNew,
 * Modify and Remove take 0-based indexes and rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using AllaVia.Services.Audio;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class ResponseCommands
    {
        public class CustomResponses
        {
            public CustomResponses(string command, string response, string sound)
            {
                this.command = command;
                this.response = response;
                this.sound = sound;

                // The timer starts at creation, so an entry's sound cannot play until the delay
                // has passed after loading or adding. Reload creates fresh entries and so restarts
                // every timer.
                this.sound_delay = DateTime.Now;
            }

            public string command { get; set; }
            public string response { get; set; }
            public string sound { get; set; }
            public DateTime sound_delay { get; set; }
        }
        static bool HasReadFile = false;
        public static List<CustomResponses> List = new List<CustomResponses>();

        public static void ReadFile()
        {
            if (HasReadFile)
                return;
            HasReadFile = true;

            string defaultText = "// Custom responses!\n" +
                "// Message ; Text Response ; Sound\n" +
                "uwu;OhISee\n";

            List<string> lines = FileSystem.ReadFile(FileSystem.FileType.TextType, "custom_response", defaultText);

            foreach (var line in lines)
            {
                if (line.Equals("") || line.StartsWith("//"))
                    continue;

                string[] tokens = line.Split(';');
                string response = "Default Response.";
                string sound = "";

                if (tokens.Length > 1)
                    response = tokens[1];

                // The default "uwu;OhISee" line has no third field, so its sound stays "" and no
                // audio plays.
                if (tokens.Length > 2)
                    sound = tokens[2];

                List.Add(new CustomResponses(tokens[0], response, sound));
            }
        }

        static void SaveToFile()
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (var input in List)
                {
                    lines.Add(input.command + ";" + input.response + ";" + input.sound);
                }
                FileSystem.WriteFile(FileSystem.FileType.TextType, "custom_response", lines);
            }
            catch
            {
                // We want to do nothing, when this happens.
            }
        }

        public static void AddNew(string command, string response, string sound)
        {

            List.Add(new CustomResponses(command, response, sound));
            SaveToFile();
        }

        public static void Modify(int id, string command, string response, string sound)
        {
            try
            {
                CustomResponses custom = List[id];
                custom.command = command;
                custom.response = response;
                custom.sound = sound;

                SaveToFile();
            }
            catch
            {
                // This SHOULD never happen!
                // If it does, just disregard.
            }
        }

        public static void Remove(int id)
        {
            try
            {
                List.RemoveAt(id);

                SaveToFile();
            }
            catch
            {
                // This SHOULD never happen!
                // If it does, just disregard.
            }
        }

        public static bool HasResponse(CArgumentClient client, string msg)
        {
            lock (List)
            {
                foreach (CustomResponses item in List)
                {
                    // Only the first entry with a matching trigger is used. It returns true even
                    // when its response and sound are both empty or the sound is still cooling
                    // down.
                    if (item.command.Equals(msg))
                    {
                        if (!item.response.Equals(""))
                        {
                            string text = item.response;
                            Common.ReplaceClientArguments(client, ref text);

                            Program.Bot.SendChatMessage(text);
                        }

                        if (!item.sound.Equals(""))
                        {
                            // The delay is measured in seconds against the last time this entry
                            // played. For example, with the default of 5, a trigger 3 seconds
                            // after the last sound posts the text but plays no audio.
                            if ((DateTime.Now - item.sound_delay).TotalSeconds > Config.Read(5, "ResponseAudioDelay", "AntiSpam"))
                            {
                                // The sound field is appended directly to the sound folder path,
                                // so it holds a file name relative to that folder.
                                AudioPlaybackEngine.Instance.PlaySound(FileSystem.GetSoundFolder() + item.sound);
                                item.sound_delay = DateTime.Now;
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public static void Reload()
        {
            if (Program.Bot == null)
                return;

            lock (List)
            {
                HasReadFile = false;
                List.Clear();
                ReadFile();
            }

            Program.PrintToConsole(false, ">> Reloaded Custom Responses");
        }
    }
}
