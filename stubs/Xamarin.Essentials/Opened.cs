// Stand-in for the device's map, browser and launcher apps that Xamarin.Essentials hands
// addresses to: each address is printed as "OPEN: <address>" and recorded here in order.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Opened
    {
        // Lock on this list while reading it; the openers add to it under the same lock.
        public static List<string> Addresses { get; } = new List<string>();

        internal static void Open(string address)
        {
            lock (Addresses)
                Addresses.Add(address);
            Console.WriteLine("OPEN: " + address);
        }
    }
}
