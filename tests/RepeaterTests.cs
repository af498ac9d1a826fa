/*
 * Feeds the shared repeater WAV files of tone and silence made by the fixture, runs frames, and
 * checks the events it raises and the clip it plays back. Each run of frames reads the file at the
 * same pace, so seconds of run match seconds of file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static FrostweepGames.Plugins.Tests.SceneFixture;

namespace FrostweepGames.Plugins.Tests
{
    [Collection("Scene")]
    public class RepeaterTests
    {
        /// <summary>
        /// Subscribes three new handlers and returns the list they fill; handlers from earlier
        /// calls stay attached and keep filling their own lists.
        /// </summary>
        private static List<string> Record()
        {
            var events = new List<string>();
            SpeechRepeater.Instance.StartedListeningEvent += () => events.Add("listening");
            SpeechRepeater.Instance.StartedTalkingEvent += () => events.Add("talking");
            SpeechRepeater.Instance.EndedTalkingEvent += () => events.Add("ended");
            return events;
        }

        [Fact]
        public void RepeatsAToneBetweenSilencesUntilStopped()
        {
            List<string> events = Record();
            // The first tone sounds from 1.5 s to 2 s of the file and the second from 4.5 s, so
            // four seconds reach only the first.
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (0.5f, 0.5f), (2.5f, 0f), (0.5f, 0.5f), (2f, 0f)), 44100);
            Run(4f);

            Assert.Equal(new[] { "listening", "talking", "ended" }, events);
            // The tone, then the 30 silent frames that end the recording.
            var played = new float[RepeaterSource.clip.samples];
            RepeaterSource.clip.GetData(played, 0);
            // Half a second of tone is 22050 samples and 30 frames of 735 add another 22050, about
            // 44100 in all.
            Assert.InRange(played.Length, 43000, 45000);
            // The tone's troughs fall at -0.5 within the first half of the clip, so the tone was
            // kept at its amplitude.
            Assert.InRange(played.Take(21000).Min(), -0.5f, -0.49f);
            Assert.Equal(0f, played.Skip(23000).Max());

            // The second tone comes after the stop.
            SpeechRepeater.Instance.StopTalking();
            // These three seconds cover the second tone at 4.5 to 5 s, yet no fourth event may
            // follow the stop.
            Run(3f);
            Assert.Equal(3, events.Count);
        }

        [Fact]
        public void RecordsAndPlaysBackAtTheRateAsked()
        {
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (0.5f, 0.5f), (1.5f, 0f)), 16000);
            Run(3f);

            Assert.Equal(16000, RepeaterSource.clip.frequency);
            // At 16000 Hz, half a second of tone and half a second of silent frames make about
            // 8000 + 8000 samples.
            Assert.InRange(RepeaterSource.clip.samples, 15500, 16500);
            SpeechRepeater.Instance.StopTalking();
        }

        [Fact]
        public void RepeatsAPhraseThatStartsAsTheBufferWraps()
        {
            List<string> events = Record();
            // The second tone sounds from 5 s to 5.5 s, with three seconds of silence after each
            // tone, so eight seconds cover both recordings.
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (0.5f, 0.5f), (3f, 0f), (0.5f, 0.5f), (3f, 0f)), 44100);
            Run(8f);

            Assert.Equal(2, events.Count(e => e == "talking"));
            SpeechRepeater.Instance.StopTalking();
        }

        [Fact]
        public void KeepsTheStartOfAPhraseAfterIdleWraps()
        {
            // The first recording ends at buffer position 22050; the second tone starts 551 samples
            // before the write head, while listening, passes that position again.
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (0.5f, 0.5f), (3.4875f, 0f), (0.5f, 0.5f), (1f, 0f)), 44100);
            Run(7f);

            var played = new float[RepeaterSource.clip.samples];
            RepeaterSource.clip.GetData(played, 0);
            // Half a second of tone is 22050 samples; its last loud sample just below that shows
            // the clip begins at the tone's first sample, the 551 before the write head included.
            Assert.InRange(Array.FindLastIndex(played, s => Mathf.Abs(s) > 0.01f), 22000, 22050);
            SpeechRepeater.Instance.StopTalking();
        }

        [Fact]
        public void SoundBelowNoiseLevelStartsNoRecording()
        {
            List<string> events = Record();
            // Half a second of tone peaking at 0.004 must raise no event, not even listening.
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (0.5f, 0.004f), (1f, 0f)), 44100);
            Run(3f);

            Assert.Empty(events);
            SpeechRepeater.Instance.StopTalking();
        }

        [Fact]
        public void RecordingIsCutAfterMaxTimeForCanTalking()
        {
            List<string> events = Record();
            SpeechRepeater.Instance.StartTalking(Wav((1.5f, 0f), (17f, 0.5f)), 44100);
            // Listening starts at 1.5 s and the recording is cut at 16.5 s while the tone still
            // sounds; the run stops at 18 s, before playing back about 15 s of clip could end, so
            // ended is absent.
            Run(18f);

            // maxTimeForCanTalking is 15 s; the tone goes on to 18.5 s.
            Assert.Equal(new[] { "listening", "talking" }, events);
            SpeechRepeater.Instance.StopTalking();
        }
    }
}
