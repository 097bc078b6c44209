/*
 * Builds a 50-unit-high SfButton for a bundle entry in code, with every binding resolved against
 * the templated parent. Tapping it runs the parent's OpenCommand with its BundleID, and IsEnabled
 * follows the parent. The content row shows ButtonTitle next to a smaller ButtonSubTitle.
 */
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class App : Application
    {
        sealed class BundleButtonTemplate
        {
            internal object LoadDataTemplate()
            {
                var button = new SfButton();
                // Points the button's context at the templated parent, so the path bindings below
                // look up their properties on it.
                button.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
                button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0));
                button.SetBinding(SfButton.CommandProperty, "OpenCommand");
                button.SetBinding(SfButton.CommandParameterProperty, "BundleID");
                button.SetValue(VisualElement.HeightRequestProperty, 50.0);
                // Reads the light and dark disabled-primary colours once. The resource indexer
                // throws if either key is missing.
                button.SetOnAppTheme<object>(
                    SfButton.BackgroundColorProperty,
                    Application.Current.Resources["LightDisabledPrimaryColor"],
                    Application.Current.Resources["DarkDisabledPrimaryColor"]);
                button.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

                // The 15-unit bottom padding and end-aligned text push both labels toward the
                // lower edge.
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(30, 0, 30, 15)
                };

                // EndAndExpand here and StartAndExpand on the subtitle make the two labels meet
                // near the middle.
                var titleLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                titleLabel.SetBinding(Label.TextProperty, "ButtonTitle");
                stackLayout.Children.Add(titleLabel);

                var subTitleLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(0, 0, 0, 2)
                };
                subTitleLabel.SetBinding(Label.TextProperty, "ButtonSubTitle");
                stackLayout.Children.Add(subTitleLabel);

                button.SetValue(SfButton.ContentProperty, stackLayout);
                return button;
            }
        }
    }
}
