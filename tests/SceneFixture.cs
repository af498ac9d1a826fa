using System;
using System.Collections.Generic;
using System.IO;
using FrostweepGames.Plugins.ExampleHost;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FrostweepGames.Plugins.Tests
{
    /// <summary>
    /// The plugin's singletons live for the whole process, as in a player: the example scene is built once,
    /// with no microphone, and runs two seconds; the tests then run one at a time.
    /// </summary>
    public class SceneFixture
    {
        // Bin 3 of the visualizer's 64: 3 * 44100 / 128 Hz.
        public const double ToneFrequency = 3 * 44100 / 128.0;

        public SceneFixture()
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            Dropdown = ExampleScene.Build(null);
            Run(2f);
            Console.SetOut(console);
            StartLog = log.ToString();
            MicrophoneStarted = Microphone.IsRecording(null);
        }

        public Dropdown Dropdown { get; }
        public string StartLog { get; }
        public bool MicrophoneStarted { get; }

        public static AudioSource RepeaterSource
        {
            get { return ((SpeechRepeater)SpeechRepeater.Instance).GetComponent<AudioSource>(); }
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds;

            while (Time.time < end)
            {
                Engine.RunFrame();
            }
        }

        /// <summary>
        /// Parts of a tone at 44100 Hz, each its length in seconds and amplitude; 0 is silence.
        /// </summary>
        public static float[] Tone(params (float seconds, float amplitude)[] parts)
        {
            var samples = new List<float>();

            foreach ((float seconds, float amplitude) in parts)
            {
                for (int i = 0; i < seconds * 44100; i++)
                {
                    samples.Add(amplitude * (float)Math.Sin(2 * Math.PI * ToneFrequency * i / 44100));
                }
            }

            return samples.ToArray();
        }

        public static string Wav(params (float seconds, float amplitude)[] parts)
        {
            string path = Path.GetTempFileName();
            float[] samples = Tone(parts);

            using (var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(44100, 1)))
                writer.WriteSamples(samples, 0, samples.Length);

            return path;
        }
    }

    [CollectionDefinition("Scene")]
    public class SceneCollection : ICollectionFixture<SceneFixture>
    {
    }
}
