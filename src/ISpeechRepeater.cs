/*
 * Declares the repeater: start and stop on a microphone at a rate, list microphones, and three
 * progress events.
 */
namespace FrostweepGames.Plugins
{
    public interface ISpeechRepeater
    {
        event System.Action StartedListeningEvent;
        event System.Action StartedTalkingEvent;
        event System.Action EndedTalkingEvent;

        void StartTalking(string microphone = null, int frequency = 44100);

        void StopTalking();

        string[] GetMicrophones();
    }
}
