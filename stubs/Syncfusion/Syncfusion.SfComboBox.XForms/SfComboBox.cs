// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.ComboBox.SfComboBox from
// Syncfusion.SfComboBox.XForms. This is not the real control: a content view that keeps SelectedItem and
// SelectedIndex consistent with its DataSource, shows the selected item's DisplayMemberPath value in a label and
// raises SelectionChanged when an item is selected (clearing the selection raises nothing). It has no drop-down
// list; token (multi) selection is not modelled, one item is selected.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>A combo box selecting one item of its data source.</summary>
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: OnDataSourceChanged);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).ShowSelectedItem());

        public static readonly BindableProperty IsEditableModeProperty =
            BindableProperty.Create(nameof(IsEditableMode), typeof(bool), typeof(SfComboBox), false);

        public static readonly BindableProperty ShowClearButtonProperty =
            BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfComboBox), true);

        public static readonly BindableProperty MultiSelectModeProperty =
            BindableProperty.Create(nameof(MultiSelectMode), typeof(MultiSelectMode), typeof(SfComboBox), MultiSelectMode.None);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(SfComboBox), 14d);

        private readonly Label mSelectedLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
        private bool mSyncing;

        /// <summary>Raised when an item is selected by SelectedItem or SelectedIndex; <see cref="SelectionChangedEventArgs.Value"/> is the item.</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public SfComboBox()
        {
            mSelectedLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            mSelectedLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(TextSize), source: this));
            Content = mSelectedLabel;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        /// <summary>
        /// The value is only stored: nothing in this stub reads it, so the label stays read-only,
        /// while the real control lets the user type into its text box in editable mode.
        /// </summary>
        public bool IsEditableMode
        {
            get => (bool)GetValue(IsEditableModeProperty);
            set => SetValue(IsEditableModeProperty, value);
        }

        /// <summary>
        /// The value is only stored: this stub draws no clear button, while the real control can
        /// show one that clears the entered text.
        /// </summary>
        public bool ShowClearButton
        {
            get => (bool)GetValue(ShowClearButtonProperty);
            set => SetValue(ShowClearButtonProperty, value);
        }

        public MultiSelectMode MultiSelectMode
        {
            get => (MultiSelectMode)GetValue(MultiSelectModeProperty);
            set => SetValue(MultiSelectModeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= comboBox.OnDataSourceCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += comboBox.OnDataSourceCollectionChanged;
            }
            comboBox.SyncWithDataSource();
        }

        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncWithDataSource();
        }

        /// <summary>
        /// After the data source changed: a selected item keeps its selection and gets its new index (-1 when it is
        /// no longer in the source); without a selected item, a selected index within the source selects its item.
        /// </summary>
        private void SyncWithDataSource()
        {
            if (SelectedItem != null)
            {
                mSyncing = true;
                SelectedIndex = IndexOf(DataSource, SelectedItem);
                mSyncing = false;
            }
            else if (SelectedIndex >= 0 && ItemAt(DataSource, SelectedIndex) != null)
            {
                mSyncing = true;
                SelectedItem = ItemAt(DataSource, SelectedIndex);
                mSyncing = false;
                OnSelectionChanged();
            }
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            if (comboBox.mSyncing)
            {
                return;
            }
            comboBox.mSyncing = true;
            comboBox.SelectedIndex = IndexOf(comboBox.DataSource, newValue);
            comboBox.mSyncing = false;
            comboBox.OnSelectionChanged();
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            if (comboBox.mSyncing)
            {
                return;
            }
            comboBox.mSyncing = true;
            comboBox.SelectedItem = ItemAt(comboBox.DataSource, (int)newValue);
            comboBox.mSyncing = false;
            comboBox.OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            ShowSelectedItem();
            if (SelectedItem != null)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedItem));
            }
        }

        private void ShowSelectedItem()
        {
            var item = SelectedItem;
            var path = DisplayMemberPath;
            object display = item;
            if (item != null && !string.IsNullOrEmpty(path))
            {
                var type = item.GetType();
                var property = type.GetRuntimeProperty(path);
                var field = property == null ? type.GetRuntimeField(path) : null;
                display = property != null ? property.GetValue(item) : field != null ? field.GetValue(item) : item;
            }
            mSelectedLabel.Text = display?.ToString();
        }

        private static int IndexOf(IEnumerable source, object item)
        {
            if (source == null || item == null)
            {
                return -1;
            }
            var index = 0;
            foreach (var entry in source)
            {
                if (Equals(entry, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        private static object ItemAt(IEnumerable source, int index)
        {
            if (source == null || index < 0)
            {
                return null;
            }
            var current = 0;
            foreach (var entry in source)
            {
                if (current++ == index)
                {
                    return entry;
                }
            }
            return null;
        }
    }

    /// <summary>How many items an <see cref="SfComboBox"/> selects.</summary>
    public enum MultiSelectMode
    {
        None,
        Token
    }

    /// <summary>Data of <see cref="SfComboBox.SelectionChanged"/>.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>The selected item.</summary>
        public object Value { get; }
    }
}
