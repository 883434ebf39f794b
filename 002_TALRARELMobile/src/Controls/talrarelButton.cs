/*
 * Styles a Xamarin.Forms button from the shared theme, picking either the Primary or the
 * DefaultValues section according to one flag. ApplyTheme sets fonts, colors, borders and spacing,
 * and runs from the constructor and again whenever IsPrimary changes. Enabling or disabling the
 * button, whether by code or by a binding on the hiding IsEnabledProperty, recolors its text and
 * background for that state. Theme entries that are blank, or numeric entries that are zero, leave
 * the button's current value alone.
 */
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelButton : Button
	{
		/// <summary>
		/// Picks between the Primary and DefaultValues theme sections in every styling branch. The
		/// static change callback reads this field directly rather than going through the property.
		/// </summary>
		private bool isPrimary = false;
		private Color disabledBackgroundColor = Color.Transparent;

		/// <summary>
		/// The constructor runs while isPrimary is still false, so each button starts with
		/// DefaultValues styling. Setting IsPrimary later, for example from XAML, restyles it with
		/// the Primary section.
		/// </summary>
		public talrarelButton()
		{
			ApplyTheme();
		}

        public string AccessibilityID { get; set; } 
		
		public Color DisabledBackgroundColor
		{
			get { return disabledBackgroundColor; }
			// Writes BackgroundColor at once, whatever the enabled state. Later enable or disable
			// changes overwrite it with theme colors.
			set 
			{
				disabledBackgroundColor = value;
				BackgroundColor = value;
			}
		}

		public bool IsPrimary
		{
			get { return isPrimary; }
			// Every assignment re-runs ApplyTheme, even when the value is unchanged, so all
			// Primary or DefaultValues entries are reapplied.
			set
			{
				isPrimary = value;
				ApplyTheme();
			}
		}

		
		/// <summary>
		/// Declared with new, so it hides Button.IsEnabledProperty for bindings that target this
		/// class. It defaults to true and binds two-way.
		/// </summary>
		public static readonly new BindableProperty IsEnabledProperty =
		BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(talrarelButton), true, BindingMode.TwoWay, null, OnIsEnabledChanged);
		/// <summary>
		/// Reached when a binding or SetValue changes the property. It routes the value through the
		/// IsEnabled setter and then applies the same state colors that setter applies.
		/// </summary>
		private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var c = (talrarelButton)bindable;
			// A null value or a bindable of another type is ignored, because the cast result would
			// fail this check.
			if (newValue != null && c != null)
			{
				c.IsEnabled = (bool)newValue;
				if(c.IsEnabled)
				{
					// When enabled, the button gets the normal text and background colors of its
					// theme section.
					if (c.isPrimary)
					{   
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.TextColor))
						{
							c.TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.BackgroundColor))
						{
							c.BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.BackgroundColor);
						}
					}
					else
					{
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.TextColor))
						{
							c.TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.BackgroundColor))
						{
							c.BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.BackgroundColor);
						}
					}
				}
				else
				{
					// When disabled, a primary button switches to the shared DisabledText color. A
					// default button keeps its normal text color and changes only its background.
					if (c.isPrimary)
					{   
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Variables.Colors.DisabledText))
						{
							c.TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Variables.Colors.DisabledText);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.DisabledBackgroundColor))
						{
							c.BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.DisabledBackgroundColor);
						}
					}
					else
					{
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.TextColor))
						{
							c.TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.DisabledBackgroundColor))
						{
							c.BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.DisabledBackgroundColor);
						}
					}
				}
			}
		}
		/// <summary>
		/// The setter writes both the base Button state and the new bindable property, so readers
		/// of either one see the same value. Its color logic applies whether or not
		/// talrarelConfigurations.ApplyTheme is set. For example, disabling a non-primary button
		/// keeps DefaultValues.TextColor and sets DefaultValues.DisabledBackgroundColor.
		/// </summary>
		public new bool IsEnabled
		{
			get
			{
				return base.IsEnabled;
			}
			set
			{
				base.IsEnabled = value;
				base.SetValue(IsEnabledProperty, value);
				if(value)
				{
					if (isPrimary)
					{   
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.TextColor))
						{
							TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.BackgroundColor))
						{
							BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.BackgroundColor);
						}
					}
					else
					{
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.TextColor))
						{
							TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.BackgroundColor))
						{
							BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.BackgroundColor);
						}
					}
				}
				else
				{
                    if (isPrimary)
					{   
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Variables.Colors.DisabledText))
						{
							TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Variables.Colors.DisabledText);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.DisabledBackgroundColor))
						{
							BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.DisabledBackgroundColor);
						}
					}
					else
					{
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.TextColor))
						{
							TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor);
						}
						if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.DisabledBackgroundColor))
						{
							BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.DisabledBackgroundColor);
						}
					}
				}
			}
		}

		/// <summary>
		/// A free-form string with an empty default that can be bound two-way. Nothing in this
		/// class reads it.
		/// </summary>
		public static readonly BindableProperty TagProperty =
			BindableProperty.Create(nameof(Tag), typeof(string), typeof(talrarelButton), "", BindingMode.TwoWay, null, null); 

		public string Tag
		{
			get { return (string)GetValue(TagProperty); }
			set { SetValue(TagProperty, value); }
		}
		
		 
		private void ApplyTheme()
		{   
		    // When theming is switched off in the configuration, the button keeps the stock Button
		    // look, apart from the enable and disable colors.
		    if (talrarelConfigurations.ApplyTheme)
			{          
				if (isPrimary)
				{   
					// The two flags are combined with a bitwise OR. For example, Bold and Italic
					// both true gives Bold|Italic, and both false gives None.
					FontAttributes = (talrarelStyle.Button.Primary.Bold ? FontAttributes.Bold : FontAttributes.None) |
									 (talrarelStyle.Button.Primary.Italic ? FontAttributes.Italic : FontAttributes.None);

					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.TextColor))
					{
						TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.TextColor);
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.BackgroundColor))
					{
						BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.BackgroundColor);
					}
					// A width of zero or below is not applied, so the Button's existing border
					// width stays.
					if(talrarelStyle.Button.Primary.BorderWidth > 0)
					{
						BorderWidth = Utils.Theme.talrarelStyle.Button.Primary.BorderWidth;
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.BorderColor))
					{
						BorderColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.Primary.BorderColor);
					}
					if(talrarelStyle.Button.Primary.BorderRadius > 0)
					{
						CornerRadius = Utils.Theme.talrarelStyle.Button.Primary.BorderRadius;
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.FontFamily))
					{
						FontFamily = Utils.Util.GetFontFamily(Utils.Theme.talrarelStyle.Button.Primary.FontFamily);
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.FontSize))
					{
						// The value is parsed with the invariant culture, so "14.5" reads as 14.5
						// in any device locale. A non-numeric string makes double.Parse throw.
						FontSize = double.Parse(Utils.Theme.talrarelStyle.Button.Primary.FontSize, System.Globalization.CultureInfo.InvariantCulture);
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.Margin))
					{
						Margin = Utils.Util.GetThickness(Utils.Theme.talrarelStyle.Button.Primary.Margin);
					}
					if(!string.IsNullOrWhiteSpace(talrarelStyle.Button.Primary.Padding))
					{
						Padding = Utils.Util.GetThickness(Utils.Theme.talrarelStyle.Button.Primary.Padding);
					}
				}
				else
				{
					FontAttributes = (talrarelStyle.Button.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None) |
									 (talrarelStyle.Button.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None);
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor))
					{
						TextColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.TextColor);
					}
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.BackgroundColor))
					{
						BackgroundColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.BackgroundColor);
					}
					if(Utils.Theme.talrarelStyle.Button.DefaultValues.BorderWidth > 0)
					{
						BorderWidth = Utils.Theme.talrarelStyle.Button.DefaultValues.BorderWidth;
					}
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.BorderColor))
					{
						BorderColor = Utils.Theme.GetColor(Utils.Theme.talrarelStyle.Button.DefaultValues.BorderColor);
					}
					if(talrarelStyle.Button.DefaultValues.BorderRadius > 0)
					{
						CornerRadius = Utils.Theme.talrarelStyle.Button.DefaultValues.BorderRadius;
					} 
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.FontFamily))
					{
						FontFamily = Utils.Util.GetFontFamily(Utils.Theme.talrarelStyle.Button.DefaultValues.FontFamily);
					}
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.FontSize))
					{
						FontSize = double.Parse(Utils.Theme.talrarelStyle.Button.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);
					}
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.Margin))
					{
						Margin = Utils.Util.GetThickness(Utils.Theme.talrarelStyle.Button.DefaultValues.Margin);
					}
					if(!string.IsNullOrWhiteSpace(Utils.Theme.talrarelStyle.Button.DefaultValues.Padding))
					{   
						Padding = Utils.Util.GetThickness(Utils.Theme.talrarelStyle.Button.DefaultValues.Padding);
					}
				}
			}
		}  

		/// <summary>
		/// Another name for Text, so reading or writing Caption reads or writes the button label.
		/// </summary>
		public string Caption
		{
			get { return Text; }
			set { Text = value; }
		} 
	}
}
