using System.IO;
using Xamarin.Essentials;

// Starts the app on the phone stand-in, each time with its own data folder unless one is given,
// against one web API stand-in on loopback.
static class TestPhone
{
    public static readonly RentalApi Api = new RentalApi("http://127.0.0.1:0");

    // A web API address on loopback where nothing answers: the server is unreachable.
    public const string Unreachable = "http://127.0.0.1:1/api/app/Service.svc/json/";

    public static Screen Launch(string folder = null, NetworkAccess network = NetworkAccess.Internet)
    {
        Connectivity.Override = network;
        return new Screen(Api.Url, folder ?? Directory.CreateTempSubdirectory().FullName);
    }

    public static Screen LogInAsAdmin(this Screen screen, string password = "admin123")
    {
        screen.Tap("管理登入");
        screen.Type("帳號", "es001");
        screen.Type("使用者", "admin");
        screen.Type("密碼", password);
        screen.Tap("登入");
        return screen;
    }

    public static Screen LogInAsMember(this Screen screen, string password = "house789")
    {
        screen.Tap("會員登入");
        screen.Type("帳號", "0912345678");
        screen.Type("密碼", password);
        screen.Tap("登入");
        return screen;
    }
}
