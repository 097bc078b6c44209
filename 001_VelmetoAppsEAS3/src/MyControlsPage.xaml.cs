using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Velmeto.Apps.EAS3.Controllers;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\MyControlsPage.xaml")]
    public partial class MyControlsPage : BaseContentPage
	{
		public MyControlsPage()
		{
			InitializeComponent();
            BindingContext = Resolver.Resolve<MyControlsViewModel>();
        }
        private void MyControlsView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedItem = (ControlListItem)e.Item;
            ((MyControlsViewModel)BindingContext)?.OpenCommand.Execute(selectedItem);
        }

        private void SfSwitch_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
        }

        private void UniqueControlNoChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var newIndex = (e.Value as IControlNO).no;
                (BindingContext as MyControlsViewModel).SetUniqueControlIndex(newIndex);
        }

        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            var vm = BindingContext as MyControlsViewModel;
            var btn = sender as Button;
            vm.RemoveControlCommand.Execute(btn.CommandParameter);
        }
    }
}
