// Stand-in for the phone: `Phone <api url> [--data folder] [--offline]` launches the app's main
// activity with App.apiurl pointed at <api url>, then reads one command a line and shows the screen
// after each. The app's preferences and secure storage stay in the data folder between runs.
using System;
using System.IO;
using Xamarin.Essentials;

if (args.Length == 0)
{
    Console.WriteLine("usage: Phone <api url> [--data folder] [--offline]");
    return 2;
}
var data = Array.IndexOf(args, "--data") is var at and > 0 && at + 1 < args.Length ? args[at + 1]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BriradorPhone");
if (Array.IndexOf(args, "--offline") > 0)
    Connectivity.Override = NetworkAccess.None;

var screen = new Screen(args[0], data);
Console.WriteLine(screen.Show());
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    var rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
    try
    {
        switch (words.Length == 0 ? "" : words[0])
        {
            case "show": break;
            case "tap": screen.Tap(rest); break;
            case "type": screen.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "go": screen.Navigate(rest); break;
            case "push": screen.Notify(rest); break;
            case "token": screen.RefreshToken(); break;
            case "back": screen.Back(); break;
            case "quit": return 0;
            default:
                Console.WriteLine("commands: show | tap NAME | type PLACEHOLDER TEXT | go URL | push URL | token | back | quit");
                continue;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
    Console.WriteLine(screen.Show());
}
return 0;
