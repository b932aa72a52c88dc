/*
 * Plays music in a Discord voice channel for the !join, !play, !music and !leave commands. A song
 * is a file (as given, or in Music/) or a link, which yt-dlp fetches; ffmpeg decodes it to 48 kHz
 * 16-bit stereo PCM written to the voice connection. Each command creates a new AudioService, so
 * the connections, the playlist and the lock that lets one song play at a time are static. While
 * a link plays (PlayingYouTube), further songs wait in the playlist and play after it.
 */
using Discord;
using Discord.Audio;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AllaVia.Utils;

namespace AllaVia.Services
{
    /// <summary>
    /// Instances hold no state of their own; every field is static, so calls made through separate
    /// instances share one set of connections, one playlist and one lock.
    /// </summary>
    public class AudioService
    {
        /// <summary>
        /// Raised by SendAudioAsync before it waits on PlayLock, so it is already true while a link
        /// waits behind another song, and lowered in its finally once the link and the queue behind
        /// it are done.
        /// </summary>
        public static bool PlayingYouTube = false;

        /// <summary>
        /// One voice connection per guild id. Play looks its connection up before each song and
        /// again when a song fails, so removing an entry in LeaveAudio is what ends playback in
        /// that guild.
        /// </summary>
        private static readonly ConcurrentDictionary<ulong, IAudioClient> ConnectedChannels = new ConcurrentDictionary<ulong, IAudioClient>();
        /// <summary>
        /// Songs paired with the text channel that asked for them. The queue is not keyed by guild,
        /// is drained only after a link finishes, and is emptied by LeaveAudio.
        /// </summary>
        private static readonly ConcurrentQueue<KeyValuePair<string, IMessageChannel>> Playlist = new ConcurrentQueue<KeyValuePair<string, IMessageChannel>>();
        /// <summary>
        /// Count 1: one playing loop at a time across all guilds; a later command waits in
        /// WaitAsync instead of failing.
        /// </summary>
        private static readonly SemaphoreSlim PlayLock = new SemaphoreSlim(1, 1);

        public async Task JoinAudio(IGuild guild, IVoiceChannel target)
        {
            // target is the caller's voice channel; null means they are in none, which is only
            // logged.
            if (target == null)
            {
                Program.PrintToConsole(false, "[Discord] [Music] The caller is not in a voice channel.");
                return;
            }

            // Already connected in this guild, or a channel of another guild: nothing happens, so
            // a second !join does not move the bot.
            if (ConnectedChannels.ContainsKey(guild.Id) || target.Guild.Id != guild.Id)
                return;

            var audioClient = await target.ConnectAsync();
            // TryAdd fails when another join for the same guild finished during the await; the
            // extra connection is then stopped, leaving only the stored one open.
            if (ConnectedChannels.TryAdd(guild.Id, audioClient))
                Program.PrintToConsole(false, "[Discord] [Music] Joined " + target.Name + " in " + guild.Name + ".");
            else
                await audioClient.StopAsync();
        }

        public async Task LeaveAudio(IGuild guild)
        {
            // Removing first makes a running Play see the connection gone: its next lookup fails,
            // and a copy that throws after StopAsync returns false, ending the caller's loop.
            if (!ConnectedChannels.TryRemove(guild.Id, out var audioClient))
                return;

            // Discards the queued songs of every guild, since the playlist is shared.
            while (Playlist.TryDequeue(out _)) { }
            await audioClient.StopAsync();
            Program.PrintToConsole(false, "[Discord] [Music] Left the voice channel in " + guild.Name + ".");
        }

        public async Task AddToPlaylist(string song, IMessageChannel channel)
        {
            // Only queues the song; nothing starts playing here. It plays after the next link that
            // SendAudioAsync finishes.
            Playlist.Enqueue(new KeyValuePair<string, IMessageChannel>(song, channel));
            await channel.SendMessageAsync("**" + song + "** was added to the playlist.");
        }

        public async Task SendAudioAsync(IGuild guild, IMessageChannel channel, string song)
        {
            if (!ConnectedChannels.ContainsKey(guild.Id))
            {
                await channel.SendMessageAsync("I am not in a voice channel, use **!join** first.");
                return;
            }

            bool link = IsLink(song);
            // The flag goes up before the lock is awaited, so it is set while the link is still
            // waiting its turn.
            if (link)
                PlayingYouTube = true;

            await PlayLock.WaitAsync();
            try
            {
                // After a link that played, each queued song plays in order and is announced in
                // its own channel; a lost connection ends the loop and leaves the rest queued. A
                // file played on its own does not drain the queue.
                if (await Play(guild, channel, song) && link)
                {
                    while (Playlist.TryDequeue(out var next))
                    {
                        if (!await Play(guild, next.Value, next.Key))
                            break;
                    }
                }
            }
            finally
            {
                // Cleared and released in finally, so a failure in Play can't keep the lock held
                // or the flag up.
                if (link)
                    PlayingYouTube = false;
                PlayLock.Release();
            }
        }

