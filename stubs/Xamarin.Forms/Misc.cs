// Stand-in for Xamarin.Forms: AutomationProperties, the Xaml and PlatformConfiguration namespaces the code imports.
using System;

namespace Xamarin.Forms
{
    public class AutomationProperties
    {
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.Create("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties), null);
        public static void SetIsInAccessibleTree(BindableObject bindable, bool? value) => bindable.SetValue(IsInAccessibleTreeProperty, value);
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    /// <summary>
    /// Empty marker here; the real Android class implements IConfigPlatform.
    /// </summary>
    public sealed class Android { }
}
