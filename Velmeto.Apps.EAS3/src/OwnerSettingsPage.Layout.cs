/*
 * Builds the page in code: header row, slider popup, six parameter buttons, footer.
 */
#pragma warning disable
namespace Velmeto.Apps.EAS3 {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Syncfusion.XForms.PopupLayout;

    public partial class OwnerSettingsPage : BaseContentPage {

        private void InitializeComponent() {
            this.Title = (string)new TranslateExtension() {Text = "BurnupMenu"}.ProvideValue(null);

            var grid = new Grid();
            grid.RowSpacing = 20d;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var header = new HeaderView();
            header.ControlTemplate = (ControlTemplate)Application.Current.Resources["HeaderControlTemplate"];
            header.SetValue(Grid.RowProperty, 0);
            header.SetBinding(HeaderView.TemperatureProperty, "HeaterTemperature");
            header.SetValue(HeaderView.DisplayTemperatureProperty, true);
            header.SetBinding(HeaderView.ConnectedButtonImageProperty, "ConnectedButtonImage");
            header.SetBinding(HeaderView.ConnectedCommandProperty, "ConnectedCommand");
            header.SetBinding(HeaderView.ConnectedEnabledProperty, "ConnectedEnabled");
            header.SetBinding(HeaderView.OekoButtonImageProperty, "OekoButtonImage");
            header.SetBinding(HeaderView.ToggleOekoCommandProperty, "ToggleOekoCommand");
            header.SetBinding(HeaderView.OekoEnabledProperty, "OekoEnabled");
            header.SetBinding(HeaderView.OekoActiveProperty, "OekoActive");
            header.SetBinding(HeaderView.SplusButtonImageProperty, "SplusButtonImage");
            header.SetBinding(HeaderView.ToggleSplusCommandProperty, "ToggleSplusCommand");
            header.SetBinding(HeaderView.SplusEnabledProperty, "SplusEnabled");
            header.SetBinding(HeaderView.SplusActiveProperty, "SplusActive");
            header.SetBinding(HeaderView.ThrottleButtonImageProperty, "ThrottleButtonImage");
            header.SetBinding(HeaderView.HasThrottleProperty, "HasThrottle");
            grid.Children.Add(header);

            var popupLayout = new SfPopupLayout();
            popupLayout.SetBinding(SfPopupLayout.IsOpenProperty, "IsSliderPopupOpen");

            var popupView = new PopupView();
            popupView.SetBinding(PopupView.HeaderTitleProperty, "PopupHeader");
            popupView.AcceptButtonText = (string)new TranslateExtension() {Text = "SetValue"}.ProvideValue(null);
            popupView.SetBinding(PopupView.AcceptCommandProperty, "AcceptCommand");
            popupView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Application.Current.Resources["LightPrimaryColor"],
                (Color)Application.Current.Resources["DarkPrimaryColor"]);

            var popupStyle = new PopupStyle();
            popupStyle.HeaderTextAlignment = TextAlignment.Center;
            popupStyle.SetAppThemeColor(PopupStyle.HeaderBackgroundColorProperty, Color.White, Color.Black);
            popupStyle.SetAppThemeColor(PopupStyle.HeaderTextColorProperty, Color.Black, Color.White);
            popupStyle.SetAppThemeColor(PopupStyle.FooterBackgroundColorProperty, Color.White, Color.Black);
            popupStyle.SetAppThemeColor(PopupStyle.AcceptButtonTextColorProperty, Color.Black, Color.White);
            popupStyle.SetAppThemeColor(PopupStyle.AcceptButtonBackgroundColorProperty,
                (Color)Application.Current.Resources["LightPrimaryColor"],
                (Color)Application.Current.Resources["DarkPrimaryColor"]);
            popupStyle.SetValue(PopupStyle.BorderColorProperty, Color.Gray);
            popupStyle.BorderThickness = 1;
            popupStyle.HeaderFontSize = 17d;
            popupStyle.HeaderFontAttribute = FontAttributes.Bold;
            popupView.SetValue(PopupView.PopupStyleProperty, popupStyle);

