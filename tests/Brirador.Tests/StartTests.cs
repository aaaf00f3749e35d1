using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Brirador;
using Brirador.Droid;
using Brirador.Droid.Renderers;
using Xamarin.Forms;
using Xunit;

// The app keeps static state (App's fields, Application.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    static readonly RentalApi Api = new RentalApi("http://127.0.0.1:0");

    static Activity Launch()
    {
        App.apiurl = Api.Url;
        Activity activity = null;
        Host.Run(() => activity = Host.Launch(typeof(MainActivity).Assembly, Directory.CreateTempSubdirectory().FullName, new Intent()));
        return activity;
    }

    [Fact]
    public void MainActivityShowsMainPageWithItsFourButtons()
    {
        Launch();

        var navigation = Assert.IsAssignableFrom<NavigationPage>(Application.Current.MainPage);
        var page = Assert.IsType<MainPage>(navigation.CurrentPage);
        var buttons = ((IElementController)page).LogicalChildren.Single().LogicalChildren.OfType<StackLayout>()
            .SelectMany(stack => stack.Children).OfType<StackLayout>().SelectMany(stack => stack.Children).OfType<Button>();
        Assert.Equal(new[] { "會員登入", "管理登入", "優惠加入", "最新優惠" }, buttons.Select(button => button.Text));
    }

    [Fact]
    public void RendererLaysEveryChildButTheToolbarOverTheWholeArea()
    {
        var activity = Launch();
        var page = new CustomNavigationPage(new ContentPage());
        var renderer = new CustomNavigationPageRenderer(activity) { Element = page };
        var toolbar = new Toolbar(activity);
        var content = new ViewGroup(activity);
        renderer.AddView(toolbar);
        renderer.AddView(content);

        renderer.Layout(0, 0, 1080, 1920);

        Assert.Equal((0, 0, 1080, 1920), (content.Left, content.Top, content.Right, content.Bottom));
        Assert.Equal((0, 0, 1080, 112), (toolbar.Left, toolbar.Top, toolbar.Right, toolbar.Bottom));
        Assert.Equal(new Rectangle(0, 0, 540, 960), ((IPageController)page).ContainerArea);
        Assert.False(page.IgnoreLayoutChange);
    }
}
