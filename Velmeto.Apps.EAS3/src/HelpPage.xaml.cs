/*
 * Help page that builds its compiled XAML layout and binds to the resolver's HelpViewModel.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : BaseContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            BindingContext = Resolver.Resolve<HelpViewModel>();
        }
    }
}