            var popupContentTemplate = new DataTemplate();
            var popupContentLoader = new PopupContentTemplate();
            ((IDataTemplate)popupContentTemplate).LoadTemplate = popupContentLoader.LoadDataTemplate;
            popupView.SetValue(PopupView.ContentTemplateProperty, popupContentTemplate);

            popupLayout.SetValue(SfPopupLayout.PopupViewProperty, popupView);
            grid.Children.Add(popupLayout);

            var scrollView = new ScrollView();
            scrollView.SetValue(Grid.RowProperty, 1);
            scrollView.Padding = new Thickness(10, 0, 10, 0);

            var stackLayout = new StackLayout();
            stackLayout.VerticalOptions = LayoutOptions.Start;

            var splusButton = new ParameterButtonView();
            splusButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            splusButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            splusButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            splusButton.SetValue(ParameterButtonView.ButtonIDProperty, "SPLUS");
            splusButton.SetValue(ParameterButtonView.ButtonTitleProperty, "S+");
            splusButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Splus");
            splusButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedSplus");
            stackLayout.Children.Add(splusButton);

            var oekoButton = new ParameterButtonView();
            oekoButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            oekoButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            oekoButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            oekoButton.SetValue(ParameterButtonView.ButtonIDProperty, "OEKO");
            oekoButton.ButtonTitle = (string)new TranslateExtension() {Text = "Eco"}.ProvideValue(null);
            oekoButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Oeko");
            oekoButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedOeko");
            stackLayout.Children.Add(oekoButton);

            var backlightButton = new ParameterButtonView();
            backlightButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            backlightButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            backlightButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            backlightButton.SetValue(ParameterButtonView.ButtonIDProperty, "BACKLIGHT");
            backlightButton.ButtonTitle = (string)new TranslateExtension() {Text = "DisplayBrightness"}.ProvideValue(null);
            backlightButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Backlight");
            backlightButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedBacklight");
            stackLayout.Children.Add(backlightButton);

            var buzzerButton = new ParameterButtonView();
            buzzerButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            buzzerButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            buzzerButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            buzzerButton.SetValue(ParameterButtonView.ButtonIDProperty, "BUZZER");
            buzzerButton.ButtonTitle = (string)new TranslateExtension() {Text = "SignalVolume"}.ProvideValue(null);
            buzzerButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Buzzer");
            buzzerButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedBuzzer");
            stackLayout.Children.Add(buzzerButton);

            var refillButton = new ParameterButtonView();
            refillButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            refillButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            refillButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            refillButton.SetValue(ParameterButtonView.ButtonIDProperty, "REFILL");
            refillButton.ButtonTitle = (string)new TranslateExtension() {Text = "ReloadingIndications"}.ProvideValue(null);
            refillButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Refill");
            refillButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedRefill");
            stackLayout.Children.Add(refillButton);

            var throttleButton = new ParameterButtonView();
            throttleButton.ControlTemplate = (ControlTemplate)Application.Current.Resources["ParameterButtonControlTemplate"];
            throttleButton.SetBinding(ParameterButtonView.OpenCommandProperty, "OpenSliderCommand");
            throttleButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            throttleButton.SetValue(ParameterButtonView.ButtonIDProperty, "THROTTLE");
            throttleButton.ButtonTitle = (string)new TranslateExtension() {Text = "DamperFlap"}.ProvideValue(null);
            throttleButton.SetBinding(ParameterButtonView.ParameterValueProperty, "Throttle");
            throttleButton.SetBinding(ParameterButtonView.FormattedValueProperty, "FormattedThrottle");
            stackLayout.Children.Add(throttleButton);

            scrollView.Content = stackLayout;
            grid.Children.Add(scrollView);

            var footer = new FooterView();
            footer.ControlTemplate = (ControlTemplate)Application.Current.Resources["FooterControlTemplate"];
            footer.SetValue(Grid.RowProperty, 2);
            footer.SetBinding(FooterView.MessageProperty, "Message");
            footer.SetBinding(FooterView.ErrorsProperty, "Errors");
            footer.SetBinding(FooterView.WarningImageProperty, "WarningImage");
            grid.Children.Add(footer);

            this.SetValue(ContentPage.ContentProperty, grid);
        }
    }
}
#pragma warning restore
