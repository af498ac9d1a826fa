/*
 * Declares an equalizer that can be switched on or off, given an audio source, and set to a voice
 * type.
 */
using UnityEngine;

namespace FrostweepGames.Plugins.Equalizer
{
    public interface IAudioEqualizer
    {
        bool IsActive { get; set; }

        void SetAudioSource(AudioSource source);

        void SetVoiceType(Enumerators.VoiceType type);
    }
}
