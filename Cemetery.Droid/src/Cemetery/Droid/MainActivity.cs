/*
 * Hosts the Xamarin.Forms app on Android and passes speech recognition results back to shared
 * code. OnCreate sets the activity as Instance and configures AutoUpdate before Forms starts.
 * Recognizer results arrive in OnActivityResult, which forwards the top phrase and then always
 * signals that the session has ended.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Speech;
using cemetery;
using Xamarin.Forms;

namespace Cemetery.Droid
{
    [Activity(Label = "Cemetery", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IMessageSender
    {
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before LoadApplication so that SpeechToText.StartSpeechToText can launch the
            // recognizer through it.
            Instance = this;
            Samples.Droid.AutoUpdate.Context = this;
            Samples.Droid.AutoUpdate.Authority = PackageName + ".fileprovider";
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        /// <summary>
        /// The recognizer's words go to the notes popups as an "STT" message.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != SpeechToText.VoiceRequest)
                return;
            var words = data?.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
            if (resultCode == Result.Ok && words?.Count > 0)
                MessagingCenter.Send<IMessageSender, string>(this, "STT", words[0]);
            // Sent even on cancel or no match, so the Final message goes out whether or not a
            // phrase was sent.
            MessagingCenter.Send(DependencyService.Get<ISpeechToText>(), "Final");
        }
    }
}
