/*
 * Sets up the service login page with a container-resolved view model as its binding context, and
 * clears the door-hint state whenever the door-hint popup closes.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceLoginPage : BaseContentPage
    {
        public ServiceLoginPage()
        {
            InitializeComponent();
            BindingContext = Resolver.Resolve<ServiceLoginViewModel>();
            doorHintPopup.Closed += (sender, e) =>
            {
                // The type check runs when the popup closes, not at construction, so nothing is
                // updated if the binding context is no longer this view model.
                if (BindingContext is ServiceLoginViewModel viewModel)
                {
                    // Both flags are set together on the main thread.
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
