/*
 * Builds the page from its compiled XAML, then binds it to a ServiceEngineCalibrationViewModel
 * obtained from Resolver.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceEngineCalibrationPage : BaseContentPage
    {
        public ServiceEngineCalibrationPage()
        {
            InitializeComponent();
            BindingContext = Resolver.Resolve<ServiceEngineCalibrationViewModel>();
        }
    }
}
