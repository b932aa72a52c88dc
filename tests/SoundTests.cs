/*
 * Custom responses with sound: a chat line through TwitchBot plays its sound through
 * AudioPlaybackEngine into the sound-device stand-in's WAV (ALLAVIA_WAVEOUT), converted to the
 * mixer's format; AntiSpam/ResponseAudioDelay holds a sound back but not the text; a sound that
 * can't be read is logged and the chat goes on.
 */
using System;
using System.IO;
using System.Threading;
using AllaVia.Services.Chat.Commands;
using Config = AllaVia.Utils.Config;
using Xunit;

namespace AllaVia.Tests
{
    public class SoundTests
    {
        static readonly string Output = Harness.Root + "sound_out.wav";

        // A 16-bit PCM sine tone in Sound/.
        static void WriteTone(string name, int rate, short channels, double seconds)
        {
            Directory.CreateDirectory(Harness.Root + "Sound");
            int frames = (int)(rate * seconds), bytes = frames * channels * 2;
            using (var w = new BinaryWriter(File.Create(Harness.Root + "Sound/" + name)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write(channels); w.Write(rate); w.Write(rate * channels * 2);
                w.Write((short)(channels * 2)); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(bytes);
                for (int i = 0; i < frames * channels; i++)
                    w.Write((short)(12000 * Math.Sin(2 * Math.PI * 440 * (i / channels) / rate)));
            }
        }

        static byte[] ReadOutput()
        {
            if (!File.Exists(Output))
                return new byte[0];
            using (var f = new FileStream(Output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var m = new MemoryStream())
            {
                f.CopyTo(m);
                return m.ToArray();
            }
        }

        // The output's length once the device has gone quiet.
        static long Settled()
        {
            long last = -1;
            Harness.WaitUntil(() => { long now = ReadOutput().Length, before = last; last = now; Thread.Sleep(400); return now == before; });
            return last;
        }

        // Seconds from the first to the last sounding frame written after byte offset `from`, per
        // channel of the stand-in's 32-bit float stereo output at 44100 Hz.
        static double[] Played(long from)
        {
            var wav = ReadOutput();
            if (wav.Length < 44)
                return new double[2];
            int data = 12;
            while (data + 8 <= wav.Length && new string(new[] { (char)wav[data], (char)wav[data + 1], (char)wav[data + 2], (char)wav[data + 3] }) != "data")
                data += 8 + BitConverter.ToInt32(wav, data + 4);
            Assert.Equal(3, BitConverter.ToInt16(wav, 20)); // IEEE float
            Assert.Equal(2, BitConverter.ToInt16(wav, 22));
            Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
            var span = new double[2];
            for (int c = 0; c < 2; c++)
            {
                long first = -1, last = -1;
                for (long at = Math.Max(from, data + 8) + c * 4, frame = 0; at + 4 <= wav.Length; at += 8, frame++)
                {
                    if (Math.Abs(BitConverter.ToSingle(wav, (int)at)) > 0.01)
                    {
                        if (first < 0)
                            first = frame;
                        last = frame;
                    }
                }
                span[c] = first < 0 ? 0 : (last - first + 1) / 44100.0;
            }
            return span;
        }

        [Fact]
        public void ChatResponsePlaysItsSoundIntoTheDevice()
        {
            Harness.Start();
            Config.Write("ResponseAudioDelay", "0", "AntiSpam");
            WriteTone("chime.wav", 22050, 1, 0.5); // mono at half the mixer's rate: converted
            ResponseCommands.AddNew("ring the chime", "Chime for %user%!", "chime.wav");
            long start = Settled();
            Harness.Say("ChimeViewer", "ring the chime");
            Assert.NotNull(Harness.BotSays("Chime for chimeviewer!"));
            Assert.True(Harness.WaitUntil(() => Played(start)[0] > 0.45, 5000), "no sound was played");
            Settled();
            foreach (double seconds in Played(start))
                Assert.InRange(seconds, 0.48, 0.52);
        }

        [Fact]
        public void DelayHoldsTheSoundBackAndUnreadableSoundIsLogged()
        {
            Harness.Start();
            Config.Write("ResponseAudioDelay", "0", "AntiSpam");
            WriteTone("blip.wav", 44100, 2, 0.3);
            ResponseCommands.AddNew("blip please", "Blip!", "blip.wav");
            File.WriteAllText(Harness.Root + "Sound/broken.wav", "not a sound");
            ResponseCommands.AddNew("broken sound", "Broken!", "broken.wav");
            ResponseCommands.AddNew("missing sound", "Missing!", "nowhere.ogg");

            long start = Settled();
            Harness.Say("BlipViewer", "blip please");
            Assert.NotNull(Harness.BotSays("Blip!"));
            Assert.True(Harness.WaitUntil(() => Played(start)[0] > 0.25, 5000), "the first blip was not played");

            // Inside the delay the text is still sent, the sound is not.
            Config.Write("ResponseAudioDelay", "60", "AntiSpam");
            start = Settled();
            Harness.Say("BlipViewer", "blip please");
            Assert.NotNull(Harness.BotSays("Blip!"));
            Assert.Equal(start, Settled());

            Config.Write("ResponseAudioDelay", "0", "AntiSpam");
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(TextWriter.Synchronized(errors));
            try
            {
                Harness.Say("BrokenViewer", "broken sound");
                Assert.NotNull(Harness.BotSays("Broken!"));
                Harness.Say("BrokenViewer", "missing sound");
                Assert.NotNull(Harness.BotSays("Missing!"));
                Assert.True(Harness.WaitUntil(() => errors.ToString().Contains("broken.wav") && errors.ToString().Contains("nowhere.ogg"), 5000), errors.ToString());
            }
            finally
            {
                Console.SetError(stderr);
            }

            // The chat path and the device go on after the failures.
            start = Settled();
            Harness.Say("BlipViewer", "blip please");
            Assert.NotNull(Harness.BotSays("Blip!"));
            Assert.True(Harness.WaitUntil(() => Played(start)[0] > 0.25, 5000), "the blip after the delay was not played");
        }
    }
}
