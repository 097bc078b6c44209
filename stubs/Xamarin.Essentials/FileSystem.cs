// Stands in for Xamarin.Essentials' FileSystem: on the phone these are the app's private folders; here the app data
// folder is the one the environment variable EAS3_APPDATA names, else a folder named after the app under the
// user's local application data. Both folders are created on first use.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("EAS3_APPDATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppInfo.Name ?? "app");

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
