/*
 * Declares the bindable properties of a menu button view: the bundle number it stands for, a title
 * and a subtitle, and the command that opens it. The class holds values only; each property reads
 * or writes its BindableProperty with the default one-way binding.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Menu button: opens the bundle BundleID (the command parameter) with OpenCommand.
    /// </summary>
    public class MenuButtonView : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// An int with default 0, so a button whose BundleID is never bound keeps 0.
        /// </summary>
        public static readonly BindableProperty BundleIDProperty =
            BindableProperty.Create(nameof(BundleID), typeof(int), typeof(MenuButtonView), 0);

        public static readonly BindableProperty ButtonTitleProperty =
            BindableProperty.Create(nameof(ButtonTitle), typeof(string), typeof(MenuButtonView), string.Empty);

        public static readonly BindableProperty ButtonSubTitleProperty =
            BindableProperty.Create(nameof(ButtonSubTitle), typeof(string), typeof(MenuButtonView), string.Empty);

        /// <summary>
        /// This class only stores the command; it neither executes it nor passes BundleID itself.
        /// </summary>
        public static readonly BindableProperty OpenCommandProperty =
            BindableProperty.Create(nameof(OpenCommand), typeof(ICommand), typeof(MenuButtonView), null);

        #endregion

        #region Properties

        public int BundleID
        {
            get { return (int)GetValue(BundleIDProperty); }
            set { SetValue(BundleIDProperty, value); }
        }

        public string ButtonTitle
        {
            get { return (string)GetValue(ButtonTitleProperty); }
            set { SetValue(ButtonTitleProperty, value); }
        }

        public string ButtonSubTitle
        {
            get { return (string)GetValue(ButtonSubTitleProperty); }
            set { SetValue(ButtonSubTitleProperty, value); }
        }

        public ICommand OpenCommand
        {
            get { return (ICommand)GetValue(OpenCommandProperty); }
            set { SetValue(OpenCommandProperty, value); }
        }

        #endregion
    }
}
