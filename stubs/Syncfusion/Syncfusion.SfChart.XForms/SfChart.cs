// Stands in for the Syncfusion control library (paid, not served): Syncfusion.SfChart.XForms.SfChart with its axes
// and line series from Syncfusion.SfChart.XForms. This is not the real control: a view that holds its axes and
// series with their bound values and hands them its binding context; no renderer draws the chart.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>A chart of its <see cref="Series"/> over a primary (x) and a secondary (y) axis.</summary>
    public class SfChart : View
    {
        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public SfChart()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (BindableObject series in e.NewItems ?? new ChartSeries[0])
                {
                    SetInheritedBindingContext(series, BindingContext);
                }
            };
        }

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var part in new BindableObject[] { PrimaryAxis, SecondaryAxis })
            {
                if (part != null)
                {
                    SetInheritedBindingContext(part, BindingContext);
                }
            }
            foreach (var series in Series)
            {
                SetInheritedBindingContext(series, BindingContext);
            }
        }

        private static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is BindableObject part)
            {
                SetInheritedBindingContext(part, bindable.BindingContext);
            }
        }
    }

    /// <summary>An axis of the chart.</summary>
    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty ShowMajorGridLinesProperty =
            BindableProperty.Create(nameof(ShowMajorGridLines), typeof(bool), typeof(ChartAxis), true);

        public bool ShowMajorGridLines
        {
            get => (bool)GetValue(ShowMajorGridLinesProperty);
            set => SetValue(ShowMajorGridLinesProperty, value);
        }
    }

    /// <summary>A value axis between <see cref="Minimum"/> and <see cref="Maximum"/>.</summary>
    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis), null);

        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
    }

    /// <summary>The unit of a <see cref="DateTimeAxis"/>' interval.</summary>
    public enum DateTimeIntervalType
    {
        Auto,
        Minutes,
    }

    /// <summary>A time axis labelled every <see cref="Interval"/> units of <see cref="IntervalType"/>.</summary>
    public class DateTimeAxis : ChartAxis
    {
        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create(nameof(Interval), typeof(double), typeof(DateTimeAxis), 0d);

        public static readonly BindableProperty IntervalTypeProperty =
            BindableProperty.Create(nameof(IntervalType), typeof(DateTimeIntervalType), typeof(DateTimeAxis), DateTimeIntervalType.Auto);

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public DateTimeIntervalType IntervalType
        {
            get => (DateTimeIntervalType)GetValue(IntervalTypeProperty);
            set => SetValue(IntervalTypeProperty, value);
        }
    }

    /// <summary>A series of the chart: the items' <see cref="XBindingPath"/> against their <see cref="YBindingPath"/>.</summary>
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }
    }

    /// <summary>A series drawn as a line through its points.</summary>
    public class LineSeries : ChartSeries
    {
    }
}
