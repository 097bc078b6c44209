/*
 * Declares the bindable properties of a parameter button view: a string id, a title, the raw
 * parameter value, its preformatted text and an open command. The class only stores these:
 * FormattedValue is not derived from ParameterValue here, so a source must bind both. All use the
 * default one-way binding.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Parameter button: shows a title and a formatted value, opens ButtonID (the command parameter) with OpenCommand.
    /// </summary>
    public class ParameterButtonView : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// ButtonID is a string, unlike MenuButtonView.BundleID, which is an int; it defaults to
        /// empty.
        /// </summary>
        public static readonly BindableProperty ButtonIDProperty =
            BindableProperty.Create(nameof(ButtonID), typeof(string), typeof(ParameterButtonView), string.Empty);

        public static readonly BindableProperty ButtonTitleProperty =
            BindableProperty.Create(nameof(ButtonTitle), typeof(string), typeof(ParameterButtonView), string.Empty);

        /// <summary>
        /// Typed object so that any value type can be bound; the default is null, and the getter
        /// returns the stored object without a cast.
        /// </summary>
        public static readonly BindableProperty ParameterValueProperty =
            BindableProperty.Create(nameof(ParameterValue), typeof(object), typeof(ParameterButtonView), null);

        public static readonly BindableProperty FormattedValueProperty =
            BindableProperty.Create(nameof(FormattedValue), typeof(string), typeof(ParameterButtonView), string.Empty);

        /// <summary>
        /// Only stored here; this class does not execute it.
        /// </summary>
        public static readonly BindableProperty OpenCommandProperty =
            BindableProperty.Create(nameof(OpenCommand), typeof(ICommand), typeof(ParameterButtonView), null);

        #endregion

        #region Properties

        public string ButtonID
        {
            get { return (string)GetValue(ButtonIDProperty); }
            set { SetValue(ButtonIDProperty, value); }
        }

        public string ButtonTitle
        {
            get { return (string)GetValue(ButtonTitleProperty); }
            set { SetValue(ButtonTitleProperty, value); }
        }

        public object ParameterValue
        {
            get { return GetValue(ParameterValueProperty); }
            set { SetValue(ParameterValueProperty, value); }
        }

        public string FormattedValue
        {
            get { return (string)GetValue(FormattedValueProperty); }
            set { SetValue(FormattedValueProperty, value); }
        }

        public ICommand OpenCommand
        {
            get { return (ICommand)GetValue(OpenCommandProperty); }
            set { SetValue(OpenCommandProperty, value); }
        }

        #endregion
    }
}
