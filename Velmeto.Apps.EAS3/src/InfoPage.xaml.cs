/*
 * Builds the page from its compiled XAML layout, then binds it to a resolved InfoViewModel.
 */
namespace Velmeto.Apps.EAS3
{
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : BaseContentPage
    {
        #region --- STARTUP ---
        public InfoPage()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model.
            this.BindingContext = Resolver.Resolve<InfoViewModel>();
        }
        #endregion
    }
}
