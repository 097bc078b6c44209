/*
 * Builds in code the template for each flyout row: a two-column grid with a bound icon and a title
 * whose text color follows the light or dark app theme. ThemeColor turns a pair of resource keys
 * into an AppThemeBinding for a given target. The title gets a base theme color plus a style whose
 * IsEnabled data triggers pick normal or disabled colors.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Velmeto.Apps.EAS3
{
	public partial class AppShell : Shell
	{
		private sealed partial class FlyoutItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition { Width = new GridLength(60) },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

				var icon = new Image
				{
					Margin = new Thickness(5),
					HeightRequest = 25
				};
				icon.SetBinding(Image.SourceProperty, new Binding("FlyoutIcon"));
				grid.Children.Add(icon);

				var title = new Label();
				Grid.SetColumn(title, 1);
				title.SetBinding(Label.TextProperty, new Binding("Title"));
				title.VerticalTextAlignment = TextAlignment.Center;
				title.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
				title.SetBinding(Label.TextColorProperty, ThemeColor(title, Label.TextColorProperty, "LightSecondaryColor", "DarkSecondaryColor"));

				var style = new Style(typeof(Label));
				style.Triggers.Add(CreateEnabledTrigger("True", "LightSecondaryColor", "DarkSecondaryColor"));
				style.Triggers.Add(CreateEnabledTrigger("False", "LightDisabledSecondaryColor", "DarkDisabledSecondaryColor"));
				title.Style = style;
				grid.Children.Add(title);

				return grid;
			}

			private static DataTrigger CreateEnabledTrigger(string value, string lightKey, string darkKey)
			{
				var trigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsEnabled"),
					Value = value
				};

				var setter = new Setter { Property = Label.TextColorProperty };
				// Reflection supplies Setter.Value as the target property, so the extension knows
				// its result is stored in the setter.
				setter.Value = ThemeColor(setter, typeof(Setter).GetProperty("Value"), lightKey, darkKey);
				trigger.Setters.Add(setter);

				return trigger;
			}

			private static BindingBase ThemeColor(object target, object targetProperty, string lightKey, string darkKey)
			{
				var services = new XamlServiceProvider();
				// ProvideValue reads the target object and property from this service.
				services.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target }, targetProperty, null));

				// Both keys are read from application-level resources, so they must exist before
				// the template loads.
				var themeBinding = new AppThemeBindingExtension
				{
					Light = Application.Current.Resources[lightKey],
					Dark = Application.Current.Resources[darkKey]
				};
				return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(services);
			}
		}
	}
}
