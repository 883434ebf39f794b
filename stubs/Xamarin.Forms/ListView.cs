// Stand-in for Xamarin.Forms: DataTemplate, cells, ItemsView<T> and ListView (one templated cell per item, selection, taps, refresh).
// Device side: ListView.TemplatedItems (the cells made for the items), ListView.NotifyRowTapped(index).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> _create;
        public DataTemplate(Func<object> loadTemplate) { _create = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }
        public object CreateContent() => _create();
    }

    public abstract class Cell : Element
    {
        internal const int DefaultCellHeight = 40;
    }

    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                RemoveLogicalChild(_view); _view = value; AddLogicalChild(value); OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Rebuild());
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        void OnItemsSourceChanged(IEnumerable o, IEnumerable n)
        {
            if (o is INotifyCollectionChanged oc) oc.CollectionChanged -= OnCollectionChanged;
            if (n is INotifyCollectionChanged nc) nc.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }
        /// <summary>
        /// Any collection change rebuilds every cell in this stub, so existing cells are dropped
        /// and new ones made, where Xamarin.Forms updates only the rows that the change touches.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();
        internal abstract void Rebuild();
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; }
    }

    /// <summary>
    /// Carries no data in this stub, while in Xamarin.Forms these arguments give the tapped item,
    /// its group and its index.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs { }

    public class ListView : ItemsView<Cell>
    {
        List<Cell> _cells = new List<Cell>();
        List<object> _items = new List<object>();

        public ListView() { }
        /// <summary>
        /// The caching strategy argument is ignored in this stub, while Xamarin.Forms uses it to
        /// choose whether row cells are kept or recycled as rows scroll.
        /// </summary>
        public ListView(ListViewCachingStrategy strategy) { }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // One cell per item, made from ItemTemplate (or its selector) with the item as BindingContext.
        public IReadOnlyList<Cell> TemplatedItems => _cells;

        internal override void Rebuild()
        {
            foreach (var c in _cells) c.Parent = null;
            _items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            _cells = _items.Select(MakeCell).ToList();
            OnPropertyChanged(nameof(TemplatedItems));
            InvalidateParentLayout();
        }

        Cell MakeCell(object item)
        {
            var cell = ItemTemplate?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.Parent = this;
            cell.BindingContext = item;
            return cell;
        }

        // The user taps row `index`: it becomes the SelectedItem (ItemSelected), then ItemTapped fires.
        public void NotifyRowTapped(int index)
        {
            if (index < 0 || index >= _cells.Count) throw new ArgumentOutOfRangeException(nameof(index));
            if (!IsEnabled) return;
            var item = _items[index];
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs());
        }

        public void BeginRefresh() => IsRefreshing = true;
        public void EndRefresh() => IsRefreshing = false;

        internal override Size IntrinsicSize(double w)
        {
            double rows = _cells.Sum(c => c is ViewCell vc && vc.View != null ? vc.View.Measure(w, double.PositiveInfinity).Request.Height : Cell.DefaultCellHeight);
            return new Size(double.IsInfinity(w) ? 300 : w, rows);
        }
    }
}
