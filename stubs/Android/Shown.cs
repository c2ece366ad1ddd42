// Stand-in for the phone's screen and the apps behind it, for tests and tries: what Xamarin.Forms'
// Android platform would have shown (alerts) and the activities started.
// Each alert is recorded, printed and answered: with the next queued answer if any (a bool),
// otherwise by accepting it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public record Alert(string Title, string Message, string Accept, string Cancel, object Answer);

    public static class Shown
    {
        private static readonly object Subscriber = new object();
        private static bool _listening;

        // Lock the list while reading it: alerts arrive from any thread.
        public static List<Alert> Alerts { get; } = new List<Alert>();

        // Next answers, taken in order; when empty the alert is accepted.
        public static Queue<object> Answers { get; } = new Queue<object>();

        // Intents passed to Context.StartActivity (installer, viewer, browser).
        public static List<Intent> Intents { get; } = new List<Intent>();

        internal static void Listen()
        {
            lock (Subscriber)
            {
                if (_listening)
                    return;
                _listening = true;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                // With only a cancel button ("OK"), pressing it is the answer: false.
                bool byDefault = args.Accept != null || args.Cancel == null;
                object answer = Record(args.Title, args.Message, args.Accept, args.Cancel, byDefault);
                Task.Run(() => args.SetResult(answer is bool accepted ? accepted : byDefault));
            });
        }

        private static object Record(string title, string message, string accept, string cancel, object byDefault)
        {
            object answer;
            lock (Answers)
                answer = Answers.Count > 0 ? Answers.Dequeue() : byDefault;
            lock (Alerts)
                Alerts.Add(new Alert(title, message, accept, cancel, answer));
            string choices = string.Join("/", new[] { accept, cancel }.Where(c => c != null));
            Console.WriteLine($"ALERT: {title} | {message} | [{choices}] -> {answer}");
            return answer;
        }
    }
}