        public async Task PlayMusic(IGuild guild, IMessageChannel channel)
        {
            if (!ConnectedChannels.ContainsKey(guild.Id))
            {
                await channel.SendMessageAsync("I am not in a voice channel, use **!join** first.");
                return;
            }

            var folder = FileSystem.GetMusicFolder();
            // Files are ordered by path ignoring case, e.g. b.mp3, A.ogg, c.wav play as A.ogg,
            // b.mp3, c.wav; a missing folder counts as empty. The playlist is left alone.
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList() : new List<string>();
            if (files.Count == 0)
            {
                await channel.SendMessageAsync("There is no music in the Music folder.");
                return;
            }

            await PlayLock.WaitAsync();
            try
            {
                foreach (var file in files)
                {
                    if (!await Play(guild, channel, file))
                        break;
                }
            }
            finally
            {
                PlayLock.Release();
            }
        }

        private static bool IsLink(string song)
        {
            return song.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || song.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Plays one song to the end; false when the voice connection is gone.
        /// </summary>
        private static async Task<bool> Play(IGuild guild, IMessageChannel channel, string song)
        {
            // The connection is read once here; the catch compares against this same object, so it
            // can tell a !leave (or a later !join) from a real failure.
            if (!ConnectedChannels.TryGetValue(guild.Id, out var audioClient))
                return false;

            bool link = IsLink(song);
            // "pipe:0" makes ffmpeg read from its standard input. A file name is tried as given
            // first, then inside Music/, e.g. "song.mp3" becomes the music folder path plus
            // "song.mp3".
            string input = link ? "pipe:0" : File.Exists(song) ? song : FileSystem.GetMusicFolder() + song;
            // A missing file is reported but returns true, so a queue or folder loop goes on with
            // the next song.
            if (!link && !File.Exists(input))
            {
                await channel.SendMessageAsync("**" + song + "** was not found.");
                return true;
            }

            Process ytdlp = null, ffmpeg = null;
            try
            {
                await channel.SendMessageAsync("Now playing **" + (link ? song : Path.GetFileName(input)) + "**");
                // Decodes to raw 16-bit little-endian stereo at 48000 Hz, the PCM that
                // Discord.Net's CreatePCMStream takes.
                ffmpeg = StartProcess("ffmpeg", "-hide_banner -loglevel panic -i \"" + input + "\" -ac 2 -f s16le -ar 48000 pipe:1");
                var ffmpegInput = ffmpeg.StandardInput.BaseStream;
                // For a link, yt-dlp writes the download to its standard output (-o -) and a
                // background copy feeds it into ffmpeg; closing ffmpeg's input when the copy ends
                // or fails is what lets ffmpeg finish. A file needs no input, so the input is
                // closed at once.
                if (link)
                {
                    // Double quotes are removed so the link stays one quoted argument.
                    ytdlp = StartProcess("yt-dlp", "-o - \"" + song.Replace("\"", "") + "\"");
                    ytdlp.StandardInput.Close();
                    var download = ytdlp.StandardOutput.BaseStream;
                    _ = Task.Run(async () =>
                    {
                        try { await download.CopyToAsync(ffmpegInput); }
                        catch { }
                        finally { try { ffmpegInput.Close(); } catch { } }
                    });
                }
                else
                    ffmpegInput.Close();

                using (var discord = audioClient.CreatePCMStream(AudioApplication.Music))
                {
                    // Returns when ffmpeg's output ends; a broken connection or process lands in
                    // the catch.
                    await ffmpeg.StandardOutput.BaseStream.CopyToAsync(discord);
                    await discord.FlushAsync();
                }
                return true;
            }
            catch (Exception e)
            {
                // Logged only while the same connection is still stored, since a failure after
                // !leave is expected. The return value is the same test, so the caller's loop goes
                // on only while that connection is current.
                if (ConnectedChannels.TryGetValue(guild.Id, out var current) && current == audioClient)
                    Program.PrintToConsole(true, "[Discord] [Music] Could not play " + song + ": " + e.Message);
                return ConnectedChannels.TryGetValue(guild.Id, out current) && current == audioClient;
            }
            finally
            {
                // Both processes are killed even after a normal end, so neither outlives the song.
                StopProcess(ytdlp);
                StopProcess(ffmpeg);
            }
        }

        /// <summary>
        /// Standard input and output are both redirected so Play can feed and read them; no window
        /// opens.
        /// </summary>
        private static Process StartProcess(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo
            {
                FileName = file,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
        }

        /// <summary>
        /// Takes null for a process never started; errors from a process that already exited or was
        /// disposed are swallowed.
        /// </summary>
        private static void StopProcess(Process process)
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
                process?.Dispose();
            }
            catch { }
        }
    }
}
