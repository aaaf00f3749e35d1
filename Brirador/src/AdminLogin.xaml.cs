/*
 * Shows a login form that is prefilled from stored preferences and posts the entered credentials,
 * a device type and a device ID to the API's login endpoint. The constructor restores saved values
 * and starts an asynchronous password load. Submitting builds a JSON body, starts the request
 * without awaiting it, and persists the entered values right away. An "ok" reply stores the check
 * code and user number on App and replaces the root page; "fail" replies, error status codes and
 * exceptions show alerts.
 */
using Brirador.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Brirador
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public partial class AdminLogin : ContentPage
    {
        int logintype = 0;
        string account = "", username = "", password = "", deviceType = "", deviceID = "";

        public AdminLogin(int _logintype)
        {
            InitializeComponent();

            logintype = _logintype;

            // These keys are written by loginProcess, so the fields show whatever was last
            // submitted.
            account = Preferences.Get("id", "");
            username = Preferences.Get("user", "");
            password = "";
            deviceType = "";
            deviceID = Preferences.Get("deviceID", "");

            entry_id.Text = account;
            entry_user.Text = username;
            entry_pass.Text = password;
            // Because this method is async void, it can finish after the constructor returns. It
            // fills entry_pass only if the field is still empty, so text the user has already
            // typed is kept.
            loadPasswordAsync();

            // When no ID is stored, the plugin's device ID is used instead. loginProcess saves it,
            // so later launches reuse the same value.
            if (deviceID.Equals(""))
            {
                deviceID = CrossDeviceInfo.Current.Id;
            }

            // Platforms other than Android and iOS leave deviceType empty.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    deviceType = "G";
                    break;
                case Device.iOS:
                    deviceType = "A";
                    break;
            }

            App.identity = 0;

            if(App.logo_url!="")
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
            var dic = new Dictionary<string, string>() {
                { "account",entry_id.Text },
                { "username",entry_user.Text },
                { "password",entry_pass.Text },
                { "deviceType",deviceType },
                { "deviceID", deviceID },
                { "brand", App.brand }
                };

            var json = JsonConvert.SerializeObject(dic);
            // api_LoginAsync is async void, so the preferences below are written before the server
            // replies, whether the login succeeds or not.
            api_LoginAsync(json);

            Preferences.Set("id", entry_id.Text);
            Preferences.Set("user", entry_user.Text);
            savePassword(entry_pass.Text);
            Preferences.Set("deviceType", deviceType);
            Preferences.Set("deviceID", deviceID);

        }

        private async void loadPasswordAsync()
        {
            string stored = null;
            try
            {
                stored = await SecureStorage.GetAsync("pass");
            }
            catch (Exception)
            {
            }
            // A null result comes from a missing key or a failed read. An older plain preference
            // value is then copied into SecureStorage. savePassword also removes that preference,
            // so this copy happens once.
            if (stored == null && Preferences.ContainsKey("pass"))
            {
                stored = Preferences.Get("pass", "");
                savePassword(stored);
            }
            password = stored ?? "";
            if (string.IsNullOrEmpty(entry_pass.Text))
            {
                entry_pass.Text = password;
            }
        }

        private async void savePassword(string value)
        {
            // The plain preference copy is dropped before the write, leaving SecureStorage as the
            // only stored location. A null value is written as an empty string.
            Preferences.Remove("pass");
            try
            {
                await SecureStorage.SetAsync("pass", value ?? "");
            }
            catch (Exception)
            {
            }
        }

        private async void api_LoginAsync(string json)
        {
            // A single HttpClient is created on first use and then shared through App.client.
            if(App.client==null)
            {
                App.client = new HttpClient();
            }

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await App.client.PostAsync(App.apiurl + "login", content);
                if (response.IsSuccessStatusCode)
                {
                    string reply = await response.Content.ReadAsStringAsync();
                    reply = reply.Trim();
                    // Only a brace-wrapped body is parsed. Any other body, or JSON without
                    // loginResult or without a recognised status, ends quietly with no alert.
                    if (reply.StartsWith("{") && reply.EndsWith("}"))
                    {
                        JObject jsonObject = JObject.Parse(reply);
                        if (jsonObject.ContainsKey("loginResult"))
                        {
                            JObject item = jsonObject["loginResult"] as JObject;

                            if (item.ContainsKey("status") && item["status"].ToString().Equals("ok"))
                            {
                                App.key = item["checkCode"].ToString();
                                App.userNo = item["userNo"].ToString();
                                App._MainNavPage = new MainNavPage();
                                // Assigning MainPage replaces the navigation root, which removes
                                // this login page. loadURL runs only after the new page is in
                                // place.
                                App.Current.MainPage = new NavigationPage(App._MainNavPage);
                                App._MainNavPage.loadURL();
                            }
                            else if (item.ContainsKey("status") && item["status"].ToString().Equals("fail"))
                            {
                                await DisplayAlert("錯誤", item["msg"].ToString(), "確定");
                            }

                        }
                    }

                }
                else
                {
                    await DisplayAlert("錯誤", "回應:"+ response.StatusCode.ToString(), "OK");
                }
            }
            catch (Exception ex)
            {
                // Network errors, malformed JSON, a loginResult that is not an object, or a
                // missing checkCode, userNo or msg field all end up here.
                await DisplayAlert("錯誤", ex.Message, "確定");
            }
        }

        void forget_Tapped(object sender, EventArgs e)
        {
            // Pushes a NotificationPage for a fixed page address onto the current navigation
            // stack.
            Navigation.PushAsync(new NotificationPage("https://es.rental-portal.example/forget.aspx"));
        }
    }
}
