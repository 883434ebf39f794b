/*
 * Loads a JSON theme sheet embedded in the app assembly, resolves symbolic values in it, and turns
 * part of it into implicit Xamarin.Forms styles for the running application. SetTheme picks a
 * resource by page file name, device idiom and platform, splices in a named variation block
 * through ReplaceVariationTheme, deserializes the text into talrarelMobileStyleSheet, and keeps
 * two clones: one taken before and one after ReplaceNamedDefaults swaps names such as "Primary" or
 * "Medium" for palette values. When a positive id is passed, GetClientTheme copies synced
 * per-client colors onto the unresolved clone and resolves it again, falling back to the resolved
 * clone. SetTheme then builds one Style per control type from the chosen sheet and swaps them into
 * Application.Current.Resources. The static fields are shared by every caller, and IsInitialized
 * decides whether the next call reloads the embedded file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using ZXing;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Views;
using ZXing.Mobile;

using Newtonsoft.Json;
using System.Reflection;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using Xamarin.Essentials;
using TALRAREL.Mobile.Controls;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// All state here is static, so every caller shares one current sheet, the two snapshots, the
    /// last variation name and one initialization flag.
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// True once a base theme, meaning one loaded without a page file, has been read and
        /// resolved; while it is true SetTheme skips the embedded-file load. It is cleared when a
        /// page theme file is passed, when the variation differs from the last call, when no
        /// resource is found, or when loading throws.
        /// </summary>
        public static bool IsInitialized = false;
        /// <summary>
        /// Sheet that SetTheme turns into styles and that other code can read. It starts as a sheet
        /// built only from property initializers, so before the first successful load every nested
        /// group exists but its strings are null and its font sizes hold just the initializer
        /// values.
        /// </summary>
        public static talrarelMobileStyleSheet talrarelStyle { get; set; } = new talrarelMobileStyleSheet();
        /// <summary>
        /// Clone taken right after deserialization and before named values are resolved, so it
        /// still holds names like "Primary". GetClientTheme starts from this copy because a
        /// resolved sheet has already lost those names and could not pick up client colors.
        /// </summary>
        private static talrarelMobileStyleSheet talrarelStyle_MSS { get; set; }
        /// <summary>
        /// Clone of the fully resolved base sheet; GetClientTheme returns it when the client has no
        /// color rows or when anything on the client path throws.
        /// </summary>
        private static talrarelMobileStyleSheet talrarelStyle_Default { get; set; }
        /// <summary>
        /// Variation name passed on the previous call; comparing against it lets a change of
        /// variation force a reload. It stores the caller's raw argument, empty or not, before
        /// SetTheme substitutes the configured default variation.
        /// </summary>
        private static string _variationThemeFileName = "";

        /// <summary>
        /// Walks one style object by reflection and replaces every string property whose whole
        /// value is a palette or font-size name with the matching value from
        /// talrarelStyle.Variables, then recurses into child properties whose values implement
        /// IMSSStyle. It writes into the object it is given and reads the palette from the sheet it
        /// is passed, which callers make the same sheet. A resolved value is no longer a name, so a
        /// second pass over the same object changes nothing.
        /// </summary>
        private static void ReplaceNamedDefaults(Theme.IMSSStyle talrarelMssStyle, talrarelMobileStyleSheet talrarelStyle)
        {
            // GetRuntimeProperties yields every property of the runtime type, including
            // TargetElementType, which is neither a string nor an IMSSStyle and is therefore
            // passed over.
            foreach (PropertyInfo property in talrarelMssStyle.GetType().GetRuntimeProperties())
            {
                // Compares the type name, so only String properties are candidates for
                // replacement; bool, int, float and double settings keep their values untouched.
                if (property.PropertyType.Name == "String")
                {
                    string s = (string)property.GetValue(talrarelMssStyle);
                    // Null means the theme left the setting out; it stays null so SetTheme later
                    // adds no setter for it.
                    if (s != null)
                    {
                        // Dispatching on length narrows each value to a few candidate names before
                        // comparing. Matching is exact and case-sensitive, so "primary" or "
                        // Primary" stay as written, and so does a hex color such as "#ffffff",
                        // which reaches the seven-character case but equals none of its names.
                        switch (s.Length)
                        {
                            case 7:
                                switch (s)
                                {
                                    // Example: with Variables.Colors.Primary set to "#3366cc", a
                                    // BackgroundColor of "Primary" becomes "#3366cc". If the
                                    // palette entry is null, the property becomes null and its
                                    // setter is skipped later.
                                    case "Primary":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Primary);
                                        break;
                                    case "Caption":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Caption);
                                        break;
                                    case "Divider":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Divider);
                                        break;
                                    case "Success":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Success);
                                        break;
                                    case "Warning":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Warning);
                                        break;
                                    // The five platform-size names fall back when the configured
                                    // size is zero or less: FontSizes.Default 0 on a button group
                                    // yields Device.GetNamedSize(NamedSize.Default,
                                    // typeof(Button)) as text, while a configured 16 yields "16".
                                    // The owning group's TargetElementType decides which control
                                    // the platform size is measured for.
                                    case "Default":
                                        property.SetValue(talrarelMssStyle, (talrarelStyle.Variables.FontSizes.Default <= 0 ? Device.GetNamedSize(NamedSize.Default, talrarelMssStyle.TargetElementType) : talrarelStyle.Variables.FontSizes.Default).ToString());
                                        break;
                                    // The x-suffixed sizes have no platform fallback; whatever int
                                    // the sheet holds, the initializer value or one from JSON
                                    // including zero, is written as text.
                                    case "Smallxx":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.FontSizes.Smallxx.ToString());
                                        break;
                                    case "Largexx":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.FontSizes.Largexx.ToString());
                                        break;
                                }
                                break;
                            // Names are not tied to property kinds, so a color property holding
                            // "Large" receives a font-size number; it is up to the theme author to
                            // pair names with properties that can use them.
                            case 5:
                                switch (s) {
                                    case "Large":
                                        property.SetValue(talrarelMssStyle, (talrarelStyle.Variables.FontSizes.Large <= 0 ? Device.GetNamedSize(NamedSize.Large, talrarelMssStyle.TargetElementType) : talrarelStyle.Variables.FontSizes.Large).ToString());
                                        break;
                                    case "Micro":
                                        property.SetValue(talrarelMssStyle, (talrarelStyle.Variables.FontSizes.Micro <= 0 ? Device.GetNamedSize(NamedSize.Micro, talrarelMssStyle.TargetElementType) : talrarelStyle.Variables.FontSizes.Micro).ToString());
                                        break;
                                    case "Small":
                                        property.SetValue(talrarelMssStyle, (talrarelStyle.Variables.FontSizes.Small <= 0 ? Device.GetNamedSize(NamedSize.Small, talrarelMssStyle.TargetElementType) : talrarelStyle.Variables.FontSizes.Small).ToString());
                                        break;
                                }
                                break;
                            case 6:
                                switch (s) {
                                    case "Medium":
                                        property.SetValue(talrarelMssStyle, (talrarelStyle.Variables.FontSizes.Medium <= 0 ? Device.GetNamedSize(NamedSize.Medium, talrarelMssStyle.TargetElementType) : talrarelStyle.Variables.FontSizes.Medium).ToString());
                                        break;
                                    case "Largex":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.FontSizes.Largex.ToString());
                                        break;
                                    case "Danger":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Danger);
                                        break;
                                    case "Smallx":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.FontSizes.Smallx.ToString());
                                        break;
                                }
                                break;
                            // Lengths with a single possible name test it with one comparison
                            // instead of an inner switch.
                            case 4:
                                if (s == "Info") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Info);
                                break;
                            case 8:
                                if (s=="BaseText") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.BaseText);
                                break;
                            case 9:
                                switch (s)
                                {
                                    case "MutedText":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.MutedText);
                                        break;
                                    case "Secondary":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.Secondary);
                                        break;
                                    case "ToastText":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.ToastText);
                                        break;
                                }
                                break;
                            case 10:
                                // FontFamily resolves to Variables.FontFamily, which may be null
                                // and then clears the property.
                                if (s == "FontFamily") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.FontFamily);
                                break;
                            case 11:
                                switch (s)
                                {
                                    case "DarkPrimary":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.DarkPrimary);
                                        break;
                                    case "PrimaryText":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.PrimaryText);
                                        break;
                                }
                                break;
                            case 12:
                                if (s == "DisabledText") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.DisabledText);
                                break;
                            case 13:
                                switch (s)
                                {
                                    case "BarBackground":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.BarBackground);
                                        break;
                                    case "SecondaryText":
                                        property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.SecondaryText);
                                        break;
                                }
                                break;
                            case 14:
                                if (s == "CellBackground") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.CellBackground);
                                break;
                            // Sixteen is the longest name; a longer value falls through every case
                            // and is left as written.
                            case 16:
                                if (s == "ScreenBackground") property.SetValue(talrarelMssStyle, talrarelStyle.Variables.Colors.ScreenBackground);
                                break;
                        }
                    }
                }
                else if
                    (typeof(Theme.IMSSStyle).GetTypeInfo().IsAssignableFrom(property.GetValue(talrarelMssStyle).GetType().GetTypeInfo()))
                {
                    // Recursion reaches nested groups at any depth, such as the menu set's group
                    // bar three levels below the sheet, and uses each child's own
                    // TargetElementType when resolving size names.
                    ReplaceNamedDefaults(property.GetValue(talrarelMssStyle) as Theme.IMSSStyle, talrarelStyle);
                }
            }
        }
        /// <summary>
        /// Builds a client-specific sheet for the id PropertyhMy: it starts from the unresolved
        /// base clone, overwrites palette colors with the synced ThemeInfo rows, then resolves
        /// names so every value written as "Primary" or similar picks up the client color. It
        /// returns talrarelStyle_Default when the id has no rows or when anything on this path
        /// throws, so the caller receives the resolved base sheet in those cases.
        /// </summary>
        private static async Task<talrarelMobileStyleSheet> GetClientTheme(long PropertyhMy = 0)
        {
            try
            {
                // Cloning keeps talrarelStyle_MSS unresolved for later calls; editing it in place
                // would leave one client's resolved colors behind for the next.
                talrarelMobileStyleSheet talrarelStyle_Temp = talrarelStyle_MSS.Clone();
                talrarelThemeInfoDAL dalThemeInfo = new talrarelThemeInfoDAL();

                // The read runs only after the sync for the same id has completed.
                await dalThemeInfo.SyncThemeInfo(PropertyhMy);
                List<ThemeInfo> theme = dalThemeInfo.GetThemeInfo(PropertyhMy);

                // A null or empty list skips every override and falls through to the resolved base
                // sheet.
                if (theme != null && theme.Count > 0)
                {
                    // Rows are applied in list order, so when two rows share a ColorName the later
                    // one wins; names outside the eighteen palette entries match no branch and are
                    // ignored.
                    foreach (ThemeInfo variableTheme in theme)
                    {
                        // ColorName must equal the palette property name exactly, including case;
                        // ColorValue is copied as given, even when null or empty.
                        if (variableTheme.ColorName == "DarkPrimary")
                        {
                            talrarelStyle_Temp.Variables.Colors.DarkPrimary = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Primary")
                        {
                            talrarelStyle_Temp.Variables.Colors.Primary = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Secondary")
                        {
                            talrarelStyle_Temp.Variables.Colors.Secondary = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "PrimaryText")
                        {
                            talrarelStyle_Temp.Variables.Colors.PrimaryText = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "SecondaryText")
                        {
                            talrarelStyle_Temp.Variables.Colors.SecondaryText = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "BaseText")
                        {
                            talrarelStyle_Temp.Variables.Colors.BaseText = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Caption")
                        {
                            talrarelStyle_Temp.Variables.Colors.Caption = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "ScreenBackground")
                        {
                            talrarelStyle_Temp.Variables.Colors.ScreenBackground = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "BarBackground")
                        {
                            talrarelStyle_Temp.Variables.Colors.BarBackground = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "CellBackground")
                        {
                            talrarelStyle_Temp.Variables.Colors.CellBackground = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Divider")
                        {
                            talrarelStyle_Temp.Variables.Colors.Divider = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "DisabledText")
                        {
                            talrarelStyle_Temp.Variables.Colors.DisabledText = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "MutedText")
                        {
                            talrarelStyle_Temp.Variables.Colors.MutedText = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Success")
                        {
                            talrarelStyle_Temp.Variables.Colors.Success = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Info")
                        {
                            talrarelStyle_Temp.Variables.Colors.Info = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Warning")
                        {
                            talrarelStyle_Temp.Variables.Colors.Warning = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "Danger")
                        {
                            talrarelStyle_Temp.Variables.Colors.Danger = variableTheme.ColorValue;
                        }
                        if (variableTheme.ColorName == "ToastText")
                        {
                            talrarelStyle_Temp.Variables.Colors.ToastText = variableTheme.ColorValue;
                        }
                    }

                    // Resolution runs after every color is set, so a style value "Primary" takes
                    // the client color; resolving earlier would lock in the base colors. Only
                    // top-level groups implementing IMSSStyle are walked, which leaves Variables
                    // as the lookup source.
                    foreach (PropertyInfo property in talrarelStyle_Temp.GetType().GetRuntimeProperties())
                    {
                        if (typeof(Theme.IMSSStyle).GetTypeInfo().IsAssignableFrom(property.GetValue(talrarelStyle_Temp).GetType().GetTypeInfo()))
                        {
                            ReplaceNamedDefaults(property.GetValue(talrarelStyle_Temp) as Theme.IMSSStyle, talrarelStyle_Temp);
                        }
                    }
                    
                    // The client sheet is returned only when at least one row existed.
                    return talrarelStyle_Temp;
                }
            }
            catch { }
            // Also reached when the empty catch above swallows a failed clone, sync or read.
            return talrarelStyle_Default;
        }
        /// <summary>
        /// Loads the base theme when needed, optionally swaps in a client theme, and rebuilds the
        /// app's implicit styles. PropertyhMy above zero selects a client palette;
        /// pageThemeFileName names an embedded resource used in place of the platform theme;
        /// variationThemeName picks a block from the variations resource. As an async void method
        /// it cannot be awaited, and when a client id is given the styles are applied only after
        /// the client sync finishes.
        /// </summary>
        public static async void SetTheme(long PropertyhMy = 0, string pageThemeFileName = "", string variationThemeName = "")
        {
            // A page theme always forces a reload, and so does a variation different from the
            // previous call's; otherwise an already loaded base theme is reused as is.
            if (!string.IsNullOrWhiteSpace(pageThemeFileName) || _variationThemeFileName != variationThemeName)
            {
                IsInitialized = false;
            }
            _variationThemeFileName = variationThemeName;

            // Example: SetTheme(0, "Orders.mss") loads that page file and leaves IsInitialized
            // false, so a following SetTheme() reloads the platform theme rather than keeping the
            // page's look.
            if (!IsInitialized)
            {
                try
                {
                    System.IO.Stream stream = null;
                    string sFileName = "";
                    string sFile = "";
                    // Resources come from the assembly that defines the running Application
                    // subclass; manifest names are that assembly's name followed by a dot-prefixed
                    // file name, so an iOS phone first asks for "<assembly
                    // name>.talrarelTheme_iOS.Phone.mss".
                    var assembly = Xamarin.Forms.Application.Current.GetType().GetTypeInfo().Assembly;

                    // Lookup order without a page file: platform phone file (phones only),
                    // platform file, generic phone file (phones only), generic file. With a page
                    // file, that file is tried first and then the two generic fallbacks.
                    if (string.IsNullOrWhiteSpace(pageThemeFileName))
                    {
                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".talrarelTheme_iOS.Phone.mss");
                            }
                            else if (Device.RuntimePlatform == "Android")
                            {
                                stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".talrarelTheme_Droid.Phone.mss");
                            }
                        }
                        // Reached on tablets and desktops, or when the phone file is missing. On
                        // platforms other than iOS and Android sFileName stays empty, so the next
                        // lookup asks for the bare assembly name.
                        if (stream == null)
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                sFileName = ".talrarelTheme_iOS.mss";
                            }
                            else if (Device.RuntimePlatform == "Android")
                            {
                                sFileName = ".talrarelTheme_Droid.mss";
                            }
                        }
                    }
                    else
                    {
                        // The name is trimmed and dot-prefixed, so "Orders.mss" and " Orders.mss "
                        // both look up "<assembly name>.Orders.mss"; manifest resource names are
                        // matched case-sensitively.
                        sFileName = "." + pageThemeFileName.Trim();
                    }
                    if (stream == null)
                    {
                        stream = assembly.GetManifestResourceStream(assembly.GetName().Name + sFileName);
                    }
                    // A missing page or platform file falls back to the generic theme instead of
                    // stopping.
                    if (stream == null)
                    {
                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".talrarelTheme.Phone.mss");
                        }
                        if (stream == null)
                        {
                            stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".talrarelTheme.mss");
                        }
                    }

                    // With no resource at all the method returns before building any style, so
                    // Application.Current.Resources keeps whatever it held before the call.
                    if (stream == null)
                    {
                        IsInitialized = false;
                        return;
                    }

                    // Disposing the reader also disposes the resource stream it wraps.
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        sFile = reader.ReadToEnd();
                    }

                    // Only the local argument is replaced; _variationThemeFileName already holds
                    // the caller's value, so an empty argument compares equal to an earlier empty
                    // one even though the default variation is what gets loaded.
                    if (string.IsNullOrWhiteSpace(variationThemeName))
                    {
                        variationThemeName = talrarelConfigurations.DefaultThemeVariation;
                    }

                    // Splicing works on the raw text before parsing, so the variation block
                    // becomes part of the JSON that is deserialized.
                    sFile = ReplaceVariationTheme(sFile, variationThemeName);

                    // The parsed sheet replaces the current one; if parsing throws, the catch
                    // below runs and talrarelStyle keeps its previous object.
                    talrarelStyle = NewtonsoftUtil<talrarelMobileStyleSheet>.DeserializeObject(sFile);

                    // Snapshot taken before resolution so client themes can re-resolve the names
                    // later.
                    talrarelStyle_MSS = talrarelStyle.Clone();

                    // Only top-level groups implementing IMSSStyle are walked; Variables is not
                    // one of them, so it stays intact as the palette source for every lookup.
                    foreach (PropertyInfo property in talrarelStyle.GetType().GetRuntimeProperties())
                    {
                        if (typeof(Theme.IMSSStyle).GetTypeInfo().IsAssignableFrom(property.GetValue(talrarelStyle).GetType().GetTypeInfo()))
                        {
                            ReplaceNamedDefaults(property.GetValue(talrarelStyle) as Theme.IMSSStyle, talrarelStyle);
                        }
                    }

                    // Snapshot of the resolved base sheet, used by GetClientTheme as its fallback.
                    talrarelStyle_Default = talrarelStyle.Clone();
                    // Marks the load reusable only for the base theme; a page theme is never
                    // cached, so the base theme comes back on the next plain call.
                    IsInitialized = string.IsNullOrWhiteSpace(pageThemeFileName);
                }
                catch
                {
                    // Any failure marks the theme unloaded, but execution continues below and
                    // builds styles from whatever talrarelStyle holds at that point.
                    IsInitialized = false;
                }
            }
            // With zero, talrarelStyle is not replaced, so it keeps whatever the last load or an
            // earlier client call left in it.
            if (PropertyhMy > 0)
            {
                talrarelStyle = await GetClientTheme(PropertyhMy);
            }

            // ContentPage Style
            Style pageClassStyleSheet = new Style(typeof(ContentPage)) { ApplyToDerivedTypes = true };
            // Padding holds one value for every idiom or two values as "phone,other": "10,20"
            // gives phones 10 and tablets or desktops 20, and parts after the second are ignored.
            // A whole value equal to a size name was resolved before this split, so each part of a
            // two-part value is used as written.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.Padding))
            {
                string[] sPadding = talrarelStyle.ContentPage.DefaultValues.Padding.Split(',');
                if (sPadding.Length == 1)
                {
                    pageClassStyleSheet.Setters.Add(new Setter { Property = ContentPage.PaddingProperty, Value = sPadding[0].Trim().GetThickness() });
                }
                else
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        pageClassStyleSheet.Setters.Add(new Setter { Property = ContentPage.PaddingProperty, Value = sPadding[0].Trim().GetThickness() });
                    }
                    else
                    {
                        pageClassStyleSheet.Setters.Add(new Setter { Property = ContentPage.PaddingProperty, Value = sPadding[1].Trim().GetThickness() });
                    }
                }
            }

            // Title-bar colors are set on NavigationPage's bar properties here and repeated on
            // talrarelBaseContentPage's own bindable properties below.
            Style navbarClassStyleSheet = new Style(typeof(NavigationPage)) { ApplyToDerivedTypes = true };
            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor))
            {
                navbarClassStyleSheet.Setters.Add(new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor))
            {
                navbarClassStyleSheet.Setters.Add(new Setter { Property = NavigationPage.BarTextColorProperty, Value = talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor.GetColor() });
            }

            // Title-bar colors and page background go through this type's style; the ContentPage
            // style above carries only padding.
            Style contentPageAttributesStyleSheet = new Style(typeof(talrarelBaseContentPage)) { ApplyToDerivedTypes = true };

            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor))
            {
                contentPageAttributesStyleSheet.Setters.Add(new Setter { Property = talrarelBaseContentPage.TitleBarBackgroundColorProperty, Value = talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor))
            {
                contentPageAttributesStyleSheet.Setters.Add(new Setter { Property = talrarelBaseContentPage.TitleBarTextColorProperty, Value = talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor.GetColor() });
            }

            // A null or blank background adds no setter and leaves the page's own default.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.ContentPage.DefaultValues.BackgroundColor))
            {
                contentPageAttributesStyleSheet.Setters.Add(new Setter { Property = ContentPage.BackgroundColorProperty, Value = talrarelStyle.ContentPage.DefaultValues.BackgroundColor.GetColor() });
            }

            // Search bar
            Style searchbarClassStyleSheet = new Style(typeof(SearchBar)) { ApplyToDerivedTypes = true };
            // Throughout the style building, a null or whitespace string or a non-positive number
            // adds no setter, so the control keeps its own default; the theme cannot use these
            // settings to force a value back to empty or zero.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.SearchBar.DefaultValues.TextColor))
            {
                searchbarClassStyleSheet.Setters.Add(new Setter { Property = SearchBar.TextColorProperty, Value = talrarelStyle.SearchBar.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.SearchBar.DefaultValues.PlaceHolderColor))
            {
                searchbarClassStyleSheet.Setters.Add(new Setter { Property = SearchBar.PlaceholderColorProperty, Value = talrarelStyle.SearchBar.DefaultValues.PlaceHolderColor.GetColor() });
            }

            // Button Styling
            Style buttonclassStyleSheet = new Style(typeof(Button)) { ApplyToDerivedTypes = true };
            // Bold and Italic combine as flags: both true gives Bold | Italic, both false gives
            // None. This setter is added unconditionally, so every Button-derived control receives
            // FontAttributes even when the theme leaves both out.
            buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = ((talrarelStyle.Button.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None)) | ((talrarelStyle.Button.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None)) });
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.TextColor))
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = talrarelStyle.Button.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.BackgroundColor))
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.BackgroundColorProperty, Value = talrarelStyle.Button.DefaultValues.BackgroundColor.GetColor() });
            }

            // BorderWidth and BorderRadius are ints and only values above zero are applied;
            // BorderRadius feeds Button.CornerRadius.
            if (talrarelStyle.Button.DefaultValues.BorderWidth > 0)
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = talrarelStyle.Button.DefaultValues.BorderWidth });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.BorderColor))
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = talrarelStyle.Button.DefaultValues.BorderColor.GetColor() });
            }
            if (talrarelStyle.Button.DefaultValues.BorderRadius > 0)
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = talrarelStyle.Button.DefaultValues.BorderRadius });
            }
            // FontSize must read as an invariant-culture number such as "14.5", or be a size name
            // that resolved to one: "Medium" with FontSizes.Medium 18 became "18" and parses to
            // 18.0. Double.Parse throws on any other text.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.FontSize))
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = Double.Parse(talrarelStyle.Button.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.Margin))
            {
                buttonclassStyleSheet.Setters.Add(new Setter { Property = Button.MarginProperty, Value = talrarelStyle.Button.DefaultValues.Margin.GetThickness() });
            }

            // ApplyToDerivedTypes false limits this padding to talrarelButton itself and leaves
            // its subclasses out.
            Style talrarelButtonClassStyleSheet = new Style(typeof(TALRAREL.Mobile.Controls.talrarelButton)) { ApplyToDerivedTypes = false };
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Button.DefaultValues.Padding))
            {
                talrarelButtonClassStyleSheet.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = talrarelStyle.Button.DefaultValues.Padding.GetThickness() });
            }

            // Entry Styling
            Style entryclassStyleSheet = new Style(typeof(Entry)) { ApplyToDerivedTypes = true };
            // Entry, Editor, DatePicker, TimePicker and the picker styles all read the shared
            // Input defaults, so one theme group sets the text look of every input control.
            entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.FontAttributesProperty, Value = ((talrarelStyle.Input.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None)) | ((talrarelStyle.Input.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None)) });
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = talrarelStyle.Input.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = Double.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BackgroundColor))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.BackgroundColorProperty, Value = talrarelStyle.Input.DefaultValues.BackgroundColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.PlaceholderColor))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = talrarelStyle.Input.DefaultValues.PlaceholderColor.GetColor() });
            }
            // An input-specific font family wins; otherwise the sheet-wide Variables.FontFamily is
            // used, and with neither no setter is added.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontFamily))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.FontFamilyProperty, Value = talrarelStyle.Input.DefaultValues.FontFamily.GetFontFamily() });
            }
            else if (!string.IsNullOrWhiteSpace(talrarelStyle.Variables.FontFamily))
            {
                entryclassStyleSheet.Setters.Add(new Setter { Property = Entry.FontFamilyProperty, Value = talrarelStyle.Variables.FontFamily.GetFontFamily() });
            }

            // Editor Styling
            Style editorclassStyleSheet = new Style(typeof(Editor)) { ApplyToDerivedTypes = true };
            // Mirrors the Entry style except that no placeholder color is set for Editor.
            editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.FontAttributesProperty, Value = ((talrarelStyle.Input.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None)) | ((talrarelStyle.Input.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None)) });
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
            {
                editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.TextColorProperty, Value = talrarelStyle.Input.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
            {
                editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.FontSizeProperty, Value = Double.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BackgroundColor))
            {
                editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.BackgroundColorProperty, Value = talrarelStyle.Input.DefaultValues.BackgroundColor.GetColor() });
            }

            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontFamily))
            {
                editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.FontFamilyProperty, Value = talrarelStyle.Input.DefaultValues.FontFamily.GetFontFamily() });
            }
            else if (!string.IsNullOrWhiteSpace(talrarelStyle.Variables.FontFamily))
            {
                editorclassStyleSheet.Setters.Add(new Setter { Property = Editor.FontFamilyProperty, Value = talrarelStyle.Variables.FontFamily.GetFontFamily() });
            }

            //Label Styling
            Style labelclassStyleSheet = new Style(typeof(Label)) { ApplyToDerivedTypes = true };
            // Labels get attributes, color and size from Text.DefaultValues; no font family setter
            // is added for Label.
            labelclassStyleSheet.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = ((talrarelStyle.Text.DefaultValues.Bold ? FontAttributes.Bold : FontAttributes.None)) | ((talrarelStyle.Text.DefaultValues.Italic ? FontAttributes.Italic : FontAttributes.None)) });
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Text.DefaultValues.TextColor))
            {
                labelclassStyleSheet.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = talrarelStyle.Text.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Text.DefaultValues.FontSize))
            {
                labelclassStyleSheet.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Double.Parse(talrarelStyle.Text.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }

            // Icon Styling
            Style iconclassStyleSheet = new Style(typeof(TALRAREL.Mobile.Controls.talrarelIcon)) { ApplyToDerivedTypes = false };
            // Icon color and size apply to talrarelIcon alone because derived types are excluded.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Icon.DefaultValues.IconColor))
            {
                iconclassStyleSheet.Setters.Add(new Setter { Property = TALRAREL.Mobile.Controls.talrarelIcon.IconColorProperty, Value = talrarelStyle.Icon.DefaultValues.IconColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Icon.DefaultValues.IconSize))
            {
                iconclassStyleSheet.Setters.Add(new Setter { Property = talrarelIcon.IconSizeProperty, Value = Double.Parse(talrarelStyle.Icon.DefaultValues.IconSize, System.Globalization.CultureInfo.InvariantCulture) });
            }

            // Picker Styling
            Style talrarelPickerClassStyleSheet = new Style(typeof(talrarelPicker)) { ApplyToDerivedTypes = true };
            // Font size goes through talrarelPicker's own bindable property and background through
            // Picker's, both taken from the Input group.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
            {
                talrarelPickerClassStyleSheet.Setters.Add(new Setter { Property = talrarelPicker.FontSizeProperty, Value = Double.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BackgroundColor))
            {
                talrarelPickerClassStyleSheet.Setters.Add(new Setter { Property = Picker.BackgroundColorProperty, Value = talrarelStyle.Input.DefaultValues.BackgroundColor.GetColor() });
            }

            // DatePicker Styling
            Style datepickerclassStyleSheet = new Style(typeof(DatePicker)) { ApplyToDerivedTypes = true };
            // Date and time formats come from Variables.Format and are passed to the pickers'
            // Format property as written.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BackgroundColor))
            {
                datepickerclassStyleSheet.Setters.Add(new Setter { Property = DatePicker.BackgroundColorProperty, Value = talrarelStyle.Input.DefaultValues.BackgroundColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
            {
                datepickerclassStyleSheet.Setters.Add(new Setter { Property = DatePicker.TextColorProperty, Value = talrarelStyle.Input.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Variables.Format.Date))
            {
                datepickerclassStyleSheet.Setters.Add(new Setter { Property = DatePicker.FormatProperty, Value = talrarelStyle.Variables.Format.Date });
            }
            // Font size for talrarelDatePicker sits in its own style because the property belongs
            // to that type; derived types are excluded.
            Style talrarelDatePickerClassStyleSheet = new Style(typeof(talrarelDatePicker)) { ApplyToDerivedTypes = false };
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
            {
                talrarelDatePickerClassStyleSheet.Setters.Add(new Setter { Property = talrarelDatePicker.FontSizeProperty, Value = Double.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }

            // Time Picker Styling
            Style timepickerclassStyleSheet = new Style(typeof(TimePicker)) { ApplyToDerivedTypes = true };
            // Same pattern as the date picker: color, background and Variables.Format.Time on
            // TimePicker, font size on talrarelTimePicker.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
            {
                timepickerclassStyleSheet.Setters.Add(new Setter { Property = TimePicker.TextColorProperty, Value = talrarelStyle.Input.DefaultValues.TextColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BackgroundColor))
            {
                timepickerclassStyleSheet.Setters.Add(new Setter { Property = TimePicker.BackgroundColorProperty, Value = talrarelStyle.Input.DefaultValues.BackgroundColor.GetColor() });
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Variables.Format.Time))
            {
                timepickerclassStyleSheet.Setters.Add(new Setter { Property = TimePicker.FormatProperty, Value = talrarelStyle.Variables.Format.Time });
            }

            Style talrarelTimePickerClassStyleSheet = new Style(typeof(talrarelTimePicker)) { ApplyToDerivedTypes = false };
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
            {
                talrarelTimePickerClassStyleSheet.Setters.Add(new Setter { Property = talrarelTimePicker.FontSizeProperty, Value = Double.Parse(talrarelStyle.Input.DefaultValues.FontSize, System.Globalization.CultureInfo.InvariantCulture) });
            }

            // BoxView settings apply to talrarelBoxView alone, not to plain BoxView or to
            // subclasses.
            Style boxviewclassStyleSheet = new Style(typeof(talrarelBoxView)) { ApplyToDerivedTypes = false };
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Box.DefaultValues.Color))
            {
                boxviewclassStyleSheet.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = talrarelStyle.Box.DefaultValues.Color.GetColor() });
            }
            if (talrarelStyle.Box.DefaultValues.CornerRadius > 0)
            {
                boxviewclassStyleSheet.Setters.Add(new Setter { Property = BoxView.CornerRadiusProperty, Value = talrarelStyle.Box.DefaultValues.CornerRadius });
            }
            // Opacity is applied only above zero, so an Opacity of 0 leaves the control's default
            // rather than making boxes fully transparent.
            if (talrarelStyle.Box.DefaultValues.Opacity > 0)
            {
                boxviewclassStyleSheet.Setters.Add(new Setter { Property = BoxView.OpacityProperty, Value = talrarelStyle.Box.DefaultValues.Opacity });
            }
            if (talrarelStyle.Box.DefaultValues.BorderThickness > 0)
            {
                boxviewclassStyleSheet.Setters.Add(new Setter { Property = talrarelBoxView.BorderThicknessProperty, Value = talrarelStyle.Box.DefaultValues.BorderThickness });
            }
            // Border settings use talrarelBoxView's own properties. After this check the sixteen
            // styles replace Application.Current.Resources as one new dictionary of implicit
            // styles, one per distinct target type, and any resources held before are dropped.
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Box.DefaultValues.BorderColor))
            {
                boxviewclassStyleSheet.Setters.Add(new Setter { Property = talrarelBoxView.BorderColorProperty, Value = talrarelStyle.Box.DefaultValues.BorderColor.GetColor() });
            }

            // Assign all implicit styles and resources
            Application.Current.Resources = new ResourceDictionary {
                pageClassStyleSheet,
                navbarClassStyleSheet,
                contentPageAttributesStyleSheet,
                searchbarClassStyleSheet,
                buttonclassStyleSheet,
                talrarelButtonClassStyleSheet,
                entryclassStyleSheet,
                editorclassStyleSheet,
                labelclassStyleSheet,
                iconclassStyleSheet,
                talrarelPickerClassStyleSheet,
                datepickerclassStyleSheet,
                talrarelDatePickerClassStyleSheet,
                timepickerclassStyleSheet,
                talrarelTimePickerClassStyleSheet,
                boxviewclassStyleSheet
            };

        }

        /// <summary>
        /// Splices a named block from the embedded talrarelVariations.mss into the theme text. The
        /// theme marks the insertion point with the quoted token "#variation#", and the whole
        /// quoted token, quotes included, is replaced, so the inserted block becomes the JSON value
        /// at that spot. Without the variations resource or the token, the text comes back
        /// unchanged.
        /// </summary>
        private static string ReplaceVariationTheme(string sThemeFile, string sVariationName)
        {
            string sVariationFile;
            string sVariationBlock = "";
            var assembly = Xamarin.Forms.Application.Current.GetType().GetTypeInfo().Assembly;
            System.IO.Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".talrarelVariations.mss");

            // The presence check looks for the bare token, while the replacement below looks for
            // it with its quotes.
            if (stream != null && sThemeFile.Contains("#variation#".Trim().ToLower()))
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    sVariationFile = reader.ReadToEnd();
                }

                if (sVariationName == "")
                {
                    sVariationName = TALRAREL.Mobile.BaseApp.talrarelConfigurations.DefaultThemeVariation;
                }


                // The block is the text after the first occurrence of the name, from the next "{"
                // through the first "}" after it. Example: a variations file containing Blue {
                // "Primary": "#0000ff" } and the name "Blue" yield { "Primary": "#0000ff" }. The
                // first closing brace ends the block, so a block cannot contain nested objects,
                // and the name is found by plain substring search.
                if (sVariationFile.Contains(sVariationName))
                {
                    sVariationBlock = sVariationFile.Substring(sVariationFile.IndexOf(sVariationName) + sVariationName.Length);
                    sVariationBlock = sVariationBlock.Substring(sVariationBlock.IndexOf("{"));
                    sVariationBlock = sVariationBlock.Substring(0, sVariationBlock.IndexOf("}")+1);
                }
                // When the name is absent the block is still empty, so the token is removed with
                // nothing put in its place.
                sThemeFile = sThemeFile.Replace(("\"#variation#\"".ToLower()), sVariationBlock);

            }
            return sThemeFile;
        }

        /// <summary>
        /// Forwards to the string GetColor extension, so Theme.GetColor(code) and code.GetColor()
        /// give the same color.
        /// </summary>
        public static Xamarin.Forms.Color GetColor(string colorCode)
        {
            return colorCode.GetColor();
        }

        /// <summary>
        /// Maps indices 1 through 6 to fixed colors; every other index, including 0 and negatives,
        /// yields "Black". Names and hex codes alike go through the same string GetColor extension.
        /// </summary>
        public static Xamarin.Forms.Color GetGalmeBexColor(int colorIndex)
        {
            string sColor = "Black";

            switch (colorIndex)
            {
                case 1:
                    sColor = "#ec6d30";
                    break;

                case 2:
                    sColor = "#8cc241";
                    break;

                case 3:
                    sColor = "#00a7d6";
                    break;

                case 4:
                    sColor = "#faaf40";
                    break;

                case 5:
                    sColor = "White";
                    break;

                case 6:
                    sColor = "#58595b";
                    break;
            }

            return (sColor.GetColor());
        }

        /// <summary>
        /// Root of the theme JSON: each property is one control group and matches a top-level key.
        /// Every group has an initializer, so code reading talrarelStyle before any load finds
        /// objects rather than nulls.
        /// </summary>
        public class talrarelMobileStyleSheet
        {
            /// <summary>
            /// GetClientTheme writes client colors into Variables.Colors, and SetTheme reads
            /// Variables.FontFamily and Variables.Format from here.
            /// </summary>
            public defaultvalues Variables { get; set; } = new defaultvalues();
            public icon Icon { get; set; } = new icon();
            public cellstack CellStack { get; set; } = new cellstack();
            public cardview CardView { get; set; } = new cardview();
            public tabbar TabBar { get; set; } = new tabbar();
            public box Box { get; set; } = new box();
            public checkbox CheckBox { get; set; } = new checkbox();
            public icontile IconTile { get; set; } = new icontile();
            public button Button { get; set; } = new button();
            public text Text { get; set; } = new text();
            public input Input { get; set; } = new input();
            public contentpage ContentPage { get; set; } = new contentpage();
            public photogallerypage PhotoGalleryPage { get; set; } = new photogallerypage();
            public roll Roll { get; set; } = new roll();
            public badge Badge { get; set; } = new badge();
            public masterdetailpage MasterDetailPage { get; set; } = new masterdetailpage();
            public lookuplist LookupList { get; set; } = new lookuplist();
            public toolbar Toolbar { get; set; } = new toolbar();
            public searchbar SearchBar { get; set; } = new searchbar();

            /// <summary>
            /// Deep copy of the style sheet (JSON round trip).
            /// </summary>
            public talrarelMobileStyleSheet Clone()
            {
                // The round trip passes ObjectCreationHandling.Replace so nested groups are built
                // from the JSON rather than merged into the objects the property initializers
                // create. Only what the JSON carries survives; the title-bar padding travels
                // through its private field, not its computed property.
                return NewtonsoftUtil<talrarelMobileStyleSheet>.DeserializeObject(NewtonsoftUtil<talrarelMobileStyleSheet>.SerializeObject(this), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }

            /// <summary>
            /// Holds palette colors, font sizes, a default font family and formats; names such as
            /// "Primary" or "Medium" in style groups resolve against these values.
            /// </summary>
            public class defaultvalues
            {
                public string FontFamily { get; set; }
                public colors Colors { get; set; } = new colors();
                public fontSizes FontSizes { get; set; } = new fontSizes();
                public format Format { get; set; } = new format();

                /// <summary>
                /// Eighteen colors whose property names double as the names ReplaceNamedDefaults
                /// recognizes and the ColorName values GetClientTheme accepts; renaming one breaks
                /// both lookups unless their string cases change with it.
                /// </summary>
                public class colors
                {
                    public string DarkPrimary { get; set; }
                    public string Primary { get; set; }
                    public string Secondary { get; set; }
                    public string PrimaryText { get; set; }
                    public string SecondaryText { get; set; }
                    public string BaseText { get; set; }
                    public string Caption { get; set; }
                    public string ScreenBackground { get; set; }
                    public string BarBackground { get; set; }
                    public string CellBackground { get; set; }
                    public string Divider { get; set; }
                    public string DisabledText { get; set; }
                    public string MutedText { get; set; }
                    public string Success { get; set; }
                    public string Info { get; set; }
                    public string Warning { get; set; }
                    public string Danger { get; set; }
                    public string ToastText { get; set; }
                }

                /// <summary>
                /// Default through Large use 0 to mean the platform size for the control; Smallxx
                /// through Largexx are always taken as fixed numbers.
                /// </summary>
                public class fontSizes
                {
                    public int Default { get; set; }
                    public int Micro { get; set; }
                    public int Small { get; set; }
                    public int Medium { get; set; }
                    public int Large { get; set; }
                    /// <summary>
                    /// These initializer values apply whenever the theme JSON omits the keys; an
                    /// explicit 0 is kept and written as "0".
                    /// </summary>
                    public int Smallxx { get; set; } = 10;
                    public int Smallx { get; set; } = 15;
                    public int Largex { get; set; } = 35;
                    public int Largexx { get; set; } = 40;
                }

                /// <summary>
                /// Date and Time feed DatePicker.Format and TimePicker.Format; Number, Currency,
                /// PhoneNumber and DecimalPlaces are not read by this class.
                /// </summary>
                public class format
                {
                    public string Date { get; set; }
                    public string Time { get; set; }
                    public string Number { get; set; }
                    public string Currency { get; set; }
                    public string PhoneNumber { get; set; }
                    public short DecimalPlaces { get; set; }
                }
            }

            /// <summary>
            /// Each style group implements IMSSStyle so the resolution walk enters it;
            /// TargetElementType, here Label, is the control type that size names are measured for.
            /// </summary>
            public class icon : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Label);
                public icondefaults DefaultValues { get; set; } = new icondefaults();
                public layeredicon LayeredIcon { get; set; } = new layeredicon();

                /// <summary>
                /// SetTheme reads only IconColor and IconSize from here, but every string field is
                /// still resolved, so "Primary" in IconBackgroundColor becomes the palette color.
                /// </summary>
                public class icondefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string IconColor { get; set; }
                    public string IconBackgroundColor { get; set; }
                    public string IconSize { get; set; }
                    public string IconPadding { get; set; }
                    public string BackgroundShape { get; set; }
                    public string Dimensions { get; set; }
                    public string ShadowColor { get; set; }
                    public string BorderColor { get; set; }
                }

                /// <summary>
                /// IconColors is one string, so a list of names in it is not resolved piece by
                /// piece; only a value equal to a single name is replaced.
                /// </summary>
                public class layeredicon : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string IconColors { get; set; }
                    public string FillColor { get; set; }
                    public string BorderColor { get; set; }
                    public string ShadowColor { get; set; }
                    public string DotColor { get; set; }
                }
            }

            /// <summary>
            /// With StackLayout as the measuring type, a Spacing or Padding of "Small" resolves
            /// through Device.GetNamedSize for StackLayout when FontSizes.Small is 0.
            /// </summary>
            public class cellstack : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(StackLayout);
                public cellstackdefaults DefaultValues { get; set; } = new cellstackdefaults();

                public class cellstackdefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string Spacing { get; set; }
                }
            }

            /// <summary>
            /// Card settings are all strings, so every field, CornerRadius and BorderThickness
            /// included, may hold a palette or size name.
            /// </summary>
            public class cardview : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(StackLayout);
                public cardviewdefaults DefaultValues { get; set; } = new cardviewdefaults();
                public expandtoggle ExpandToggle { get; set; } = new expandtoggle();
                public actionarea ActionArea { get; set; } = new actionarea();

                public class cardviewdefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string Spacing { get; set; }
                    public string CornerRadius { get; set; }
                    public string PrimaryAreaBackgroundColor { get; set; }
                    public string SecondaryAreaBackgroundColor { get; set; }
                    public string BorderThickness { get; set; }
                    public string BorderColor { get; set; }
                    public string Shadow { get; set; }
                    public string ShadowColor { get; set; }
                }

                public class expandtoggle : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string TextColor { get; set; }
                    public string ExpandIcon { get; set; }
                    public string CollapseIcon { get; set; }
                    public string Size { get; set; }
                    public string Color { get; set; }
                    public string Shape { get; set; }
                    public string BackgroundColor { get; set; }
                    public string Dimensions { get; set; }
                    public string Text { get; set; }
                }

                /// <summary>
                /// Sits two levels below the sheet with Icon and Button groups one level deeper;
                /// all of them are resolved because each implements IMSSStyle.
                /// </summary>
                public class actionarea : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public actionareaicon Icon { get; set; } = new actionareaicon();
                    public actionareabutton Button { get; set; } = new actionareabutton();

                    public class actionareaicon : Theme.IMSSStyle
                    {
                        public Type TargetElementType => typeof(StackLayout);
                        public string TextColor { get; set; }
                        public string Size { get; set; }
                        public string Color { get; set; }
                        public string Shape { get; set; }
                        public string BackgroundColor { get; set; }
                        public string Dimensions { get; set; }
                    }

                    public class actionareabutton : Theme.IMSSStyle
                    {
                        public Type TargetElementType => typeof(StackLayout);
                        public string TextSize { get; set; }
                        public string TextColor { get; set; }
                        public string BackgroundColor { get; set; }
                    }
                }
            }

            /// <summary>
            /// Selected and unselected colors are separate strings, each resolved on its own.
            /// </summary>
            public class tabbar : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(StackLayout);
                public tabbardefaults DefaultValues { get; set; } = new tabbardefaults();

                public class tabbardefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string SelectedBackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string ItemPadding { get; set; }
                    public string IconSize { get; set; }
                    public string IconShape { get; set; }
                    public string IconColor { get; set; }
                    public string IconBackgroundColor { get; set; }
                    public string SelectedIconColor { get; set; }
                    public string SelectedIconBackgroundColor { get; set; }
                    public string TextSize { get; set; }
                    public string TextColor { get; set; }
                    public string SelectedTextColor { get; set; }
                    public string HighlighterColor { get; set; }
                }
            }

            /// <summary>
            /// Only DefaultValues feeds a style in this class; the divider groups are resolved but
            /// not applied by SetTheme.
            /// </summary>
            public class box : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(BoxView);
                public boxviewdefaults DefaultValues { get; set; } = new boxviewdefaults();
                public boxviewHorizontalDivider HorizontalDivider { get; set; } = new boxviewHorizontalDivider();
                public boxviewVerticalDivider VerticalDivider { get; set; } = new boxviewVerticalDivider();

                /// <summary>
                /// CornerRadius, Opacity and BorderThickness are numbers, so names cannot be used
                /// for them and only values above zero become setters.
                /// </summary>
                public class boxviewdefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(BoxView);
                    public string Color { get; set; }
                    public float CornerRadius { get; set; }
                    public double Opacity { get; set; }
                    public float BorderThickness { get; set; }
                    public string BorderColor { get; set; }
                }

                public class boxviewHorizontalDivider : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(BoxView);
                    public string Color { get; set; }
                    public float CornerRadius { get; set; }
                    public double Opacity { get; set; }
                    public float BorderThickness { get; set; }
                    public string BorderColor { get; set; }
                }

                public class boxviewVerticalDivider : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(BoxView);
                    public string Color { get; set; }
                    public float CornerRadius { get; set; }
                    public double Opacity { get; set; }
                    public float BorderThickness { get; set; }
                    public string BorderColor { get; set; }
                }
            }

            /// <summary>
            /// talrarelCheckBox is the measuring type for size names in both value groups.
            /// </summary>
            public class checkbox : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(talrarelCheckBox);
                public checkboxValues CheckBoxValues { get; set; } = new checkboxValues();
                public radiobuttonValues RadioButtonValues { get; set; } = new radiobuttonValues();

                public class checkboxValues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelCheckBox);
                    public string Size { get; set; }
                    public string ColorChecked { get; set; }
                    public string ColorUnchecked { get; set; }
                    public string IconChecked { get; set; }
                    public string IconUnchecked { get; set; }
                    public string CaptionFontSize { get; set; }
                }

                public class radiobuttonValues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelCheckBox);
                    public string Size { get; set; }
                    public string ColorChecked { get; set; }
                    public string ColorUnchecked { get; set; }
                    public string IconChecked { get; set; }
                    public string IconUnchecked { get; set; }
                    public string CaptionFontSize { get; set; }
                }
            }

            /// <summary>
            /// TextBold and TextItalic are bools and pass through resolution untouched.
            /// </summary>
            public class icontile : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Label);
                public icontiledefaults DefaultValues { get; set; } = new icontiledefaults();

                public class icontiledefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string IconColor { get; set; }
                    public string IconSize { get; set; }
                    public string TextColor { get; set; }
                    public string TextSize { get; set; }
                    public bool TextBold { get; set; }
                    public bool TextItalic { get; set; }
                    public string TileColor { get; set; }
                    public string TileShape { get; set; }
                    public string Spacing { get; set; }
                    public string Padding { get; set; }
                    public string ShadowColor { get; set; }
                }
            }

            /// <summary>
            /// Primary repeats the DefaultValues layout field for field, but SetTheme reads only
            /// DefaultValues.
            /// </summary>
            public class button : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Xamarin.Forms.Button);
                public buttondefaults DefaultValues { get; set; } = new buttondefaults();
                public primary Primary { get; set; } = new primary();

                /// <summary>
                /// Padding goes to talrarelButton only; FontFamily and DisabledBackgroundColor are
                /// not applied by SetTheme.
                /// </summary>
                public class buttondefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.Button);
                    public string TextColor { get; set; }
                    public string BackgroundColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public int BorderWidth { get; set; }
                    public string BorderColor { get; set; }
                    public int BorderRadius { get; set; }
                    public string FontSize { get; set; }
                    public string Margin { get; set; }
                    public string FontFamily { get; set; }
                    public string Padding { get; set; }
                    public string DisabledBackgroundColor { get; set; }
                }

                public class primary : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.Button);
                    public string TextColor { get; set; }
                    public string BackgroundColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public int BorderWidth { get; set; }
                    public string BorderColor { get; set; }
                    public int BorderRadius { get; set; }
                    public string FontSize { get; set; }
                    public string Margin { get; set; }
                    public string FontFamily { get; set; }
                    public string Padding { get; set; }
                    public string DisabledBackgroundColor { get; set; }
                }
            }

            /// <summary>
            /// The named text roles share one field layout; SetTheme applies only DefaultValues,
            /// and only to Label.
            /// </summary>
            public class text : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Label);
                public textdefaults DefaultValues { get; set; } = new textdefaults();
                public CaptionClass Caption { get; set; } = new CaptionClass();
                public PageTitleClass PageTitle { get; set; } = new PageTitleClass();
                public PageSubTitleClass PageSubTitle { get; set; } = new PageSubTitleClass();
                public SectionTitleClass SectionTitle { get; set; } = new SectionTitleClass();
                public SectionSubTitleClass SectionSubTitle { get; set; } = new SectionSubTitleClass();
                public ItemTitleClass ItemTitle { get; set; } = new ItemTitleClass();
                public ItemSubTitleClass ItemSubTitle { get; set; } = new ItemSubTitleClass();
                public HeadingClass Heading { get; set; } = new HeadingClass();
                public SmallTextClass SmallText { get; set; } = new SmallTextClass();
                public TinyTextClass TinyText { get; set; } = new TinyTextClass();
                public LargeTextClass LargeText { get; set; } = new LargeTextClass();
                public @required Required { get; set; } = new @required();

                public class textdefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class CaptionClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class PageTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class PageSubTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class SectionTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class SectionSubTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class ItemTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class ItemSubTitleClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class HeadingClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class SmallTextClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class TinyTextClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                public class LargeTextClass : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public string FontFamily { get; set; }
                    public string TextColor { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string Margin { get; set; }
                }

                /// <summary>
                /// Required text carries no FontFamily or Margin, unlike the other text roles.
                /// </summary>
                public class @required : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Label);
                    public string FontSize { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string TextColor { get; set; }
                }
            }

            /// <summary>
            /// TargetElementType is Entry, so "Medium" in an input field resolves to Entry's
            /// platform size when FontSizes.Medium is 0, even though the value is later applied to
            /// Editor and the pickers as well.
            /// </summary>
            public class input : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Entry);
                public entrydefaults DefaultValues { get; set; } = new entrydefaults();
                public picker Picker { get; set; } = new picker();
                public @required Required { get; set; } = new @required();

                /// <summary>
                /// Shared source for the Entry, Editor, DatePicker, TimePicker and picker styles;
                /// FontSize must read as a number once resolved.
                /// </summary>
                public class entrydefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Entry);
                    public string FontSize { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string TextColor { get; set; }
                    public string BackgroundColor { get; set; }
                    public string PlaceholderColor { get; set; }
                    public string FontFamily { get; set; }
                    public string OuterPadding { get; set; }
                    public string ActiveColor { get; set; }
                    public string ActiveBorderWeight { get; set; }
                    public string InactiveBorderWeight { get; set; }
                    public string BorderType { get; set; }
                    public string HorizontalTextAlignment { get; set; }
                    public string CaptionPosition { get; set; }
                    public string IsRequiredSymbol { get; set; }
                    public string InnerPadding { get; set; }
                }

                /// <summary>
                /// ShowDropDownButton is a bool; the string fields resolve against the palette with
                /// Picker as the measuring type.
                /// </summary>
                public class picker : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.Picker);
                    public bool ShowDropDownButton { get; set; }
                    public string CaptionPosition { get; set; }
                    public string HorizontalTextAlignment { get; set; }
                    public string CaptionColor { get; set; }
                    public string CaptionFontSize { get; set; }
                }

                /// <summary>
                /// Separate from the text group's Required class: it adds BackgroundColor and
                /// measures size names against Entry.
                /// </summary>
                public class @required : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Entry);
                    public string FontSize { get; set; }
                    public bool Bold { get; set; }
                    public bool Italic { get; set; }
                    public string TextColor { get; set; }
                    public string BackgroundColor { get; set; }
                }
            }

            /// <summary>
            /// ContentPage is the measuring type for both groups in this class.
            /// </summary>
            public class contentpage : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Xamarin.Forms.ContentPage);
                public contentpagedefaults DefaultValues { get; set; } = new contentpagedefaults();
                public contextmenu ContextMenu { get; set; } = new contextmenu();

                /// <summary>
                /// Padding here may be one value or "phone,other", split by SetTheme; a two-part
                /// value such as "Small,Large" never matches a name as a whole and so is not
                /// resolved.
                /// </summary>
                public class contentpagedefaults : Theme.IMSSStyle
                {
                    /// <summary>
                    /// The JSON key TitleBarPadding maps to this private field, so serialization
                    /// and Clone carry the raw padding, not the status-bar-adjusted string.
                    /// </summary>
                    [JsonProperty("TitleBarPadding")]
                    private string titlebarpad = "";

                    public Type TargetElementType => typeof(Xamarin.Forms.ContentPage);
                    public string StatusBarBackgroundColor { get; set; }
                    public string TitleBarBackgroundColor { get; set; }
                    /// <summary>
                    /// JsonIgnore keeps the computed string out of JSON; reads and writes go
                    /// through the private field above.
                    /// </summary>
                    [JsonIgnore]
                    public string TitleBarPadding
                    {
                        get
                        {
                            Thickness padding = titlebarpad.GetThickness();
                            int statusBarHeight = 0;
                            // Only iOS adds the configured status bar height to the top inset;
                            // other platforms add 0.
                            if (Device.RuntimePlatform == "iOS")
                            {
                                statusBarHeight = talrarelConfigurations.StatusBarHeight;
                            }
                            return padding.Left.ToString() + "." + (padding.Top + statusBarHeight).ToString() + "." + padding.Right.ToString() + "." + padding.Bottom.ToString();
                        }
                        set
                        {
                            titlebarpad = value;
                        }
                    }
                    public string TitleBarTextColor { get; set; }
                    public string PageBarIconColor { get; set; }
                    public string PageBarIconSize { get; set; }
                    public string PageBarPosition { get; set; }
                    public int CaptionWidth { get; set; }
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string ToastTextColor { get; set; }
                    /// <summary>
                    /// Starts as an empty string rather than null when the theme omits it.
                    /// </summary>
                    public string TitleBarTextAlignment { get; set; } = "";
                }

                /// <summary>
                /// MaxHeight and the size fields are strings and may hold size names, resolved
                /// against StackLayout.
                /// </summary>
                public class contextmenu : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string Padding { get; set; }
                    public string ItemPadding { get; set; }
                    public string IconColor { get; set; }
                    public string CaptionTextColor { get; set; }
                    public string DescriptionTextColor { get; set; }
                    public string IconSize { get; set; }
                    public string CaptionTextSize { get; set; }
                    public string DescriptionTextSize { get; set; }
                    public string MaxHeight { get; set; }
                }
            }

            /// <summary>
            /// Every field is a string resolved against talrarelPhotoGalleryPage as the measuring
            /// type.
            /// </summary>
            public class photogallerypage : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(talrarelPhotoGalleryPage);
                public photogallerypagedefaults DefaultValues { get; set; } = new photogallerypagedefaults();

                public class photogallerypagedefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelPhotoGalleryPage);
                    public string PageBackgroundColor { get; set; }
                    public string TitleBarBackgroundColor { get; set; }
                    public string TitleBarTextColor { get; set; }
                    public string BackgroundColor { get; set; }
                    public string PhotoAspect { get; set; }
                    public string ThumbnailAreaBackgroundColor { get; set; }
                    public string ThumbnailAreaPadding { get; set; }
                    public string ThumbnailHeight { get; set; }
                    public string ThumbnailWidth { get; set; }
                    public string ThumbnailAspect { get; set; }
                    public string ThumbnailSelectedBorderThickness { get; set; }
                    public string ThumbnailSelectedColor { get; set; }
                    public string ThumbnailImageShape { get; set; }
                    public string ImageInfoBackgroundColor { get; set; }
                    public string ActionIconColor { get; set; }
                    public string ActionIconSize { get; set; }
                }
            }

            /// <summary>
            /// AutoHideActionArea is the only non-string setting in these groups and is never
            /// resolved.
            /// </summary>
            public class roll : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(talrarelStackLayout);
                public rolldefaults DefaultValues { get; set; } = new rolldefaults();
                public photo Photo { get; set; } = new photo();

                public class rolldefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelStackLayout);
                    public string ActionAreaHeight { get; set; }
                    public string ActionAreaWidth { get; set; }
                    public string ActionAreaBackgroundColor { get; set; }
                    public string ActionAreaDisabledBackgroundColor { get; set; }
                    public string ActionAreaIconColor { get; set; }
                    public string ActionAreaIconSize { get; set; }
                    public string ActionAreaIconBackgroundColor { get; set; }
                    public string ActionAreaIconShape { get; set; }
                    public bool AutoHideActionArea { get; set; }
                    public string RollAreaBackgroundColor { get; set; }
                    public string ItemBackgroundColor { get; set; }
                    public string ItemWidth { get; set; }
                    public string ItemHeight { get; set; }
                    public string ItemSpacing { get; set; }
                    public string ItemIcon { get; set; }
                    public string ItemIconBackgroundColor { get; set; }
                    public string ItemIconColor { get; set; }
                    public string ItemIconShape { get; set; }
                    public string ItemIconSize { get; set; }
                    public string PlaceHolderBackgroundColor { get; set; }
                    public string PlaceHolderColor { get; set; }
                }

                public class photo : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelStackLayout);
                    public string CameraIcon { get; set; }
                    public string GalleryIcon { get; set; }
                    public string Aspect { get; set; }
                }
            }

            /// <summary>
            /// Opacity and BorderThickness are strings here, unlike in box, so they can take size
            /// names.
            /// </summary>
            public class badge : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(AbsoluteLayout);
                public badgedefaults DefaultValues { get; set; } = new badgedefaults();

                public class badgedefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(AbsoluteLayout);
                    public string BackgroundColor { get; set; }
                    public string TextColor { get; set; }
                    public string FontSize { get; set; }
                    public string Opacity { get; set; }
                    public string BorderThickness { get; set; }
                    public string BorderColor { get; set; }
                }
            }

            /// <summary>
            /// MasterDetailPage is the measuring type for every group in this class, down to the
            /// menu set's group bar.
            /// </summary>
            public class masterdetailpage : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(Xamarin.Forms.MasterDetailPage);
                public masterdetailpagedefaults DefaultValues { get; set; } = new masterdetailpagedefaults();
                public bottombar BottomBar { get; set; } = new bottombar();
                public menuset MenuSet { get; set; } = new menuset();

                public class masterdetailpagedefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.MasterDetailPage);
                    public string MasterBackgroundColor { get; set; }
                    public string DetailBackgroundColor { get; set; }
                }

                public class bottombar : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.MasterDetailPage);
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string Spacing { get; set; }
                    public string IconColor { get; set; }
                    public string IconShape { get; set; }
                    public string IconSize { get; set; }
                    public string IconBackgroundColor { get; set; }
                }

                public class menuset : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(Xamarin.Forms.MasterDetailPage);
                    public string BackgroundColor { get; set; }
                    public string HeaderTextColor { get; set; }
                    public string HeaderPadding { get; set; }
                    public string ItemPadding { get; set; }
                    public string ItemTextColor { get; set; }
                    public string ItemTextSize { get; set; }
                    public bool ItemTextBold { get; set; }
                    public bool ItemTextItalic { get; set; }
                    public string ItemIconColor { get; set; }
                    public string ItemIconSize { get; set; }
                    public string ItemIconShape { get; set; }
                    public string ItemIconBackgroundColor { get; set; }
                    public string SubMenuItemPadding { get; set; }
                    public string SubMenuItemTextColor { get; set; }
                    public string SubMenuItemTextSize { get; set; }
                    public bool SubMenuItemTextBold { get; set; }
                    public bool SubMenuItemTextItalic { get; set; }
                    public string SubMenuItemIconColor { get; set; }
                    public string SubMenuItemIconSize { get; set; }
                    public string SubMenuItemIconShape { get; set; }
                    public string SubMenuItemIconBackgroundColor { get; set; }
                    public string SelectedItem { get; set; }
                    public string StatusIconColor { get; set; }
                    public string StatusIconSize { get; set; }
                    public string ToggleIconColor { get; set; }
                    public string ToggleIconSize { get; set; }
                    /// <summary>
                    /// Nested three levels below the sheet and still reached, because the walk
                    /// descends into any value implementing IMSSStyle.
                    /// </summary>
                    public menusetgroupbar MenusetGroupBar { get; set; } = new menusetgroupbar();

                    public class menusetgroupbar : Theme.IMSSStyle
                    {
                        public Type TargetElementType => typeof(Xamarin.Forms.MasterDetailPage);
                        public string BackgroundColor { get; set; }
                        public string SelectedBackgroundColor { get; set; }
                        public string Padding { get; set; }
                        public string IconSize { get; set; }
                        public string IconShape { get; set; }
                        public string IconColor { get; set; }
                        public string IconBackgroundColor { get; set; }
                        public string SelectedIconColor { get; set; }
                        public string SelectedIconBackgroundColor { get; set; }
                        public string HighlighterColor { get; set; }
                    }
                }
            }

            /// <summary>
            /// Unlike most groups, this one keeps strings directly on the group as well as in child
            /// groups; both are resolved, since the walk handles strings at every level it enters.
            /// </summary>
            public class lookuplist : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(StackLayout);
                public string BackgroundColor { get; set; }
                public string ListItemPadding { get; set; }
                public string DecorationSize { get; set; }
                public controlvalues Control { get; set; } = new controlvalues();
                public titlevalues Title { get; set; } = new titlevalues();
                public searchbarvalues SearchBar { get; set; } = new searchbarvalues();
                public sortbarvalues SortBar { get; set; } = new sortbarvalues();
                public donebuttonvalues DoneButton { get; set; } = new donebuttonvalues();
                /// <summary>
                /// FontColor is this badge's key where other groups use TextColor; a value resolves
                /// only if it equals a name exactly.
                /// </summary>
                public intitialbadge InitialBadge { get; set; } = new intitialbadge();
                public lvcheckbox CheckBox { get; set; } = new lvcheckbox();

                public class controlvalues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string PlaceholderColor { get; set; }
                    public string TextColor { get; set; }
                    public string DisabledTextColor { get; set; }
                    public string FontSize { get; set; }
                    public string PlaceholderFontSize { get; set; }
                    public string BackgroundColor { get; set; }
                    public string Padding { get; set; }
                    public string SearchIconBackgroundColor { get; set; }
                    public string SearchIconColor { get; set; }
                    public string SearchIconSize { get; set; }
                    public string SearchIconShape { get; set; }
                    public string ClearIconBackgroundColor { get; set; }
                    public string ClearIconColor { get; set; }
                    public string ClearIconSize { get; set; }
                    public string ClearIconShape { get; set; }
                    public string CaptionPosition { get; set; }
                }

                public class titlevalues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string TextColor { get; set; }
                    public string ShowDoneIcon { get; set; }
                }

                public class searchbarvalues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string TextColor { get; set; }
                    public string PlaceholderColor { get; set; }
                }

                public class sortbarvalues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string BackgroundColor { get; set; }
                    public string BarIconColor { get; set; }
                    public string BarIconBackgroundColor { get; set; }
                    public string ActiveColor { get; set; }
                    public string InactiveColor { get; set; }
                    public string Placement { get; set; }
                }

                public class donebuttonvalues : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string IconColor { get; set; }
                    public string IconSize { get; set; }
                    public string IconShape { get; set; }
                    public string IconBackgroundColor { get; set; }
                }

                public class intitialbadge : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string FontSize { get; set; }
                    public string FontColor { get; set; }
                    public string BackgroundColor { get; set; }
                }

                public class lvcheckbox : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(StackLayout);
                    public string Color { get; set; }
                    public string BackgroundColor { get; set; }
                }
            }

            /// <summary>
            /// talrarelToolbar is the measuring type for any size names in toolbar settings.
            /// </summary>
            public class toolbar : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(talrarelToolbar);
                public toolbardefaults DefaultValues { get; set; } = new toolbardefaults();

                public class toolbardefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelToolbar);
                    public string Spacing { get; set; }
                    public string Padding { get; set; }
                    public string BackgroundColor { get; set; }
                    public string IconColor { get; set; }
                    public string IconSize { get; set; }
                    public string IconBackgroundColor { get; set; }
                    public string IconShape { get; set; }
                }
            }

            /// <summary>
            /// SetTheme applies these colors to SearchBar and its derived types, while size names
            /// here resolve against talrarelSearchBar.
            /// </summary>
            public class searchbar : Theme.IMSSStyle
            {
                public Type TargetElementType => typeof(talrarelSearchBar);
                public searchbardefaults DefaultValues { get; set; } = new searchbardefaults();

                public class searchbardefaults : Theme.IMSSStyle
                {
                    public Type TargetElementType => typeof(talrarelSearchBar);
                    public string PlaceHolderColor { get; set; }
                    public string TextColor { get; set; }
                }
            }
        }

        /// <summary>
        /// Marker for resolvable style groups: the walk enters any property value that implements
        /// it and hands TargetElementType to Device.GetNamedSize. A new group must implement it to
        /// get its names resolved.
        /// </summary>
        public interface IMSSStyle
        {
            Type TargetElementType { get; }
        }

    }
}
