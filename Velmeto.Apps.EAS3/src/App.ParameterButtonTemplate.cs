/*
 * Builds the data template behind "ParameterButtonControlTemplate": a flat, full-width button 50
 * high. A left label shows ButtonTitle and a bold right-aligned label shows FormattedValue.
 * Pressing it runs the templated parent's OpenCommand with that parent's ButtonID as the
 * parameter, so one command can tell the buttons apart.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class App
    {
        internal DataTemplate CreateParameterButtonTemplate()
        {
            // The App constructor calls this inside a ControlTemplate factory and then
            // CreateContent, so a new button is built each time the template is used.
            return new DataTemplate(() =>
            {
                var button = new SfButton
                {
                    CornerRadius = new Thickness(0),
                    HeightRequest = 50
                };
                button.SetBinding(BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
                button.SetBinding(SfButton.CommandProperty, "OpenCommand");
                button.SetBinding(SfButton.CommandParameterProperty, "ButtonID");
                // The casts need both keys to hold Color values in this App's resources. The
                // disabled primary shades are used as the normal background.
                button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                    (Color)Resources["LightDisabledPrimaryColor"],
                    (Color)Resources["DarkDisabledPrimaryColor"]);
                button.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

                // StartAndExpand and EndAndExpand push the title and the value to opposite ends
                // inside the 30-unit side padding.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(30, 0, 30, 0)
                };

                var titleLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                titleLabel.SetBinding(Label.TextProperty, "ButtonTitle");
                layout.Children.Add(titleLabel);

                var valueLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End
                };
                valueLabel.SetBinding(Label.TextProperty, "FormattedValue");
                layout.Children.Add(valueLabel);

                button.Content = layout;
                return button;
            });
        }
    }
}
