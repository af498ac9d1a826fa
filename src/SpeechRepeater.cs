/*
 * Repeats speech back to the user. A one-second looping microphone clip is copied in full each
 * frame. Speech is detected when more than five samples in a row reach noiseLevel. Samples are
 * collected until maxLoopWithoutRecord frames in a row pass with no detection, and are then played
 * through the attached AudioSource. Update does nothing until StartTalking is called. After
 * playback ends, listening resumes once timeToListenAgain has passed. Events fire when recording
 * starts, when playback starts and when playback ends, and StopTalking releases the microphone and
 * the playback clip.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FrostweepGames.Plugins
{
    [RequireComponent(typeof(AudioSource))]
    public class SpeechRepeater : MonoBehaviour, ISpeechRepeater
    {
        /// <summary>
        /// Start, not Awake, assigns the instance; objects made by Instance are set directly by the
        /// getter.
        /// </summary>
        private static ISpeechRepeater _Instance;
        private static object _Sync = new object();

        public static ISpeechRepeater Instance
        {
            get
            {
                lock (_Sync)
                {
                    if (_Instance == null)
                    {
                        _Instance = new GameObject("[Singleton] Speech Repeater").AddComponent<SpeechRepeater>();
                    }

                    return _Instance;
                }
            }
        }

        /// <summary>
        /// Seconds after StartTalking before speech detection begins.
        /// </summary>
        [SerializeField]
        private float initialTimeToListen = 1f;
        /// <summary>
        /// Seconds after playback ends before detection resumes.
        /// </summary>
        [SerializeField]
        private float timeToListenAgain = 1f;
        /// <summary>
        /// Absolute sample amplitude that counts as loud.
        /// </summary>
        [SerializeField]
        private float noiseLevel = 0.005f;
        /// <summary>
        /// Seconds after recording starts after which CheckingSpeech reports silence, so the
        /// quiet-frame counter runs out even during continuous speech.
        /// </summary>
        [SerializeField]
        private float maxTimeForCanTalking = 15f;
        /// <summary>
        /// Number of consecutive Update calls without detected speech that ends a recording.
        /// </summary>
        [SerializeField]
        private int maxLoopWithoutRecord = 30;

        private AudioSource _audioSource;

        private AudioClip _audioClip;

        private bool _isRecord;

        private bool _isPlaying;

        private bool _isReadyToRecord = true;

        private bool _isStarted;

        /// <summary>
        /// Read cursor into the ring buffer: the first sample not yet scanned or copied.
        /// </summary>
        private int _positionOfSamplesToPlay;

        /// <summary>
        /// Microphone write position for this frame, in samples.
        /// </summary>
        private int _positionOfLastSample;

        private int _loopWithoutRecording;

        private string _currentMicrophoneName = string.Empty;

        private float _timeToStartRecording;

        /// <summary>
        /// Zero means no time limit is running.
        /// </summary>
        private float _endTimeToTalking;

        /// <summary>
        /// Holds a full copy of the clip each frame; sized so a single GetData call fills it.
        /// </summary>
        private float[] _checkingSamples;

        private List<float> _workingData = new List<float>();

        public event System.Action StartedListeningEvent;
        public event System.Action StartedTalkingEvent;
        public event System.Action EndedTalkingEvent;

        void Start()
        {
            _Instance = this;
            _audioSource = GetComponent<AudioSource>();
        }

        void Update()
        {
            if (!_isStarted)
            {
                return;
            }

            // GetData at offset 0 copies the whole looping clip, so the samples between the cursor
            // and the write position are current.
            _positionOfLastSample = Microphone.GetPosition(_currentMicrophoneName);
            _audioClip.GetData(_checkingSamples, 0);

            Listen();

            if (_isRecord)
            {
                RecordSound();
            }

            // Playback end is detected when the source stops while _isPlaying is still set; the
            // event fires once, and the ready time is pushed timeToListenAgain seconds ahead.
            if (!_audioSource.isPlaying)
            {
                if (_isPlaying)
                {
                    if (EndedTalkingEvent != null)
                        EndedTalkingEvent();

                    _timeToStartRecording = Time.time + timeToListenAgain;
                    _isPlaying = false;
                }

                // This check also covers the first start, because StartTalking sets the ready time
                // initialTimeToListen seconds ahead.
                if (Time.time > _timeToStartRecording)
                {
                    _isReadyToRecord = true;
                }
            }
        }

        public void StartTalking(string microphone = null, int frequency = 44100)
        {
            if (string.IsNullOrEmpty(microphone))
            {
                return;
            }

            _currentMicrophoneName = microphone;

            int minFreq;
            int maxFreq;

            Microphone.GetDeviceCaps(microphone, out minFreq, out maxFreq);

            // Caps of 0 and 0 mean the device takes any rate.
            if ((minFreq != 0 || maxFreq != 0) && (frequency < minFreq || frequency > maxFreq))
                frequency = 44100;

            // Looping clip one second long, so the ring holds one second of samples; at 44100 Hz
            // this is 44100 samples per channel.
            _audioClip = Microphone.Start(microphone, true, 1, frequency);
            _checkingSamples = new float[_audioClip.samples * _audioClip.channels];

            _isStarted = true;
            _isRecord = false;
            _isPlaying = false;
            // Detection stays off until Update finds the initial delay has passed.
            _isReadyToRecord = false;
            _loopWithoutRecording = 0;
            _positionOfSamplesToPlay = 0;
            _positionOfLastSample = 0;
            _endTimeToTalking = 0;

            _timeToStartRecording = Time.time + initialTimeToListen;
        }

        public void StopTalking()
        {
            // _workingData becomes null here; Listen creates a new list before the next recording
            // starts.
            _checkingSamples = null;
            _workingData = null;
            _audioSource.Stop();
            _isStarted = false;
            Microphone.End(_currentMicrophoneName);

            if (_audioSource.clip != null)
            {
                // Destroys the playback clip that Listen created, so it is not leaked.
                Destroy(_audioSource.clip);
            }

            _audioSource.clip = null;
        }

        public string[] GetMicrophones()
        {
            return Microphone.devices;
        }

        /// <summary>
        /// Returns the buffer index where speech is detected between the cursor and the write
        /// position, or -1. When the write position has wrapped, for example with the cursor at
        /// 43000 and the write position at 500 in a 44100-sample ring, it scans 43000 to 44099
        /// first and then 0 to 499.
        /// </summary>
        private int CheckingSpeech()
        {
            int chunkSize = _checkingSamples.Length;
            int result;

            // Once the talking window expires, this always returns -1 until Listen clears the
            // limit.
            if (Time.time >= _endTimeToTalking && _endTimeToTalking != 0)
                return -1;

            if (_positionOfSamplesToPlay > _positionOfLastSample)
            {
                result = LoopCheckingSpeech(_positionOfSamplesToPlay, chunkSize);

                if (result > 0)
                {
                    return result;
                }
            }

            // After a wrap the second scan starts at 0; otherwise it runs from the cursor to the
            // write position.
            result = LoopCheckingSpeech(_positionOfSamplesToPlay > _positionOfLastSample ? 0 : _positionOfSamplesToPlay, _positionOfLastSample);

            return result;
        }

        /// <summary>
        /// Scans [point, maxPoint) and returns the index of the sixth loud sample in a row; any
        /// quiet sample resets the run. For example, if samples 100 to 105 are loud, it returns
        /// 105. The run is not carried between the two scans of a wrapped range.
        /// </summary>
        private int LoopCheckingSpeech(int point, int maxPoint)
        {
            int loudSamplesInRow = 0;

            for (int i = point; i < maxPoint; i++)
            {
                if (Mathf.Abs(_checkingSamples[i]) >= noiseLevel)
                {
                    loudSamplesInRow++;

                    if (loudSamplesInRow > 5)
                    {
                        return i;
                    }
                }
                else
                {
                    loudSamplesInRow = 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs only while detection is allowed. When idle and speech is found, recording starts.
        /// When idle and quiet, the cursor skips ahead. While recording, quiet frames are counted
        /// until playback starts, and any detection resets the count.
        /// </summary>
        private void Listen()
        {
            if (_isReadyToRecord)
            {
                int checkResult = CheckingSpeech();

                // The cursor moves to the sixth loud sample, so the five samples before it are not
                // included in the recording.
                if (!_isRecord && checkResult >= 0)
                {
                    if (checkResult >= 0)
                    {
                        _endTimeToTalking = Time.time + maxTimeForCanTalking;
                        _workingData = new List<float>();

                        if (StartedListeningEvent != null)
                            StartedListeningEvent();

                        _positionOfSamplesToPlay = checkResult;
                        _isRecord = true;
                    }
                }
                else
                {
                    if (checkResult < 0)
                    {
                        if (!_isRecord)
                        {
                            // Idle and quiet: the cursor jumps to the write position so old audio
                            // is not scanned again.
                            _positionOfSamplesToPlay = _positionOfLastSample;
                        }
                        else
                        {
                            _loopWithoutRecording++;

                            // With the default of 30 frames, playback starts after about half a
                            // second of quiet at 60 frames per second.
                            if (_loopWithoutRecording >= maxLoopWithoutRecord)
                            {
                                _endTimeToTalking = 0;
                                _isRecord = false;
                                _isPlaying = true;
                                _isReadyToRecord = false;
                                _loopWithoutRecording = 0;

                                if (StartedTalkingEvent != null)
                                    StartedTalkingEvent();

                                // _isRecord is already false, so Update will not call RecordSound
                                // this frame; this call copies the last samples before the clip is
                                // built.
                                RecordSound();

                                if (_audioSource.clip != null)
                                {
                                    Destroy(_audioSource.clip);
                                }

                                // Builds a mono clip sized to the collected samples, at the
                                // microphone's rate; spatialBlend 0 plays it as 2D sound.
                                _audioSource.clip = AudioClip.Create("Speech", _workingData.Count, 1, _audioClip.frequency, false);
                                _audioSource.spatialBlend = 0;
                                _audioSource.clip.SetData(_workingData.ToArray(), 0);
                                _audioSource.Play();
                            }
                        }
                    }
                    else
                    {
                        // Speech heard while recording resets the quiet-frame count.
                        _loopWithoutRecording = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Copies samples from the cursor to the write position, wrapping at the end of the buffer,
        /// then moves the cursor forward. For example, with the cursor at 44000 and the write
        /// position at 200, it copies 44000 to 44099 and then 0 to 199, leaving the cursor at 200.
        /// </summary>
        private void RecordSound()
        {
            int chunkSize = _checkingSamples.Length;

            if (_positionOfSamplesToPlay > _positionOfLastSample)
            {
                for (int i = _positionOfSamplesToPlay; i < chunkSize; i++)
                {
                    _workingData.Add(_checkingSamples[i]);
                }

                _positionOfSamplesToPlay = 0;
            }

            for (int i = _positionOfSamplesToPlay; i < _positionOfLastSample; i++)
            {
                _workingData.Add(_checkingSamples[i]);
            }

            _positionOfSamplesToPlay = _positionOfLastSample;
        }
    }
}
