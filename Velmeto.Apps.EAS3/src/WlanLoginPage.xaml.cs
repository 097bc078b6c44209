/*
 * Code-behind of the WLAN login page; its view model comes from the container, so
 * Resolver.Initialize must run first.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WlanLoginPage : BaseContentPage
    {
        public WlanLoginPage()
        {
            InitializeComponent();

            BindingContext = Resolver.Resolve<WlanLoginViewModel>();
        }
    }
}
