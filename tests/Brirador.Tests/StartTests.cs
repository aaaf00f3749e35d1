/*
 * Checks what starting the app shows: the main page under the custom navigation page, a logo
 * picked from the saved account id, or an alert when there is no network. It also checks how the
 * custom renderer lays out its children. Each launch goes through TestPhone.Launch, which sets the
 * network state and takes a data folder, so launches that share a folder see what earlier ones
 * saved.
 */
using System.IO;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Brirador;
using Brirador.Droid.Renderers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

// The app keeps static state (App's fields, Application.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void MainActivityShowsMainPageWithItsFourButtons()
    {
        var screen = TestPhone.Launch();

        Assert.IsType<CustomNavigationPage>(screen.Root);
        Assert.IsType<MainPage>(screen.Top);
        // Carriage returns are stripped so the expected button list, joined with plain \n breaks,
        // still matches Show's text.
        Assert.Contains("button: 會員登入\n  button: 管理登入\n  button: 優惠加入\n  button: 最新優惠", screen.Show().Replace("\r", ""));
    }

    [Fact]
    public void StartShowsTheSavedAccountsLogoOrTheNoNetworkAlert()
    {
        // Every launch below reuses this folder, so the id saved after the first launch is what
        // the later launches read.
        var folder = Directory.CreateTempSubdirectory().FullName;
        TestPhone.Launch(folder);
        Preferences.Set("id", "es002");

        Assert.Contains("image: https://hq.rental-portal.example/images/app_png/es002.png", TestPhone.Launch(folder).Show());
        // With an API address where nothing answers, the default logo is expected even though an
        // id is saved.
        Assert.Contains("image: https://hq.rental-portal.example/images/app_png/default.png", new Screen(TestPhone.Unreachable, folder).Show());
        Assert.Contains("alert: 錯誤: 目前無網際網路可使用,APP將無法正常運作! [確定]", TestPhone.Launch(folder, NetworkAccess.None).Show());
    }

    [Fact]
    public void RendererLaysEveryChildButTheToolbarOverTheWholeArea()
    {
        var activity = TestPhone.Launch().Activity;
        var page = new CustomNavigationPage(new ContentPage());
        var renderer = new CustomNavigationPageRenderer(activity) { Element = page };
        var toolbar = new Toolbar(activity);
        var content = new ViewGroup(activity);
        renderer.AddView(toolbar);
        renderer.AddView(content);

        // Layout is given pixel bounds, and the container area checked below comes out at half of
        // them: 1080 becomes 540 and 1920 becomes 960.
        renderer.Layout(0, 0, 1080, 1920);

        Assert.Equal((0, 0, 1080, 1920), (content.Left, content.Top, content.Right, content.Bottom));
        // Only the toolbar keeps its own height at the top, while the content child is laid over
        // the whole area beneath it.
        Assert.Equal((0, 0, 1080, 112), (toolbar.Left, toolbar.Top, toolbar.Right, toolbar.Bottom));
        Assert.Equal(new Rectangle(0, 0, 540, 960), ((IPageController)page).ContainerArea);
        // IgnoreLayoutChange is expected to be false once a layout pass has finished.
        Assert.False(page.IgnoreLayoutChange);
    }
}
