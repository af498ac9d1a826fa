/*
 * Changes how voices sound by adding chorus, reverb and high-pass filters to the scene's
 * AudioListener object and setting the pitch of one AudioSource. A lazily created singleton holds
 * the component, and Awake replaces that instance with itself. Awake finds the listener and a
 * source, adds the three filters, and resets to the default preset. SetAudioSource can then
 * redirect pitch changes to another source. SetVoiceType switches the filters on or off and loads
 * preset parameters, and turning IsActive off resets everything to the default preset.
 */
using UnityEngine;

namespace FrostweepGames.Plugins.Equalizer
{
    public class AudioEqualizer : MonoBehaviour, IAudioEqualizer
    {
        /// <summary>
        /// Awake also writes this field, so any instance that wakes becomes the one that Instance
        /// returns.
        /// </summary>
        private static AudioEqualizer _Instance;
        private static object _Sync = new object();

        public static AudioEqualizer Instance
        {
            get
            {
                lock (_Sync)
                {
                    if (_Instance == null)
                    {
                        // AddComponent on an active new GameObject runs Awake at once, which sets
                        // _Instance to this same component before the assignment here.
                        _Instance = new GameObject("[Singleton] Audio Equalizer").AddComponent<AudioEqualizer>();
                    }

                    return _Instance;
                }
            }
        }

        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private AudioListener _audioListener;

        [SerializeField]
        private AudioChorusFilter _chorusFilter;

        [SerializeField]
        private AudioReverbFilter _reverbFilter;

        [SerializeField]
        private AudioHighPassFilter _highPassFilter;

        /// <summary>
        /// Only stored and returned; SetVoiceType does not read it, so presets apply whether or not
        /// the equalizer is active.
        /// </summary>
        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Turning the equalizer off disables all filters and restores pitch 1 before the
                // flag changes; turning it on applies no preset by itself.
                if (!value)
                {
                    SetVoiceType(Enumerators.VoiceType.DEFAULT);
                }

                _isActive = value;
            }
        }

        private void Awake()
        {
            _Instance = this;

            // Takes the first listener and source found. Filters added to the listener's object
            // process all audio that the listener hears.
            _audioListener = FindObjectOfType<AudioListener>();
            _audioSource = FindObjectOfType<AudioSource>();
            _chorusFilter = _audioListener.gameObject.AddComponent<AudioChorusFilter>();
            _reverbFilter = _audioListener.gameObject.AddComponent<AudioReverbFilter>();
            _highPassFilter = _audioListener.gameObject.AddComponent<AudioHighPassFilter>();

            // Starts with all three filters disabled and pitch 1, so the added filters are silent
            // until a preset is chosen.
            SetVoiceType(Enumerators.VoiceType.DEFAULT);
        }

        public void SetAudioSource(AudioSource source)
        {
            _audioSource = source;
        }

        public void SetVoiceType(Enumerators.VoiceType type)
        {
            // Without a listener there are no filters to set, so the call does nothing.
            if (_audioListener == null)
                return;

            // Only TEENAGER and ROBOT have their own branch; DEFAULT, HUMAN and MONSTER all take
            // the default branch.
            switch (type)
            {
                // Teenager preset: no high-pass filter, a chorus with full wet mix over a 0.69 dry
                // mix, heavy reverb, and pitch raised by 10 percent.
                case Enumerators.VoiceType.TEENAGER:
                    _highPassFilter.enabled = false;
                    _reverbFilter.enabled = true;
                    _chorusFilter.enabled = true;

                    _chorusFilter.dryMix = 0.69f;
                    _chorusFilter.wetMix1 = 1f;
                    _chorusFilter.wetMix2 = 1f;
                    _chorusFilter.wetMix3 = 1f;
                    _chorusFilter.delay = 24.54f;
                    _chorusFilter.rate = 3.78f;
                    _chorusFilter.depth = 0.64f;

                    // Pitch is set on the source, so it changes only that source's playback,
                    // including its speed, and not the other audio reaching the listener.
                    _audioSource.pitch = 1.1f;

                    _reverbFilter.dryLevel = 0f;
                    _reverbFilter.room = 0f;
                    _reverbFilter.roomHF = 0f;
                    _reverbFilter.roomLF = 0f;
                    _reverbFilter.decayTime = 20f;
                    _reverbFilter.decayHFRatio = 1.37f;
                    _reverbFilter.reflectionsLevel = -3880f;
                    _reverbFilter.reflectionsDelay = 0.165f;
                    _reverbFilter.reverbLevel = -3577f;
                    _reverbFilter.reverbDelay = 0.0366f;
                    _reverbFilter.hfReference = 7958f;
                    _reverbFilter.lfReference = 634f;
                    _reverbFilter.diffusion = 24.6f;
                    _reverbFilter.density = 95.8f;
                    break;
                // Robot preset: a high-pass filter at about 595 Hz with strong resonance removes
                // the low end, and a fast, deep chorus adds a metallic wobble.
                case Enumerators.VoiceType.ROBOT:
                    _highPassFilter.enabled = true;
                    _reverbFilter.enabled = true;
                    _chorusFilter.enabled = true;

                    _highPassFilter.cutoffFrequency = 595.5f;
                    _highPassFilter.highpassResonanceQ = 10f;

                    _chorusFilter.dryMix = 0.3f;
                    _chorusFilter.wetMix1 = 0.91f;
                    _chorusFilter.wetMix2 = 1f;
                    _chorusFilter.wetMix3 = 1f;
                    _chorusFilter.delay = 8.35f;
                    _chorusFilter.rate = 17.28f;
                    _chorusFilter.depth = 0.9f;

                    _audioSource.pitch = 1.1f;

                    // The reverb room level is not set here, so it keeps whatever value the
                    // previous preset left (0 after TEENAGER).
                    _reverbFilter.dryLevel = 0f;
                    _reverbFilter.roomHF = -8662f;
                    _reverbFilter.roomLF = -3380f;
                    _reverbFilter.decayTime = 6.1f;
                    _reverbFilter.decayHFRatio = 1.42f;
                    _reverbFilter.reflectionsLevel = -4655f;
                    _reverbFilter.reflectionsDelay = 0.142f;
                    _reverbFilter.reverbLevel = -5521f;
                    _reverbFilter.reverbDelay = 0f;
                    _reverbFilter.hfReference = 9831f;
                    _reverbFilter.lfReference = 717f;
                    _reverbFilter.diffusion = 31f;
                    _reverbFilter.density = 60.6f;
                    break;
                // Disables all three filters and restores normal pitch; the filter parameters keep
                // their last values for the next preset.
                default:
                    _highPassFilter.enabled = false;
                    _reverbFilter.enabled = false;
                    _chorusFilter.enabled = false;

                    _audioSource.pitch = 1f;
                    break;
            }
        }
    }
}
