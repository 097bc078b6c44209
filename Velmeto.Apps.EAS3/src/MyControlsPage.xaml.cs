/*
 * Code-behind for the controls list page: it resolves its view model and forwards row taps and
 * remove clicks to that view model's commands.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyControlsPage : BaseContentPage
	{
		public MyControlsPage()
		{
			InitializeComponent();
            BindingContext = Resolver.Resolve<MyControlsViewModel>();
        }
        /// <summary>
        /// Hands the tapped row's item to OpenCommand; the null-conditional skips the call when no
        /// view model is bound.
        /// </summary>
        private void MyControlsView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedItem = (ControlListItem)e.Item;
            ((MyControlsViewModel)BindingContext)?.OpenCommand.Execute(selectedItem);
        }

        private void SfSwitch_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
        }

        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as MyControlsViewModel;
            var btn = sender as Button;
            // Hands over whatever the clicked button carries as its CommandParameter.
            vm.RemoveControlCommand.Execute(btn.CommandParameter);
        }
    }
}
