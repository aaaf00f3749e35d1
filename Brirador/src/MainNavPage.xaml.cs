/*
 * Hosts a web view whose start page depends on App.identity and carries an encrypted, time-stamped
 * key as a query parameter. The constructor and OnAppearing load nothing; loadURL sets the first
 * source, and the home button rebuilds the same address with a fresh key. Toolbar handlers step
 * through the web view's history or jump to the push page. Navigating to the login address clears
 * App.key and replaces the app's root page. On Android, LINE links open outside the web view.
 */
using System;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using WebView = Xamarin.Forms.WebView;

namespace Brirador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainNavPage : ContentPage
    {
        /// <summary>
        /// Set on the first redirect to the login page so the root page is swapped only once for
        /// this page instance.
        /// </summary>
        bool getlogout = false;
        public string CheckKey { get; set; }

        public MainNavPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
        }
        public void loadURL()
        {
            CheckKey = App.key;
            // An identity other than 0 or 1 leaves the source unchanged.
            if (App.identity == 0)
            {
                webView_nav.Source = App.webviewurl + "?key=" + getKey();
            }
            else if (App.identity == 1)
            {
                webView_nav.Source = App.webviewurl_house + "?key=" + getKey() ;
            }
        }
        void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
        }

        public void showUrl(string url)
        {
            Navigation.PushAsync(new NotificationPage(url));
        }
        private void btn_pre_clicked(object sender, EventArgs args)
        {
            if (webView_nav.CanGoBack)
            {
                webView_nav.GoBack();
            }
            else
            {
                // Leaves this page once the web view has no history to go back to.
                Navigation.PopAsync();
            }
        }
        private void btn_next_clicked(object sender, EventArgs args)
        {
            if (webView_nav.CanGoForward)
            {
                webView_nav.GoForward();
            }
        }
        private void btn_index_clicked(object sender, EventArgs args)
        {
            if (App.identity == 0)
            {
                webView_nav.Source = App.webviewurl + "?key=" + getKey();
            }
            else if (App.identity == 1)
            {
                webView_nav.Source = App.webviewurl_house + "?key=" + getKey();
            }
        }

        private void btn_Push_clicked(object sender, EventArgs args)
        {
            webView_nav.Source = App.webviewurl_push;
        }
        /// <summary>
        /// Builds JSON with userNo, checkCode (App.key) and the current time, then AES-encrypts it
        /// with a fixed key and IV.
        /// </summary>
        private string getKey()
        {
            int nowtime;
            var utcTimeNow = System.DateTime.UtcNow;
            // Shifts UTC by eight hours, so at 1970-01-01 00:00 UTC the time field is 28800.
            utcTimeNow = utcTimeNow.AddHours(8);
            // Int32 seconds overflow after 2038, and Convert.ToInt32 then throws.
            nowtime = Convert.ToInt32(utcTimeNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            return EncryptUtil.EncryptAES("{\"userNo\":\"" + App.userNo + "\",\"checkCode\":\"" + App.key + "\",\"time\":" + Convert.ToString(nowtime) + "}", "PLACEHOLDER_AES_KEY_32_CHARS_000","PLACEHOLDER_IV16");
        }
        protected override bool OnBackButtonPressed()
        {
            //如果要關閉App，回傳false
            return true;
        }

        private void btn_top_clicked(object sender, EventArgs args)
        {
            webView_nav.Eval("window.scrollTo(0, 0)");
        }

        private async void WebView_nav_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Equals("https://es.rental.example/login.aspx") && !getlogout)
            {
                getlogout = true;
                App.key = "";
                Xamarin.Forms.Application.Current.MainPage = new CustomNavigationPage(new MainPage(1));
                // Cancels loading the login page, since the app's own root page takes over
                // instead.
                e.Cancel = true;
            }
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                if (e.Url.StartsWith("https://lin.ee") || e.Url.StartsWith("http://line") || e.Url.StartsWith("https://line"))
                {
                    // Cancels in-view loading first, so a failed external open leaves the current
                    // page showing.
                    e.Cancel = true;
                    try
                    {
                        await Browser.OpenAsync(new Uri(e.Url));
                    }
                    catch (Exception)
                    {
                        DisplayAlert("警告", "無可用的APP,無法開啟連結!", "確定");
                    }
                }
            }
        }
    }
}
