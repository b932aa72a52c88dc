/*
 * Detects an emote pyramid that one user builds over consecutive messages, such as 1, 2, 3, 4, 3,
 * 2, 1 emotes, and announces it in chat. Static fields carry progress between messages: the user,
 * the current row position and whether rows are still growing. A message from another user, or one
 * that breaks the layout, resets progress.
 */
using System;
using TwitchLib.Client.Models;

namespace AllaVia.Services.Chat.Commands
{
    class EmotePyramid
    {
        static bool pyramid = false;
        static bool pyramid_increase = true;
        static int pyramid_pos = 0;
        static string pyramid_user = "";

        static void Reset()
        {
            pyramid = false;
            pyramid_increase = true;
            pyramid_pos = 0;
            pyramid_user = "";
        }

        public static void DoEmoteCheck(CArgumentClient user, ChatMessage chatmsg)
        {
            if (!user.GetUsername().Equals(pyramid_user))
            {
                Reset();
                pyramid_user = user.GetUsername();
            }

            bool start = false;
            int last_startindex = 0;
            int last_endindex = 0;

            int loop_count = 0;

            // The first emote must start at index 0. Each later emote must start exactly two
            // characters after the end of the previous one, which allows one space between them. A
            // row may hold at most pyramid_pos + 1 emotes; only this upper bound is checked.
            foreach (var emote in chatmsg.EmoteSet.Emotes)
            {
                int StartIndex = emote.StartIndex;
                int EndIndex = emote.EndIndex;

                if (!start)
                {
                    if (StartIndex > 0)
                    {
                        Reset();
                        return;
                    }
                    start = true;
                }
                else
                {
                    if (loop_count > pyramid_pos || StartIndex != last_endindex)
                    {
                        Reset();
                        return;
                    }

                    // A row of two or more emotes reached at position 3, which is the fourth row,
                    // marks the peak and switches to shrinking.
                    if (pyramid_pos == 3)
                    {
                        pyramid = true;
                        pyramid_increase = false;
                    }
                }
                last_endindex = EndIndex + 2;
                loop_count++;
            }

            // A message with no emotes skips the loop but still moves the position.
            if (pyramid_increase)
                pyramid_pos++;
            else
                pyramid_pos--;

            // Tracing 1-2-3-4-3-2-1 gives positions 1, 2, 3, then 2, 1, 0, and -1 on the last row,
            // which triggers the announcement.
            if (pyramid_pos < 0 && pyramid)
            {
                Program.Bot.SendChatMessage("EMOTE PYRAMID !!! Pog");
                Reset();
            }
        }
    }
}
