/*
 * Builds views for BurnOffDiagramPage templates: two hint popups that each hold one translated
 * label, and the step view shown for each burning step. Each LoadDataTemplate call creates fresh
 * controls, as DataTemplate expects from its factory.
 */
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class BurnOffDiagramPage : BaseContentPage
    {
        private sealed partial class DoorOpenHintTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(20, 20, 20, 0)
                };
                var label = new Label
                {
                    Text = (string)new TranslateExtension { Text = "DoorOpenHintText" }.ProvideValue(null)
                };
                layout.Children.Add(label);
                return layout;
            }
        }

        private sealed class ConnectionLostTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(20, 20, 20, 0)
                };
                var label = new Label
                {
                    Text = (string)new TranslateExtension { Text = "EasWlanConnectionLost" }.ProvideValue(null),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                layout.Children.Add(label);
                return layout;
            }
        }

        private sealed class BurnOffStepTemplate
        {
            internal object LoadDataTemplate()
            {
                // Each binding resolves against the step item of burningStepsView. ProgressValue
                // and Status drive the step's progress and status.
                var stepView = new StepView { StyleId = "stepView" };
                stepView.SetBinding(StepView.ProgressValueProperty, "ProgressValue");
                stepView.SetBinding(StepView.StatusProperty, "Status");

                // The primary text is the item's Time in small type: black in the light theme,
                // white in the dark theme.
                var timeSpan = new Span
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                timeSpan.SetBinding(Span.TextProperty, "Time");
                timeSpan.SetAppThemeColor(Span.TextColorProperty, Color.Black, Color.White);
                var primaryText = new FormattedString();
                primaryText.Spans.Add(timeSpan);
                stepView.SetValue(StepView.PrimaryFormattedTextProperty, primaryText);

                // The secondary text is the item's Message in bold, coloured by the item's own
                // Color binding rather than by the theme.
                var messageSpan = new Span
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                messageSpan.SetBinding(Span.TextProperty, "Message");
                messageSpan.SetBinding(Span.TextColorProperty, "Color");
                var secondaryText = new FormattedString();
                secondaryText.Spans.Add(messageSpan);
                stepView.SetValue(StepView.SecondaryFormattedTextProperty, secondaryText);

                return stepView;
            }
        }
    }
}
