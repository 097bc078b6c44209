/*
 * Login page that binds to a resolved LoginViewModel, resets the door-hint flags after the hint
 * popup closes, and copies the control number chosen in a combo box into that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BaseContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            // Both event handlers below read the view model back from BindingContext, so it is set
            // here first.
            BindingContext = Resolver.Resolve<LoginViewModel>();

            doorHintPopup.Closed += (sender, e) =>
            {
                if (BindingContext is LoginViewModel viewModel)
                {
                    // The flag changes run on the main thread, where bound UI updates belong.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.DoorHintOpen = false;
                        Eas3Globals.DoorHintClosed = true;
                    });
                }
            };
        }

        private void UniqueControlNoChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var noValue = (e.Value as IControlNO).no;
            ((LoginViewModel)BindingContext).UniqueControlNO = noValue;
        }
    }
}
