/*
 * Supplies shared helpers and popup content factories for BurnOffDiagramPage: a warning image, a
 * hint about closing an error, and a report of a changed IP address. Each factory builds a fresh
 * padded vertical layout through CreateTemplateLayout and binds its controls to the popup's
 * binding context.
 */
namespace Velmeto.Apps.EAS3
{
    using Syncfusion.SfChart.XForms;
    using Syncfusion.XForms.PopupLayout;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     The <see cref="BurnOffDiagramPage"/> represents the burn off page of the EasApp.
    /// </summary>
    public partial class BurnOffDiagramPage : BaseContentPage
    {
        /// <summary>
        ///     Creates a vertical stack layout with the padding used by all popup templates.
        /// </summary>
        private static StackLayout CreateTemplateLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20d, 20d, 20d, 0d)
            };
        }

        /// <summary>
        ///     Translates the given resource key.
        /// </summary>
        private static string Translate(string key)
        {
            // A null service provider is passed to ProvideValue, and the result is cast to string,
            // so the extension must yield a string for the key.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        ///     Popup content showing the warning image.
        /// </summary>
        private sealed partial class WarningImageTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = CreateTemplateLayout();

                // A disabled ImageButton serves as a rounded 96×96 image frame that does not react
                // to taps. Its source is bound to WarningImage.
                var imageButton = new ImageButton
                {
                    IsEnabled = false,
                    BorderColor = Color.LightGray,
                    BorderWidth = 0d,
                    CornerRadius = 5,
                    HeightRequest = 96d,
                    WidthRequest = 96d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                imageButton.SetBinding(ImageButton.SourceProperty, new Binding("WarningImage"));
                // The background follows the app theme. Both resource keys must exist in
                // Application.Current.Resources and hold a Color, because the lookup and the cast
                // are unchecked.
                imageButton.SetAppThemeColor(
                    VisualElement.BackgroundColorProperty,
                    (Color)Application.Current.Resources["LightPrimaryColor"],
                    (Color)Application.Current.Resources["DarkPrimaryColor"]);

                layout.Children.Add(imageButton);
                return layout;
            }
        }

        /// <summary>
        ///     Popup content showing the hint for closing an error.
        /// </summary>
        private sealed class CloseErrorTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = CreateTemplateLayout();

                var label = new Label { Text = Translate("CloseErrorText") };
                layout.Children.Add(label);

                return layout;
            }
        }

        /// <summary>
        ///     Popup content showing the change of the IP address.
        /// </summary>
        private sealed class IpChangeTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = CreateTemplateLayout();

                var hintLabel = new Label { Text = Translate("IpChangeHint") };
                layout.Children.Add(hintLabel);

                var previousLabel = new Label();
                // The binding's string format adds a fixed prefix: a PreviousIP value X shows as
                // "Bisher: X", and NewIP likewise as "Aktuell: X".
                previousLabel.SetBinding(Label.TextProperty, new Binding("PreviousIP", stringFormat: "Bisher: {0}"));
                layout.Children.Add(previousLabel);

                var newLabel = new Label();
                newLabel.SetBinding(Label.TextProperty, new Binding("NewIP", stringFormat: "Aktuell: {0}"));
                layout.Children.Add(newLabel);

                return layout;
            }
        }
    }
}
