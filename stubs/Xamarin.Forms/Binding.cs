// Stand-in for Xamarin.Forms: Binding (dotted paths, modes incl. TwoWay/OneWayToSource, converters, StringFormat, Source), IValueConverter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        internal BindableObject Target;
        internal BindableProperty Property;
        internal abstract BindingBase CloneFor(BindableObject target, BindableProperty property);
        internal abstract void Apply();
        internal abstract void Unapply();
        internal abstract void TargetChanged(object value);
        internal BindingMode RealMode => Mode != BindingMode.Default ? Mode : Property.DefaultBindingMode;
    }

    public sealed class Binding : BindingBase
    {
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool _applied, _updating;

        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        /// <summary>
        /// The binding passed to SetBinding is copied in this stub, so later changes to its Path,
        /// Mode or Converter never reach the target and raise no error. In Forms the given binding
        /// itself is applied, and changing those properties while it is applied throws
        /// InvalidOperationException.
        /// </summary>
        internal override BindingBase CloneFor(BindableObject target, BindableProperty property) => new Binding
        {
            Path = Path, Mode = Mode, Converter = Converter, ConverterParameter = ConverterParameter, StringFormat = StringFormat, Source = Source,
            Target = target, Property = property
        };

        string[] Parts => (Path ?? ".").Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();

        internal override void Apply()
        {
            Unsubscribe();
            var mode = RealMode;
            object cur = Source ?? Target.BindingContext;
            var parts = Parts;
            bool ok = cur != null;
            for (int i = 0; i < parts.Length && ok; i++)
            {
                if (cur is INotifyPropertyChanged npc)
                {
                    string name = parts[i];
                    PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName == "Item[]") Apply(); };
                    npc.PropertyChanged += h; _subs.Add((npc, h));
                }
                ok = TryGet(cur, parts[i], out cur);
                ok &= i == parts.Length - 1 || cur != null;
            }
            bool first = !_applied; _applied = true;
            if (mode == BindingMode.OneWayToSource) { if (first) TargetChanged(Target.GetValue(Property)); return; }
            object value;
            // A path that cannot be followed gives the property's default in this stub. Forms
            // would first use the binding's FallbackValue, and TargetNullValue for a null result,
            // neither of which this stub has.
            if (!ok) value = Property.DefaultValue;
            else
            {
                value = cur;
                if (Converter != null) value = Converter.Convert(value, Property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
                if (StringFormat != null && value != null) value = string.Format(StringFormat, value);
            }
            _updating = true;
            try
            {
                try { value = BindableProperty.ConvertTo(value, Property.ReturnType); }
                catch (Exception) { value = Property.DefaultValue; }
                Target.SetValueCore(Property, value, this, Property == BindableObject.BindingContextProperty);
            }
            finally { _updating = false; }
        }

        internal override void TargetChanged(object value)
        {
            var mode = RealMode;
            if (_updating || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            object cur = Source ?? Target.BindingContext;
            var parts = Parts;
            if (cur == null || parts.Length == 0) return;
            for (int i = 0; i < parts.Length - 1; i++) if (!TryGet(cur, parts[i], out cur) || cur == null) return;
            var prop = FindProperty(cur.GetType(), parts[parts.Length - 1]);
            if (prop == null || !prop.CanWrite) return;
            if (Converter != null) value = Converter.ConvertBack(value, prop.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            try { value = BindableProperty.ConvertTo(value, prop.PropertyType); } catch (Exception) { return; }
            _updating = true;
            try { prop.SetValue(cur, value); } finally { _updating = false; }
        }

        internal override void Unapply() { Unsubscribe(); }

        void Unsubscribe()
        {
            foreach (var (n, h) in _subs) n.PropertyChanged -= h;
            _subs.Clear();
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static bool TryGet(object obj, string part, out object value)
        {
            value = null;
            if (obj == null) return false;
            string name = part, index = null;
            int b = part.IndexOf('[');
            if (b >= 0) { name = part.Substring(0, b); index = part.Substring(b + 1).TrimEnd(']'); }
            if (name.Length > 0)
            {
                var p = FindProperty(obj.GetType(), name);
                if (p == null) return false;
                obj = p.GetValue(obj);
            }
            if (index != null)
            {
                if (obj == null) return false;
                if (obj is System.Collections.IList list && int.TryParse(index, out int i)) obj = i >= 0 && i < list.Count ? list[i] : null;
                else
                {
                    var ip = obj.GetType().GetProperties().FirstOrDefault(q => q.GetIndexParameters().Length == 1);
                    if (ip == null) return false;
                    obj = ip.GetValue(obj, new[] { BindableProperty.ConvertTo(index, ip.GetIndexParameters()[0].ParameterType) });
                }
            }
            value = obj;
            return true;
        }
    }
}
