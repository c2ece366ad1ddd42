// Stand-in for Android's Android.Content namespace as the app calls it: Context (package name,
// starting activities, shared preferences), Intent, ActivityFlags, and shared preferences kept
// as one XML file per name under <storage root>/shared_prefs, read afresh on every call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// The package name is fixed here, whereas Android reports the package of the running app.
        /// </summary>
        public virtual string PackageName => "com.cemetery.inspect";

        // No other app is here: the intent is recorded in Shown.Intents and printed.
        public virtual void StartActivity(Intent intent)
        {
            lock (Shown.Intents)
                Shown.Intents.Add(intent);
            Console.WriteLine($"StartActivity: {intent.Action} {intent.Data} {intent.Type}");
        }

        /// <summary>
        /// The mode argument is ignored, and the file is kept under external storage rather than in
        /// the app's private data folder, where Android keeps shared preferences.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "shared_prefs");
            Directory.CreateDirectory(folder);
            return new FilePreferences(Path.Combine(folder, name + ".xml"));
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutStringArrayListExtra(string name, IList<string> value)
        {
            _extras[name] = value == null ? null : new List<string>(value);
            return this;
        }

        public IList<string> GetStringArrayListExtra(string name)
        {
            return _extras.TryGetValue(name, out object value) ? value as IList<string> : null;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();
    }

    // <root>/shared_prefs/<name>.xml as <map><string name="key">value</string></map>.
    internal sealed class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object FileLock = new object();
        private readonly string _file;
        private readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

        public FilePreferences(string file)
        {
            _file = file;
        }

        public string GetString(string key, string defValue)
        {
            lock (FileLock)
                return Read().TryGetValue(key, out string value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new FilePreferences(_file);

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _changes[key] = value;
            return this;
        }

        /// <summary>
        /// Always returns true here once the save finishes, and a failed save throws; Android's
        /// Commit returns false when the write fails.
        /// </summary>
        public bool Commit()
        {
            lock (FileLock)
            {
                var values = Read();
                // A null value, as Android has it, removes the key.
                foreach (var change in _changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                _changes.Clear();
                new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(_file);
            }
            return true;
        }

        private Dictionary<string, string> Read()
        {
            if (!File.Exists(_file))
                return new Dictionary<string, string>();
            return XElement.Load(_file).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }
    }
}
