// Stand-in for Syncfusion's list view (Syncfusion.ListView.XForms), which the registry does not
// serve. It shows ItemsSource through ItemTemplate as a stack of views, and raises ItemDragging
// when a row is dropped at another position (Drop).
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum DragAction
    {
        Start,
        Dragging,
        Drop
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public DragAction Action { get; set; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
        public object ItemData { get; set; }
    }

    public class LayoutManager
    {
        public int ScrolledRowIndex { get; private set; }

        public void ScrollToRowIndex(int rowIndex, bool disableAnimation)
        {
            ScrolledRowIndex = rowIndex;
        }
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((SfListView)b).items, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => BindableLayout.SetItemTemplate(((SfListView)b).items, (DataTemplate)n));

        readonly StackLayout items = new StackLayout();

        public SfListView()
        {
            Content = items;
            LayoutManager = new LayoutManager();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public LayoutManager LayoutManager { get; }

        public bool AllowDragAndDrop { get; set; }

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>
        /// The views made for the items, in order.
        /// </summary>
        public IList ItemViews => items.Children as IList;

        /// <summary>
        /// Drops the row at oldIndex onto newIndex, as a finger does when drag and drop is allowed.
        /// </summary>
        public void Drop(int oldIndex, int newIndex)
        {
            if (!AllowDragAndDrop)
                return;
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs
            {
                Action = DragAction.Drop,
                OldIndex = oldIndex,
                NewIndex = newIndex,
                ItemData = items.Children[oldIndex].BindingContext
            });
        }
    }
}
