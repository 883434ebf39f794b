/*
 * Provides an address entry control that lays out four address lines, a city entry, a state
 * picker, a zip entry and a country picker in a country-specific order. RenderControls rebuilds
 * the inherited input layout from the current AddressType and caption settings, and most
 * layout-affecting setters call it at once. Choosing a country runs
 * PickerCountry_SelectedIndexChanged, which loads that country's states, records its id and
 * switches AddressType, which renders again. Each child change is copied into a private
 * AddressInfo that is serialized as JSON into the inherited inputValue, while BindData and
 * UnbindData move the same fields to and from a string dictionary.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// TALRAREL Address Block
    /// </summary>
    public class talrarelAddressBlock : talrarelBaseInput
    {
        /// <summary>
        /// Selects one of the layouts in RenderControls. PickerCountry_SelectedIndexChanged casts a
        /// stored integer to this enum, so declaration order is the mapping: Europe is 0, UK 1, US
        /// 2 and so on up to Mexico at 9. Reordering or inserting members changes which layout
        /// every stored country gets.
        /// </summary>
        public enum AddressTypeEnum
        {
            Europe,
            UK,
            US,
            Canada,
            Japan,
            China,
            Australia,
            Singapore,
            Korea,
            Mexico
        }

        /// <summary>
        /// Mirror of the current field values, kept only so SetValue can serialize one JSON object.
        /// Properties stay null until the matching change handler first runs.
        /// </summary>
        private class AddressInfo
        {
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string Address3 { get; set; }
            public string Address4 { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string ZipCode { get; set; }
            public string Country { get; set; }
        }

        /// <summary>
        /// The eight child controls are created once in the constructor and never replaced;
        /// RenderControls only moves them between the input layout and the grid.
        /// </summary>
        private readonly talrarelEntry entryAddress1;
        private readonly talrarelEntry entryAddress2;
        private readonly talrarelEntry entryAddress3;
        private readonly talrarelEntry entryAddress4;
        private readonly talrarelEntry entryCity;
        private readonly talrarelEntry entryZipCode;
        private readonly talrarelPicker pickerState;
        private readonly talrarelPicker pickerCountry;
        /// <summary>
        /// Shared row for city, state and zip in the grid-based layouts. RenderControls clears its
        /// columns and children on every call and overrides the spacing and padding set here.
        /// </summary>
        private readonly Grid gridCityStateZip = new Grid
        {
            ColumnSpacing = 0,
            Margin = 0,
            Padding = 0,
            VerticalOptions = LayoutOptions.EndAndExpand,
        };

        /// <summary>
        /// Page used only to show an error toast when RenderControls throws; it is assigned first
        /// in the constructor so the catch block can reach it during the first render.
        /// </summary>
        private readonly talrarelBaseContentPage CurrentPage;

        /// <summary>
        /// Backing field for AddressType; its default value is Europe, the first enum member, so
        /// the first render uses the Europe layout until a country is picked.
        /// </summary>
        private AddressTypeEnum addressType;

        private readonly AddressInfo addressInfo = new AddressInfo();
        private readonly talrarelCountryDAL dalCountry = new talrarelCountryDAL();
        private readonly talrarelStateDAL dalState = new talrarelStateDAL();

        private bool isPropertyAddressBlock;
        private bool displayCountyForUSFormat;
        private bool isRequired;
        private double captionWidth;
        /// <summary>
        /// Defaults to true, so captions rather than placeholders are used until a caller turns
        /// them off.
        /// </summary>
        private bool isCaptionVisible = true;
        private TextAlignment horizontalTextAlignment;
        private double fontSize;
        private string fontFamily;
        /// <summary>
        /// Holds the id last set through CountryId or taken from the selected country's record;
        /// UnbindData writes this field, so it stays 0 until one of those happens.
        /// </summary>
        private int countryId;

        /// <summary>
        /// Hides the base Spacing and forwards to the inherited input layout, so the gap applies
        /// between the stacked child controls.
        /// </summary>
        public new double Spacing
        {
            get { return input.Spacing; }
            set { input.Spacing = value; }
        }

        public string Caption { get; set; }

        /// <summary>
        /// Switches the first two line labels from Address and blank to Name and Address in every
        /// layout except Korea and Mexico, which use fixed labels. Each set re-renders the whole
        /// layout.
        /// </summary>
        public bool IsPropertyAddressBlock
        {
            get
            {
                return isPropertyAddressBlock;
            }
            set
            {
                isPropertyAddressBlock = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Only the US layout reads this flag, to label Address3 as County; other layouts ignore
        /// it.
        /// </summary>
        public bool DisplayCountyForUSFormat
        {
            get
            {
                return displayCountyForUSFormat;
            }
            set
            {
                displayCountyForUSFormat = value;
                RenderControls();
            }
        }

        /// <summary>
        /// RenderControls applies this to Address1 in most layouts and to the zip entry in the
        /// Japan layout, so changing it re-renders to move the flag.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }
            set
            {
                isRequired = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Copied to every child on the next render, but only when captions are visible and the
        /// value is positive; 0 or less leaves the children's current widths as they are.
        /// </summary>
        public double CaptionWidth
        {
            get
            {
                return captionWidth;
            }
            set
            {
                captionWidth = value;
                RenderControls();
            }
        }

        /// <summary>
        /// When false, RenderControls forces every child's caption width to 0 and puts the labels
        /// into placeholders instead of captions.
        /// </summary>
        public bool IsCaptionVisible
        {
            get
            {
                return isCaptionVisible;
            }
            set
            {
                isCaptionVisible = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Pushed straight to all eight children without a re-render, because alignment does not
        /// change which controls are placed or where.
        /// </summary>
        public TextAlignment HorizontalTextAlignment
        {
            get
            {
                return horizontalTextAlignment;
            }
            set
            {
                horizontalTextAlignment = value;
                entryAddress1.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress2.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress3.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress4.HorizontalTextAlignment = horizontalTextAlignment;
                entryCity.HorizontalTextAlignment = horizontalTextAlignment;
                pickerState.HorizontalTextAlignment = horizontalTextAlignment;
                entryZipCode.HorizontalTextAlignment = horizontalTextAlignment;
                pickerCountry.HorizontalTextAlignment = horizontalTextAlignment;
            }
        }

        /// <summary>
        /// Applied to all eight children directly; the stored value is returned as given.
        /// </summary>
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                entryAddress1.FontSize = fontSize;
                entryAddress2.FontSize = fontSize;
                entryAddress3.FontSize = fontSize;
                entryAddress4.FontSize = fontSize;
                entryCity.FontSize = fontSize;
                pickerState.FontSize = fontSize;
                entryZipCode.FontSize = fontSize;
                pickerCountry.FontSize = fontSize;
            }
        }

        /// <summary>
        /// The incoming name passes through Util.GetFontFamily before storage, so the getter
        /// returns the converted name rather than the value that was set.
        /// </summary>
        public string FontFamily
        {
            get
            {
                return fontFamily;
            }
            set
            {
                fontFamily = Utils.Util.GetFontFamily(value);
                entryAddress1.FontFamily = fontFamily;
                entryAddress2.FontFamily = fontFamily;
                entryAddress3.FontFamily = fontFamily;
                entryAddress4.FontFamily = fontFamily;
                entryCity.FontFamily = fontFamily;
                pickerState.FontFamily = fontFamily;
                entryZipCode.FontFamily = fontFamily;
                pickerCountry.FontFamily = fontFamily;
            }
        }

        /// <summary>
        /// The text properties read and write the child controls directly; addressInfo and
        /// inputValue change only through the children's change events.
        /// </summary>
        public string Address1
        {
            get
            {
                return entryAddress1.Text;
            }
            set
            {
                entryAddress1.Text = value;
            }
        }

        public bool IsAddress1Visible
        {
            get
            {
                return entryAddress1.IsVisible;
            }
            set
            {
                entryAddress1.IsVisible = value;
            }
        }

        public string Address2
        {
            get
            {
                return entryAddress2.Text;
            }
            set
            {
                entryAddress2.Text = value;
            }
        }

        public string Address3
        {
            get
            {
                return entryAddress3.Text;
            }
            set
            {
                entryAddress3.Text = value;
            }
        }

        public string Address4
        {
            get
            {
                return entryAddress4.Text;
            }
            set
            {
                entryAddress4.Text = value;
            }
        }

        public string City
        {
            get
            {
                return entryCity.Text;
            }
            set
            {
                entryCity.Text = value;
            }
        }

        /// <summary>
        /// Selection is by item text, so a value missing from the state list loaded for the current
        /// country cannot be matched by the picker.
        /// </summary>
        public string State
        {
            get
            {
                return pickerState.SelectedItem;
            }
            set
            {
                pickerState.SelectedItem = value;
            }
        }

        public bool IsStateEnabled
        {
            get
            {
                return pickerState.IsEnabled;
            }
            set
            {
                pickerState.IsEnabled = value;
            }
        }

        public string ZipCode
        {
            get
            {
                return entryZipCode.Text;
            }
            set
            {
                entryZipCode.Text = value;
            }
        }

        public string Country
        {
            get
            {
                return pickerCountry.SelectedItem;
            }
            set
            {
                pickerCountry.SelectedItem = value;
            }
        }

        public bool IsCountryEnabled
        {
            get
            {
                return pickerCountry.IsEnabled;
            }
            set
            {
                pickerCountry.IsEnabled = value;
            }
        }

        /// <summary>
        /// Only toggles the picker; RenderControls also puts the country picker back into input
        /// whenever it is missing, but does not alter this flag.
        /// </summary>
        public bool IsCountryVisible
        {
            get
            {
                return pickerCountry.IsVisible;
            }
            set
            {
                pickerCountry.IsVisible = value;
            }
        }

        /// <summary>
        /// RenderControls reads this when building the US, Canada, Australia and Mexico rows.
        /// Changing it later hides the picker but keeps the zip column until the next render; set
        /// it before AddressType or another re-rendering property.
        /// </summary>
        public bool IsStateVisible
        {
            get
            {
                return pickerState.IsVisible;
            }
            set
            {
                pickerState.IsVisible = value;
            }
        }

        /// <summary>
        /// Looks the country up by id and selects it by description, or clears the selection with
        /// index -1 when no record matches. The field keeps the given id even when no country is
        /// found.
        /// </summary>
        public int CountryId
        {
            get
            {
                return countryId;
            }
            set
            {
                countryId = value;
                var countryObj = dalCountry.GetCountry(countryId);
                if (countryObj != null)
                {
                    pickerCountry.SelectedItem = countryObj.Description;
                }
                else
                {
                    pickerCountry.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Setting this rebuilds the layout, which also happens when a country selection maps to a
        /// new type.
        /// </summary>
        public AddressTypeEnum AddressType
        {
            get
            {
                return addressType;
            }
            set
            {
                addressType = value;
                RenderControls();
            }
        }

        /// <summary>
        /// The AccessibilityID properties forward to the matching child so each field can be
        /// addressed separately.
        /// </summary>
        public string Address1AccessibilityID
        {
            get { return entryAddress1.AccessibilityID; }
            set { entryAddress1.AccessibilityID = value; }
        }
        public string Address2AccessibilityID
        {
            get { return entryAddress2.AccessibilityID; }
            set { entryAddress2.AccessibilityID = value; }
        }
        public string Address3AccessibilityID
        {
            get { return entryAddress3.AccessibilityID; }
            set { entryAddress3.AccessibilityID = value; }
        }
        public string Address4AccessibilityID
        {
            get { return entryAddress4.AccessibilityID; }
            set { entryAddress4.AccessibilityID = value; }
        }
        public string CityAccessibilityID
        {
            get { return entryCity.AccessibilityID; }
            set { entryCity.AccessibilityID = value; }
        }
        public string StateAccessibilityID
        {
            get { return pickerState.AccessibilityID; }
            set { pickerState.AccessibilityID = value; }
        }
        public string ZipCodeAccessibilityID
        {
            get { return entryZipCode.AccessibilityID; }
            set { entryZipCode.AccessibilityID = value; }
        }
        public string CountryAccessibilityID
        {
            get { return pickerCountry.AccessibilityID; }
            set { pickerCountry.AccessibilityID = value; }
        }

        /// <summary>
        /// Builds the children, wires their change handlers, renders once and then fills the
        /// country list. The children must exist before RenderControls runs, since it dereferences
        /// every one of them.
        /// </summary>
        public talrarelAddressBlock(talrarelBaseContentPage page)
        {
            CurrentPage = page;

            // The inherited label is removed because each child shows its own caption or
            // placeholder.
            Children.Remove(layoutLabel);
            Padding = 0;
            entryAddress1 = new talrarelEntry();
            entryAddress2 = new talrarelEntry();
            entryAddress3 = new talrarelEntry();
            entryAddress4 = new talrarelEntry();
            entryCity = new talrarelEntry();
            pickerState = new talrarelPicker();
            entryZipCode = new talrarelEntry();
            pickerCountry = new talrarelPicker();

            entryAddress1.ValueChanged += EntryAddressLine1_ValueChanged;
            entryAddress2.ValueChanged += EntryAddressLine2_ValueChanged;
            entryAddress3.ValueChanged += EntryAddressLine3_ValueChanged;
            entryAddress4.ValueChanged += EntryAddressLine4_ValueChanged;
            entryCity.ValueChanged += EntryCity_ValueChanged;
            pickerState.SelectedIndexChanged += PickerState_SelectedIndexChanged;
            // Both pickers copy the caption position a new entry starts with, so their captions
            // line up with the entries'.
            pickerState.CaptionPosition = entryCity.CaptionPosition;
            entryZipCode.ValueChanged += EntryZip_ValueChanged;
            pickerCountry.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;
            pickerCountry.CaptionPosition = entryCity.CaptionPosition;

            // Uses the theme's default caption width only when theming is on and the width is
            // positive; otherwise captionWidth stays 0 and child widths are left alone.
            if (talrarelConfigurations.ApplyTheme && talrarelStyle.ContentPage.DefaultValues.CaptionWidth > 0)
            {
                captionWidth = talrarelStyle.ContentPage.DefaultValues.CaptionWidth;
            }

            // Renders before the country list exists, so the first layout comes from the default
            // AddressType; a later country selection can switch it.
            RenderControls();

            pickerCountry.ItemsSource = dalCountry.GetCountries();

            // The configured default country is selected only when it is non-blank and appears in
            // the country list, so an unknown name leaves the picker empty.
            if (!string.IsNullOrWhiteSpace(talrarelConfigurations.DefaultCountry) && dalCountry.GetCountries().Contains(talrarelConfigurations.DefaultCountry))
            {
                pickerCountry.SelectedItem = talrarelConfigurations.DefaultCountry;
            }
        }

        /// <summary>
        /// Copies any of the eight known keys present in data into the controls; missing keys leave
        /// their controls untouched and a null dictionary changes nothing.
        /// </summary>
        public void BindData(Dictionary<string, string> data)
        {
            if (data != null)
            {
                if (data.ContainsKey("Address1"))
                {
                    entryAddress1.Text = data["Address1"];
                }
                if (data.ContainsKey("Address2"))
                {
                    entryAddress2.Text = data["Address2"];
                }
                if (data.ContainsKey("Address3"))
                {
                    entryAddress3.Text = data["Address3"];
                }
                if (data.ContainsKey("Address4"))
                {
                    entryAddress4.Text = data["Address4"];
                }
                if (data.ContainsKey("City"))
                {
                    entryCity.Text = data["City"];
                }
                if (data.ContainsKey("ZipCode"))
                {
                    entryZipCode.Text = data["ZipCode"];
                }
                // CountryId must hold a decimal integer string, since int.Parse throws otherwise
                // and nothing here catches it. It goes through the property so the country picker
                // is selected by description.
                if (data.ContainsKey("CountryId"))
                {
                    CountryId = int.Parse(data["CountryId"]);
                }
                // State is applied after CountryId: once the country change reaches
                // PickerCountry_SelectedIndexChanged the state list is replaced, so a state chosen
                // earlier would refer to the old list.
                if (data.ContainsKey("State"))
                {
                    pickerState.SelectedItem = data["State"];
                }
            }
        }

        /// <summary>
        /// Writes the eight values under the same keys BindData reads, replacing existing entries
        /// or adding missing ones, so a bind followed by an unbind round-trips through the caller's
        /// dictionary.
        /// </summary>
        public void UnbindData(Dictionary<string, string> data)
        {
            if (data == null)
            {
                data = new Dictionary<string, string>();
            }

            if (data.ContainsKey("Address1"))
            {
                data["Address1"] = entryAddress1.Text;
            }
            else
            {
                data.Add("Address1", entryAddress1.Text);
            }

            if (data.ContainsKey("Address2"))
            {
                data["Address2"] = entryAddress2.Text;
            }
            else
            {
                data.Add("Address2", entryAddress2.Text);
            }

            if (data.ContainsKey("Address3"))
            {
                data["Address3"] = entryAddress3.Text;
            }
            else
            {
                data.Add("Address3", entryAddress3.Text);
            }

            if (data.ContainsKey("Address4"))
            {
                data["Address4"] = entryAddress4.Text;
            }
            else
            {
                data.Add("Address4", entryAddress4.Text);
            }

            if (data.ContainsKey("City"))
            {
                data["City"] = entryCity.Text;
            }
            else
            {
                data.Add("City", entryCity.Text);
            }

            if (data.ContainsKey("ZipCode"))
            {
                data["ZipCode"] = entryZipCode.Text;
            }
            else
            {
                data.Add("ZipCode", entryZipCode.Text);
            }

            // The id comes from the field, not the picker, and is written as a decimal string; it
            // is "0" when no country id has been set or found yet. The country name itself is not
            // written.
            if (data.ContainsKey("CountryId"))
            {
                data["CountryId"] = countryId.ToString();
            }
            else
            {
                data.Add("CountryId", countryId.ToString());
            }

            if (data.ContainsKey("State"))
            {
                data["State"] = pickerState.SelectedItem;
            }
            else
            {
                data.Add("State", pickerState.SelectedItem);
            }
        }

        /// <summary>
        /// Rebuilds the layout in three stages: reset every caption, placeholder and caption width,
        /// detach all children from the grid and input, then let the AddressType case set labels
        /// and insert controls. Exceptions are shown as an error toast on CurrentPage instead of
        /// propagating.
        /// </summary>
        private void RenderControls()
        {
            try
            {
                // caption1 and caption2 label the first two address lines; with
                // IsPropertyAddressBlock they become Name and Address, otherwise Address and an
                // empty label.
                var caption1 = "Address";
                var caption2 = "";
                if (IsPropertyAddressBlock)
                {
                    caption1 = "Name";
                    caption2 = "Address";
                }

                // Address1's required flag is cleared here before the switch re-applies IsRequired
                // to the field each layout chooses.
                entryAddress1.IsRequired = false;
                entryAddress1.Caption = "";
                entryAddress2.Caption = "";
                entryAddress3.Caption = "";
                entryAddress4.Caption = "";
                entryCity.Caption = "";
                pickerState.Caption = "";
                entryZipCode.Caption = "";
                pickerCountry.Caption = "";

                entryAddress1.Placeholder = "";
                entryAddress2.Placeholder = "";
                entryAddress3.Placeholder = "";
                entryAddress4.Placeholder = "";
                entryCity.Placeholder = "";
                pickerState.Placeholder = "";
                entryZipCode.Placeholder = "";
                pickerCountry.Placeholder = "";

                // With captions visible and a width of 0 or less, existing caption widths are
                // kept, so a width of 0 from hidden captions persists after captions are turned
                // back on until a positive width is set.
                if (isCaptionVisible)
                {
                    if (captionWidth > 0)
                    {
                        entryAddress1.CaptionWidth = captionWidth;
                        entryAddress2.CaptionWidth = captionWidth;
                        entryAddress3.CaptionWidth = captionWidth;
                        entryAddress4.CaptionWidth = captionWidth;
                        entryCity.CaptionWidth = captionWidth;
                        pickerState.CaptionWidth = captionWidth;
                        entryZipCode.CaptionWidth = captionWidth;
                        pickerCountry.CaptionWidth = captionWidth;
                    }
                }
                else
                {
                    entryAddress1.CaptionWidth = 0;
                    entryAddress2.CaptionWidth = 0;
                    entryAddress3.CaptionWidth = 0;
                    entryAddress4.CaptionWidth = 0;
                    entryCity.CaptionWidth = 0;
                    pickerState.CaptionWidth = 0;
                    entryZipCode.CaptionWidth = 0;
                    pickerCountry.CaptionWidth = 0;
                }

                // Clearing the grid detaches city, state, zip and Address4 from it so they can be
                // placed directly in input by the Japan and Korea layouts.
                gridCityStateZip.ColumnDefinitions.Clear();
                gridCityStateZip.Children.Clear();

                // Each control is removed only if present, since a given layout may not have
                // inserted it; Address4 is removed here because Japan and Korea place it directly
                // in input.
                if (input.Children.Contains(entryAddress1))
                {
                    input.Children.Remove(entryAddress1);
                }
                if (input.Children.Contains(entryAddress2))
                {
                    input.Children.Remove(entryAddress2);
                }
                if (input.Children.Contains(entryAddress3))
                {
                    input.Children.Remove(entryAddress3);
                }
                if (input.Children.Contains(entryAddress4))
                {
                    input.Children.Remove(entryAddress4);
                }
                if (input.Children.Contains(entryCity))
                {
                    input.Children.Remove(entryCity);
                }
                if (input.Children.Contains(pickerState))
                {
                    input.Children.Remove(pickerState);
                }
                if (input.Children.Contains(entryZipCode))
                {
                    input.Children.Remove(entryZipCode);
                }
                if (input.Children.Contains(gridCityStateZip))
                {
                    input.Children.Remove(gridCityStateZip);
                }
                // The country picker is never removed. On the first call it is inserted into
                // input; every later Insert(0, ...) lands above it, so it always ends up last.
                if (!input.Children.Contains(pickerCountry))
                {
                    input.Children.Insert(0, pickerCountry);
                }

                entryZipCode.VerticalOptions = LayoutOptions.EndAndExpand;
                entryAddress4.VerticalOptions = LayoutOptions.EndAndExpand;
                entryCity.VerticalOptions = LayoutOptions.EndAndExpand;
                pickerState.VerticalOptions = LayoutOptions.EndAndExpand;
                // The grid's top padding and column spacing are set to 10 on every render,
                // overriding the zero spacing from its initializer.
                gridCityStateZip.Padding = new Thickness(0, 10, 0, 0);
                gridCityStateZip.ColumnSpacing = 10;

                // Each case inserts at index 0 in reverse visual order. For Europe, inserting
                // grid, Address3, Address2, Address1 yields Address1, Address2, Address3, the city
                // and post code row, then Country. An unlisted value hits default and leaves only
                // the country picker.
                switch (AddressType)
                {
                    case AddressTypeEnum.Europe:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            entryZipCode.Caption = "Post Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Two equal star columns give city and post code half the row each.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.UK:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            // This branch puts the County label in Address4's placeholder, so
                            // Address4 shows it as a placeholder whether or not captions are
                            // visible.
                            entryAddress4.Placeholder = "County";
                            entryZipCode.Caption = "Post Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            entryAddress4.Placeholder = "County";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Three equal columns hold city, county (Address4) and post code, each a
                        // third of the width.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryAddress4, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.US:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            // Address3 gets the County label only when DisplayCountyForUSFormat is
                            // set; otherwise it keeps an empty caption and placeholder.
                            entryAddress3.Caption = DisplayCountyForUSFormat ? "County" : "";
                            entryCity.Caption = "City";
                            pickerState.Caption = "State";
                            entryZipCode.Caption = "Zip";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryAddress3.Placeholder = DisplayCountyForUSFormat ? "County" : "";
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Zip";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Three star columns are always added; with the state picker hidden, zip
                        // sits in column 1 and column 2 stays empty, so city and zip each still
                        // take only a third.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        if (IsStateVisible)
                        {
                            gridCityStateZip.Children.Add(pickerState, 1, 0);
                            gridCityStateZip.Children.Add(entryZipCode, 2, 0);
                        }
                        else
                        {
                            gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        }
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Canada:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            pickerState.Caption = "Province";
                            entryZipCode.Caption = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "Province";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        // The Canada layout matches the US one apart from its labels, with
                        // Province for the state picker and no county option.
                        entryAddress1.IsRequired = IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        if (IsStateVisible)
                        {
                            gridCityStateZip.Children.Add(pickerState, 1, 0);
                            gridCityStateZip.Children.Add(entryZipCode, 2, 0);
                        }
                        else
                        {
                            gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        }
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Japan:
                        if (isCaptionVisible)
                        {
                            entryZipCode.Caption = "Postal Code";
                            entryCity.Caption = "City";
                            entryAddress4.Caption = "District";
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryZipCode.Placeholder = "Postal Code";
                            entryCity.Placeholder = "City";
                            entryAddress4.Placeholder = "District";
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            pickerCountry.Placeholder = "Country";
                        }

                        // Japan marks the postal code rather than Address1 as required, matching
                        // its postal-code-first order.
                        entryZipCode.IsRequired = IsRequired;

                        // Reverse insertion gives Postal Code, City, District (Address4),
                        // Address1, Address2, then Country; there is no grid row, and Address3 and
                        // the state picker are not shown.
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        input.Children.Insert(0, entryAddress4);
                        input.Children.Insert(0, entryCity);
                        input.Children.Insert(0, entryZipCode);

                        break;
                    case AddressTypeEnum.China:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            entryZipCode.Caption = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        // China shows Address1, Address2, then the city and postal code row;
                        // Address3 is left out.
                        entryAddress1.IsRequired = IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Australia:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            pickerState.Caption = "State";
                            entryZipCode.Caption = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // The Australia row follows the US rule: three columns, with zip moving to
                        // column 1 when the state picker is hidden.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        if (IsStateVisible)
                        {
                            gridCityStateZip.Children.Add(pickerState, 1, 0);
                            gridCityStateZip.Children.Add(entryZipCode, 2, 0);
                        }
                        else
                        {
                            gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        }
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Singapore:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = caption1;
                            entryAddress2.Caption = caption2;
                            entryCity.Caption = "City";
                            entryZipCode.Caption = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = caption1;
                            entryAddress2.Placeholder = caption2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Singapore matches Europe's structure, two-column city and postal code
                        // row under three address lines, with Postal Code labels.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Korea:
                        if (isCaptionVisible)
                        {
                            // Korea uses fixed labels and ignores IsPropertyAddressBlock, with
                            // Address2 to Address4 carrying region, district and street number.
                            entryAddress1.Caption = "Name";
                            entryZipCode.Caption = "Postal Code";
                            entryAddress2.Caption = "DoOrMetro";
                            entryCity.Caption = "City";
                            entryAddress3.Caption = "District1, District2";
                            entryAddress4.Caption = "Street Number";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = "Name";
                            entryZipCode.Placeholder = "Postal Code";
                            entryAddress2.Placeholder = "DoOrMetro";
                            entryCity.Placeholder = "City";
                            entryAddress3.Placeholder = "District1, District2";
                            entryAddress4.Placeholder = "Street Number";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Reverse insertion yields Address1, Postal Code, Address2, City,
                        // Address3, Address4, then Country, all stacked without a grid row.
                        input.Children.Insert(0, entryAddress4);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryCity);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryZipCode);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    case AddressTypeEnum.Mexico:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = "Name";
                            entryAddress2.Caption = "Address";
                            entryCity.Caption = "City";
                            // In this branch the State label goes to the picker's placeholder, so
                            // it appears as a placeholder in both caption modes.
                            pickerState.Placeholder = "State";
                            entryZipCode.Caption = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = "Name";
                            entryAddress2.Placeholder = "Address";
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = IsRequired;

                        // Mexico uses the three-column row with the state rule, but shows only
                        // Address1 and Address2 above it.
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        if (IsStateVisible)
                        {
                            gridCityStateZip.Children.Add(pickerState, 1, 0);
                            gridCityStateZip.Children.Add(entryZipCode, 2, 0);
                        }
                        else
                        {
                            gridCityStateZip.Children.Add(entryZipCode, 1, 0);
                        }
                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);

                        break;
                    default:
                        break;
                }
                // Reapplied on every render, so a value set through IsCountryEnabled lasts only
                // until the next re-render, after which the configuration decides.
                pickerCountry.IsEnabled = !talrarelConfigurations.IsCountryFixed;
            }
            catch (Exception ex)
            {
                CurrentPage.DisplayToast(ex.Message, ToastType.Error, "");
            }
        }

        /// <summary>
        /// Re-serializes the whole AddressInfo, so inputValue always holds every tracked field, not
        /// just the one that just changed.
        /// </summary>
        private void SetValue()
        {
            inputValue = NewtonsoftUtil<AddressInfo>.SerializeObject(addressInfo);
        }

        /// <summary>
        /// Each change handler copies one control's current value into addressInfo and refreshes
        /// the serialized JSON.
        /// </summary>
        private void EntryAddressLine1_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address1 = entryAddress1.Text;
            SetValue();
        }

        private void EntryAddressLine2_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address2 = entryAddress2.Text;
            SetValue();
        }

        private void EntryAddressLine3_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address3 = entryAddress3.Text;
            SetValue();
        }

        private void EntryAddressLine4_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address4 = entryAddress4.Text;
            SetValue();
        }

        private void EntryCity_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.City = entryCity.Text;
            SetValue();
        }

        private void EntryZip_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.ZipCode = entryZipCode.Text;
            SetValue();
        }

        /// <summary>
        /// Index -1 means no selection, so states, id and layout are left as they were and only
        /// addressInfo.Country is refreshed.
        /// </summary>
        private void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pickerCountry.SelectedIndex != -1)
            {
                // The state list is reloaded by country name before the layout changes, so the
                // state picker already holds that country's states when it is placed.
                pickerState.ItemsSource = dalState.GetStates(pickerCountry.SelectedItem);
                var countryObj = dalCountry.GetCountry(pickerCountry.SelectedItem);
                if (countryObj != null)
                {
                    // The record's hMy is cast to int and its AddrType to AddressTypeEnum; for
                    // example an AddrType of 2 selects the US layout, and assigning AddressType
                    // re-renders through its setter.
                    countryId = (int)countryObj.hMy;
                    AddressType = (AddressTypeEnum)countryObj.AddrType;
                }
            }

            // Still runs when nothing is selected, recording whatever SelectedItem then holds.
            addressInfo.Country = pickerCountry.SelectedItem;
            SetValue();
        }

        /// <summary>
        /// Copies the state selection into addressInfo; reloading the state list for a new country
        /// can clear this selection as well.
        /// </summary>
        private void PickerState_SelectedIndexChanged(object sender, EventArgs e)
        {
            addressInfo.State = pickerState.SelectedItem;
            SetValue();
        }
    }
}
