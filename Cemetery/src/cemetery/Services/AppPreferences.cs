/*
 * Reads and writes string settings by key in a private preferences file.
 */
using Android.Content;

namespace Cemetery.Services
{
    /// <summary>
    /// The app's settings, kept in Android's shared preferences.
    /// </summary>
    public class AppPreferences
    {
        private const string PreferenceName = "CemeteryPreferences";
        private readonly ISharedPreferences sharedPreferences;

        public AppPreferences(Context context)
        {
            sharedPreferences = context.GetSharedPreferences(PreferenceName, FileCreationMode.Private);
        }

        public string getKey(string key)
        {
            // A key that is missing reads as an empty string.
            return getKey(key, "");
        }

        public string getKey(string key, string defaultValue)
        {
            return sharedPreferences.GetString(key, defaultValue);
        }

        public void setKey(string key, string value)
        {
            // Commit writes synchronously, so the value is stored before setKey returns.
            sharedPreferences.Edit().PutString(key, value).Commit();
        }
    }
}
