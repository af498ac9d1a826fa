/*
 * Lists the voice presets that AudioEqualizer can apply to playback.
 */
namespace FrostweepGames.Plugins
{
    public class Enumerators
    {
        public enum VoiceType
        {
            DEFAULT,
            ROBOT,
            HUMAN,
            TEENAGER,
            MONSTER
        }
    }
}
