using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace ShoppingApp.Controls
{
    /// <summary>
    /// Saves the login credentials: the user name in the platform settings store, the password in its secure store.
    /// </summary>
    public static class Settings
    {
        const string UserNameKey = "user";
        const string UserPasswordKey = "pass";
        static readonly string UserNameDefault = string.Empty;
        static readonly string UserPasswordDefault = string.Empty;

        /// <summary>
        /// Read again on every access rather than cached.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return Plugin.Settings.CrossSettings.Current;
            }
        }
        public static string UserName
        {
            get
            {
                // Returns an empty string when nothing has been saved.
                return AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(UserNameKey, value);
            }
        }
        /// <summary>
        /// Kept in the platform's secure store (Xamarin.Essentials), not in the settings, under the key "pass".
        /// </summary>
        public static string UserPassword
        {
            get
            {
                return Xamarin.Essentials.SecureStorage.GetAsync(UserPasswordKey).Result ?? UserPasswordDefault;
            }
            set
            {
                Xamarin.Essentials.SecureStorage.SetAsync(UserPasswordKey, value).Wait();
            }
        }
    }
}
