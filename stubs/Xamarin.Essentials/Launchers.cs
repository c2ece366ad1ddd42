// Stand-in for Xamarin.Essentials' Launcher, Browser and Map: they open the address in the
// device's app for it, which here means Opened.Open (printed and recorded, as the caller
// wrote it).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public enum NavigationMode
    {
        None
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Opened.Open(uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException(nameof(uri));
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _))
                throw new UriFormatException("Not an absolute address: " + uri);
            Opened.Open(uri);
            return Task.CompletedTask;
        }
    }

    public static class Map
    {
        // geo:<lat>,<long>, with ?q=<escaped name> when the options name the place.
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            var address = "geo:" + latitude.ToString(CultureInfo.InvariantCulture) + ","
                + longitude.ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(options?.Name))
                address += "?q=" + Uri.EscapeDataString(options.Name);
            Opened.Open(address);
            return Task.CompletedTask;
        }
    }
}
