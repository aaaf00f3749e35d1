// Stand-in for the Plugin.FirebasePushNotification package, which no registry here serves: the
// push service gives the device a token, and a tapped notification reaches the app as an intent
// whose extras are the notification's data.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public string Message { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;

        public string Identifier { get; }
        public IDictionary<string, object> Data { get; }
    }

    public class CrossFirebasePushNotification
    {
        public static CrossFirebasePushNotification Current { get; } = new CrossFirebasePushNotification();

        public string Token { get; private set; }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        /// <summary>
        /// The stub never raises this event or the received, action and deleted events. Only token
        /// refresh and opened are raised.
        /// </summary>
        public event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        internal void Refresh()
        {
            // A random token made on the spot and announced synchronously, where Firebase issues
            // the device's token asynchronously.
            Token = Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
        }

        internal void Open(IDictionary<string, object> data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }

    public static class FirebasePushNotificationManager
    {
        // The device keeps its token until the app asks for a new one.
        public static void Initialize(Context context, bool resetToken)
        {
            if (resetToken || CrossFirebasePushNotification.Current.Token == null)
                CrossFirebasePushNotification.Current.Refresh();
        }

        public static void ProcessIntent(Activity activity, Intent intent)
        {
            var extras = intent?.Extras;
            if (extras != null)
                CrossFirebasePushNotification.Current.Open(extras.KeySet().ToDictionary(key => key, key => (object)extras.GetString(key)));
        }
    }
}
