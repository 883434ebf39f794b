// Stand-in for Xamarin.Forms: DependencyService (Register, and [assembly: Dependency(typeof(X))] found by scanning loaded assemblies; one instance per type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register(typeof(T));
        static void Register(Type t) { lock (s_lock) if (!s_types.Contains(t)) s_types.Add(t); }

        /// <summary>
        /// Get takes no fetch-target argument, so every call returns the one cached instance.
        /// Xamarin.Forms also offers DependencyFetchTarget.NewInstance.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (s_lock)
            {
                var impl = Find(typeof(T));
                if (impl == null) { Scan(); impl = Find(typeof(T)); }
                if (impl == null) return null;
                if (!s_instances.TryGetValue(impl, out var inst)) s_instances[impl] = inst = Activator.CreateInstance(impl);
                return (T)inst;
            }
        }

        static Type Find(Type service) => s_types.FirstOrDefault(t => service.IsAssignableFrom(t) && !t.IsAbstract);

        static void Scan()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var name in entry.GetReferencedAssemblies()) try { Assembly.Load(name); } catch (Exception) { }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(a) || a.IsDynamic) continue;
                try { foreach (var d in a.GetCustomAttributes<DependencyAttribute>()) if (d.Implementor != null) Register(d.Implementor); } catch (Exception) { }
            }
        }
    }
}
