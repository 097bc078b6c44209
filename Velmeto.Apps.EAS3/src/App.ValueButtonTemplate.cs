/*
 * Builds a data template of a button wrapped in a border. The border colour follows the theme, and
 * the button background switches between selected and normal primary shades according to
 * CurrentValue. Each theme value comes from running AppThemeBindingExtension in code with a
 * hand-built service provider that names the target object and property. This yields the same
 * binding the markup extension produces in XAML.
 */
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using Xamarin.Essentials;

using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Border;

namespace Velmeto.Apps.EAS3 {
    public partial class App : Application 
    {
        DataTemplate CreateValueButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var border = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                border.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.Self));
                border.SetBinding(SfBorder.BorderColorProperty,
                    ThemeBinding(border, SfBorder.BorderColorProperty, "LightSecondaryColor", "DarkSecondaryColor"));
                border.SetBinding(SfBorder.BorderThicknessProperty, "BorderButtonThickness");

                var button = new SfButton { Margin = new Thickness(0d, 0d, 0d, 0d) };
                button.SetBinding(SfButton.TextProperty, "ButtonLabel");
                button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0d));
                button.SetBinding(SfButton.CommandProperty, "SetCommand");

                // "True" selects the selected shades and "False" the normal shades. Any other
                // CurrentValue matches neither trigger, so no background is set by the style.
                var style = new Style(typeof(SfButton));
                style.Triggers.Add(CreateValueTrigger("True", "LightSelectedPrimaryColor", "DarkSelectedPrimaryColor"));
                style.Triggers.Add(CreateValueTrigger("False", "LightPrimaryColor", "DarkPrimaryColor"));
                button.Style = style;

                border.Content = button;
                return border;
            });
        }

        /// <summary>
        /// Builds one trigger that compares CurrentValue with the given string and sets a
        /// theme-dependent background while they match.
        /// </summary>
        DataTrigger CreateValueTrigger(string value, string lightKey, string darkKey)
        {
            var trigger = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding("CurrentValue"),
                Value = value
            };
            var setter = new Setter { Property = SfButton.BackgroundColorProperty };
            // For a setter, the target handed to the provider is the setter itself, with its Value
            // property found by reflection, so the theme binding becomes the setter's value.
            setter.Value = ThemeBinding(setter, typeof(Setter).GetRuntimeProperty("Value"), lightKey, darkKey);
            trigger.Setters.Add(setter);
            return trigger;
        }

        /// <summary>
        /// Both keys must exist in this App's resources. The extension turns the pair into a
        /// binding through the target and property given to the provider.
        /// </summary>
        BindingBase ThemeBinding(object target, object targetProperty, string lightKey, string darkKey)
        {
            var themeBinding = new AppThemeBindingExtension
            {
                Light = Resources[lightKey],
                Dark = Resources[darkKey]
            };
            var services = new XamlServiceProvider();
            // The provider holds the target as a one-element object list, plus the target
            // property.
            services.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target }, targetProperty, null));
            return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(services);
        }
    }
}
