/*
 * Constructs the owner settings page: it builds the controls first, then binds them to a resolved
 * OwnerSettingsViewModel.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnerSettingsPage : BaseContentPage
    {
        public OwnerSettingsPage()
        {
            InitializeComponent();

            BindingContext = Resolver.Resolve<OwnerSettingsViewModel>();
        }
    }
}
