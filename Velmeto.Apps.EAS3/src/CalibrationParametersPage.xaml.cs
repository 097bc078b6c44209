/*
 * Page with compiled XAML whose constructor builds its controls, then binds them to a
 * CalibrationParametersViewModel obtained from Resolver.
 */
namespace Velmeto.Apps.EAS3
{
    using Autofac;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationParametersPage : BaseContentPage
    {
        public CalibrationParametersPage()
        {
            InitializeComponent();
            BindingContext = Resolver.Resolve<CalibrationParametersViewModel>();
        }
    }
}
