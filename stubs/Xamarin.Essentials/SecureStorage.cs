// Stands in for Xamarin.Essentials' SecureStorage: on the phone the platform's key store protects the values; here
// they are kept in their own file, "securestorage.txt", in the app data folder (FileSystem.AppDataDirectory).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeyValueFile mStore = new KeyValueFile("securestorage.txt");

        public static Task<string> GetAsync(string key) => Task.FromResult(mStore.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            mStore.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
