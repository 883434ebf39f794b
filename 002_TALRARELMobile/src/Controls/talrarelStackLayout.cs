/*
 * A StackLayout base with an accessibility id, a tag, a name and a stack type. When theming is on,
 * setting StackType to Cell copies the theme's CellStack background, padding and spacing onto the
 * stack. NotifyPropertyChanged lets any caller raise PropertyChanged by name.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// The StackLayout every TALRAREL layout, input and list derives from; a Cell stack takes the theme's CellStack style.
    /// </summary>
    public class talrarelStackLayout : StackLayout
    {
        #region BindableProperty

        public static readonly BindableProperty AccessibilityIDProperty = BindableProperty.Create(nameof(AccessibilityID), typeof(string), typeof(talrarelStackLayout), "", BindingMode.TwoWay);

        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelStackLayout), "", BindingMode.TwoWay);

        /// <summary>
        /// The change callback runs only when the value really changes. A stack left at the default
        /// value Default never triggers it, so it gets no CellStack style.
        /// </summary>
        public static readonly BindableProperty StackTypeProperty = BindableProperty.Create(nameof(StackType), typeof(StackTypes), typeof(talrarelStackLayout), StackTypes.Default, BindingMode.OneWay, propertyChanged: OnStackTypeChanged);

        #endregion

        #region Properties

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        /// Name of the stack (the context menu finds its items by it).
        /// </summary>
        public string Name { get; set; } = "";

        public StackTypes StackType
        {
            get { return (StackTypes)GetValue(StackTypeProperty); }
            set { SetValue(StackTypeProperty, value); }
        }

        #endregion

        #region Methods & Functions

        /// <summary>
        /// Static callback of StackTypeProperty; it passes control to the instance, so the theme
        /// logic reads the new StackType.
        /// </summary>
        private static void OnStackTypeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((talrarelStackLayout)bindable).ApplyStackTheme();
        }

        private void ApplyStackTheme()
        {
            // Switching from Cell back to another type does not undo the colour, padding or
            // spacing already set. Each theme entry is applied only when its text is not blank.
            if (talrarelConfigurations.ApplyTheme && StackType == StackTypes.Cell)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor))
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.Padding))
                    Padding = Util.GetThickness(Theme.talrarelStyle.CellStack.DefaultValues.Padding);
                // Spacing is parsed with the invariant culture, so the theme must write it with a
                // dot, for example "4.5". Text that is not a number throws here.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.Spacing))
                    Spacing = double.Parse(Theme.talrarelStyle.CellStack.DefaultValues.Spacing, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given property of the stack.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Because of CallerMemberName, a call with no argument from inside a property setter
            // passes that property's name, for example "Tag".
            OnPropertyChanged(propertyName);
        }

        #endregion
    }
}
