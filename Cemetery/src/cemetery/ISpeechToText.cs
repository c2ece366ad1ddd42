/*
 * Declares a start-and-stop pair of calls for speech-to-text capture.
 */
namespace cemetery
{
    public interface ISpeechToText
    {
        void StartSpeechToText();
        void StopSpeechToText();
    }
}
