/*
 * Extends the Xamarin.Forms Label so that it styles itself from the app theme. The constructor
 * centers the text vertically and applies the theme's default text values. Setting LabelType
 * afterwards lays the matching style from Theme.talrarelStyle.Text on top of those defaults.
 * Styling only happens while BaseApp.talrarelConfigurations.ApplyTheme is true, and a style field
 * is applied only when it is non-blank. When the shadow is turned on, or its color changes while
 * it is on, the control's Effects are replaced with a single talrarelShadowEffect.
 */
using System;

using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelLabel : Label
	{
		#region Attributes

		private bool _hasShadow = false;
		/// <summary>
		/// Read only when AddShadowEffect runs, so Gray is used if the shadow is turned on before
		/// any color is assigned.
		/// </summary>
		private Color _shadowColor = Color.Gray;

		#region BindableProperty

		/// <summary>
		/// Values set through XAML, a binding or SetValue reach the CLR LabelType setter by way of
		/// LabelTypePropertyChanged, and that setter applies the theme. Xamarin raises
		/// propertyChanged only on a real change, so setting Default while the value is still
		/// Default triggers nothing. The constructor has already applied the default theme in that
		/// case.
		/// </summary>
		public static readonly BindableProperty LabelTypeProperty = BindableProperty.Create(
			propertyName: "LabelType",
			returnType: typeof(LabelTypes),
			declaringType: typeof(talrarelLabel),
			defaultValue: LabelTypes.Default,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: LabelTypePropertyChanged
		 );

		/// <summary>
		/// Stores the value for AccessibilityID, defaulting to an empty string. The CLR setter
		/// below adds the label prefix, but values applied through a binding call SetValue directly
		/// and are stored as given.
		/// </summary>
		public static readonly BindableProperty AccessibilityIDProperty = BindableProperty.Create(
			propertyName: "AccessibilityID",
			returnType: typeof(string),
			declaringType: typeof(talrarelLabel),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay
		 );

		/// <summary>
		/// Free-form string kept in the bindable store; this class only stores and returns it.
		/// </summary>
		public static readonly BindableProperty TagProperty = BindableProperty.Create(
			propertyName: "Tag",
			returnType: typeof(string),
			declaringType: typeof(talrarelLabel),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay
		 );

		#endregion

		#endregion

		#region Enums

		/// <summary>
		/// Values held by LabelDisplayType; the label does not change its own styling based on
		/// them.
		/// </summary>
		public enum LabelDisplayTypes
		{
			Default,
			Phone,
			Email,
			Date,
			Link,
			Badge
		}

		#endregion

		#region Properties

		public bool HasShadow
		{
			get { return _hasShadow; }
			set { _hasShadow = value; if (_hasShadow) AddShadowEffect(); }
		}

		/// <summary>
		/// While the shadow is on, a new color rebuilds the effect at once. While it is off, the
		/// color is only stored and is picked up when HasShadow becomes true, so the two properties
		/// can be assigned in either order.
		/// </summary>
		public Color ShadowColor 
		{ 
			get { return _shadowColor; } 
			set { _shadowColor = value; if (HasShadow) AddShadowEffect(); } 
		}

		#endregion

		#region BindableProperty Properties

		/// <summary>
		/// Backing field for the CLR LabelType. The getter returns this field rather than the
		/// bindable store, so a value assigned in code is returned here even though
		/// GetValue(LabelTypeProperty) is not updated by it.
		/// </summary>
		private LabelTypes labelType;

		/// <summary>
		/// Forwards a bindable-property change to the CLR setter, so theme styles apply whether
		/// LabelType comes from XAML, a binding or code.
		/// </summary>
		private static void LabelTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((talrarelLabel)bindable).LabelType = (LabelTypes)newValue;
		}

		public LabelTypes LabelType
		{
			get { return labelType; }
			set 
			{
				labelType = value;
				// With theming off, the new type is only stored and no style is applied.
				if (BaseApp.talrarelConfigurations.ApplyTheme)
				{
					switch (labelType)
					{
						#region Select

						case LabelTypes.Caption:
							// The Bold and Italic flags combine into one FontAttributes value. For
							// example, Bold true and Italic false gives Bold | None, which is
							// Bold, while both false gives None and clears attributes left by an
							// earlier style.
							FontAttributes = (Theme.talrarelStyle.Text.Caption.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.Caption.Italic ? FontAttributes.Italic : FontAttributes.None);
							// Each remaining property is set only when its theme string is
							// non-blank. A blank entry leaves the current value, such as the color
							// from the constructor's default theme or from a LabelType assigned
							// earlier.
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
							// Parsed with the invariant culture, so "14.5" yields 14.5 even on
							// devices whose culture uses a comma as the decimal separator. A
							// non-numeric entry makes Double.Parse throw FormatException out of
							// this setter.
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.Caption.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							// This assignment goes through this class's FontFamily property, whose
							// setter passes the value to Util.GetFontFamily again.
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.Caption.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.Caption.Margin);
							break;

						#endregion

						#region Select

						// PageTitle through LargeText repeat the Caption steps, each reading its
						// own entry under Theme.talrarelStyle.Text.
						case LabelTypes.PageTitle:
							FontAttributes = (Theme.talrarelStyle.Text.PageTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.PageTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.PageTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.PageTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.PageTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.PageTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.PageSubTitle:
							FontAttributes = (Theme.talrarelStyle.Text.PageSubTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.PageSubTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageSubTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.PageSubTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageSubTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.PageSubTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageSubTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.PageSubTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.PageSubTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.PageSubTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.SectionTitle:
							FontAttributes = (Theme.talrarelStyle.Text.SectionTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.SectionTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.SectionTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.SectionTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.SectionTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.SectionTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.SectionSubTitle:
							FontAttributes = (Theme.talrarelStyle.Text.SectionSubTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.SectionSubTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionSubTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.SectionSubTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionSubTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.SectionSubTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionSubTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.SectionSubTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionSubTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.SectionSubTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.ItemTitle:
							FontAttributes = (Theme.talrarelStyle.Text.ItemTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.ItemTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.ItemTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.ItemTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.ItemTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.ItemSubTitle:
							FontAttributes = (Theme.talrarelStyle.Text.ItemSubTitle.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.ItemSubTitle.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemSubTitle.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.ItemSubTitle.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemSubTitle.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.ItemSubTitle.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemSubTitle.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.ItemSubTitle.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.ItemSubTitle.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.ItemSubTitle.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.Heading:
							FontAttributes = (Theme.talrarelStyle.Text.Heading.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.Heading.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Heading.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.Heading.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Heading.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.Heading.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Heading.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.Heading.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Heading.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.Heading.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.SmallText:
							FontAttributes = (Theme.talrarelStyle.Text.SmallText.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.SmallText.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SmallText.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.SmallText.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SmallText.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.SmallText.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SmallText.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.SmallText.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SmallText.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.SmallText.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.TinyText:
							FontAttributes = (Theme.talrarelStyle.Text.TinyText.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.TinyText.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.TinyText.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.TinyText.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.TinyText.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.TinyText.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.TinyText.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.TinyText.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.TinyText.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.TinyText.Margin);
							break;

						#endregion

						#region Select

						case LabelTypes.LargeText:
							FontAttributes = (Theme.talrarelStyle.Text.LargeText.Bold ? FontAttributes.Bold : FontAttributes.None) | (Theme.talrarelStyle.Text.LargeText.Italic ? FontAttributes.Italic : FontAttributes.None);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.LargeText.TextColor))
								TextColor = Theme.GetColor(Theme.talrarelStyle.Text.LargeText.TextColor);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.LargeText.FontSize))
								FontSize = Double.Parse(Theme.talrarelStyle.Text.LargeText.FontSize, System.Globalization.CultureInfo.InvariantCulture);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.LargeText.FontFamily))
								FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Text.LargeText.FontFamily);
							if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.LargeText.Margin))
								Margin = Util.GetThickness(Theme.talrarelStyle.Text.LargeText.Margin);
							break;

						#endregion

						#region Default

						// Default, and any value without its own case, falls back to the theme's
						// default text values.
						case LabelTypes.Default:
						default:
							ApplyDefaultTheme();
							break;

						#endregion
					}
				}
			}
		}

		/// <summary>
		/// Plain CLR property, not bindable, so it cannot be a binding target and changing it
		/// raises no PropertyChanged.
		/// </summary>
		public LabelDisplayTypes LabelDisplayType { get; set; }

		/// <summary>
		/// Hides Label.FontFamily rather than overriding it. Assignments made through a
		/// talrarelLabel reference, including those in this class, go through Util.GetFontFamily
		/// before reaching the base property; assignments made through a Label reference skip it.
		/// </summary>
		public string FontFamily
		{
			get
			{
				return base.FontFamily;
			}
			set
			{
				base.FontFamily = TALRAREL.Mobile.Utils.Util.GetFontFamily(value);
			}
		}



		public string AccessibilityID
		{
			get { return (string)GetValue(AccessibilityIDProperty); }
			set
			{

				// The prefix is added unless the text already appears anywhere in the value. For
				// example, "Name" becomes "acc_id_lbl_Name", while "acc_id_lbl_Name" is stored
				// unchanged. A null value throws NullReferenceException at Contains.
				if (!value.Contains("acc_id_lbl"))
					value = "acc_id_lbl_" + value;

				SetValue(AccessibilityIDProperty, value);
			}
		}

		#endregion

		#region Methods & Functions

		public talrarelLabel()
		{
			// Set in code at construction, so a VerticalTextAlignment attribute given in XAML is
			// applied later and replaces it.
			this.VerticalTextAlignment = TextAlignment.Center;
			// Gives every label the base text style before any LabelType is set; a later LabelType
			// only overrides the fields its style defines.
			ApplyDefaultTheme();
		}

		private void AddShadowEffect()
		{
			// Clearing first keeps repeated calls, from HasShadow being set again or ShadowColor
			// changing, from stacking shadows. It also removes any other effect attached to this
			// label.
			if (this.Effects.Count > 0)
				Effects.Clear();

			// Fixed blur radius of 5 and an offset of 5 on both axes; only the color can be
			// configured.
			Effects.Add(new talrarelShadowEffect
			{
				Radius = 5.0f,
				Color = this.ShadowColor,
				DistanceX = 5.0f,
				DistanceY = 5.0f

			});
		}

		public string Tag
		{
			get { return (string)GetValue(TagProperty); }
			set { SetValue(TagProperty, value); }
		}

		private void ApplyDefaultTheme()
		{
			// Checks ApplyTheme itself because the constructor calls this method unconditionally.
			if (BaseApp.talrarelConfigurations.ApplyTheme)
			{
				FontAttributes = (Theme.talrarelStyle.Text.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None) |
								 (Theme.talrarelStyle.Text.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None);

				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.DefaultValues.TextColor))
					TextColor = Theme.GetColor(Theme.talrarelStyle.Text.DefaultValues.TextColor);
				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.DefaultValues.FontSize))
					FontSize = Double.Parse(Theme.talrarelStyle.Text.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture);
				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.DefaultValues.Margin))
					Margin = Util.GetThickness(Theme.talrarelStyle.Text.DefaultValues.Margin);

				// The font family comes from Theme.talrarelStyle.Variables rather than
				// Text.DefaultValues, and, like the other fields, it replaces the current family
				// only when non-blank.
				if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.FontFamily))
					FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Variables.FontFamily);
			}
		}

		#endregion
	}
}
