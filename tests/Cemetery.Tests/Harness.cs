using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cemetery.Tests
{
    /// <summary>
    /// What every test starts from: the web service stand-in on this machine, a fresh storage
    /// root, and the app started by its launcher activity.
    /// </summary>
    public static class Harness
    {
        public static readonly EdgeService.Server Server = StartServer();

        static EdgeService.Server StartServer()
        {
            var server = EdgeService.Server.Start(EdgeService.Server.FreePort(), EdgeService.Server.DefaultDataFolder, Path.Combine(Path.GetTempPath(), "cemetery-uploads-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("CEMETERY_WEBSERVICE_URL", server.Url);
            return server;
        }

        /// <summary>
        /// Launches MainActivity on an empty storage root, as the phone's launcher would.
        /// </summary>
        public static Application Start()
        {
            _ = Server;
            string storage = Path.Combine(Path.GetTempPath(), "cemetery-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
            Environment.SetEnvironmentVariable("DEVICE_OFFLINE", null);
            lock (Shown.Alerts) Shown.Alerts.Clear();
            Shown.Answers.Clear();
            lock (Xamarin.Essentials.Opened.Addresses) Xamarin.Essentials.Opened.Addresses.Clear();
            while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync().Wait();

            var activity = new Cemetery.Droid.MainActivity();
            typeof(Cemetery.Droid.MainActivity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { null });
            return Application.Current;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("The condition was not met in time.");
                Thread.Sleep(50);
            }
        }

        public static Alert WaitForAlert(string title)
        {
            Alert alert = null;
            WaitFor(() => { lock (Shown.Alerts) alert = Shown.Alerts.LastOrDefault(a => a.Title == title); return alert != null; });
            return alert;
        }

        public static void Click(Button button)
        {
            ((IButtonController)button).SendClicked();
        }

        /// <summary>
        /// Runs a press that saves while the product's storage file can't be read, waits for the
        /// save to be refused, and puts the file back.
        /// </summary>
        public static void SaveFails(Page page, string file, Action press)
        {
            string stored = File.ReadAllText(file);
            File.WriteAllText(file, "");
            press();
            WaitForAlert("Save Error");
            WaitFor(() => !page.IsBusy);
            File.WriteAllText(file, stored);
        }

        public static Cemetery.Services.AppPreferences Preferences => new Cemetery.Services.AppPreferences(Android.App.Application.Context);
    }
}
