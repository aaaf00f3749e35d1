/*
 * A Xamarin.Forms page that opens a web view at the URL given to its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brirador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        string loadURL = "";
        public NotificationPage(string _loadURL)
        {
            // This must run first, because it builds the controls declared in XAML, including
            // webView1.
            InitializeComponent();
            loadURL = _loadURL;
            // The string converts implicitly to a URL web view source.
            webView1.Source = loadURL;
        }

        private void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {

        }

        private void WebView_nav_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }
    }
}
