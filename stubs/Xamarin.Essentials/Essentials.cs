// Stand-in for the phone's side of Xamarin.Essentials (the package's netstandard build only throws):
// the members the app calls, with the package's signatures. Preferences and secure storage are
// files in the app's folder, one a key, so a restart keeps them.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static string Folder;

        public static void Init(Activity activity, Bundle bundle) => Folder = activity.FilesDir;

        internal static string PathOf(string store, string key)
        {
            var folder = Path.Combine(Folder, store);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, key);
        }
    }

    public static class Preferences
    {
        public static bool ContainsKey(string key) => File.Exists(Platform.PathOf("preferences", key));

        public static string Get(string key, string defaultValue) =>
            ContainsKey(key) ? File.ReadAllText(Platform.PathOf("preferences", key)) : defaultValue;

        public static void Set(string key, string value) => File.WriteAllText(Platform.PathOf("preferences", key), value);

        public static void Remove(string key) => File.Delete(Platform.PathOf("preferences", key));
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key)
        {
            var path = Platform.PathOf("secure", key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        /// <summary>
        /// Writes the value as plain text in the app's folder, where the real package encrypts it
        /// with a key kept in the Android keystore.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            File.WriteAllText(Platform.PathOf("secure", key), value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var path = Platform.PathOf("secure", key);
            var found = File.Exists(path);
            File.Delete(path);
            return found;
        }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        // Set by the host to put the phone on or off the network; null reads this machine's interfaces.
        public static NetworkAccess? Override;

        /// <summary>
        /// Gives only Internet or None, depending on whether any non-loopback interface is up. The
        /// real property asks Android's connectivity manager and can also report Local or
        /// ConstrainedInternet.
        /// </summary>
        public static NetworkAccess NetworkAccess => Override ?? (NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            ? NetworkAccess.Internet : NetworkAccess.None);
    }

    public static class Browser
    {
        // Android hands the link to the browser, outside the app.
        public static Task OpenAsync(Uri uri)
        {
            Host.Shown.Add("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
