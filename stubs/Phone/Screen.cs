// Stand-in for the phone's screen, the host's part only: it launches the app's main activity, shows
// what the app's pages show, taps, types and navigates as a user would, and keeps each web view's
// history as Android's web view does. The phone program and the tests both drive the app through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Brirador;
using Brirador.Droid;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

public class Screen
{
    readonly ConditionalWeakTable<WebView, WebHistory> webViews = new ConditionalWeakTable<WebView, WebHistory>();

    public Screen(string apiUrl, string folder)
    {
        App.apiurl = apiUrl;
        Do(() => Activity = Host.Launch(typeof(MainActivity).Assembly, folder, new Intent()));
    }

    public Activity Activity { get; private set; }

    public Page Root => Application.Current.MainPage;

    public Page Top => Root is NavigationPage navigation ? navigation.CurrentPage : Root;

    public string WebUrl => Elements(Top).OfType<WebView>().Select(view => History(view).Url).FirstOrDefault();

    public void Tap(string name) => Do(() =>
    {
        var view = Elements(Top).OfType<View>().First(v => NameOf(v) == name);
        if (view is IButtonController button)
            button.SendClicked();
        else
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
    });

    public void Type(string placeholder, string text) =>
        Do(() => Elements(Top).OfType<Entry>().First(entry => entry.Placeholder == placeholder).Text = text);

    // A link followed in the web view on top.
    public void Navigate(string url) => Do(() => History(Elements(Top).OfType<WebView>().First()).Open(url));

    // A push notification tapped: Android hands its intent to the running activity.
    public void Notify(string url) => Do(() => Host.Deliver(Activity, new Intent().PutExtra("url", url)));

    // The push service gives the device a new token.
    public void RefreshToken() => Do(() => FirebasePushNotificationManager.Initialize(Activity, true));

    public void Back() => Do(() => Root.SendBackButtonPressed());

    public string Show()
    {
        var lines = new List<string> { $"[{Root.GetType().Name} > {Top.GetType().Name}]" };
        foreach (var element in Elements(Top))
        {
            var line = element switch
            {
                Button button => "button: " + button.Text,
                ImageButton imageButton => "image button: " + NameOf(imageButton),
                Image image => "image: " + NameOf(image),
                Entry entry => $"entry {entry.Placeholder}: " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text),
                Label label => (label.GestureRecognizers.Count > 0 ? "link: " : "text: ") + label.Text,
                WebView view => "web: " + History(view).Url,
                _ => null
            };
            if (line != null)
                lines.Add("  " + line);
        }
        lines.AddRange(Host.Shown.Select(shown => "  " + shown));
        Host.Shown.Clear();
        return string.Join(Environment.NewLine, lines);
    }

    static IEnumerable<Element> Elements(Element element) =>
        new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));

    static string NameOf(View view) => view switch
    {
        Button button => button.Text,
        ImageButton imageButton => ImageName(imageButton.Source),
        Image image => ImageName(image.Source),
        Label label => label.Text,
        _ => null
    };

    static string ImageName(ImageSource source) => source is FileImageSource file ? file.File : (source as UriImageSource)?.Uri.ToString();

    // Runs the action on the main thread and shows the page on top as Android would, before the work
    // the action left there (an alert waits for its page to be shown), until the page on top stays.
    void Do(Action action)
    {
        Page shown = null;
        do
        {
            Host.Run(() =>
            {
                action?.Invoke();
                action = null;
                shown = Top;
                Root.IsPlatformEnabled = shown.IsPlatformEnabled = true;
                foreach (var view in Elements(shown).OfType<WebView>())
                    History(view);
            });
        } while (shown != Top);
    }

    WebHistory History(WebView view) => webViews.GetValue(view, attached => new WebHistory(attached));

    class WebHistory
    {
        readonly WebView view;
        readonly List<string> urls = new List<string>();
        int index = -1;

        public WebHistory(WebView view)
        {
            this.view = view;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Load();
            };
            view.GoBackRequested += (sender, e) => Move(-1);
            view.GoForwardRequested += (sender, e) => Move(1);
            view.EvalRequested += (sender, e) => Host.Shown.Add("script: " + e.Script);
            Load();
        }

        public string Url => index < 0 ? null : urls[index];

        void Load()
        {
            if (view.Source is UrlWebViewSource source)
                Open(source.Url);
        }

        // As Android's web view: the page is asked first, and a cancelled navigation loads nothing.
        public void Open(string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)view).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            urls.RemoveRange(index + 1, urls.Count - index - 1);
            urls.Add(url);
            Move(1);
        }

        void Move(int step)
        {
            index += step;
            ((IWebViewController)view).CanGoBack = index > 0;
            ((IWebViewController)view).CanGoForward = index < urls.Count - 1;
        }
    }
}
