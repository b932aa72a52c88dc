/*
 * Wraps either an AudioFileReader or a Vorbis reader as one sample provider and disposes the
 * wrapped reader as soon as it reaches the end of its stream. Exactly one of the two fields is
 * set, chosen by the constructor used, and WaveFormat is copied from that reader at construction.
 */
using NAudio.Vorbis;
using NAudio.Wave;

namespace AllaVia.Services.Audio
{
    class AutoDisposeFileReader : ISampleProvider
    {
        private readonly AudioFileReader reader;
        private readonly VorbisWaveReader readerOGG;
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoDisposeFileReader"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public AutoDisposeFileReader(AudioFileReader reader)
        {
            this.reader = reader;
            this.WaveFormat = reader.WaveFormat;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoDisposeFileReader"/> class.
        /// </summary>
        /// <param name="reader">The ogg reader.</param>
        public AutoDisposeFileReader(VorbisWaveReader reader)
        {
            this.readerOGG = reader;
            this.WaveFormat = reader.WaveFormat;
        }
        /// <summary>
        /// Reads the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public int Read(float[] buffer, int offset, int count)
        {
            // After disposal every call returns 0 without touching the reader, which signals end
            // of stream to the consumer in NAudio's pull model.
            if (isDisposed)
            {
                return 0;
            }
            int read = reader != null ? reader.Read(buffer, offset, count) : readerOGG.Read(buffer, offset, count);
            // A read of 0 samples means the source is exhausted, so the reader is freed here
            // rather than by the caller.
            if (read == 0)
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                else
                {
                    readerOGG.Dispose();
                }
                isDisposed = true;
            }
            return read;
        }
        /// <summary>
        /// Gets the wave format.
        /// </summary>
        /// <value>
        /// The wave format.
        /// </value>
        public WaveFormat WaveFormat { get; private set; }
    }
}
