/*
 * Xamarin Forms page that gets its protocol view model from the resolver and, when a list entry is
 * tapped, puts that entry's item into the view model's details and shows them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolPage : BaseContentPage
    {
        public ProtocolPage()
        {
            InitializeComponent();
            // The tap handler casts this context back to ProtocolViewModel, so it has to stay that
            // type.
            BindingContext = Resolver.Resolve<ProtocolViewModel>();
        }

        private void ProtocolView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ProtocolListItem;

            var viewModel = BindingContext as ProtocolViewModel;
            viewModel.Details = item.Item;
            viewModel.DetailsVisible = true;
        }
    }
}
