/*
 * Code-behind for an options screen that resolves its view model, copies each combo box's selected
 * index into it, and runs ApplyOptions on the main thread when the button is tapped.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : BaseContentPage
    {
        public OptionsPage()
        {
            InitializeComponent();

            BindingContext = Resolver.Resolve<OptionsViewModel>();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            OptionsViewModel viewModel = (OptionsViewModel)BindingContext;

            // The click handler returns at once; ApplyOptions runs later on the UI thread, and its
            // completion is not awaited here.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await viewModel?.ApplyOptions();
                });
        }    

        /// <summary>
        /// The zero-based index is stored rather than the item, so the XAML item order sets the
        /// value: picking the second entry gives 1.
        /// </summary>
        void BroadcastSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((OptionsViewModel)BindingContext).BroadcastSpeed = broadcastSpeed.SelectedIndex;
        }    

        void ProtocolLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((OptionsViewModel)BindingContext).ProtocolLevel = protocolLevel.SelectedIndex;
        }          
    }
}
