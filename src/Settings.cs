/*
 * Holds app-wide values as static properties. The persisted ones go through Get and Set on the
 * application's property dictionary, and a missing key reads as -1 for UserId, 0 for Admin and
 * null for the strings. UserDetail, Locations and KioskPins are parsed with Json.NET from the
 * stored strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelveTia
{
    /// <summary>
    /// Url, StripePublicKey, CurrentLocation and CurrentClass live in memory; the rest are kept in
    /// Application.Current.Properties, so a signed-in user stays signed in across a restart.
    /// </summary>
    public static class Settings
    {
        public static string Url { get; set; }
        public static string StripePublicKey { get; set; }
        public static int CurrentLocation { get; set; }
        public static int CurrentClass { get; set; }

        public static int UserId { get => Get("UserId", -1); set => Set("UserId", value); }
        public static int Admin { get => Get("Admin", 0); set => Set("Admin", value); }
        public static string UserDetailString { get => Get<string>("UserDetailString", null); set => Set("UserDetailString", value); }
        public static string LocationString { get => Get<string>("LocationString", null); set => Set("LocationString", value); }
        public static string KioskPinString { get => Get<string>("KioskPinString", null); set => Set("KioskPinString", value); }
        public static string Cart { get => Get<string>("Cart", null); set => Set("Cart", value); }

        /// <summary>
        /// Each read parses the string again and returns a new object, so editing that object
        /// changes nothing stored. To keep a change, assign new JSON to the matching string
        /// property.
        /// </summary>
        public static UserDetail UserDetail => Parse<UserDetail>(UserDetailString);
        public static List<Location> Locations => Parse<List<Location>>(LocationString);
        public static List<KioskPin> KioskPins => Parse<List<KioskPin>>(KioskPinString);

        static T Parse<T>(string json) => json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// The stored object is cast, not converted, so a key holding another type throws
        /// InvalidCastException. Application.Current must exist before any persisted value is
        /// touched.
        /// </summary>
        static T Get<T>(string key, T missing) =>
            Application.Current.Properties.TryGetValue(key, out var value) ? (T)value : missing;

        static void Set(string key, object value)
        {
            // The dictionary changes first, so a Get right after a Set sees the new value. The
            // save task is not awaited, so Set returns before the write to storage ends.
            Application.Current.Properties[key] = value;
            Application.Current.SavePropertiesAsync();
        }
    }
}
