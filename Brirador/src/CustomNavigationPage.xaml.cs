using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brirador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializeComponent();
        }

        public CustomNavigationPage(Page root) : base(root)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore layout change].
        /// </summary>
        /// <value><c>true</c> if [ignore layout change]; otherwise, <c>false</c>.</value>
        public bool IgnoreLayoutChange
        {
            get;
            set;
        }

        /// <summary>
        /// Skipping the base call is what freezes the layout; the new size is not kept and only
        /// applies at the next allocation after the flag is cleared.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            if (!IgnoreLayoutChange)
            {
                base.OnSizeAllocated(width, height);
            }
        }
    }
}
