// Stand-in for Android's Android.Speech.RecognizerIntent: the action and extras a speech
// recognition request and its answer use (Activity.StartActivityForResult plays the recognizer).
namespace Android.Speech
{
    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraPrompt = "android.speech.extra.PROMPT";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraResults = "android.speech.extras.RESULTS";
    }
}
