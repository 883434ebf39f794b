// Stand-in for Xamarin.Forms: DataTemplate/DataTemplateSelector, cells, ItemsView<T> and ListView (one templated cell per item, selection, taps, refresh).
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
        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingBase> _bindings = new Dictionary<BindableProperty, BindingBase>();
        protected DataTemplate() { }
        public DataTemplate(Type type) { if (type == null) throw new ArgumentNullException(nameof(type)); _create = () => Activator.CreateInstance(type); }
        public DataTemplate(Func<object> loadTemplate) { _create = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }
        public IDictionary<BindableProperty, BindingBase> Bindings => _bindings;
        public IDictionary<BindableProperty, object> Values => _values;
        public void SetBinding(BindableProperty property, BindingBase binding) { _values.Remove(property); _bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { _bindings.Remove(property); _values[property] = value; }
        public object CreateContent()
        {
            var content = _create?.Invoke();
            if (content is BindableObject b)
            {
                foreach (var kv in _values) b.SetValue(kv.Key, kv.Value);
                foreach (var kv in _bindings) b.SetBinding(kv.Key, kv.Value);
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
        internal void SendAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        internal void SendDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItem : Element
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool IsDestructive { get; set; }
        public event EventHandler Clicked;
        public void Activate() { if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); Clicked?.Invoke(this, EventArgs.Empty); }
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
                OnPropertyChanging(); RemoveLogicalChild(_view); _view = value; AddLogicalChild(value); OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped() { base.OnTapped(); if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); }
    }

    public class ImageCell : TextCell
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageCell), null);
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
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
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();
        internal abstract void Rebuild();

        protected virtual TVisual CreateDefault(object item) => null;
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : ItemsView<Cell>
    {
        List<Cell> _cells = new List<Cell>();
        List<object> _items = new List<object>();

        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, n == null ? -1 : ((ListView)b)._items.IndexOf(n))));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null);

        public ListViewCachingStrategy CachingStrategy { get; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        // One cell per item, made from ItemTemplate (or its selector) with the item as BindingContext.
        public IReadOnlyList<Cell> TemplatedItems => _cells;

        internal override void Rebuild()
        {
            foreach (var c in _cells) { c.SendDisappearing(); c.Parent = null; }
            _items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            _cells = _items.Select(MakeCell).ToList();
            foreach (var c in _cells) c.SendAppearing();
            OnPropertyChanged(nameof(TemplatedItems));
            InvalidateParentLayout();
        }

        Cell MakeCell(object item)
        {
            var template = ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, this) : ItemTemplate;
            var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.Parent = this;
            cell.BindingContext = item;
            return cell;
        }

        // The user taps row `index`: it becomes the SelectedItem (ItemSelected), then the cell's Tapped and ItemTapped fire.
        public void NotifyRowTapped(int index)
        {
            if (index < 0 || index >= _cells.Count) throw new ArgumentOutOfRangeException(nameof(index));
            if (!IsEnabled || !_cells[index].IsEnabled) return;
            var item = _items[index];
            SelectedItem = item;
            _cells[index].SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        public void BeginRefresh() { IsRefreshing = true; SendRefreshing(); }
        public void EndRefresh() => IsRefreshing = false;
        public void SendRefreshing()
        {
            if (RefreshCommand?.CanExecute(null) == true) RefreshCommand.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, position, animated));

        internal override Size IntrinsicSize(double w)
        {
            double rows = _cells.Sum(c => c.Height > 0 ? c.Height : RowHeight > 0 ? RowHeight : c is ViewCell vc && vc.View != null ? vc.View.Measure(w, double.PositiveInfinity).Request.Height : Cell.DefaultCellHeight);
            return new Size(double.IsInfinity(w) ? 300 : w, rows);
        }
    }

    public class ScrollToRequestedEventArgs : EventArgs
    {
        public ScrollToRequestedEventArgs(object item, ScrollToPosition position, bool shouldAnimate) { Item = item; Position = position; ShouldAnimate = shouldAnimate; }
        public object Item { get; }
        public ScrollToPosition Position { get; }
        public bool ShouldAnimate { get; }
    }
}
