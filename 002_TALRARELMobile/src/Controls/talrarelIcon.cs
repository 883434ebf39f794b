/*
 * Draws a font-glyph icon as a stack of overlapping labels inside a framed, tappable control with
 * an optional badge. The outer frame holds a RelativeLayout. That layout contains an inner frame
 * whose grid stacks every layer label in the same cells, and the badge sits over it. Setting Icon
 * picks a renderer by the enum name's prefix: a single glyph, a two-glyph duotone, or a layered
 * glyph with optional fill, border, shadow and dot layers. Each renderer rebuilds Layers and
 * records where the special layers sit. Color and size setters store their value and then restyle
 * whichever layers exist, so values set before Icon are used when the layers are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelIcon : talrarelFrame
	{
		/// <summary>
		/// Inner frame that carries the background, border, corner radius and elevation; the outer
		/// control only hosts layoutMain.
		/// </summary>
		readonly talrarelFrame frameIcon = new talrarelFrame();

		readonly TapGestureRecognizer tapGestureRecognizer;
		readonly RelativeLayout layoutMain;
		readonly talrarelBadge badgeControl;
		readonly Grid gridLayer;

		int iDotLayerPosition = -1; // the variable 'iDotLayerPosition' should be defined in EVERY Layered Icon.
		/// <summary>
		/// These are indexes into Layers for the special layers, or -1 when the current icon has
		/// none. IconColor skips these indexes, and the fill, border, shadow and dot color setters
		/// write only to them.
		/// </summary>
		int iFilledLayerPosition = -1;
		int iBorderLayerPosition = -1;
		int iShadowLayerPosition = -1;
		/// <summary>
		/// RenderIcon sets these flags, and they decide whether IconColor paints every non-special
		/// layer or only Layers[0].
		/// </summary>
		bool bIsDuoToneIcon;
		bool bIsLayeredIcon;
		/// <summary>
		/// Count of numbered layers, parsed from the trailing number of the enum name in
		/// RenderIcon_Layered.
		/// </summary>
		int iNumberOfLayers;
		bool hasShadow;               // indicates if this icon has shadow or not.

		string fontFamily;
		/// <summary>
		/// Font size given to labels created later; IconSize keeps it in step.
		/// </summary>
		double iconSize;
		Color iconBackgroundColor;
		Shapes iconShape;
		IconSet icon;
		string customIcon;

		/// <summary>
		/// This List <talrarelLabel>, where each talrarelLabel hold a layer of the full icon.
		/// </summary>
		public List<talrarelLabel> Layers { get; set; } = new List<talrarelLabel>();

		bool isEnabled = true;

		public event EventHandler IconClicked;
		/// <summary>
		/// Enabling or disabling adds or removes the tap recognizer instead of changing the
		/// inherited enabled state, so a disabled icon simply ignores taps. The Contains checks
		/// stop repeated sets from adding a second recognizer.
		/// </summary>
		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;

				if (tapGestureRecognizer != null)
				{
					if (isEnabled)
					{
						if (!GestureRecognizers.Contains(tapGestureRecognizer))
						{
							GestureRecognizers.Add(tapGestureRecognizer);
						}
					}
					else
					{
						if (GestureRecognizers.Contains(tapGestureRecognizer))
						{
							GestureRecognizers.Remove(tapGestureRecognizer);
						}
					}
				}
			}
		}

		public static readonly BindableProperty BadgeTextProperty =
			BindableProperty.Create("BadgeText", typeof(string), typeof(talrarelIcon), "", BindingMode.OneWay, null, OnBadgeTextChanged);

		/// <summary>
		/// Change callbacks like this one route bound values through the instance setter so its
		/// side effects run; the cast assumes the bindable is a talrarelIcon.
		/// </summary>
		private static void OnBadgeTextChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue != null)
			{
				(bindable as talrarelIcon).BadgeText = (string)newValue;
			}
		}

		/// <summary>
		/// The badge joins layoutMain only on the first non-empty text after Layers exist. It is
		/// placed at an x of two thirds of the first layer's width and a y of 0, so a 30-wide layer
		/// gives x 20. Later non-empty texts replay the pop animation, while an empty text only
		/// updates the label text.
		/// </summary>
		public string BadgeText
		{
			get { return (string)GetValue(BadgeTextProperty); }
			set
			{
				badgeControl.Text = value;
				SetValue(BadgeTextProperty, value);

				if (!string.IsNullOrEmpty(value) && Layers != null && Layers.Count > 0)
				{
					if (!layoutMain.Children.Contains(badgeControl))
					{
						layoutMain.Children.Add(badgeControl,
							Constraint.RelativeToParent((parent) => { return Layers[0].Width * 2 / 3; }),
							Constraint.RelativeToParent((parent) => { return 0; })
						);
					}

					talrarelAnimations.PopAnimation(badgeControl, 0, 0.65, 700);
				}
			}
		}

		public Color BadgeBoxColor
		{
			get
			{
				return badgeControl.BoxColor;
			}
			set
			{
				badgeControl.BoxColor = value;
			}
		}

		/// <summary>
		/// This and the following sizing, border, padding and elevation properties forward to
		/// frameIcon, so they style the inner frame rather than the outer control.
		/// </summary>
		public float CornerRadius
		{
			get { return frameIcon.CornerRadius; }
			set { frameIcon.CornerRadius = value; }
		}

		public LineStyles BorderStyle
		{
			get { return frameIcon.BorderStyle; }
			set { frameIcon.BorderStyle = value; }
		}

		public Color BorderColor
		{
			get { return frameIcon.BorderColor; }
			set { frameIcon.BorderColor = value; }
		}

		public float BorderThickness
		{
			get { return frameIcon.BorderThickness; }
			set { frameIcon.BorderThickness = value; }
		}

		public double WidthRequest
		{
			get { return frameIcon.WidthRequest; }
			set { frameIcon.WidthRequest = value; }
		}

		public double HeightRequest
		{
			get { return frameIcon.HeightRequest; }
			set { frameIcon.HeightRequest = value; }
		}

		public double MinimumWidthRequest
		{
			get { return frameIcon.MinimumWidthRequest; }
			set { frameIcon.MinimumWidthRequest = value; }
		}

		public double MinimumHeightRequest
		{
			get { return frameIcon.MinimumHeightRequest; }
			set { frameIcon.MinimumHeightRequest = value; }
		}

		public Thickness Padding
		{
			get { return frameIcon.Padding; }
			set { frameIcon.Padding = value; }
		}

		/// <summary>
		/// Alias of Padding, so it pads the inner frame around the glyph grid.
		/// </summary>
		public Thickness IconPadding
		{
			get { return Padding; }
			set { Padding = value; }
		}

		public bool AnimateOnAppear { get; set; }

		public float Elevation
		{
			get { return frameIcon.Elevation; }
			set { frameIcon.Elevation = value; }
		}

		/// <summary>
		/// The flag is only recorded, and platform shadows on both frames are switched off on every
		/// set. True raises the inner frame's elevation to 10; false leaves the elevation as it
		/// was.
		/// </summary>
		public bool HasShadow
		{
			get
			{
				return hasShadow;
			}
			set
			{
				hasShadow = value;

				base.HasShadow = false;
				frameIcon.HasShadow = false;

				if (value)
				{
					frameIcon.Elevation = 10;
				}
			}
		}

		public static readonly BindableProperty AccessibilityIDProperty =
			BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelIcon), "");

		/// <summary>
		/// Prefixes the id once: "home" becomes "acc_id_icon_home", while a value already
		/// containing "acc_id_icon" is kept. The value must not be null, since Contains is called
		/// on it. The getter reads the inner frame's id, not the bindable value.
		/// </summary>
		public string AccessibilityID
		{
			get
			{
				return frameIcon.AccessibilityID;
			}
			set
			{
				if (!value.Contains("acc_id_icon"))
				{
					value = "acc_id_icon_" + value;
				}

				SetValue(AccessibilityIDProperty, value);
				frameIcon.AccessibilityID = value;
			}
		}

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(propertyName: "Command",
							   returnType: typeof(ICommand),
							   declaringType: typeof(talrarelIcon),
							   defaultValue: default(ICommand));
		/// <summary>
		/// The tap handler runs this after the tap animation, only when CanExecute(null) returns
		/// true, and with a null parameter.
		/// </summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		Color dotColor = Color.Transparent;

		/// <summary>
		/// The value is stored for the next render and applied at once if a dot layer exists.
		/// </summary>
		public Color DotColor
		{
			get
			{
				return dotColor;
			}
			set
			{
				dotColor = value;
				if (Layers != null && Layers.Count > 0)
				{
					if (iDotLayerPosition >= 0)
					{
						Layers[iDotLayerPosition].TextColor = dotColor;
					}
				}
			}
		}

		/// <summary>
		/// The setter stores Util.GetFontFamily's result but does not restyle existing labels.
		/// CreateIconLabel also overwrites this field with the font that matches each icon name
		/// prefix.
		/// </summary>
		public string FontFamily
		{
			get
			{
				return fontFamily;
			}
			set
			{
				fontFamily = Util.GetFontFamily(value);
			}
		}

		public static readonly BindableProperty TagProperty =
			BindableProperty.Create("Tag", typeof(string), typeof(talrarelIcon), "");

		public string Tag
		{
			get { return (string)GetValue(TagProperty); }
			set { SetValue(TagProperty, value); }
		}

		public static readonly BindableProperty IconSizeProperty =
			BindableProperty.Create("IconSize", typeof(double), typeof(talrarelIcon), Convert.ToDouble(24), BindingMode.OneWay, null, OnIconSizeChanged);

		private static void OnIconSizeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue != null)
			{
				(bindable as talrarelIcon).IconSize = (double)newValue;
			}
		}

		/// <summary>
		/// Sizes the inner frame a quarter larger than the glyph: the default 24 gives a width,
		/// height and both minimums of 30. Existing layers get the new font size, and labels
		/// created later read the iconSize field.
		/// </summary>
		public double IconSize
		{
			get { return (double)GetValue(IconSizeProperty); }
			set
			{
				iconSize = value;
				SetValue(IconSizeProperty, value);
				WidthRequest = value * 1.25;
				HeightRequest = value * 1.25;
				MinimumWidthRequest = value * 1.25;
				MinimumHeightRequest = value * 1.25;

				if (Layers != null && Layers.Count > 0)
				{
					for (int a = 0; a < Layers.Count; a++)
					{
						Layers[a].FontSize = value;
					}
				}
			}
		}

		public static readonly BindableProperty IconColorProperty =
			BindableProperty.Create("IconColor", typeof(Color), typeof(talrarelIcon), Color.Default, BindingMode.OneWay, null, OnIconColorChanged);

		private static void OnIconColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue != null)
			{
				(bindable as talrarelIcon).IconColor = (Color)newValue;
			}
		}

		Color iconColor = Color.Transparent;

		/// <summary>
		/// The getter returns the field, not the bindable value. For layered and duotone icons,
		/// every layer not at a special index is recolored, so a duotone icon's two glyph layers
		/// end up the same color and the theme's pair is replaced. A single-tone icon recolors only
		/// Layers[0], which leaves its dot layer alone.
		/// </summary>
		public Color IconColor
		{
			get
			{
				return iconColor;
			}
			set
			{
				iconColor = value;
				SetValue(IconColorProperty, iconColor);

				if (Layers != null && Layers.Count > 0)
				{
					if (bIsDuoToneIcon || bIsLayeredIcon)
					{
						for (int a = 0; a < Layers.Count; a++)
						{
							if (a != iFilledLayerPosition && a != iShadowLayerPosition && a != iBorderLayerPosition && a != iDotLayerPosition)
							{
								Layers[a].TextColor = iconColor;
							}
						}
					}
					else
					{
						Layers[0].TextColor = iconColor;
					}
				}
			}
		}

		/// <summary>
		/// Indexes follow the creation order in the render methods; for a layered icon, for
		/// example, the fill layer is 0 and the numbered layers follow. Out-of-range indexes return
		/// null.
		/// </summary>
		public View GetIconLayer(int layer)
		{
			if (Layers != null && Layers.Count > 0 && layer >= 0 && layer < Layers.Count)
			{
				return Layers[layer];
			}
			return null;
		}

		/// <summary>
		/// Colors one layer without storing the color, so the next IconColor change or re-render
		/// can replace it; invalid indexes are ignored.
		/// </summary>
		public void SetIconColor(Color color, int layer)
		{
			if (Layers != null && Layers.Count > 0 && layer >= 0 && layer < Layers.Count)
			{
				Layers[layer].TextColor = color;
			}
		}

		public static readonly BindableProperty IconBackgroundColorProperty =
			BindableProperty.Create("IconBackgroundColor", typeof(Color), typeof(talrarelIcon), Color.Default, BindingMode.OneWay, null, OnIconBackgroundColorChanged);

		private static void OnIconBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue != null)
			{
				(bindable as talrarelIcon).IconBackgroundColor = (Color)newValue;
			}
		}

		/// <summary>
		/// Paints the inner frame, unlike BackgroundColor, which paints the outer control.
		/// Exceptions from these assignments are caught and dropped.
		/// </summary>
		public Color IconBackgroundColor
		{
			get { return (Color)GetValue(IconBackgroundColorProperty); }
			set
			{
				try
				{
					iconBackgroundColor = value;
					frameIcon.BackgroundColor = iconBackgroundColor;

					SetValue(IconBackgroundColorProperty, iconBackgroundColor);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// On Android, Circle sets a corner radius of 2.5 times the largest of the requested width,
		/// the laid-out width and IconSize, so a request of 30 with IconSize 24 gives 75. The
		/// radius is computed once, from the sizes current at the time of setting. On iOS the inner
		/// frame's Shape is set instead, and on other platforms Circle changes nothing. Default and
		/// Square reset the radius to 0.
		/// </summary>
		public Shapes IconShape
		{
			get
			{
				return iconShape;
			}
			set
			{
				iconShape = value;

				switch (iconShape)
				{
					case Shapes.Default:
						frameIcon.CornerRadius = 0;
						break;

					case Shapes.Circle:
						// Circle shape with user's specified WidthRequest:
						if (Device.RuntimePlatform == Device.Android)
						{
							frameIcon.CornerRadius = (float)(Math.Max(Math.Max(frameIcon.WidthRequest, frameIcon.Width), IconSize) * 2.5);
						}
						else if (Device.RuntimePlatform == Device.iOS)
						{
							frameIcon.Shape = Shapes.Circle;
						}
						break;

					case Shapes.Square:
						frameIcon.CornerRadius = 0;
						break;

					default:
						return;
				}
			}
		}

		public static readonly BindableProperty IconProperty =
			BindableProperty.Create("Icon", typeof(IconSet), typeof(talrarelIcon), IconSet.talrarel_Caldanex, BindingMode.OneWay, null, OnIconChanged);

		private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue != null)
			{
				(bindable as talrarelIcon).Icon = (IconSet)newValue;
			}
		}

		/// <summary>
		/// Every set rebuilds all layers from the enum name, even for the same value, so colors set
		/// through SetIconColor are lost.
		/// </summary>
		public IconSet Icon
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
				SetValue(IconProperty, value);

				RenderIcon(icon.ToString());
			}
		}

		/// <summary>
		/// Lets an icon be chosen by its enum name as a string. Blank strings are stored but leave
		/// the current icon unchanged.
		/// </summary>
		public string CustomIcon
		{
			get
			{
				return customIcon;
			}
			set
			{
				customIcon = value;

				if (!string.IsNullOrWhiteSpace(customIcon))
				{
					Icon = Util.GetEnum<IconSet>(customIcon);
				}
			}
		}

		Color fillColor = Color.Transparent;

		/// <summary>
		/// When there is no fill layer, including before any icon is rendered, the color goes to
		/// the outer control's BackgroundColor. A layered icon rendered later still picks up the
		/// stored color for its fill layer.
		/// </summary>
		public Color FillColor
		{
			get
			{
				return fillColor;
			}
			set
			{
				fillColor = value;
				if (bIsLayeredIcon && Layers != null && Layers.Count > 0 && iFilledLayerPosition >= 0)
				{
					Layers[iFilledLayerPosition].TextColor = fillColor;
				}
				else
				{
					BackgroundColor = fillColor;
				}
			}
		}

		Color borderLayerColor = Color.Transparent;

		/// <summary>
		/// Private, so only the theme defaults in the constructor set it. Like ShadowLayerColor, it
		/// applies only when a layered icon has that layer and is otherwise kept for the next
		/// render.
		/// </summary>
		Color BorderLayerColor
		{
			get
			{
				return borderLayerColor;
			}
			set
			{
				borderLayerColor = value;
				if (bIsLayeredIcon)
				{
					if (Layers != null && Layers.Count > 0)
					{
						if (iBorderLayerPosition >= 0)
						{
							Layers[iBorderLayerPosition].TextColor = borderLayerColor;
						}
					}
				}
			}
		}

		Color shadowLayerColor = Color.Transparent;

		public Color ShadowLayerColor
		{
			get
			{
				return shadowLayerColor;
			}
			set
			{
				shadowLayerColor = value;
				if (bIsLayeredIcon)
				{
					if (Layers != null && Layers.Count > 0)
					{
						if (iShadowLayerPosition >= 0)
						{
							Layers[iShadowLayerPosition].TextColor = shadowLayerColor;
						}
					}
				}
			}
		}

		/// <summary>
		/// The fontFamily argument only matters for icon names with no listed prefix, since
		/// CreateIconLabel replaces it for every other name.
		/// </summary>
		public talrarelIcon(string fontFamily = "FontAwesome_Pro_Regular.otf")
		{
			this.fontFamily = fontFamily;

			// The outer frame gets no padding; the Padding property pads the inner frame.
			base.Padding = new Thickness(0);
			Elevation = talrarelConfigurations.DefaultElevation;
			Margin = new Thickness(0);

			HorizontalOptions = LayoutOptions.Start;
			VerticalOptions = LayoutOptions.Start;

			// 1) -> add tap gesture:
			tapGestureRecognizer = new TapGestureRecognizer();
			// The animation is awaited before Command and IconClicked run, so both fire after it
			// finishes, with the command first.
			tapGestureRecognizer.Tapped += async (o, e) =>
			{
				// Icon click animation:
				await talrarelAnimations.TapAnimations(this, 100);

				// Execute command:
				if (Command != null)
				{
					// This functions exists:
					if (Command.CanExecute(null))
					{
						// Execute it:
						Command.Execute(null);
					}
				}

				// Execute Clicked func as well
				IconClicked?.Invoke(this, e);
			};

			GestureRecognizers.Add(tapGestureRecognizer);

			// 2) -> Add RelativeLayout:
			layoutMain = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			/// Must be added ^ as base content:
			this.Content = layoutMain;

			// 3) -> Add/hold <talrarelFrame> [frameIcon] object inside the <RelativeLayout> above:
			frameIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
			frameIcon.VerticalOptions = LayoutOptions.FillAndExpand;

			// 3-A) Add:
			layoutMain.Children.Add(frameIcon, Constraint.RelativeToParent((parent) => { return 0; }));

			// 4) -> Add Grid layout to hold labels for icon:
			Grid gridLayer = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				Padding = new Thickness(0d),
				Margin = new Thickness(0d),
				InputTransparent = true
			};

			/// 4-A) Keep <Grid> object to be used later.
			this.gridLayer = gridLayer;

			// 5)
			frameIcon.Content = gridLayer;

			// 6) Badge:
			badgeControl = new talrarelBadge(true);
			// This reads Elevation after it was set from configuration above, so the badge matches
			// the inner frame's starting elevation; a zero leaves the badge's own value.
			if (Elevation > 0)
			{
				badgeControl.Elevation = Elevation;
			}
			// A badge tap raises IconClicked directly, without the tap animation or Command.
			badgeControl.Clicked += (sender, ea) =>
			{
				IconClicked?.Invoke(this, ea);
			};

			// Set default Theme values, if able to find some.
			if (talrarelConfigurations.ApplyTheme)
			{
				// No icon is rendered yet, so most setters below only store values that the render
				// methods read later. The theme's IconBackgroundColor is applied both to the outer
				// control here and to the inner frame further down.
				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor))
				{
					BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.BorderColor))
				{
					BorderColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.BorderColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.ShadowColor))
				{
					ShadowColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.ShadowColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconColor))
				{
					IconColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.BackgroundShape))
				{
					// IconShape runs before IconSize below, so an Android circle radius is
					// computed from the size current at this point.
					IconShape = Util.GetShape(Theme.talrarelStyle.Icon.DefaultValues.BackgroundShape);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor))
				{
					IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconSize))
				{
					// Parsed with the invariant culture, so the theme must use '.' as the decimal
					// separator, as in "28.5"; a malformed string makes double.Parse throw from
					// the constructor.
					IconSize = double.Parse(Theme.talrarelStyle.Icon.DefaultValues.IconSize, CultureInfo.InvariantCulture);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconPadding))
				{
					IconPadding = Util.GetThickness(Theme.talrarelStyle.Icon.DefaultValues.IconPadding);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.FillColor))
				{
					FillColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.FillColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.BorderColor))
				{
					BorderLayerColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.BorderColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.ShadowColor))
				{
					ShadowLayerColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.ShadowColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.DotColor))
				{
					DotColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.DotColor);
				}
			}
		}

		/// <summary>
		/// The glyph text is the GetDescription result of the enum value.
		/// </summary>
		public static string ToIconString(IconSet ic) { return ic.GetDescription().ToString(); }

		internal static string ToIconString(LayeredIcons ic) { return ic.GetDescription().ToString(); }

		/// <summary>
		/// Reads the text as a hexadecimal code point, so "41" becomes "A", and text that is not
		/// hex is returned unchanged. Values that ConvertFromUtf32 rejects, such as surrogates,
		/// throw.
		/// </summary>
		string UnicodeToCharacter(string inStr)
		{
			int hexVal;
			if (int.TryParse(inStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hexVal))
			{
				return char.ConvertFromUtf32(hexVal);
			}
			return inStr;
		}

		/// <summary>
		/// Sets the two type flags before rendering, because IconColor relies on them to decide
		/// which layers to recolor.
		/// </summary>
		void RenderIcon(string iconName)
		{
			if (iconName.StartsWith("layered_"))
			{
				bIsLayeredIcon = true;
				bIsDuoToneIcon = false;

				/// Rendering Layered Icons:
				/// iconName is the Enum - like: layered_Flag_Outline_3
				/// Using it we derive specific Layer colors and render it in the screen
				RenderIcon_Layered();
			}
			else if (iconName.StartsWith("fab_") || iconName.StartsWith("fad_") || iconName.StartsWith("fal_") ||
					iconName.StartsWith("far_") || iconName.StartsWith("fas_") || iconName.StartsWith("yci_"))
			{
				bIsLayeredIcon = false;
				bIsDuoToneIcon = true;

				/// Rendering Duo Tone Icons:
				/// The Regular Font Awesome Icons which dont have a *_legacy counterpart
				RenderIcon_DuoTone();
			}
			else
			{
				bIsLayeredIcon = false;
				bIsDuoToneIcon = false;

				RenderIcon_SingleTone();
			}
		}


		/// <summary>
		/// Builds the glyph at index 0 with the stored icon color, then a dot layer at index 1 when
		/// Dot_1 resolves. The fill, border and shadow positions are left as they were.
		/// </summary>
		void RenderIcon_SingleTone()
		{
			string iconName = icon.ToString();
			string iconF1 = ToIconString(icon);

			gridLayer.Children.Clear();
			Layers.Clear();

			var layer1Label = CreateIconLabel(iconName, iconF1, iconColor);
			Layers.Add(layer1Label);
			// Every layer spans the same two columns and two rows starting at 0, so all labels
			// overlap exactly.
			gridLayer.Children.Add(layer1Label, 0, 2, 0, 2);

			/// Create Dot Layer:
			try
			{

				LayeredIcons EnumDotLayer = Util.GetEnum<LayeredIcons>("Dot_1");

				var layerDotLabel = CreateIconLabel("layered_Dot_1", ToIconString(EnumDotLayer), DotColor);
				Layers.Add(layerDotLabel);
				gridLayer.Children.Add(layerDotLabel, 0, 2, 0, 2);

				iDotLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iDotLayerPosition = -1;
			}
		}


		void RenderIcon_DuoTone()
		{
			//Example:
			//fal_0_chevron-circle-right_1_chevron-circle-right (enum name)

			string iconName = icon.ToString();
			// The secondary glyph is the secondary description read as a hex code point. Both
			// layers use the same icon name, so CreateIconLabel gives them the same font.
			string iconF1 = ToIconString(icon);
			string iconF2 = UnicodeToCharacter(icon.GetSecondaryDescription());

			Color MainColor = Color.Black;
			Color SecondaryColor = Color.Black;

			string[] lSt = null;

			// Colors default to black unless the theme lists them. The first two comma-separated
			// entries color the primary and secondary layers, and any extra entries are ignored.
			if (talrarelConfigurations.ApplyTheme && !string.IsNullOrEmpty(Theme.talrarelStyle.Icon.LayeredIcon.IconColors))
			{
				lSt = Theme.talrarelStyle.Icon.LayeredIcon.IconColors.Split(',');
			}

			if (lSt != null)
			{
				if (lSt.Length >= 1)
				{
					MainColor = Theme.GetColor(lSt[0]);
				}
				if (lSt.Length >= 2)
				{
					SecondaryColor = Theme.GetColor(lSt[1]);
				}

			}

			gridLayer.Children.Clear();
			Layers.Clear();

			var layer1Label = CreateIconLabel(iconName, iconF1, MainColor);
			Layers.Add(layer1Label);
			gridLayer.Children.Add(layer1Label, 0, 2, 0, 2);

			var layer2Label = CreateIconLabel(iconName, iconF2, SecondaryColor);
			Layers.Add(layer2Label);
			gridLayer.Children.Add(layer2Label, 0, 2, 0, 2);

			/// Create Dot Layer:
			try
			{
				LayeredIcons EnumDotLayer = Util.GetEnum<LayeredIcons>("Dot_1");

				var layerDotLabel = CreateIconLabel("layered_Dot_1", ToIconString(EnumDotLayer), DotColor);
				Layers.Add(layerDotLabel);
				gridLayer.Children.Add(layerDotLabel, 0, 2, 0, 2);

				iDotLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iDotLayerPosition = -1;
			}
		}


		void RenderIcon_Layered()
		{
			//Example:
			//layered_Flag_Outline_3 (enum name)

			string iconName = icon.ToString();

			// The prefix "layered_" is 8 characters, and the number after the last underscore is
			// the layer count. A name without a trailing number makes Convert.ToInt32 throw.
			int lastIndexOfUnderscore = iconName.LastIndexOf("_");
			/// Should look like => layered_Flag_Outline_

			/// Get the number of layers this icon has:
			/// 3 in this case
			iNumberOfLayers = Convert.ToInt32(iconName.Substring(lastIndexOfUnderscore + 1, iconName.Length - (lastIndexOfUnderscore + 1)));

			/// Get the iconName in between 'layered_' and '_X':
			/// here => 'Flag_Outline' is derived (without ' -> ' used here.)
			string finalIconName = iconName.Substring("layered_".Length, lastIndexOfUnderscore - "layered_".Length);


			/// Get Theme colours, if available, else render the default Icon color only.
			string[] lSt = null;

			if (talrarelConfigurations.ApplyTheme && !string.IsNullOrEmpty(Theme.talrarelStyle.Icon.LayeredIcon.IconColors))
			{
				lSt = Theme.talrarelStyle.Icon.LayeredIcon.IconColors.Split(',');
			}

			// Layers are built bottom to top: fill, numbered layers, border, shadow, dot. With
			// every optional layer present and three numbered layers, the positions are fill 0,
			// layers 1 to 3, border 4, shadow 5 and dot 6.
			gridLayer.Children.Clear();
			Layers.Clear();

			/// Create Filled Layer:
			try
			{

				// This layer is optional: if the lookup or the label creation throws, the position
				// becomes -1 and the matching color setter leaves it alone.
				LayeredIcons EnumFilledLayer = Util.GetEnum<LayeredIcons>(finalIconName + "_Fill");

				var layerFillLabel = CreateIconLabel(iconName, ToIconString(EnumFilledLayer), FillColor);
				Layers.Add(layerFillLabel);
				gridLayer.Children.Add(layerFillLabel, 0, 2, 0, 2);

				iFilledLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iFilledLayerPosition = -1;
			}

			for (int a = 1; a <= iNumberOfLayers; a++)
			{
				// The numbered layers are not optional: an exception from this lookup is not
				// caught here and passes out of Icon's setter.
				LayeredIcons EnumValue = Util.GetEnum<LayeredIcons>(finalIconName + "_" + a.ToString());

				// Use the colours if available:
				Color c = IconColor; // default
				// The theme color for layer a is entry a-1, and when there are fewer entries than
				// layers the last entry repeats. For example, "red,blue" on three layers gives
				// red, blue, blue. Without theme colors the stored IconColor is used.
				if (talrarelConfigurations.ApplyTheme && lSt != null && lSt.Length != 0)
				{
					if (lSt.Length >= a)
					{
						c = Theme.GetColor(lSt[a - 1]);
					}
					else
					{
						// if the array has fewer elements that number of layers in this icon
						// set a valid - last element's colour - its a fallback to Icon color as default.
						c = Theme.GetColor(lSt[lSt.Length - 1]);
					}
				}

				/// Create the icon label:
				var layerLabel = CreateIconLabel(iconName, ToIconString(EnumValue), c);
				Layers.Add(layerLabel);
				gridLayer.Children.Add(layerLabel, 0, 2, 0, 2);
			}

			/// Create Border Layer:
			try
			{

				LayeredIcons EnumBorderLayer = Util.GetEnum<LayeredIcons>(finalIconName + "_Border");

				var layerBorderLabel = CreateIconLabel(iconName, ToIconString(EnumBorderLayer), BorderLayerColor);
				Layers.Add(layerBorderLabel);
				gridLayer.Children.Add(layerBorderLabel, 0, 2, 0, 2);

				iBorderLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iBorderLayerPosition = -1;
			}

			/// Create Shadow Layer:
			try
			{
				LayeredIcons EnumShadowLayer = Util.GetEnum<LayeredIcons>(finalIconName + "_Shadow");

				var layerShadowLabel = CreateIconLabel(iconName, ToIconString(EnumShadowLayer), ShadowLayerColor);
				Layers.Add(layerShadowLabel);
				gridLayer.Children.Add(layerShadowLabel, 0, 2, 0, 2);

				iShadowLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iShadowLayerPosition = -1;
			}

			/// Create Dot Layer:
			try
			{
				LayeredIcons EnumDotLayer = Util.GetEnum<LayeredIcons>("Dot_1");

				var layerDotLabel = CreateIconLabel("layered_Dot_1", ToIconString(EnumDotLayer), DotColor);
				Layers.Add(layerDotLabel);
				gridLayer.Children.Add(layerDotLabel, 0, 2, 0, 2);

				iDotLayerPosition = Layers.Count - 1;
			}
			catch
			{
				iDotLayerPosition = -1;
			}

		}


		/// <summary>
		/// Chooses the font from the icon name prefix and writes it to the fontFamily field. After
		/// a render, FontFamily therefore reports the last label's font, which is the dot layer's
		/// when there is one. Names with no listed prefix keep the previous font.
		/// </summary>
		talrarelLabel CreateIconLabel(string iconName, string iconText, Color iconColor)
		{
			if (!string.IsNullOrWhiteSpace(iconName))
			{
				if (iconName.StartsWith("fa_"))
				{
					fontFamily = "FontAwesome.otf";
				}
				else if (iconName.StartsWith("fab_"))
				{
					fontFamily = "FontAwesome_Pro_Brands.otf";
				}
				else if (iconName.StartsWith("fad_"))
				{
					fontFamily = "FontAwesome_Pro_Duotone.otf";
				}
				else if (iconName.StartsWith("fal_"))
				{
					fontFamily = "FontAwesome_Pro_Light.otf";
				}
				else if (iconName.StartsWith("far_"))
				{
					fontFamily = "FontAwesome_Pro_Regular.otf";
				}
				else if (iconName.StartsWith("fas_"))
				{
					fontFamily = "FontAwesome_Pro_Solid.otf";
				}
				else if (iconName.StartsWith("md_"))
				{
					fontFamily = "MaterialIcons-Regular.ttf";
				}
				else if (iconName.StartsWith("talrarel_"))
				{
					fontFamily = "talrarel-mobile-iconic.ttf";
				}
				else if (iconName.StartsWith("layered_"))
				{
					fontFamily = "LayeredIcons.ttf";
				}
			}

			fontFamily = Util.GetFontFamily(fontFamily);

			// Labels fill the grid cell and ignore input, so taps reach the control's recognizer;
			// the transparent background keeps the lower layers visible.
			talrarelLabel labelIcon = new talrarelLabel
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,

				FontFamily = fontFamily,
				FontSize = iconSize,
				Text = iconText,
				TextColor = iconColor,
				BackgroundColor = Color.Transparent,
				InputTransparent = true,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};

			return labelIcon;
		}

	}
}
