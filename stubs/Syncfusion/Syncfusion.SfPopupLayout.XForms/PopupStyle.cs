// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.PopupLayout.PopupStyle from
// Syncfusion.SfPopupLayout.XForms. This is not the real type: it holds the popup's look; PopupView binds its header
// and footer to these values.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>The look of a <see cref="PopupView"/>.</summary>
    public class PopupStyle : BindableObject
    {
        public static readonly BindableProperty HeaderTextAlignmentProperty =
            BindableProperty.Create(nameof(HeaderTextAlignment), typeof(TextAlignment), typeof(PopupStyle), TextAlignment.Start);

        public static readonly BindableProperty HeaderFontSizeProperty =
            BindableProperty.Create(nameof(HeaderFontSize), typeof(double), typeof(PopupStyle), 16d);

        public static readonly BindableProperty HeaderFontAttributeProperty =
            BindableProperty.Create(nameof(HeaderFontAttribute), typeof(FontAttributes), typeof(PopupStyle), FontAttributes.None);

        /// <summary>
        /// BorderColor and BorderThickness are only stored here. PopupView in this stub binds just
        /// the header and footer values, so no border is drawn from them. Syncfusion's popup uses
        /// these two values to draw its border.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(PopupStyle), 0d);

        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty HeaderTextColorProperty =
            BindableProperty.Create(nameof(HeaderTextColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty FooterBackgroundColorProperty =
            BindableProperty.Create(nameof(FooterBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty AcceptButtonTextColorProperty =
            BindableProperty.Create(nameof(AcceptButtonTextColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public static readonly BindableProperty AcceptButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(AcceptButtonBackgroundColor), typeof(Color), typeof(PopupStyle), Color.Default);

        public TextAlignment HeaderTextAlignment
        {
            get => (TextAlignment)GetValue(HeaderTextAlignmentProperty);
            set => SetValue(HeaderTextAlignmentProperty, value);
        }

        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        public FontAttributes HeaderFontAttribute
        {
            get => (FontAttributes)GetValue(HeaderFontAttributeProperty);
            set => SetValue(HeaderFontAttributeProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public Color HeaderTextColor
        {
            get => (Color)GetValue(HeaderTextColorProperty);
            set => SetValue(HeaderTextColorProperty, value);
        }

        public Color FooterBackgroundColor
        {
            get => (Color)GetValue(FooterBackgroundColorProperty);
            set => SetValue(FooterBackgroundColorProperty, value);
        }

        public Color AcceptButtonTextColor
        {
            get => (Color)GetValue(AcceptButtonTextColorProperty);
            set => SetValue(AcceptButtonTextColorProperty, value);
        }

        public Color AcceptButtonBackgroundColor
        {
            get => (Color)GetValue(AcceptButtonBackgroundColorProperty);
            set => SetValue(AcceptButtonBackgroundColorProperty, value);
        }
    }
}
