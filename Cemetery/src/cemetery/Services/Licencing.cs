using System;
using System.Linq;

namespace Cemetery.Services
{
    /// <summary>
    /// The device's registration: its serial number, and the product key that the licence server
    /// accepts for it.
    /// </summary>
    public class Licencing
    {
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private readonly AppPreferences preferences = new AppPreferences(Android.App.Application.Context);

        public bool IsRegistered => preferences.getKey("PRODUCT_INTERNET_ACTIVATED") == "true";

        public string GetAppVersion()
        {
            return typeof(Licencing).Assembly.GetName().Version.ToString(3);
        }

        public string GetSerialNumber()
        {
            string serial = preferences.getKey("SERIAL_NUMBER");
            if (serial.Length < 11)
            {
                serial = GenerateSerialKey("H");
                preferences.setKey("SERIAL_NUMBER", serial);
            }
            return serial;
        }

        /// <summary>
        /// A random AAAA-AAAA-AAAA serial whose character at index 10 is the marker.
        /// </summary>
        public string GenerateSerialKey(string marker)
        {
            char[] serial = Enumerable.Range(0, 14).Select(i => i == 4 || i == 9 ? '-' : Letters[Random.Shared.Next(Letters.Length)]).ToArray();
            serial[10] = marker[0];
            return new string(serial);
        }

        public bool ValidateProductKey(string productKey)
        {
            if (string.IsNullOrEmpty(productKey) || !new Webservice().IsActivated(GetSerialNumber(), productKey))
                return false;
            preferences.setKey("PRODUCT_INTERNET_ACTIVATED", "true");
            return true;
        }
    }
}
