/*
 * Code-behind of the service parameter page: it gives the list and the reset popup their
 * code-built templates, takes its view model from the container (Resolver.Initialize must have
 * run), and turns a tap on an enabled row into OpenSliderCommand with that parameter's name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceParametersPage : BaseContentPage
    {
        public ServiceParametersPage()
        {
            InitializeComponent();
            // parameter cell and reset popup content are built by their templates
            parameterView.ItemTemplate = new DataTemplate(new ParameterCellTemplate().LoadDataTemplate);
            resetPopup.PopupView.ContentTemplate = new DataTemplate(LoadResetToFactoryDefaultsTemplate);

            this.BindingContext = Resolver.Resolve<ServiceParametersViewModel>();
        }

        private void ParameterView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (ParameterSettings)e.Item;
            var model = (ServiceParametersViewModel)this.BindingContext;

            if (item.IsEnabled)
            {
                model?.OpenSliderCommand.Execute(item.Name);
            }
        }
    }
}
