// Stand-in for the Unity engine's audio: clips, sources mixed into the listener's mono 44100 Hz output, its
// spectrum, a microphone fed from a WAV file, and filters that hold their values but do not shape the sound.
// It is not Unity; see the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Hanning
    }

    public class AudioClip : Object
    {
        internal float[] Data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, Data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(Data, offsetSamples * channels, data, 0, Math.Min(data.Length, Data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, Data, offsetSamples * channels, Math.Min(data.Length, Data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> All = new List<AudioSource>();

        private double _position;

        public AudioSource()
        {
            All.Add(this);
        }

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            _position = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// The next output sample: the clip is stepped through at its rate times pitch, and stops at its end.
        /// </summary>
        internal float Next()
        {
            if (!isPlaying)
                return 0f;

            float sample = clip.Data[(int)_position * clip.channels];
            _position += clip.frequency * pitch / (double)AudioListener.Frequency;
            isPlaying = (int)_position < clip.samples;
            return sample;
        }
    }

    public class AudioListener : Behaviour
    {
        internal const int Frequency = 44100;

        // The last output samples, enough for the largest spectrum of 8192 bins.
        private static readonly float[] _output = new float[16384];

        internal static void Mix()
        {
            int count = Frequency / 60;
            Array.Copy(_output, count, _output, 0, _output.Length - count);

            for (int i = _output.Length - count; i < _output.Length; i++)
            {
                _output[i] = AudioSource.All.Sum(source => source.Next());
            }
        }

        /// <summary>
        /// The last samples.Length samples of the output; the host reads what was heard through it.
        /// </summary>
        public static void GetOutputData(float[] samples, int channel)
        {
            Array.Copy(_output, _output.Length - samples.Length, samples, 0, samples.Length);
        }

        /// <summary>
        /// Magnitudes of the last 2n output samples over n bins, Hann window. The output is mono, so both
        /// channels match.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int length = 2 * samples.Length;
            double[] hann = Window.Hann(length);
            var buffer = new Complex[length];

            for (int i = 0; i < length; i++)
            {
                buffer[i] = _output[_output.Length - length + i] * hann[i];
            }

            Fourier.Forward(buffer, FourierOptions.Matlab);

            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(buffer[i].Magnitude / samples.Length);
            }
        }
    }

    /// <summary>
    /// The devices are the input WAV files the host names. One recording at a time: a looping clip filled
    /// each frame with the next rate/60 samples of the file, resampled, then silence once the file has ended.
    /// </summary>
    public static class Microphone
    {
        private static string _device;
        private static WaveFileReader _reader;
        private static ISampleProvider _input;
        private static AudioClip _clip;
        private static int _position;
        private static int _frames;

        public static string[] devices { get; set; } = new string[0];

        /// <summary>
        /// 0 and 0: the device takes any rate.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            End(_device);
            _reader = new WaveFileReader(deviceName);
            ISampleProvider input = _reader.ToSampleProvider();
            _input = new WdlResamplingSampleProvider(input.WaveFormat.Channels == 2 ? input.ToMono() : input, frequency);
            _device = deviceName;
            _position = 0;
            _frames = 0;
            _clip = AudioClip.Create(deviceName, lengthSec * frequency, 1, frequency, false);
            return _clip;
        }

        public static int GetPosition(string deviceName)
        {
            return _position;
        }

        public static bool IsRecording(string deviceName)
        {
            return _clip != null && (deviceName == null || deviceName == _device);
        }

        public static void End(string deviceName)
        {
            if (_clip == null || deviceName != _device)
                return;

            _reader.Dispose();
            _clip = null;
        }

        internal static void Advance()
        {
            if (_clip == null)
                return;

            int count = (int)((_frames + 1L) * _clip.frequency / 60 - _frames * (long)_clip.frequency / 60);
            var buffer = new float[count];
            int read = 0;
            int got;
            _frames++;

            while (read < count && (got = _input.Read(buffer, read, count - read)) > 0)
            {
                read += got;
            }

            foreach (float sample in buffer)
            {
                _clip.Data[_position] = sample;
                _position = (_position + 1) % _clip.samples;
            }
        }
    }

    public class AudioChorusFilter : Behaviour
    {
        public float dryMix, wetMix1, wetMix2, wetMix3, delay, rate, depth;
    }

    public class AudioReverbFilter : Behaviour
    {
        public float dryLevel, room, roomHF, roomLF, decayTime, decayHFRatio, reflectionsLevel, reflectionsDelay;
        public float reverbLevel, reverbDelay, hfReference, lfReference, diffusion, density;
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency, highpassResonanceQ;
    }
}
