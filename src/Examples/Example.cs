/*
 * Demonstrates the three plugins together. Awake fetches the speech repeater, visualizer and
 * equalizer singletons and hooks up the voice dropdown. Start quits if no microphone exists;
 * otherwise it enables drawing, points the equalizer at the repeater's AudioSource, subscribes
 * logging handlers, and starts capture on the first microphone at 44100 Hz. Changing the dropdown
 * selects a voice preset.
 */
using FrostweepGames.Plugins.Equalizer;
using FrostweepGames.Plugins.Visualizer;
using UnityEngine;
using UnityEngine.UI;

namespace FrostweepGames.Plugins.Examples
{
    public class Example : MonoBehaviour
    {
        private ISpeechRepeater _repeater;
        private IAudioVisualizer _visualizer;
        private IAudioEqualizer _equalizer;

        public Dropdown voiceTypeDropdown;

        private void Awake()
        {
            _repeater = SpeechRepeater.Instance;
            _visualizer = AudioVisualizer.Instance;
            _equalizer = AudioEqualizer.Instance;

            voiceTypeDropdown.onValueChanged.AddListener(VoiceTypeDropdownOnValueChangedHandler);
        }

        private void Start()
        {
            string[] microphones = _repeater.GetMicrophones();

            // With no microphone there is nothing to capture, so none of the events are
            // subscribed.
            if (microphones.Length == 0)
                return;

            _visualizer.IsDraw = true;

            // The equalizer's pitch must act on the source that plays back recorded speech, which
            // lives on the repeater's object; the cast holds because Instance creates a
            // SpeechRepeater.
            _equalizer.SetAudioSource((SpeechRepeater.Instance as SpeechRepeater).gameObject.GetComponent<AudioSource>());
            _repeater.StartedListeningEvent += StartedListeningEventHandler;
            _repeater.EndedTalkingEvent += EndedTalkingEventHandler;
            _repeater.StartedTalkingEvent += StartedTalkingEventHandler;

            // Events are subscribed first so that no notification from the new capture is missed.
            _repeater.StartTalking(microphones[0], 44100);
        }

        private void StartedTalkingEventHandler()
        {
            Debug.Log("StartedTalkingEventHandler");
        }

        private void EndedTalkingEventHandler()
        {
            Debug.Log("EndedTalkingEventHandler");
        }

        private void StartedListeningEventHandler()
        {
            Debug.Log("StartedListeningEventHandler");
        }

        private void Update()
        {
        }

        void OnDestroy()
        {

        }

        /// <summary>
        /// Dropdown index 1 maps to ROBOT and 2 to TEENAGER; index 0 or any other value resets to
        /// the default voice.
        /// </summary>
        private void VoiceTypeDropdownOnValueChangedHandler(int index)
        {
            _equalizer.IsActive = true;

            switch (index)
            {
                case 1:
                {
                    _equalizer.SetVoiceType(Enumerators.VoiceType.ROBOT);
                    break;
                }
                case 2:
                {
                    _equalizer.SetVoiceType(Enumerators.VoiceType.TEENAGER);
                    break;
                }
                default:
                {
                    _equalizer.SetVoiceType(Enumerators.VoiceType.DEFAULT);
                    // Switching the equalizer off calls SetVoiceType(DEFAULT) again, so the reset
                    // is applied twice.
                    _equalizer.IsActive = false;
                    break;
                }
            }
        }
    }
}
