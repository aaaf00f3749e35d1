/*
 * Login page that fills in the saved user name and password, sends the entered credentials as JSON
 * to the member login endpoint along with a device type, device ID and brand, and on success
 * replaces the app's main page with the main navigation page. The constructor loads the saved
 * values and works out the device fields. Submitting builds the payload, starts the request and
 * saves the credentials. The reply is handled asynchronously, and the session key and member
 * number are kept in static App fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Brirador.Resources;
using Plugin.DeviceInfo;

namespace Brirador
{
    [DesignTimeVisible(true)]
    public partial class HouseLogin : ContentPage
    {
        private int logintype;
        private String username = "";
        private String password = "";
        private String deviceType = "";
        private String deviceID = "";
        public HouseLogin(int _logintype)
        {
            InitializeComponent();

            logintype = _logintype;
            username = Preferences.Get("user", "");
            deviceType = "";

            // A saved device ID is reused. Only when none is stored does the constructor fall back
            // to the plugin's device ID, and once it is saved on submit the same ID is sent on
            // later logins.
            deviceID = Preferences.Get("deviceID", "");


            entry_user.Text = username;
            // Runs asynchronously and may finish after the constructor returns, so it fills the
            // password box only while that box is still empty.
            loadPassword();

            if(deviceID.Equals(""))
            {
                deviceID = CrossDeviceInfo.Current.Id;
            }

            // Android sends "G", iOS sends "A", and any other platform sends an empty device type.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    deviceType = "G";
                    break;
                case Device.iOS:
                    deviceType = "A";
                    break;
                default:
                    deviceType = "";
                    break;
            }

            App.identity = 1;

            if(App.logo_url != "")
            {
                logo_url.Source = App.logo_url;
            }
        }

        void btn_submit_Clicked(object sender, EventArgs e)
        {
            loginProcess();
        }

        void loginProcess()
        {
            Dictionary<string, string> data = new Dictionary<string, string>
                    {
                        { "username", entry_user.Text},
                        { "password", entry_pass.Text},
                        { "deviceType", deviceType},
                        { "deviceID", deviceID},
                        { "brand", App.brand}
                    };
            var json = JsonConvert.SerializeObject(data);
            // api_LoginAsync is async void and is not awaited, so the lines below run as soon as
            // the request is sent. They store the typed credentials whether or not the login later
            // succeeds.
            api_LoginAsync(json);

            Preferences.Set("id", "");
            Preferences.Set("user", entry_user.Text);
            savePassword(entry_pass.Text);
            Preferences.Set("deviceType", deviceType);
            Preferences.Set("deviceID", deviceID);
        }

        private async void loadPassword()
        {
            try
            {
                // SecureStorage returns null when it holds no password. That triggers a one-time
                // move of any password kept in plain Preferences into secure storage, followed by
                // removal of the plain copy.
                password = await SecureStorage.GetAsync("pass");
                if (password == null)
                {
                    password = Preferences.Get("pass", "");
                    if (password != "")
                    {
                        await SecureStorage.SetAsync("pass", password);
                    }
                    Preferences.Remove("pass");
                }
            }
            catch (Exception)
            {
                // If secure storage throws, the page starts with an empty password and shows no
                // error.
                password = "";
            }

            if (string.IsNullOrEmpty(entry_pass.Text))
            {
                entry_pass.Text = password;
            }
        }

        private async void savePassword(string pass)
        {
            // Removes any plaintext copy first, so the password is kept only in secure storage. An
            // empty password deletes the secure entry, and storage errors are ignored.
            Preferences.Remove("pass");
            try
            {
                if (string.IsNullOrEmpty(pass))
                {
                    SecureStorage.Remove("pass");
                }
                else
                {
                    await SecureStorage.SetAsync("pass", pass);
                }
            }
            catch (Exception)
            {
            }
        }

        async void api_LoginAsync(string json)
        {
            // The HttpClient is shared through App and created once, on first use.
            if(App.client == null)
            {
                App.client = new HttpClient();
            }

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await App.client.PostAsync(App.apiurl + "member_login", content);
                string result_content = "";
                //接收沒有錯誤資訊
                if (response.IsSuccessStatusCode)
                {
                    //檢驗接收到的內容
                    result_content = await response.Content.ReadAsStringAsync();
                    result_content = result_content.Trim();

                    //確認為Json格式的文字
                    if (result_content.StartsWith("{") && result_content.EndsWith("}"))
                    {
                        // Only a trimmed body that starts with { and ends with } is parsed. Any
                        // other successful response is dropped without a message.
                        JObject obj = JObject.Parse(result_content);
                        if (obj.ContainsKey("member_loginResult"))
                        {
                            JObject login_result = obj["member_loginResult"] as JObject;

                            // Only the statuses "ok" and "fail" are handled. Any other status, or
                            // a reply without member_loginResult, gives no feedback.
                            if (login_result.ContainsKey("status") && login_result["status"].ToString().Equals("ok"))
                            {
                                App.key = login_result["checkCode"].ToString();
                                App.userNo = login_result["memberNo"].ToString();

                                // Installing a new navigation root drops this login page from the
                                // stack. loadURL is called only after the new page is in place.
                                App._MainNavPage = new MainNavPage();
                                Application.Current.MainPage = new NavigationPage(App._MainNavPage);
                                App._MainNavPage.loadURL();
                            }
                            else if (login_result.ContainsKey("status") && login_result["status"].ToString().Equals("fail"))
                            {
                                await DisplayAlert("錯誤", login_result["msg"].ToString(), "確定");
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
                // Network failures, JSON parse errors and missing keys such as checkCode or msg
                // all end up here and are shown as the exception message.
                await DisplayAlert("錯誤", ex.Message, "確定");
            }
        }

        void forget_Tapped(object sender, EventArgs e)
        {
            // Pushes the password recovery page onto this page's navigation stack, loaded in a
            // NotificationPage.
            Navigation.PushAsync(new NotificationPage("https://es.rental.example/forget.aspx?from=rent"));
        }
    }
}
