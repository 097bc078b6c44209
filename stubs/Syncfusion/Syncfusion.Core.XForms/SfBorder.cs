// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.Border.SfBorder from
// Syncfusion.Core.XForms. This is not the real control: a plain ContentView that holds its border values; no
// renderer draws them.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    /// <summary>A content view with a border colour, border thickness and corner radius.</summary>
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(SfBorder), new Thickness(0d));

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder), new Thickness(0d));

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
