/*
 * Builds a button for a control template: it takes the templated parent as its data context, runs
 * that parent's OpenCommand with its BundleID, follows its IsEnabled flag, and shows a bold
 * subtitle beside a title. Bindings are set before the content is built, and the background color
 * switches with the app theme.
 */
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class App : Application
    {
        internal object CreateBundleButton()
        {
            var button = new SfButton();
            // Path "." with a TemplatedParent source makes the parent object itself the button's
            // context, so the relative bindings below resolve on that parent.
            button.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
            // A zero value through SfBorder's attached corner radius gives square corners.
            button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0));
            button.SetBinding(SfButton.CommandProperty, new Binding("OpenCommand"));
            button.SetBinding(SfButton.CommandParameterProperty, new Binding("BundleID"));
            button.HeightRequest = 50;
            // The first resource applies in the light theme and the second in the dark theme.
            button.SetOnAppTheme(SfButton.BackgroundColorProperty,
                Resources["LightDisabledPrimaryColor"],
                Resources["DarkDisabledPrimaryColor"]);
            button.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));

            // Column 0 stays 120 units wide whatever the text, and column 1 takes all remaining
            // width.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(120) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var subTitleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(subTitleLabel, 0);
            subTitleLabel.SetBinding(Label.TextProperty, new Binding("ButtonSubTitle"));
            grid.Children.Add(subTitleLabel);

            var titleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new Binding("ButtonTitle"));
            grid.Children.Add(titleLabel);

            // The grid becomes the button's content, so both labels sit inside the button's
            // tappable area.
            button.Content = grid;
            return button;
        }
    }
}
