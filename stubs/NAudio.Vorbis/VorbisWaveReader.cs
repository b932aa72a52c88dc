/*
 * Replaces the NAudio.Vorbis package: VorbisWaveReader, an Ogg Vorbis file read as IEEE float
 * samples through NVorbis, in the members AutoDisposeFileReader uses.
 */
using System;
using NAudio.Wave;
using NVorbis;

namespace NAudio.Vorbis
{
    public class VorbisWaveReader : ISampleProvider, IDisposable
    {
        private readonly VorbisReader reader;

        public VorbisWaveReader(string fileName)
        {
            reader = new VorbisReader(fileName);
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(reader.SampleRate, reader.Channels);
        }

        public WaveFormat WaveFormat { get; }

        public int Read(float[] buffer, int offset, int count)
        {
            // NVorbis reads whole sample frames only
            return reader.ReadSamples(buffer, offset, count - count % WaveFormat.Channels);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
