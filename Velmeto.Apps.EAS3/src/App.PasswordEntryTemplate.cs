/*
 * Builds the content of the "PasswordEntryTemplate" control template: an entry in a star column
 * with a 40-wide image button beside it. Text and placeholder bind to the templated parent's
 * Password and Placeholder. Whether the entry masks its text follows the HidePassword property of
 * a ShowPasswordTriggerAction, and the button's Clicked event trigger invokes that same action.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class App
    {
        /// <summary>
        /// Creates the content of the password entry template.
        /// </summary>
        /// <returns>The root view of the template.</returns>
        private View CreatePasswordEntryTemplate()
        {
            // A new action is made on each call, so each entry's show/hide state is shared only
            // with its own button.
            var showPasswordTrigger = new ShowPasswordTriggerAction
            {
                ShowIcon = "show-password",
                HideIcon = "hide-password"
            };

            var grid = new Grid();
            grid.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var entry = new Entry { HeightRequest = 40 };
            Grid.SetColumn(entry, 0);
            entry.SetBinding(Entry.TextProperty, "Password");
            entry.SetBinding(Entry.PlaceholderProperty, "Placeholder");
            // The source here is the action itself, so this binding ignores the grid's
            // templated-parent context.
            entry.SetBinding(Entry.IsPasswordProperty, new Binding("HidePassword", source: showPasswordTrigger));
            grid.Children.Add(entry);

            var showPasswordButton = new ImageButton
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 5, 0),
                HeightRequest = 25,
                WidthRequest = 40
            };
            Grid.SetColumn(showPasswordButton, 1);

            // The button starts with the hide-password image for the current theme.
            var lightIcon = new ImageResourceExtension { Source = "Velmeto.Apps.EAS3.Resources.hide-password-light.png" }.ProvideValue(null);
            var darkIcon = new ImageResourceExtension { Source = "Velmeto.Apps.EAS3.Resources.hide-password-dark.png" }.ProvideValue(null);
            showPasswordButton.SetOnAppTheme(ImageButton.SourceProperty, lightIcon, darkIcon);

            // The event trigger runs the shared action every time the button raises Clicked.
            var clickedTrigger = new EventTrigger { Event = "Clicked" };
            clickedTrigger.Actions.Add(showPasswordTrigger);
            showPasswordButton.Triggers.Add(clickedTrigger);
            grid.Children.Add(showPasswordButton);

            return grid;
        }
    }
}
