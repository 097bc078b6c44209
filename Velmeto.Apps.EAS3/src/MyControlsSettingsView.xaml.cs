using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Content of the settings popup of <see cref="MyControlsPage"/> (name, address, number), markup in MyControlsSettingsView.xaml.
    /// </summary>
    public partial class MyControlsSettingsView : ContentView
    {
        public MyControlsSettingsView()
        {
            InitializeComponent();
        }

        private void UniqueControlNoChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var newIndex = (e.Value as IControlNO).no;
            (BindingContext as MyControlsViewModel).SetUniqueControlIndex(newIndex);
        }
    }
}
