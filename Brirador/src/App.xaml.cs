/*
 * Starts the app on a navigation page, wires Firebase push events, and reports the device's push
 * token to the backend. OnStart sets the root page and then begins push setup. That setup posts
 * the current token once, and posts again on every token refresh, each time through
 * refreshTokenAsync. Static fields hold shared state: the HTTP client and API base, the user and
 * device values sent with the token, and the navigation page that opened notifications are routed
 * to.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brirador
{
    public partial class App : Application {
        public static string apiurl = "https://es.rentalsite.example/api/app/Service.svc/json/";
        public static HttpClient client = new HttpClient();

        public static string webviewurl = "https://es.rentalsite.example/es_app/";
        public static string webviewurl_house = "https://es.rentalsite.example/es_app/rent/";
        public static string webviewurl_push = " https://es.rentalsite.example/es_app/msg/";
        public static string key = "";
        // 0 : 房客  1 : 房東
        public static int identity = 0;
        public static string account = "";
        public static string username = "";
        public static string password = "";
        public static string deviceType = "";
        public static string deviceID = "";
        public static string brand = "2";
        public static string logo_url = "";
        /// <summary>
        /// Notification taps open nothing while this is null.
        /// </summary>
        public static MainNavPage _MainNavPage;
        static string CurrentToken = "";
        public static string userNo = "";
        public App() {
            InitializeComponent();
            
        }

        protected override void OnStart() {
            // The root page is set before push setup starts, so the UI does not wait on the
            // network.
            MainPage = new CustomNavigationPage(new MainPage(0));
            
            initFirebaseAsync();
            
        }

        protected override void OnSleep() {
            // Handle when your app sleeps
        }

        protected override void OnResume() {
        }

        private async Task initFirebaseAsync()
        {
            //取得Token
            CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) =>
            {

               
                CurrentToken = p.Token;

                await refreshTokenAsync();


            };

            //get Token
            CurrentToken = CrossFirebasePushNotification.Current.Token;

            // Because this is awaited, the handlers below are attached only after the first post
            // completes or fails.
            await refreshTokenAsync();

            //錯誤發生
            CrossFirebasePushNotification.Current.OnNotificationError += (s, p) => {

            };
            //收到推播
            
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => {
                 try
                 {
                 }
                 catch (Exception)
                 {
                 }
             };

            //開啟推播
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s,p) => {

                if(_MainNavPage != null)
                {
                    // A url entry takes precedence over a title. A notification with only a title
                    // opens the site root, and one with neither does nothing.
                    if (p.Data.ContainsKey("url"))
                    {
                        // Concatenating with an empty string turns the stored object into text,
                        // and turns a null value into an empty string.
                        string url = p.Data["url"] + "";

                        _MainNavPage.showUrl(url);
                    }
                    else if (p.Data.ContainsKey("title"))
                    {
                        string url = "https://es.rentalsite.example";

                        _MainNavPage.showUrl(url);
                    }
                }
                
               
            };

            //Action Button Tapped
            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) => {
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    foreach (var data in p.Data)
                    {
                    }
                }
            };

            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
            };


        }




        private async Task refreshTokenAsync()
        {
            deviceType = "";

            // A stored ID takes precedence. The plugin's device ID is used only when none is
            // stored, and it is not saved back here.
            deviceID = Preferences.Get("deviceID", "");

            if (deviceID.Equals(""))
            {
                deviceID = CrossDeviceInfo.Current.Id;
            }
                
            // Android gives "G" and iOS gives "A"; any other platform leaves deviceType empty.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    deviceType = "G";
                    break;
                case Device.iOS:
                    deviceType = "A";
                    break;
            }

            if (client == null)
            {
                client = new HttpClient();
            }

            // userNo is sent with whatever value the field holds at call time, which is empty
            // unless it was assigned earlier.
            var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>(){
                    {"userNo", userNo},
                    {"delegateStr", CurrentToken},
                    {"deviceType", deviceType},
                    {"deviceID", deviceID}
                }
                ), Encoding.UTF8, "application/json");

            try
            {
                // The response is ignored and exceptions are swallowed, so a failed registration
                // is silent until the next refresh event posts again.
                await client.PostAsync(apiurl + "tokenDelegate", content);
            }
            catch (Exception)
            {
            }
        }
    }

}
