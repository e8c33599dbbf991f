// Stand-in for Syncfusion's combo box (Syncfusion.XForms.ComboBox), which the registry does not
// serve: it selects from DataSource by index or item and raises SelectionChanged.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox),
                propertyChanged: (b, o, n) => ((SfComboBox)b).Select(((SfComboBox)b).SelectedIndex));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelected(n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).Select((int)n));

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Stored but never read in this stub, whereas the real combo box uses it to choose the
        /// member shown as each item's text.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void Select(int index)
        {
            var items = DataSource?.Cast<object>().ToList();
            SelectedItem = items != null && index >= 0 && index < items.Count ? items[index] : null;
        }

        void OnSelected(object item)
        {
            var items = DataSource?.Cast<object>().ToList();
            SelectedIndex = items == null ? -1 : items.IndexOf(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
        }
    }
}
