/*
 * Builds the content of "SelectHeaterControlTemplate": a flat button 50 high that shows the
 * templated parent's ButtonTitle in a 14-point label. Pressing it runs the parent's OpenCommand,
 * and its enabled state follows the parent's IsEnabled. Unlike the parameter button, it has no
 * value label and passes no command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfChart.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;

using Autofac;
using Xamarin.Essentials;

namespace Velmeto.Apps.EAS3 {
    public partial class App : Application {

        private View CreateOpenButton() {
            var button = new SfButton();
            button.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
            button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0));
            button.SetBinding(SfButton.CommandProperty, "OpenCommand");
            button.HeightRequest = 50;
            // Uses this App's disabled primary shades, looked up each time the content is created.
            button.SetOnAppTheme(SfButton.BackgroundColorProperty,
                Resources["LightDisabledPrimaryColor"],
                Resources["DarkDisabledPrimaryColor"]);
            button.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

            var content = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 30, 5)
            };

            var title = new Label {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            title.SetBinding(Label.TextProperty, "ButtonTitle");

            content.Children.Add(title);
            button.Content = content;
            return button;
        }
    }
}
