// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.ProgressBar.StepView and
// StepStatus from Syncfusion.SfProgressBar.XForms. This is not the real control: a content view that holds a step's
// progress and status and shows its primary and secondary formatted texts in two labels.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>One step of a step progress bar.</summary>
    public class StepView : ContentView
    {
        public static readonly BindableProperty ProgressValueProperty =
            BindableProperty.Create(nameof(ProgressValue), typeof(double), typeof(StepView), 0d);

        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create(nameof(Status), typeof(StepStatus), typeof(StepView), StepStatus.NotStarted);

        public static readonly BindableProperty PrimaryFormattedTextProperty =
            BindableProperty.Create(nameof(PrimaryFormattedText), typeof(FormattedString), typeof(StepView), null);

        public static readonly BindableProperty SecondaryFormattedTextProperty =
            BindableProperty.Create(nameof(SecondaryFormattedText), typeof(FormattedString), typeof(StepView), null);

        public StepView()
        {
            var primaryLabel = new Label();
            primaryLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(PrimaryFormattedText), source: this));
            var secondaryLabel = new Label();
            secondaryLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(SecondaryFormattedText), source: this));
            Content = new StackLayout { Children = { primaryLabel, secondaryLabel } };
        }

        /// <summary>Progress of the step in percent.</summary>
        public double ProgressValue
        {
            get => (double)GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }

        public StepStatus Status
        {
            get => (StepStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public FormattedString PrimaryFormattedText
        {
            get => (FormattedString)GetValue(PrimaryFormattedTextProperty);
            set => SetValue(PrimaryFormattedTextProperty, value);
        }

        public FormattedString SecondaryFormattedText
        {
            get => (FormattedString)GetValue(SecondaryFormattedTextProperty);
            set => SetValue(SecondaryFormattedTextProperty, value);
        }
    }

    /// <summary>State of a <see cref="StepView"/>.</summary>
    public enum StepStatus
    {
        NotStarted,
        InProgress,
        Completed
    }
}
