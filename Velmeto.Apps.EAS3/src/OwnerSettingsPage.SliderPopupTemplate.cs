/*
 * Builds the body of OwnerSettingsPage's slider popup; the page sets LoadDataTemplate as its
 * DataTemplate loader, so each load creates fresh controls. Range, value, captions and commands
 * come from bindings by name against the popup content's binding context, and the slider and a
 * label share ParameterValue.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Settings Page for Owner Accounts
    /// </summary>
    public partial class OwnerSettingsPage : BaseContentPage
    {
        private sealed partial class PopupContentTemplate
        {
            /// <summary>
            /// Returns a vertical stack of prompt, slider, and a row holding decrement button,
            /// current value and increment button.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var sliderLayout = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(20) };

                // The text is translated once at creation; the theme colours are read from
                // application resources, whose indexer throws if a key is missing.
                var label = new Label() { Text = (string)new TranslateExtension() { Text = "SelectDesiredValue" }.ProvideValue(null) };
                label.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["LightSecondaryColor"], (Color)Application.Current.Resources["DarkSecondaryColor"]);

                // The track colours are fixed greys in both themes; only the thumb follows the
                // light or dark theme.
                var slider = new Slider()
                {
                    MinimumTrackColor = new Color(0.2, 0.2, 0.2, 1),
                    MaximumTrackColor = new Color(0.4, 0.4, 0.4, 1),
                    StyleId = "slider",
                };
                slider.SetBinding(Slider.MaximumProperty, "Maximum");
                slider.SetBinding(Slider.MinimumProperty, "Minimum");
                slider.SetAppThemeColor(Slider.ThumbColorProperty, (Color)Application.Current.Resources["LightActivityColor"], (Color)Application.Current.Resources["DarkActivityColor"]);
                // The slider keeps Value inside Minimum..Maximum, and this binding is two-way by
                // default, so dragging writes back to ParameterValue.
                slider.SetBinding(Slider.ValueProperty, "ParameterValue");

                // The decrement button in column 0 shows the bound MinimumLabel as its text and
                // runs DecValueCommand.
                var decButton = new Button()
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    BorderWidth = 0,
                    Padding = new Thickness(0, 5, 0, 5),
                    HeightRequest = 35,
                };
                Grid.SetColumn(decButton, 0);
                decButton.SetBinding(Button.TextProperty, "MinimumLabel");
                decButton.SetBinding(Button.CommandProperty, "DecValueCommand");

                // Shown only when ShowCurrent is true; it is bound to the same ParameterValue as
                // the slider, so it follows dragging.
                var valueLabel = new Label()
                {
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 40,
                    Padding = new Thickness(15, 0, 15, 0),
                };
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowCurrent");
                valueLabel.SetBinding(Label.TextProperty, "ParameterValue");
                valueLabel.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["LightSecondaryColor"], (Color)Application.Current.Resources["DarkSecondaryColor"]);

                // Mirrors the decrement button: column 2, end-aligned, MaximumLabel text,
                // IncValueCommand.
                var incButton = new Button()
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    BorderWidth = 0,
                    Padding = new Thickness(0, 5, 0, 5),
                    HeightRequest = 35,
                };
                Grid.SetColumn(incButton, 2);
                incButton.SetBinding(Button.TextProperty, "MaximumLabel");
                incButton.SetBinding(Button.CommandProperty, "IncValueCommand");

                // Three equal star columns give each control a third of the width; the
                // Grid.SetColumn calls above decide the placement.
                var sliderGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                };
                sliderGrid.Children.Add(decButton);
                sliderGrid.Children.Add(valueLabel);
                sliderGrid.Children.Add(incButton);

                // The adding order sets the vertical order: prompt on top, then slider, then the
                // button row.
                sliderLayout.Children.Add(label);
                sliderLayout.Children.Add(slider);
                sliderLayout.Children.Add(sliderGrid);

                return sliderLayout;
            }
        }
    }
}
