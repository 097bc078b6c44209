/*
 * Builds the reset popup content: a padded vertical stack with one translated label whose text
 * colour follows the app theme, found by key in the page resources first, then the application's.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
	public partial class ServiceParametersPage : BaseContentPage
	{
		private object LoadResetToFactoryDefaultsTemplate()
		{
			var stackLayout = new StackLayout();
			var resetToFactoryDefaultsLabel = new Label { Text = (string)new TranslateExtension { Text = "ResetToFactoryDefaults" }.ProvideValue(null) };
			stackLayout.Orientation = StackOrientation.Vertical;
			stackLayout.Padding = new Thickness(20d);
			resetToFactoryDefaultsLabel.SetOnAppTheme<object>(Label.TextColorProperty, FindStaticResource("LightSecondaryColor"), FindStaticResource("DarkSecondaryColor"));
			stackLayout.Children.Add(resetToFactoryDefaultsLabel);
			return stackLayout;
		}

		private object FindStaticResource(string key)
		{
			// Page resources take precedence over application ones; a key found in neither gives
			// null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return value;
			}
			return null;
		}
	}
}
