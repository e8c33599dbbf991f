// Stand-in for Xamarin.Essentials' secure storage (the phone's key store: on Android, values the app's
// Keystore key encrypts; on iOS, the keychain). It holds only what the app calls. Each value is kept in a
// file of its own in the key store folder the phone sets in SecureStorage.Folder (inside its data folder),
// apart from the app's settings, so it outlasts a restart.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        /// <summary>The phone's key store folder.</summary>
        public static Func<string> Folder { get; set; }

        /// <summary>The value kept under key, or null if there is none.</summary>
        public static Task<string> GetAsync(string key)
        {
            var path = Path.Combine(Folder(), key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Folder());
            File.WriteAllText(Path.Combine(Folder(), key), value);
            return Task.CompletedTask;
        }
    }
}
