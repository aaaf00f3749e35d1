/*
 * Android renderer for CustomNavigationPage that runs the base navigation layout, then gives the
 * page container the whole renderer area and stretches each child except the toolbar over it.
 */
using AndroidX.AppCompat.Widget;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Brirador;
using Xamarin.Forms.Platform.Android.AppCompat;
using Brirador.Droid.Renderers;


[assembly: ExportRenderer(typeof(CustomNavigationPage), typeof(CustomNavigationPageRenderer))]
namespace Brirador.Droid.Renderers
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        public CustomNavigationPageRenderer(Context context) : base(context)
        {
        }

        IPageController PageController => Element;
        CustomNavigationPage CustomNavigationPage => Element as CustomNavigationPage;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The flag is true only while the base layout runs and is reset straight after, so it
            // is not left set between layouts.
            CustomNavigationPage.IgnoreLayoutChange = true;
            base.OnLayout(changed, l, t, r, b);
            CustomNavigationPage.IgnoreLayoutChange = false;

            var height = b - t;

            // Width and height arrive in pixels and are converted with FromPixels before becoming
            // the container area.
            PageController.ContainerArea = new Rectangle(0, 0, Context.FromPixels(r - l), Context.FromPixels(height));

            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);

                // Toolbars keep the placement the base layout gave them; every other child is laid
                // out from 0,0 to r,b.
                if (!(child is Toolbar))
                    child.Layout(0, 0, r, b);
            }
        }
    }
}
