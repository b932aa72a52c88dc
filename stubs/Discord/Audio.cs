/*
 * Replaces Discord.Net's Discord.Audio: a voice connection and its PCM stream. In place of a voice
 * server the stream writes the raw PCM it is sent (48 kHz, 16-bit, stereo) to a file, a device
 * stand-in, at the pace a voice connection plays it. The file is the environment variable
 * DISCORD_VOICE_OUT, by default voice_out.pcm in the current directory; each connection starts it
 * anew and every stream of that connection appends to it. Joining and leaving are told to the
 * gateway (see WebSocket.cs).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Discord.Audio
{
    public enum AudioApplication { Voice, Music, Mixed }

    public interface IAudioClient : IDisposable
    {
        Task StopAsync();
        AudioOutStream CreatePCMStream(AudioApplication application, int? bitrate = null, int bufferMillis = 1000, int packetLoss = 30);
    }

    public abstract class AudioOutStream : Stream
    {
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    internal class FileAudioClient : IAudioClient
    {
        private readonly Action<long> _onStop;
        internal readonly string Path;
        internal long BytesWritten;
        internal volatile bool Stopped;

        internal FileAudioClient(Action<long> onStop)
        {
            _onStop = onStop;
            Path = Environment.GetEnvironmentVariable("DISCORD_VOICE_OUT");
            if (string.IsNullOrEmpty(Path))
                Path = "voice_out.pcm";
            File.WriteAllBytes(Path, new byte[0]);
        }

        public AudioOutStream CreatePCMStream(AudioApplication application, int? bitrate = null, int bufferMillis = 1000, int packetLoss = 30)
        {
            if (Stopped)
                throw new InvalidOperationException("The voice connection is closed.");
            return new PcmFileStream(this, bufferMillis);
        }

        public Task StopAsync()
        {
            if (!Stopped)
            {
                Stopped = true;
                _onStop(Interlocked.Read(ref BytesWritten));
            }
            return Task.CompletedTask;
        }

        public void Dispose() { StopAsync(); }
    }

    internal class PcmFileStream : AudioOutStream
    {
        private const int BytesPerSecond = 48000 * 2 * 2;
        private readonly FileAudioClient _client;
        private readonly int _bufferMillis;
        private readonly Stopwatch _clock = new Stopwatch();
        private FileStream _file;
        private long _written;

        internal PcmFileStream(FileAudioClient client, int bufferMillis)
        {
            _client = client;
            _bufferMillis = bufferMillis;
            _file = new FileStream(client.Path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        }

        // Milliseconds of sound written but not yet played
        private long Ahead => _written * 1000 / BytesPerSecond - _clock.ElapsedMilliseconds;

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_client.Stopped || _file == null)
                throw new OperationCanceledException("The voice connection is closed.");
            _clock.Start();
            _file.Write(buffer, offset, count);
            _written += count;
            Interlocked.Add(ref _client.BytesWritten, count);
            var wait = Ahead - _bufferMillis;
            if (wait > 0)
                Thread.Sleep((int)wait);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            await Task.Run(() => Write(buffer, offset, count), cancellationToken);
        }

        // Waits until what was written has been played
        public override void Flush()
        {
            _file?.Flush();
            while (!_client.Stopped && Ahead > 0)
                Thread.Sleep((int)System.Math.Min(Ahead, 100));
        }

        public override Task FlushAsync(CancellationToken cancellationToken) { return Task.Run(() => Flush(), cancellationToken); }

        protected override void Dispose(bool disposing)
        {
            _file?.Dispose();
            _file = null;
            base.Dispose(disposing);
        }
    }
}
