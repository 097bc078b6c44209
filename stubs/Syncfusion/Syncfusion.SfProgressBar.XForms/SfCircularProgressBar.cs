// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.ProgressBar.SfCircularProgressBar
// from Syncfusion.SfProgressBar.XForms. This is not the real control: a content view that holds the progress values
// and shows its Content (the centre content); no renderer draws the ring.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>A circular progress bar between <see cref="Minimum"/> and <see cref="Maximum"/>.</summary>
    public class SfCircularProgressBar : ContentView
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfCircularProgressBar), 100d);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfCircularProgressBar), 0d);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfCircularProgressBar), Color.Default);

        public static readonly BindableProperty AnimationDurationProperty =
            BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfCircularProgressBar), 1500d);

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        /// <summary>Milliseconds the progress change is animated on a device; nothing is animated here.</summary>
        public double AnimationDuration
        {
            get => (double)GetValue(AnimationDurationProperty);
            set => SetValue(AnimationDurationProperty, value);
        }
    }
}
