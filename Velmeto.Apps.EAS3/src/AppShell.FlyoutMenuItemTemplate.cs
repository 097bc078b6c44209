/*
 * Provides the content of AppShell's flyout menu rows: a 60-wide icon column and an auto-sized
 * text column, bound to Icon and Text of the row's binding context. The label colour follows the
 * theme, and two data triggers on IsEnabled switch it between the normal and disabled secondary
 * shades. ThemeColor builds each theme value by invoking AppThemeBindingExtension with a service
 * provider that names the target and property. It reads its keys from Application.Current because
 * this nested class has no App instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Velmeto.Apps.EAS3
{
    public partial class AppShell : Shell
    {
        private sealed class FlyoutMenuItemTemplate
        {
            /// <summary>
            /// Builds a new grid on each call, so flyout rows never share views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Auto }
                };

                var icon = new Image
                {
                    Margin = new Thickness(5d),
                    HeightRequest = 25d
                };
                icon.SetBinding(Image.SourceProperty, "Icon");
                grid.Children.Add(icon);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, "Text");
                // This gives the label the normal secondary shade directly; the style triggers
                // below set the colour by IsEnabled.
                label.SetBinding(Label.TextColorProperty,
                    ThemeColor(label, Label.TextColorProperty, "LightSecondaryColor", "DarkSecondaryColor"));

                var style = new Style(typeof(Label));

                // The triggers compare IsEnabled with the strings "True" and "False". "True" gives
                // the secondary shade and "False" the disabled secondary shade.
                var enabledTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsEnabled"),
                    Value = "True"
                };
                var enabledSetter = new Setter { Property = Label.TextColorProperty };
                enabledSetter.Value = ThemeColor(enabledSetter, Label.TextColorProperty, "LightSecondaryColor", "DarkSecondaryColor");
                enabledTrigger.Setters.Add(enabledSetter);
                style.Triggers.Add(enabledTrigger);

                var disabledTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsEnabled"),
                    Value = "False"
                };
                var disabledSetter = new Setter { Property = Label.TextColorProperty };
                disabledSetter.Value = ThemeColor(disabledSetter, Label.TextColorProperty, "LightDisabledSecondaryColor", "DarkDisabledSecondaryColor");
                disabledTrigger.Setters.Add(disabledSetter);
                style.Triggers.Add(disabledTrigger);

                label.Style = style;
                grid.Children.Add(label);

                return grid;
            }

            /// <summary>
            /// Same approach as the App's ThemeBinding, but with the target property passed as a
            /// BindableProperty.
            /// </summary>
            private static BindingBase ThemeColor(object target, BindableProperty property, string lightKey, string darkKey)
            {
                // The keys are read when a row is built, so the App and its resources must already
                // exist. Both keys must be present in the resources.
                var resources = Application.Current.Resources;
                var extension = new AppThemeBindingExtension
                {
                    Light = resources[lightKey],
                    Dark = resources[darkKey]
                };

                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target }, property, null));

                return ((IMarkupExtension<BindingBase>)extension).ProvideValue(serviceProvider);
            }
        }
    }
}
