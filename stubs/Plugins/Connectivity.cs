// Stand-in for Plugin.Connectivity: the network state. Connected unless the environment
// variable DEVICE_OFFLINE is "1" or "true", read on each call so a test can flip it.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();
    }

    internal class Connectivity : IConnectivity
    {
        public bool IsConnected
        {
            get
            {
                var offline = Environment.GetEnvironmentVariable("DEVICE_OFFLINE");
                return !(offline == "1" || string.Equals(offline, "true", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
