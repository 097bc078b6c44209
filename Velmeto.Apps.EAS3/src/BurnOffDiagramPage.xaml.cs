/*
 * Code-behind of the burn-off diagram page. It installs the popup and step templates, resolves
 * BurnOffDiagramViewModel as the binding context, and reacts to popups closing and to control
 * selection. Each popup's Closed handler clears the matching *Open flag on the view model on the
 * UI thread. The error and door-hint popups also record their dismissal in Eas3Globals. Picker
 * confirmation and list taps both pass the chosen control to SetControlCommand.
 */
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    /// <inheritdoc />
    /// <summary>BurnOffDiagramPage Content Page</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BurnOffDiagramPage : BaseContentPage
    {
        #region construction

        public BurnOffDiagramPage()
        {
            InitializeComponent();
            // popup contents, burning steps and control list are built by the template classes
            warningPopup.PopupView.ContentTemplate = new DataTemplate(new WarningImageTemplate().LoadDataTemplate);
            resetHintPopup.PopupView.ContentTemplate = new DataTemplate(new ConnectionLostTemplate().LoadDataTemplate);
            errorPopup.PopupView.ContentTemplate = new DataTemplate(new CloseErrorTemplate().LoadDataTemplate);
            doorHintPopup.PopupView.ContentTemplate = new DataTemplate(new DoorOpenHintTemplate().LoadDataTemplate);
            ipChangePopup.PopupView.ContentTemplate = new DataTemplate(new IpChangeTemplate().LoadDataTemplate);
            selectControlPopup.PopupView.ContentTemplate = CreateControlsListTemplate();
            BindableLayout.SetItemTemplate(burningStepsView, new DataTemplate(new BurnOffStepTemplate().LoadDataTemplate));

            // The Closed handlers read BindingContext when the event fires, not when they
            // subscribe, so they use whatever context is current at close time.
            BindingContext = Resolver.Resolve<BurnOffDiagramViewModel>();

            warningPopup.Closed += (sender, e) =>
            {
                // If the binding context is not a BurnOffDiagramViewModel, the handler does
                // nothing.
                var viewModel = BindingContext as BurnOffDiagramViewModel;
                if (viewModel == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.WarningOpen = false;
                });
            };

            resetHintPopup.Closed += (sender, e) =>
            {
                var viewModel = BindingContext as BurnOffDiagramViewModel;
                if (viewModel == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.ResetHintOpen = false;
                });
            };

            errorPopup.Closed += (sender, e) =>
            {
                var viewModel = BindingContext as BurnOffDiagramViewModel;
                if (viewModel == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.ErrorOpen = false;
                    // Marks the error value that was showing as dismissed, keyed by
                    // viewModel.Errors. Closing again with the same value just sets it to true
                    // again.
                    Eas3Globals.ClosedErrors[viewModel.Errors] = true;
                });
            };

            doorHintPopup.Closed += (sender, e) =>
            {
                var viewModel = BindingContext as BurnOffDiagramViewModel;
                if (viewModel == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.DoorHintOpen = false;
                    // The flag is a static member of Eas3Globals, so the dismissal outlives this
                    // page instance.
                    Eas3Globals.DoorHintClosed = true;
                });
            };

            ipChangePopup.Closed += (sender, e) =>
            {
                var viewModel = BindingContext as BurnOffDiagramViewModel;
                if (viewModel == null)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.IpChangeOpen = false;
                });
            };
        }

        #endregion

        #region event handling

        private void picker_OkButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            var viewModel = BindingContext as BurnOffDiagramViewModel;

            // The picker's new selection, e.NewValue, is passed unchanged to SetControlCommand on
            // the UI thread.
            Device.BeginInvokeOnMainThread(() => viewModel.SetControlCommand.Execute(e.NewValue));
        }

        private void MyControlsView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item must be a string, and BindingContext a BurnOffDiagramViewModel; both
            // direct casts throw for any other type.
            var control = (string)e.Item;
            var viewModel = (BurnOffDiagramViewModel)BindingContext;

            Device.BeginInvokeOnMainThread(() => viewModel.SetControlCommand.Execute(control));
        }

        #endregion
    }
}
