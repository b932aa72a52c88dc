/*
 * Plays sound files (chat responses, alert sounds) through one mixer on the sound device. Each
 * file is read by AutoDisposeFileReader (Vorbis for .ogg) and converted to the mixer's format;
 * the device stops when the mixer runs dry and starts again with the next sound. A sound that
 * can't be read is logged.
 */
using System;
using System.Threading;
using NAudio.Vorbis;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AllaVia.Services.Audio
{
    class AudioPlaybackEngine
    {
        public static AudioPlaybackEngine Instance { get; } = new AudioPlaybackEngine(44100, 2);

        private readonly MixingSampleProvider mixer;
        private readonly object playLock = new object();
        private WaveOutEvent outputDevice;
        private int activeInputs;

        private AudioPlaybackEngine(int sampleRate, int channelCount)
        {
            mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelCount));
            mixer.MixerInputEnded += (s, e) => Interlocked.Decrement(ref activeInputs);
        }

        public void PlaySound(string path)
        {
            try
            {
                ISampleProvider input = path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase)
                    ? new AutoDisposeFileReader(new VorbisWaveReader(path))
                    : new AutoDisposeFileReader(new AudioFileReader(path));
                if (input.WaveFormat.Channels == 1 && mixer.WaveFormat.Channels == 2)
                {
                    input = new MonoToStereoSampleProvider(input);
                }
                if (input.WaveFormat.SampleRate != mixer.WaveFormat.SampleRate)
                {
                    input = new WdlResamplingSampleProvider(input, mixer.WaveFormat.SampleRate);
                }

                lock (playLock)
                {
                    if (outputDevice == null)
                    {
                        outputDevice = new WaveOutEvent();
                        outputDevice.Init(mixer);
                        outputDevice.PlaybackStopped += OnPlaybackStopped;
                    }
                    mixer.AddMixerInput(input);
                    Interlocked.Increment(ref activeInputs);
                    if (outputDevice.PlaybackState == PlaybackState.Stopped)
                    {
                        outputDevice.Play();
                    }
                }
            }
            catch (Exception e)
            {
                Program.PrintToConsole(true, "[AudioPlaybackEngine] Can't play \"" + path + "\": " + e.Message);
            }
        }

        // A sound added while the device was stopping would otherwise wait for the next one
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            lock (playLock)
            {
                if (activeInputs > 0 && outputDevice.PlaybackState == PlaybackState.Stopped)
                {
                    outputDevice.Play();
                }
            }
        }
    }
}
