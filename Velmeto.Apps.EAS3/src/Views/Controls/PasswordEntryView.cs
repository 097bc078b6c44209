/*
 * Declares the bindable Password and Placeholder of a password entry view; Password is created
 * with TwoWay as its default binding mode, so a plain binding on it writes edits back to the
 * source without Mode=TwoWay.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Password entry with a show/hide button; Password flows back to the bound source.
    /// </summary>
    public class PasswordEntryView : ContentView
    {
        #region Bindable properties

        public static readonly BindableProperty PasswordProperty =
            BindableProperty.Create(nameof(Password), typeof(string), typeof(PasswordEntryView), string.Empty, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Placeholder keeps the default one-way mode and starts empty.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordEntryView), string.Empty);

        #endregion

        #region Properties

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        #endregion
    }
}
