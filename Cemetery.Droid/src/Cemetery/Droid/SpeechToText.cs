/*
 * Launches the platform speech recognizer in free-form mode and asks for a single best result,
 * which comes back to MainActivity tagged with VoiceRequest.
 */
using Android.Content;
using Android.Speech;
using cemetery;

[assembly: Xamarin.Forms.Dependency(typeof(Cemetery.Droid.SpeechToText))]
namespace Cemetery.Droid
{
    /// <summary>
    /// Starts Android's speech recognizer; MainActivity receives its words.
    /// </summary>
    public class SpeechToText : ISpeechToText
    {
        /// <summary>
        /// Request code that MainActivity.OnActivityResult checks to pick out recognizer results
        /// from other activity results.
        /// </summary>
        public const int VoiceRequest = 10;

        public void StartSpeechToText()
        {
            var voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
            voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
            voiceIntent.PutExtra(RecognizerIntent.ExtraPrompt, "Speak now");
            voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
            // Needs MainActivity.OnCreate to have run first, because Instance is null until then.
            MainActivity.Instance.StartActivityForResult(voiceIntent, VoiceRequest);
        }

        public void StopSpeechToText()
        {
        }
    }
}
