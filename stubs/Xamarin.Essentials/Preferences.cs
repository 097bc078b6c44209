// Stands in for Xamarin.Essentials' Preferences: on the phone they are the platform's shared preferences; here they
// are kept in the file "preferences.txt" in the app data folder (FileSystem.AppDataDirectory).
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly KeyValueFile mStore = new KeyValueFile("preferences.txt");

        public static bool ContainsKey(string key) => mStore.ContainsKey(key);

        public static void Remove(string key) => mStore.Remove(key);

        public static void Clear() => mStore.Clear();

        public static string Get(string key, string defaultValue) => mStore.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue)
        {
            var value = mStore.Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public static int Get(string key, int defaultValue)
        {
            var value = mStore.Get(key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void Set(string key, string value) => mStore.Set(key, value);

        public static void Set(string key, bool value) => mStore.Set(key, value.ToString());

        public static void Set(string key, int value) => mStore.Set(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
