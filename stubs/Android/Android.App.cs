// Stand-in for Android's Android.App namespace as the app calls it: the application context,
// the activity base class (lifecycle, results, and the speech recognizer reached through
// StartActivityForResult), the activity result codes and the [Activity] attribute.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Speech;

namespace Android.App
{
    public static class Application
    {
        // The context the app reads everywhere; a plain one until an activity is created.
        public static Context Context { get; internal set; } = new Context();
    }

    public enum Result
    {
        Ok = -1,
        Canceled = 0,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Context = this;
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        // The speech recognizer is the one activity answering here: it "hears" the words of
        // ANDROID_DICTATION_WORDS and hands them back at once. Other actions are only recorded.
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action != RecognizerIntent.ActionRecognizeSpeech)
            {
                StartActivity(intent);
                return;
            }
            string words = System.Environment.GetEnvironmentVariable("ANDROID_DICTATION_WORDS");
            Console.WriteLine("SpeechRecognizer: " + (string.IsNullOrEmpty(words) ? "(nothing heard)" : words));
            if (string.IsNullOrEmpty(words))
            {
                OnActivityResult(requestCode, Result.Canceled, null);
                return;
            }
            var data = new Intent();
            data.PutStringArrayListExtra(RecognizerIntent.ExtraResults, new List<string> { words });
            OnActivityResult(requestCode, Result.Ok, data);
        }
    }
}
