// Stand-in for Xamarin.Forms: Element tree (Parent, LogicalChildren, Child/Descendant events, inherited BindingContext, implicit styles, effects).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element ?? throw new ArgumentNullException(nameof(element)); }
        public Element Element { get; }
    }

    public interface IElementController
    {
        void SetValueFromRenderer(BindableProperty property, object value);
        IReadOnlyList<Element> LogicalChildren { get; }
    }

    public class Element : BindableObject, IElementController
    {
        readonly List<Element> _logicalChildren = new List<Element>();
        Element _parent;
        ObservableCollection<Effect> _effects;

        public string AutomationId { get; set; }

        public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;
        public event EventHandler<ElementEventArgs> DescendantAdded;
        public event EventHandler<ElementEventArgs> DescendantRemoved;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                if (value != null) ApplyImplicitStyles();
                OnPropertyChanged();
            }
        }

        public IList<Effect> Effects => _effects ??= new ObservableCollection<Effect>();

        internal void AddLogicalChild(Element child)
        {
            if (child == null || _logicalChildren.Contains(child)) return;
            _logicalChildren.Add(child);
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !_logicalChildren.Remove(child)) return;
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
            foreach (var d in child.SelfAndDescendants()) OnDescendantAdded(d);
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this) child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
            foreach (var d in child.SelfAndDescendants()) OnDescendantRemoved(d);
        }

        void OnDescendantAdded(Element d) { DescendantAdded?.Invoke(this, new ElementEventArgs(d)); _parent?.OnDescendantAdded(d); }
        void OnDescendantRemoved(Element d) { DescendantRemoved?.Invoke(this, new ElementEventArgs(d)); _parent?.OnDescendantRemoved(d); }

        internal IEnumerable<Element> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in _logicalChildren.ToList()) foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        internal IEnumerable<Element> Ancestors() { for (var p = _parent; p != null; p = p._parent) yield return p; }

        protected override void OnBindingContextChanged()
        {
            foreach (var c in _logicalChildren.ToList()) SetInheritedBindingContext(c, BindingContext);
            if (_effects != null) foreach (var e in _effects) SetInheritedBindingContext(e, BindingContext);
            base.OnBindingContextChanged();
        }

        public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value, null, false);

        Dictionary<BindableProperty, object> _styleValues;

        // Implicit styles of Application.Current.Resources (TargetType, or a base type with ApplyToDerivedTypes): a setter
        // fills a property the code has not set (or that an earlier style set).
        internal void ApplyImplicitStyles()
        {
            // Only Application.Current.Resources is searched for implicit styles in this stub.
            // Xamarin.Forms also looks for them in the Resources of the element's ancestors, and
            // the nearest match takes precedence.
            var res = Application.Current?.Resources;
            if (res == null || res.Count == 0) return;
            foreach (var style in res.ImplicitStyles)
            {
                bool applies = style.TargetType == GetType() || (style.ApplyToDerivedTypes && style.TargetType.IsInstanceOfType(this));
                if (!applies) continue;
                foreach (var setter in style.Setters)
                {
                    var p = setter.Property;
                    if (p == null || (IsSet(p) && !(_styleValues != null && _styleValues.TryGetValue(p, out var v) && Equals(GetValue(p), v)))) continue;
                    try { SetValue(p, setter.Value); (_styleValues ??= new Dictionary<BindableProperty, object>())[p] = GetValue(p); }
                    catch (ArgumentException) { }
                    catch (InvalidOperationException) { }
                }
            }
        }
    }

    public class NavigableElement : Element
    {
        INavigation _navigation;
        public INavigation Navigation => _navigation ??= new NavigationProxy(this);
    }

    public class Effect : BindableObject
    {
        internal Effect() { }
    }

    public class RoutingEffect : Effect
    {
        /// <summary>
        /// This stub ignores the effect id, so no platform effect is looked up. In Xamarin.Forms,
        /// RoutingEffect resolves the id against the registered platform effects.
        /// </summary>
        protected internal RoutingEffect(string effectId) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        // Read through CustomAttributeData by the platform (stubs/Android).
        public ExportRendererAttribute(Type handler, Type target) { }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }
        public Type TargetType { get; }
        public bool ApplyToDerivedTypes { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        public void Add(Style style) => _items[style.TargetType.FullName] = style;
        internal int Count => _items.Count;
        internal IEnumerable<Style> ImplicitStyles => _items.Where(kv => kv.Value is Style s && kv.Key == s.TargetType.FullName).Select(kv => (Style)kv.Value).ToList();
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
