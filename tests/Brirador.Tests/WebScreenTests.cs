/*
 * Checks pages shown in the web view: buttons that open NotificationPage at fixed addresses, the
 * bar's back, forward, home, messages and top actions, logout on reaching the login page, links
 * handed to the browser, and tapped notifications. Most tests log in as admin first, so the web
 * view starts on the home address.
 */
using Brirador;
using Xunit;

public class WebScreenTests
{
    /// <summary>
    /// Goes back after its checks, so the caller is again on the page the button was tapped from.
    /// </summary>
    static void AssertOpens(Screen screen, string name, string url)
    {
        screen.Tap(name);
        Assert.IsType<NotificationPage>(screen.Top);
        Assert.Equal(url, screen.WebUrl);
        screen.Back();
    }

    [Fact]
    public void ForgotPasswordAndOfferButtonsOpenTheirPages()
    {
        var screen = TestPhone.Launch();
        AssertOpens(screen, "優惠加入", "https://es.rental-portal.example/ES_APP/join.aspx");
        AssertOpens(screen, "最新優惠", "https://www.rental-portal.example/?module=service&file=news&c=1");
        screen.Tap("管理登入");
        AssertOpens(screen, "忘記密碼", "https://es.rental-portal.example/forget.aspx");
        // AssertOpens returns to the admin login page, and this extra Back reaches the main page
        // before member login.
        screen.Back();
        screen.Tap("會員登入");
        // Member login's forgot-password page has a different address from the admin one.
        AssertOpens(screen, "忘記密碼", "https://es.rental.example/forget.aspx?from=rent");
    }

    [Fact]
    public void BarGoesBackForwardHomeToMessagesAndToTop()
    {
        var screen = TestPhone.Launch().LogInAsAdmin();
        // Saved here so the prev.png check can compare against the address shown right after
        // login.
        var home = screen.WebUrl;
        screen.Navigate("https://es.rentalsite.example/es_app/room.aspx");

        // Bar buttons are tapped by image file name; prev and then next depend on the history left
        // by the Navigate call above.
        screen.Tap("prev.png");
        Assert.Equal(home, screen.WebUrl);
        screen.Tap("next.png");
        Assert.Equal("https://es.rentalsite.example/es_app/room.aspx", screen.WebUrl);
        screen.Tap("Push.png");
        Assert.Equal(App.webviewurl_push, screen.WebUrl);
        screen.Tap("index.png");
        // Only the prefix is checked because the key value is not fixed by the test.
        Assert.StartsWith(App.webviewurl + "?key=", screen.WebUrl);
        screen.Tap("top.png");
        Assert.Contains("script: window.scrollTo(0, 0)", screen.Show());
    }

    [Fact]
    public void LoginPageInTheWebViewLogsOut()
    {
        var screen = TestPhone.Launch().LogInAsAdmin();

        // Reaching the login page is expected to leave the web view, return to MainPage and clear
        // App.key.
        screen.Navigate("https://es.rental.example/login.aspx");

        Assert.IsType<CustomNavigationPage>(screen.Root);
        Assert.IsType<MainPage>(screen.Top);
        Assert.Equal("", App.key);
    }

    [Fact]
    public void LineLinksOpenInTheBrowser()
    {
        var screen = TestPhone.Launch().LogInAsAdmin();
        var home = screen.WebUrl;

        screen.Navigate("https://lin.ee/rental");

        // The web view stays on its home address while the link is shown as opened in the browser.
        Assert.Equal(home, screen.WebUrl);
        Assert.Contains("browser: https://lin.ee/rental", screen.Show());
    }

    [Fact]
    public void TappedNotificationOpensItsPage()
    {
        var screen = TestPhone.Launch().LogInAsAdmin();

        screen.Notify("https://es.rentalsite.example/es_app/msg/7");

        Assert.IsType<NotificationPage>(screen.Top);
        Assert.Equal("https://es.rentalsite.example/es_app/msg/7", screen.WebUrl);
    }
}
