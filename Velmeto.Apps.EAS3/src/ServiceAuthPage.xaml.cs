/*
 * Builds the page from XAML and binds it to a resolved view model; closing the door hint popup
 * clears the model's hint flag and marks the hint closed globally.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAuthPage : BaseContentPage
    {

        public ServiceAuthPage()
        {
            InitializeComponent();
            BindingContext = Resolver.Resolve<ServiceAuthViewModel>();
            doorHintPopup.Closed += (sender, e) =>
            {
                var viewModel = BindingContext as ServiceAuthViewModel;
                // If the binding context is not this view model type, the close changes nothing.
                if (viewModel != null)
                {
                    // Both flags are set on the main thread, where bound property changes reach
                    // the UI.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.DoorHintOpen = false;
                        Eas3Globals.DoorHintClosed = true;
                    });
                }
            };
        }
    }
}
