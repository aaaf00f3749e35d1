using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brirador;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xunit;

public class LoginTests
{
    // The key in the web view's URL, decrypted as the service does.
    static JObject KeyOf(string url, string start)
    {
        // The URL must be start followed by ?key=. The five skipped characters are that ?key=, and
        // the rest is unescaped, decrypted and parsed as a JSON object.
        Assert.StartsWith(start + "?key=", url);
        var key = Uri.UnescapeDataString(url.Substring(start.Length + 5));
        return JObject.Parse(EncryptUtil.DecryptAES(key, "PLACEHOLDER_AES_KEY_32_CHARS_000", "PLACEHOLDER_IV16"));
    }

    [Fact]
    public void AdminLoginOpensTheKeyedPageAndSavesTheCredentials()
    {
        var screen = TestPhone.Launch().LogInAsAdmin();

        Assert.IsType<MainNavPage>(screen.Top);
        var key = KeyOf(screen.WebUrl, App.webviewurl);
        Assert.Equal("U1001", (string)key["userNo"]);
        // The API's CheckCode hex-encodes 8 random bytes, which gives 16 uppercase hex digits.
        Assert.Matches("^[0-9A-F]{16}$", (string)key["checkCode"]);
        // The checkCode in the URL is the one the app kept in App.key after login.
        Assert.Equal(App.key, (string)key["checkCode"]);
        // The account and username go to Preferences, while the password is kept only in
        // SecureStorage.
        Assert.Equal(("es001", "admin"), (Preferences.Get("id", ""), Preferences.Get("user", "")));
        Assert.Equal("admin123", SecureStorage.GetAsync("pass").Result);
        Assert.False(Preferences.ContainsKey("pass"));
    }

    [Fact]
    public void MemberLoginOpensTheHousePage()
    {
        var screen = TestPhone.Launch().LogInAsMember();

        Assert.IsType<MainNavPage>(screen.Top);
        Assert.Equal("M3001", (string)KeyOf(screen.WebUrl, App.webviewurl_house)["userNo"]);
        Assert.Equal("house789", SecureStorage.GetAsync("pass").Result);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RestartLogsInWithTheSavedCredentials(bool member)
    {
        // A shared folder carries the first launch's preferences and secure storage over to the
        // second launch.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var first = TestPhone.Launch(folder);
        var expected = member ? first.LogInAsMember().WebUrl : first.LogInAsAdmin().WebUrl;
        // Clears the in-memory login state, so the second launch can only log in from what it
        // saved.
        App.key = App.userNo = "";

        var screen = TestPhone.Launch(folder);

        Assert.IsType<MainNavPage>(screen.Top);
        var start = member ? App.webviewurl_house : App.webviewurl;
        var key = KeyOf(screen.WebUrl, start);
        Assert.Equal(member ? "M3001" : "U1001", (string)key["userNo"]);
        // A new checkCode shows the restart logged in again instead of reusing the first URL.
        Assert.NotEqual((string)KeyOf(expected, start)["checkCode"], (string)key["checkCode"]);

        // With the service unreachable, the saved login fails, leaving MainPage on top with an
        // error alert.
        screen = new Screen(TestPhone.Unreachable, folder);
        Assert.IsType<MainPage>(screen.Top);
        Assert.Contains("alert: 錯誤: ", screen.Show());
    }

    [Fact]
    public void FailedLoginsShowTheServersMessageOrTheStatus()
    {
        var screen = TestPhone.Launch().LogInAsAdmin("wrong");
        Assert.IsType<AdminLogin>(screen.Top);
        Assert.Contains("alert: 錯誤: 帳號或密碼錯誤 [確定]", screen.Show());

        // A path the API does not map gives a 404. The alert then shows the response status
        // instead of a server message.
        App.apiurl = TestPhone.Api.Url + "missing/";
        screen.Tap("登入");
        Assert.Contains("alert: 錯誤: 回應:NotFound [OK]", screen.Show());
        App.apiurl = TestPhone.Unreachable;
        screen.Tap("登入");
        // The message after the title is not fixed here, so only the alert's opening is checked.
        Assert.Contains("alert: 錯誤: ", screen.Show());

        screen = TestPhone.Launch().LogInAsMember("wrong");
        Assert.IsType<HouseLogin>(screen.Top);
        Assert.Contains("alert: 錯誤: 帳號或密碼錯誤 [確定]", screen.Show());
        App.apiurl = TestPhone.Unreachable;
        screen.Tap("登入");
        Assert.Contains("alert: 錯誤: ", screen.Show());
    }

    [Fact]
    public void PushTokenIsRegisteredAtStartAndOnRefresh()
    {
        var screen = TestPhone.Launch();
        var token = CrossFirebasePushNotification.Current.Token;
        var watch = Stopwatch.StartNew();
        // Registration may arrive after Launch returns, so the test polls for it for up to 10
        // seconds.
        while (!TestPhone.Api.Registrations.Any(r => r["delegateStr"] == token) && watch.Elapsed.TotalSeconds < 10)
            Thread.Sleep(50);
        // Last picks the newest registration of this token, since the shared API's queue keeps
        // every registration it receives.
        var registration = TestPhone.Api.Registrations.Last(r => r["delegateStr"] == token);
        Assert.Equal(("G", CrossDeviceInfo.Current.Id), (registration["deviceType"], registration["deviceID"]));

        // Re-initializes the push plugin with resetToken true. Screen pumps the main thread until
        // pending work ends, so the new token's registration is expected without waiting.
        screen.RefreshToken();

        Assert.NotEqual(token, CrossFirebasePushNotification.Current.Token);
        Assert.Contains(TestPhone.Api.Registrations, r => r["delegateStr"] == CrossFirebasePushNotification.Current.Token);
    }
}
