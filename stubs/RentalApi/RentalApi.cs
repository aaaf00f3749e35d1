// Stand-in for the rental service's JSON web API (.../api/app/Service.svc/json/), on loopback. It
// checks logins against its own data file (accounts.json), gives a fresh checkCode per login, serves
// each account's logo URL, and keeps and prints each push-token registration.
// Start: RentalApi [url], by default http://127.0.0.1:5080.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

public class RentalApi
{
    record Admin(string Account, string Username, string Password, string UserNo, string Logo);
    record Member(string Username, string Password, string MemberNo);
    record Data(Admin[] Accounts, Member[] Members);

    readonly WebApplication app;

    public readonly ConcurrentQueue<Dictionary<string, string>> Registrations = new();

    public string Url => app.Urls.First() + "/api/app/Service.svc/json/";

    public RentalApi(string url)
    {
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")),
            new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        app = builder.Build();
        app.Urls.Add(url);
        var api = app.MapGroup("/api/app/Service.svc/json");

        api.MapPost("login", (Dictionary<string, string> body) =>
        {
            var found = data.Accounts.FirstOrDefault(a => a.Account == body.GetValueOrDefault("account")
                && a.Username == body.GetValueOrDefault("username") && a.Password == body.GetValueOrDefault("password"));
            return Results.Json(new { loginResult = found == null ? Fail() : new { status = "ok", checkCode = CheckCode(), userNo = found.UserNo } });
        });
        api.MapPost("member_login", (Dictionary<string, string> body) =>
        {
            var found = data.Members.FirstOrDefault(m => m.Username == body.GetValueOrDefault("username")
                && m.Password == body.GetValueOrDefault("password"));
            return Results.Json(new { member_loginResult = found == null ? Fail() : new { status = "ok", checkCode = CheckCode(), memberNo = found.MemberNo } });
        });
        api.MapGet("logo/{account}", (string account) =>
            Results.Json(new { logoResult = data.Accounts.FirstOrDefault(a => a.Account == account)?.Logo ?? "" }));
        api.MapPost("tokenDelegate", (Dictionary<string, string> body) =>
        {
            Registrations.Enqueue(body);
            Console.WriteLine("tokenDelegate: " + JsonSerializer.Serialize(body));
            return Results.Json(new { tokenDelegateResult = "ok" });
        });
        app.Start();
    }

    static object Fail() => new { status = "fail", msg = "帳號或密碼錯誤" };

    static string CheckCode() => Convert.ToHexString(RandomNumberGenerator.GetBytes(8));

    public static void Main(string[] args) => new RentalApi(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").app.WaitForShutdown();
}
