{
  "Variables": {
    "Colors": {
      "DarkPrimary": "#1A4F8B",
      "Primary": "#2367B2",
      "Secondary": "#F39C12",
      "PrimaryText": "#FFFFFF",
      "SecondaryText": "#757575",
      "BaseText": "#212121",
      "Caption": "#616161",
      "ScreenBackground": "#FFFFFF",
      "BarBackground": "#2367B2",
      "CellBackground": "#FFFFFF",
      "Divider": "#BDBDBD",
      "DisabledText": "#9E9E9E",
      "MutedText": "#9E9E9E",
      "Success": "#2E7D32",
      "Info": "#0288D1",
      "Warning": "#F9A825",
      "Danger": "#C62828",
      "ToastText": "#FFFFFF"
    },
    "FontSizes": { "Default": 14, "Micro": 10, "Small": 12, "Medium": 16, "Large": 20, "Smallxx": 10, "Smallx": 12, "Largex": 24, "Largexx": 30 },
    "Format": { "Date": "MM/dd/yyyy", "Time": "hh:mm tt" }
  },
  "Icon": {
    "DefaultValues": { "IconColor": "Primary", "IconBackgroundColor": "Transparent", "IconSize": "24", "IconPadding": "0.0.0.0", "BackgroundShape": "Circle", "ShadowColor": "Transparent", "BorderColor": "Transparent" },
    "LayeredIcon": { "IconColors": "#2367B2,#F39C12", "FillColor": "#FFFFFF", "BorderColor": "Primary", "ShadowColor": "Transparent", "DotColor": "Danger" }
  },
  "CellStack": { "DefaultValues": { "BackgroundColor": "CellBackground", "Padding": "10.5.10.5", "Spacing": "5" } },
  "CardView": {
    "DefaultValues": { "BackgroundColor": "CellBackground", "Padding": "10.10.10.10", "Spacing": "5", "CornerRadius": "5", "PrimaryAreaBackgroundColor": "CellBackground", "SecondaryAreaBackgroundColor": "ScreenBackground", "BorderThickness": "1", "BorderColor": "Divider", "Shadow": "NO", "ShadowColor": "Divider" },
    "ExpandToggle": { "TextColor": "Primary", "ExpandIcon": "md_Keyboard_Arrow_Down", "CollapseIcon": "md_Keyboard_Arrow_Up", "Size": "20", "Color": "Primary", "Shape": "Circle", "BackgroundColor": "Transparent", "Dimensions": "30" },
    "ActionArea": {
      "BackgroundColor": "ScreenBackground", "Padding": "5.5.5.5",
      "Icon": { "TextColor": "BaseText", "Size": "20", "Color": "Primary", "Shape": "Circle", "BackgroundColor": "Transparent", "Dimensions": "30" },
      "Button": { "TextSize": "14", "TextColor": "PrimaryText", "BackgroundColor": "Primary" }
    }
  },
  "TabBar": {
    "DefaultValues": { "BackgroundColor": "BarBackground", "SelectedBackgroundColor": "DarkPrimary", "Padding": "0.0.0.0", "ItemPadding": "5.5.5.5", "IconSize": "24", "IconShape": "Circle", "IconColor": "PrimaryText", "IconBackgroundColor": "Transparent", "SelectedIconColor": "Secondary", "SelectedIconBackgroundColor": "Transparent", "TextSize": "12", "TextColor": "PrimaryText", "SelectedTextColor": "Secondary", "HighlighterColor": "Secondary" }
  },
  "Box": {
    "DefaultValues": { "Color": "Divider", "CornerRadius": 0, "Opacity": 1, "BorderThickness": 0, "BorderColor": "Divider" },
    "HorizontalDivider": { "Color": "Divider", "CornerRadius": 0, "Opacity": 1, "BorderThickness": 1, "BorderColor": "Divider" },
    "VerticalDivider": { "Color": "Divider", "CornerRadius": 0, "Opacity": 1, "BorderThickness": 1, "BorderColor": "Divider" }
  },
  "CheckBox": {
    "CheckBoxValues": { "Size": "24", "ColorChecked": "Primary", "ColorUnchecked": "SecondaryText", "IconChecked": "md_Check_Box", "IconUnchecked": "md_Check_Box_Outline_Blank", "CaptionFontSize": "14" },
    "RadioButtonValues": { "Size": "24", "ColorChecked": "Primary", "ColorUnchecked": "SecondaryText", "IconChecked": "md_Radio_Button_Checked", "IconUnchecked": "md_Radio_Button_Unchecked", "CaptionFontSize": "14" }
  },
  "IconTile": {
    "DefaultValues": { "IconColor": "PrimaryText", "IconSize": "30", "TextColor": "BaseText", "TextSize": "12", "TextBold": false, "TextItalic": false, "TileColor": "Primary", "TileShape": "Circle", "Spacing": "5", "Padding": "5.5.5.5", "ShadowColor": "Transparent" }
  },
  "Button": {
    "DefaultValues": { "TextColor": "PrimaryText", "BackgroundColor": "Primary", "Bold": true, "Italic": false, "BorderWidth": 0, "BorderColor": "Primary", "BorderRadius": 5, "FontSize": "14", "Margin": "0.5.0.5", "Padding": "10.5.10.5", "DisabledBackgroundColor": "DisabledText" },
    "Primary": { "TextColor": "PrimaryText", "BackgroundColor": "Primary", "Bold": true, "Italic": false, "BorderWidth": 0, "BorderColor": "Primary", "BorderRadius": 5, "FontSize": "16", "Margin": "0.5.0.5", "Padding": "10.10.10.10", "DisabledBackgroundColor": "DisabledText" }
  },
  "Text": {
    "DefaultValues": { "FontSize": "14", "TextColor": "BaseText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "Caption": { "FontSize": "12", "TextColor": "Caption", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "PageTitle": { "FontSize": "20", "TextColor": "PrimaryText", "Bold": true, "Italic": false, "Margin": "0.0.0.0" },
    "PageSubTitle": { "FontSize": "16", "TextColor": "PrimaryText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "SectionTitle": { "FontSize": "18", "TextColor": "Primary", "Bold": true, "Italic": false, "Margin": "0.5.0.5" },
    "SectionSubTitle": { "FontSize": "16", "TextColor": "SecondaryText", "Bold": false, "Italic": false, "Margin": "0.0.0.5" },
    "ItemTitle": { "FontSize": "16", "TextColor": "BaseText", "Bold": true, "Italic": false, "Margin": "0.0.0.0" },
    "ItemSubTitle": { "FontSize": "14", "TextColor": "SecondaryText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "Heading": { "FontSize": "22", "TextColor": "BaseText", "Bold": true, "Italic": false, "Margin": "0.5.0.5" },
    "SmallText": { "FontSize": "12", "TextColor": "BaseText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "TinyText": { "FontSize": "10", "TextColor": "MutedText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "LargeText": { "FontSize": "20", "TextColor": "BaseText", "Bold": false, "Italic": false, "Margin": "0.0.0.0" },
    "Required": { "FontSize": "14", "Bold": true, "Italic": false, "TextColor": "Danger" }
  },
  "Input": {
    "DefaultValues": { "FontSize": "16", "Bold": false, "Italic": false, "TextColor": "BaseText", "BackgroundColor": "#FFFFFF", "PlaceholderColor": "MutedText", "OuterPadding": "0.5.0.5", "ActiveColor": "Primary", "ActiveBorderWeight": "2", "InactiveBorderWeight": "1", "BorderType": "Standard", "HorizontalTextAlignment": "Start", "CaptionPosition": "Top", "IsRequiredSymbol": "*", "InnerPadding": "5.5.5.5" },
    "Picker": { "ShowDropDownButton": true, "CaptionPosition": "Top", "HorizontalTextAlignment": "Start", "CaptionColor": "Caption", "CaptionFontSize": "12" },
    "Required": { "FontSize": "12", "Bold": false, "Italic": false, "TextColor": "Danger", "BackgroundColor": "#FFFFFF" }
  },
  "ContentPage": {
    "DefaultValues": { "StatusBarBackgroundColor": "DarkPrimary", "TitleBarBackgroundColor": "BarBackground", "TitleBarPadding": "10.10.10.10", "TitleBarTextColor": "PrimaryText", "PageBarIconColor": "PrimaryText", "PageBarIconSize": "24", "PageBarPosition": "Top", "CaptionWidth": 0, "BackgroundColor": "ScreenBackground", "Padding": "10.10.10.10", "ToastTextColor": "ToastText", "TitleBarTextAlignment": "left" },
    "ContextMenu": { "Padding": "5.5.5.5", "ItemPadding": "10.5.10.5", "IconColor": "Primary", "CaptionTextColor": "BaseText", "DescriptionTextColor": "SecondaryText", "IconSize": "20", "CaptionTextSize": "14", "DescriptionTextSize": "12", "MaxHeight": "auto" }
  },
  "PhotoGalleryPage": {
    "DefaultValues": { "PageBackgroundColor": "#000000", "TitleBarBackgroundColor": "#000000", "TitleBarTextColor": "#FFFFFF", "BackgroundColor": "#000000", "PhotoAspect": "AspectFit", "ThumbnailAreaBackgroundColor": "#000000", "ThumbnailAreaPadding": "5.5.5.5", "ThumbnailHeight": "60", "ThumbnailWidth": "60", "ThumbnailAspect": "AspectFill", "ThumbnailSelectedBorderThickness": "2", "ThumbnailSelectedColor": "Secondary", "ThumbnailImageShape": "Square", "ImageInfoBackgroundColor": "50%Black", "ActionIconColor": "#FFFFFF", "ActionIconSize": "24" }
  },
  "Roll": {
    "DefaultValues": { "ActionAreaHeight": "60", "ActionAreaWidth": "60", "ActionAreaBackgroundColor": "Primary", "ActionAreaDisabledBackgroundColor": "DisabledText", "ActionAreaIconColor": "PrimaryText", "ActionAreaIconSize": "24", "ActionAreaIconBackgroundColor": "Transparent", "ActionAreaIconShape": "Circle", "AutoHideActionArea": true, "RollAreaBackgroundColor": "ScreenBackground", "ItemBackgroundColor": "CellBackground", "ItemWidth": "60", "ItemHeight": "60", "ItemSpacing": "5", "ItemIcon": "md_Image", "ItemIconBackgroundColor": "Transparent", "ItemIconColor": "Primary", "ItemIconShape": "Square", "ItemIconSize": "24", "PlaceHolderBackgroundColor": "Divider", "PlaceHolderColor": "MutedText" },
    "Photo": { "CameraIcon": "md_Photo_Camera", "GalleryIcon": "md_Photo_Library", "Aspect": "AspectFill" }
  },
  "Badge": {
    "DefaultValues": { "BackgroundColor": "Danger", "TextColor": "#FFFFFF", "FontSize": "10", "Opacity": "1", "BorderThickness": "0", "BorderColor": "#FFFFFF" }
  },
  "MasterDetailPage": {
    "DefaultValues": { "MasterBackgroundColor": "ScreenBackground", "DetailBackgroundColor": "ScreenBackground" },
    "BottomBar": { "BackgroundColor": "BarBackground", "Padding": "5.5.5.5", "Spacing": "5", "IconColor": "PrimaryText", "IconShape": "Circle", "IconSize": "24", "IconBackgroundColor": "Transparent" },
    "MenuSet": {
      "BackgroundColor": "ScreenBackground", "HeaderTextColor": "PrimaryText", "HeaderPadding": "10.20.10.10", "ItemPadding": "10.10.10.10", "ItemTextColor": "BaseText", "ItemTextSize": "16", "ItemTextBold": false, "ItemTextItalic": false, "ItemIconColor": "Primary", "ItemIconSize": "24", "ItemIconShape": "Circle", "ItemIconBackgroundColor": "Transparent",
      "SubMenuItemPadding": "30.5.10.5", "SubMenuItemTextColor": "BaseText", "SubMenuItemTextSize": "14", "SubMenuItemTextBold": false, "SubMenuItemTextItalic": false, "SubMenuItemIconColor": "Primary", "SubMenuItemIconSize": "20", "SubMenuItemIconShape": "Circle", "SubMenuItemIconBackgroundColor": "Transparent",
      "SelectedItem": "Divider", "StatusIconColor": "Secondary", "StatusIconSize": "12", "ToggleIconColor": "SecondaryText", "ToggleIconSize": "20",
      "MenusetGroupBar": { "BackgroundColor": "BarBackground", "SelectedBackgroundColor": "DarkPrimary", "Padding": "5.5.5.5", "IconSize": "24", "IconShape": "Circle", "IconColor": "PrimaryText", "IconBackgroundColor": "Transparent", "SelectedIconColor": "Secondary", "SelectedIconBackgroundColor": "Transparent", "HighlighterColor": "Secondary" }
    }
  },
  "LookupList": {
    "BackgroundColor": "ScreenBackground", "ListItemPadding": "10.10.10.10", "DecorationSize": "30",
    "Control": { "PlaceholderColor": "MutedText", "TextColor": "BaseText", "DisabledTextColor": "DisabledText", "FontSize": "16", "PlaceholderFontSize": "14", "BackgroundColor": "#FFFFFF", "Padding": "0.5.0.5", "SearchIconBackgroundColor": "Transparent", "SearchIconColor": "Primary", "SearchIconSize": "20", "SearchIconShape": "Circle", "ClearIconBackgroundColor": "Transparent", "ClearIconColor": "SecondaryText", "ClearIconSize": "20", "ClearIconShape": "Circle", "CaptionPosition": "TOP" },
    "Title": { "BackgroundColor": "BarBackground", "TextColor": "PrimaryText", "ShowDoneIcon": "YES" },
    "SearchBar": { "BackgroundColor": "ScreenBackground", "TextColor": "BaseText", "PlaceholderColor": "MutedText" },
    "SortBar": { "BackgroundColor": "ScreenBackground", "BarIconColor": "SecondaryText", "BarIconBackgroundColor": "Transparent", "ActiveColor": "Primary", "InactiveColor": "MutedText", "Placement": "BOTTOM" },
    "DoneButton": { "IconColor": "PrimaryText", "IconSize": "24", "IconShape": "Circle", "IconBackgroundColor": "Transparent" },
    "InitialBadge": { "FontSize": "14", "FontColor": "#FFFFFF", "BackgroundColor": "Primary" },
    "CheckBox": { "Color": "Primary", "BackgroundColor": "Transparent" }
  },
  "Toolbar": {
    "DefaultValues": { "Spacing": "5", "Padding": "5.5.5.5", "BackgroundColor": "BarBackground", "IconColor": "PrimaryText", "IconSize": "24", "IconBackgroundColor": "Transparent", "IconShape": "Circle" }
  },
  "SearchBar": {
    "DefaultValues": { "PlaceHolderColor": "MutedText", "TextColor": "BaseText" }
  }
}
