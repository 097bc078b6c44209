/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML layout, then binds it to a
 * resolved view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceSettingsPage
    {

        public ServiceSettingsPage()
        {
            InitializeComponent();

            // The page's XAML bindings read from whatever instance the resolver returns.
            BindingContext = Resolver.Resolve<ServiceSettingsViewModel>();
        }
    }
}
