// Stand-in for the phone's launcher: starts the activity marked [Activity(MainLauncher = true)]
// in Cemetery.Droid as Android would (create it, OnCreate with no saved state), lets the
// Appearing work settle, then prints the page shown (main page, modals, popups) and the alerts.
// Usage: Host [seconds to wait at most, default 2]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 2;

Type activityType = Assembly.Load("Cemetery.Droid").GetTypes()
    .Single(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
var activity = (Activity)Activator.CreateInstance(activityType);
activityType.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
    .Invoke(activity, new object[] { null });

// Wait until the page and the alerts stop changing for half a second, or the time is up.
string screen = Describe();
int alerts = Shown.Alerts.Count;
var clock = System.Diagnostics.Stopwatch.StartNew();
var unchanged = System.Diagnostics.Stopwatch.StartNew();
while (clock.Elapsed.TotalSeconds < seconds && unchanged.ElapsedMilliseconds < 500)
{
    Thread.Sleep(100);
    string now = Describe();
    if (now != screen || Shown.Alerts.Count != alerts)
    {
        screen = now;
        alerts = Shown.Alerts.Count;
        unchanged.Restart();
    }
}
Console.Write(screen);
lock (Shown.Alerts)
{
    foreach (Alert alert in Shown.Alerts)
        Console.WriteLine($"Alert: {alert.Title} | {alert.Message} -> {alert.Answer}");
}
return 0;

static string Describe()
{
    var text = new StringBuilder();
    Page main = Xamarin.Forms.Application.Current?.MainPage;
    if (main == null)
        return "Page: (none)" + System.Environment.NewLine;
    var pages = new List<Page> { main };
    pages.AddRange(main.Navigation.ModalStack);
    pages.AddRange(Popups());
    foreach (Page page in pages)
        Walk(page, text);
    return text.ToString();
}

// Rg.Plugins.Popup's popup stack, when the app uses popups.
static IEnumerable<Page> Popups()
{
    object navigation = Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup")?.GetProperty("Instance")?.GetValue(null);
    object stack = navigation?.GetType().GetProperty("PopupStack")?.GetValue(navigation);
    return stack is IEnumerable popups ? popups.OfType<Page>() : Enumerable.Empty<Page>();
}

// Only visible elements are shown; a NavigationPage shows its current page.
static void Walk(Element element, StringBuilder text)
{
    if (element is VisualElement visual && !visual.IsVisible)
        return;
    switch (element)
    {
        case NavigationPage navigation:
            Walk(navigation.CurrentPage, text);
            return;
        case Page page:
            text.AppendLine($"Page: {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)}");
            break;
        case Label label:
            text.AppendLine($"Label: {label.Text}");
            break;
        case Entry entry:
            text.AppendLine($"Entry: {entry.Placeholder} = {entry.Text}");
            break;
        case Button button:
            text.AppendLine($"Button: {button.Text}");
            break;
    }
    foreach (Element child in element.LogicalChildren.ToList())
        Walk(child, text);
}
