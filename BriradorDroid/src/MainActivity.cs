/*
 * Android entry activity. On its first launch it sets up Essentials, Forms and the push plugin,
 * starts a new App, and hands the launch intent to the push plugin. Any later intent delivered to
 * the running activity also goes to the push plugin.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.FirebasePushNotification;
using Xamarin.Forms.Platform.Android;

namespace Brirador.Droid
{
    [Activity(Label = "Brirador", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            FirebasePushNotificationManager.Initialize(this, false);
            LoadApplication(new App());
            // Runs after LoadApplication, so handlers that the App attaches when it is created are
            // in place when the launch intent's notification data is processed.
            FirebasePushNotificationManager.ProcessIntent(this, Intent);
        }

        /// <summary>
        /// With LaunchMode.SingleTop, Android delivers a new intent here instead of creating a
        /// second activity while this one is on top.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent);
        }
    }
}
