/*
 * Shows the app's start page and, when the device has internet access, loads the saved login
 * values into shared App fields and fills in a device ID and a platform letter. It then either
 * starts an automatic login or only loads a logo image. Automatic login posts the values as JSON
 * to one of two endpoints, chosen by App.identity. On an "ok" reply it stores the returned key and
 * user number in App and replaces the application's root page with a new MainNavPage. After the
 * login call returns, the values are written back to Preferences. The buttons push other login
 * pages or web pages onto the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Xamarin.Essentials;

namespace Brirador
{
    [DesignTimeVisible(true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// A value of 1 skips both automatic login branches, so the page only tries to show the
        /// logo.
        /// </summary>
        private int logintype;

        public MainPage(int _logintype)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // All App field setup below runs only with internet access; without it only an alert
            // is shown and the App fields keep their previous values.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                logintype = _logintype;

                //取得目前的登入設定
                App.account = Preferences.Get("id", "");
                App.username = Preferences.Get("user", "");
                // This blocks on the secure storage read; if that gives null, the plain "pass"
                // preference is used, and it defaults to an empty string.
                App.password = SecureStorage.GetAsync("pass").Result ?? Preferences.Get("pass", "");
                App.deviceType = "";
                App.deviceID = Preferences.Get("deviceID", "");

                // A saved device ID takes precedence, and the plugin's identifier is used only
                // when none was stored; loginProcess later saves it under the same key.
                if (App.deviceID.Equals(""))
                {
                    App.deviceID = CrossDeviceInfo.Current.Id;
                }

                //裝置類型
                switch (Device.RuntimePlatform)
                {
                    // Android maps to "G" and iOS to "A"; on any other platform the empty string
                    // set above is kept.
                    case Device.Android:
                        App.deviceType = "G";
                        break;
                    case Device.iOS:
                        App.deviceType = "A";
                        break;
                }

                //自動login
                if (App.account != "" && App.username != "" && App.password != "" && logintype != 1)
                {
                    //LOGO 圖檔網址
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The fetch is awaited inside the main-thread callback, and an empty
                        // result leaves the image source unchanged.
                        App.logo_url = await LoadIconURL(App.account);
                        if (App.logo_url != "")
                        {
                            logo_url.Source = App.logo_url;

                        }
                    });

                    //私房密碼登入身分識別				
                    App.identity = 0;
                    // Identity 0 selects the "login" endpoint in api_LoginAsync; loginProcess is
                    // async void, so the constructor finishes before the login does.
                    loginProcess();
                }

                else if (App.account == "" && App.username != "" && App.password != "" && logintype != 1)
                {
                    //會員密碼登入身分識別					
                    App.identity = 1;
                    // With no account but a username and password, identity 1 selects
                    // "member_login", and no logo is requested on this path.
                    loginProcess();
                }
                else
                {
                    //LOGO 圖檔網址
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // This is reached when credentials are incomplete or logintype is 1; with
                        // an empty account, LoadIconURL returns "" without any request and the
                        // image is left alone.
                        App.logo_url = await LoadIconURL(App.account);
                        if (App.logo_url != "")
                        {
                            logo_url.Source = App.logo_url;

                        }
                    });
                }
            }

            else
            {
                // The alert is not awaited because a constructor cannot be async.
                DisplayAlert("錯誤", "目前無網際網路可使用,APP將無法正常運作!", "確定");
            }
        }

        void btn_HouseLogin_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new HouseLogin(1));
        }

        void btn_AdminLogin_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AdminLogin(1));
        }

        /// <summary>
        /// The Preferences writes below run only after api_LoginAsync completes, so they follow any
        /// alert it shows.
        /// </summary>
        private async void loginProcess()
        {
            // brand is taken from App.brand, which this page never sets.
            var json_data = new Dictionary<string, string>
            {
                {"account", App.account},
                {"username", App.username },
                {"password", App.password },
                {"deviceType", App.deviceType },
                {"deviceID", App.deviceID },
                {"brand", App.brand }
            };
            var json_content = JsonConvert.SerializeObject(json_data);

            //進入登入程序	
            await api_LoginAsync(json_content);

            //儲存登入資訊
            Preferences.Set("id", App.account);
            // The values are saved whether the server answered ok, fail or with an error, so the
            // next start tries the same ones.
            Preferences.Set("user", App.username);
            Preferences.Set("pass", App.password);
            Preferences.Set("deviceType", App.deviceType);
            Preferences.Set("deviceID", App.deviceID);
        }

        private async Task api_LoginAsync(string json)
        {

            // The client is created lazily and shared with LoadIconURL; whichever call runs first
            // creates it.
            if (App.client == null)
            {
                App.client = new HttpClient();
            }

            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            string endpoint = "";


            // Identity 0 posts to apiurl + "login" and 1 to apiurl + "member_login"; any other
            // value returns with no request, though loginProcess still saves the preferences.
            if (App.identity == 0)
            {
                endpoint = App.apiurl + "login";
            }
            else if (App.identity == 1)
            {
                endpoint = App.apiurl + "member_login";
            }
            else
            {
                return;
            }


            try
            {
                HttpResponseMessage response = await App.client.PostAsync(endpoint, content);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    //有的因為客戶端和Server不同系統的原因，JSON會有LF或CRLF的問題隱藏在一些文字前面，matching前先先Trim()
                    result = result.Trim();

                    // A body that is not wrapped in braces after trimming, such as an HTML error
                    // page, is ignored with no alert.
                    if (result.StartsWith("{") && result.EndsWith("}"))
                    {
                        JObject json_object = JObject.Parse(result);
                        // The reply type is chosen by its wrapper key, either loginResult or
                        // member_loginResult, whichever endpoint was called.
                        if (json_object.ContainsKey("loginResult"))
                        {
                            JObject loginResult = json_object["loginResult"] as JObject;
                            // Only "ok" continues and "fail" shows the server's msg; a missing or
                            // other status does nothing.
                            if (loginResult.ContainsKey("status") && loginResult["status"].ToString().Equals("ok"))
                            {
                                // Key and user number are stored before the page switch is queued
                                // on the main thread.
                                App.key = loginResult["checkCode"].ToString();
                                App.userNo = loginResult["userNo"].ToString();

                                //跳到主頁面
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The new page is kept in App._MainNavPage, made the root
                                    // inside a NavigationPage, and only then asked to load its
                                    // URL.
                                    App._MainNavPage = new MainNavPage();
                                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(App._MainNavPage);

                                    App._MainNavPage.loadURL();
                                });
                            }
                            else if (loginResult.ContainsKey("status") && loginResult["status"].ToString().Equals("fail"))
                            {
                                await DisplayAlert("錯誤", loginResult["msg"].ToString(), "確定");
                            }
                        }
                        else if (json_object.ContainsKey("member_loginResult"))
                        {
                            JObject member_loginResult = json_object["member_loginResult"] as JObject;
                            if (member_loginResult.ContainsKey("status") && member_loginResult["status"].ToString().Equals("ok"))
                            {
                                App.key = member_loginResult["checkCode"].ToString();
                                // Member replies carry the user number in memberNo rather than
                                // userNo.
                                App.userNo = member_loginResult["memberNo"].ToString();

                                //跳到主頁面
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    App._MainNavPage = new MainNavPage();
                                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(App._MainNavPage);

                                    App._MainNavPage.loadURL();
                                });
                            }
                            else if (member_loginResult.ContainsKey("status") && member_loginResult["status"].ToString().Equals("fail"))
                            {
                                await DisplayAlert("錯誤", member_loginResult["msg"].ToString(), "確定");
                            }
                        }
                    }
                }
                else
                {
                    await DisplayAlert("錯誤", "回應:" + response.StatusCode.ToString(), "OK");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing checkCode field or a parse error, is shown as
                // the exception message.
                await DisplayAlert("錯誤", ex.Message, "確定");
            }
        }

        //優惠加入
        void btn_join_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NotificationPage("https://es.rental-portal.example/ES_APP/join.aspx"));
        }

        //最新優惠
        void btn_advantage_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NotificationPage("https://www.rental-portal.example/?module=service&file=news&c=1"));
        }

        /// <summary>
        /// Returns the logoResult text, or "" when the account is empty, the request fails, or the
        /// reply lacks that key.
        /// </summary>
        private async Task<string> LoadIconURL(string account)
        {
            if (account.Equals(""))
            {
                return "";
            }

            if (App.client == null)
            {
                App.client = new HttpClient();
            }

            // The URL uses App.account; both callers pass that same value as account.
            string endpoint = App.apiurl + "logo/" + App.account;

            try
            {
                // ConfigureAwait(false) lets the rest run off the UI thread; only the returned
                // string reaches the caller's main-thread code.
                var response = await App.client.GetAsync(endpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    //有的因為客戶端和Server不同系統的原因，JSON會有LF或CRLF的問題隱藏在一些文字前面，matching前先先Trim()
                    result = result.Trim();

                    if (result.StartsWith("{") && result.EndsWith("}"))
                    {
                        JObject json_object = JObject.Parse(result);
                        if (json_object.ContainsKey("logoResult"))
                        {
                            return json_object["logoResult"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Every path that does not find logoResult ends here, including swallowed exceptions.
            return "";
        }



    }
}
