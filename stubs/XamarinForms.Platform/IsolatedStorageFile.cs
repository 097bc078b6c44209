// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the application's isolated storage, here
// a folder ("isolated-storage" in the app data folder, see PlatformServices.AppDataDirectory).
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    internal class IsolatedStorageFile : IIsolatedStorageFile
    {
        readonly string mRoot;

        public IsolatedStorageFile(string root)
        {
            mRoot = root;
            Directory.CreateDirectory(mRoot);
        }

        string FullPath(string path) => Path.Combine(mRoot, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
        }
    }
}
