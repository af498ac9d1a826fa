using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.UI;

namespace FrostweepGames.Plugins.ExampleHost
{
    /// <summary>
    /// Arguments: the microphone's WAV file (none: no microphone), the voice dropdown index to pick, and a
    /// WAV file to write what the listener heard.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string microphone = args.Length > 0 ? args[0] : null;
            float inputEnds = 0f;

            if (microphone != null)
            {
                using (var reader = new WaveFileReader(microphone))
                    inputEnds = (float)reader.TotalTime.TotalSeconds;
            }

            Dropdown dropdown = ExampleScene.Build(microphone);
            bool busy = false;
            SpeechRepeater.Instance.StartedListeningEvent += () => busy = true;
            SpeechRepeater.Instance.EndedTalkingEvent += () => busy = false;

            var heard = new List<float>();
            // One frame of the listener's output: 44100 / 60 samples.
            var frame = new float[735];

            // Until the input has ended, the buffer holds only silence and the last recording has played back.
            for (int frames = 1; Time.time < inputEnds + 3f || busy; frames++)
            {
                Engine.RunFrame();

                if (frames == 1 && args.Length > 1)
                    dropdown.value = int.Parse(args[1]);

                AudioListener.GetOutputData(frame, 0);
                heard.AddRange(frame);
                int[] lit = frames % 15 == 0 ? ExampleScene.LitCells() : new int[0];

                if (lit.Any(count => count > 0))
                    Console.WriteLine($"{Time.time:0.00}s bars {string.Join(" ", lit)}");
            }

            if (args.Length > 2)
            {
                using (var writer = new WaveFileWriter(args[2], WaveFormat.CreateIeeeFloatWaveFormat(44100, 1)))
                    writer.WriteSamples(heard.ToArray(), 0, heard.Count);
            }
        }
    }
}
