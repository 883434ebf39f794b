/*
 * Builds the app's drawer layout and drives its detail page from the chosen menu set. The master
 * page stacks a custom section, a menu-set tab bar, a scrollable menu and a bottom toolbar.
 * Callers register menu sets through AddMenuSet, which forwards to GetMenuSet; each registered set
 * becomes a tab and is stored under its home page type's name. Choosing a tab, or registering a
 * set as default, runs LoadMenuSet: it shows that set's menu, creates its home page as the new
 * detail and subscribes to its item clicks once. Theme values are applied only when theming is on,
 * and each one only when its style string is not blank.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Base Layout for Entire App   
    /// </summary>
    public class talrarelMasterDetail : MasterDetailPage
    {


        //variable
        ContentPage masterPage;
        /// <summary>
        /// Root layout of the drawer; the constructor fills its children in a fixed top-to-bottom
        /// order.
        /// </summary>
        talrarelStackLayout mainContent = null;
        /// <summary>
        /// Backing field for Menu; it stays null until a set is loaded or the Menu getter creates
        /// an empty one.
        /// </summary>
        talrarelMenuSet menuStack = null;
        /// <summary>
        /// Registered menu sets, keyed by the short Name of their home page type; its Count decides
        /// whether the tab bar is shown.
        /// </summary>
        Dictionary<string, talrarelMenuSet> dicMenuSets = new Dictionary<string, talrarelMenuSet>();
        /// <summary>
        /// Menu sets whose OnMenuItemClicked handler is already attached, so switching back to a
        /// tab does not attach a second handler that would load the detail twice.
        /// </summary>
        HashSet<talrarelMenuSet> wiredMenuSets = new HashSet<talrarelMenuSet>();

        /// <summary>
        /// The getter creates an empty set on first use but does not place it in menuView; only the
        /// setter changes what the drawer shows.
        /// </summary>
        public talrarelMenuSet Menu
        {
            get
            {

                if (menuStack == null)
                {
                    menuStack = new talrarelMenuSet();
                }
                return menuStack;
            }

            set
            {

                menuStack = value;
                // Replacing the scroll view's content is what swaps the visible menu; assigning
                // the field alone would leave the old menu on screen.
                menuView.Content = menuStack;



            }
        }



        public string MenuAssemblyName { get; set; }

        /// <summary>
        /// Menu Scroll View
        /// </summary>
        ScrollView menuView = new ScrollView();
        /// <summary>
        /// Holds one tab per registered menu set; GetMenuSet hides it while fewer than two sets
        /// exist.
        /// </summary>
        talrarelTabBar menuSetTab = new talrarelTabBar();


        /// <summary>
        /// TALRAREL Custom Bottom Bar
        /// </summary>
        talrarelToolbar bottombuttonsbar = new talrarelToolbar()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// Add Custom Section
        /// </summary>
        public talrarelStackLayout CustomSection { get; set; } = new talrarelStackLayout();

        /// <summary>
        /// Drawer Width
        /// </summary>
        public double DrawerWidth { get; set; }

        //events
        /// <summary>
        /// On Bottom Bar Button Clicked Event Handler
        /// </summary>
        public event EventHandler<ToolbarItemClickedEventArgs> OnBottomBarButtonClicked;

        /// <summary>
        /// Constructor
        /// </summary>
        public talrarelMasterDetail()
        {

            // init
            masterPage = new ContentPage();
            menuView.VerticalOptions = LayoutOptions.FillAndExpand;
            menuView.HorizontalOptions = LayoutOptions.FillAndExpand;

            menuSetTab.VerticalOptions = LayoutOptions.Start;
            // The 25-unit top padding pushes the custom section, and everything below it, down
            // from the top edge of the drawer.
            CustomSection.Padding = new Thickness(0, 25, 0, 0);


            // Main
            mainContent = new talrarelStackLayout() { Spacing = 0 };
            // Children sit at indices 0 to 3 from top to bottom. menuView is the only
            // FillAndExpand child vertically, so it takes the spare height and the bottom bar
            // stays at the bottom.
            mainContent.Children.Add(CustomSection);//0 
            mainContent.Children.Add(menuSetTab);//1
            mainContent.Children.Add(menuView);//2
            mainContent.Children.Add(bottombuttonsbar);//3


            // Theme.SetTheme runs before any talrarelStyle value is read. Any blank style string
            // leaves that control property at its default.
            if (talrarelConfigurations.ApplyTheme)
            {
                Theme.SetTheme(0, "", "");

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor))
                {
                    menuSetTab.SelectedBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize))
                {
                    // int.Parse uses the current culture and throws FormatException on a value
                    // such as "24.5", so the icon size must be a whole number.
                    menuSetTab.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor))
                {
                    menuSetTab.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor))
                {
                    menuSetTab.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape))
                {
                    menuSetTab.IconShape = Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape.GetShape();

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor))
                {
                    menuSetTab.SelectedIconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor))
                {
                    menuSetTab.SelectedIconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.BackgroundColor))
                {
                    bottombuttonsbar.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.Padding))
                {
                    bottombuttonsbar.Padding = Theme.talrarelStyle.MasterDetailPage.BottomBar.Padding.GetThickness();

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.Spacing))
                {
                    // Unlike the integer sizes, spacing is parsed with the invariant culture, so
                    // "2.5" means 2.5 whatever the device locale is.
                    bottombuttonsbar.Spacing = double.Parse(Theme.talrarelStyle.MasterDetailPage.BottomBar.Spacing, System.Globalization.CultureInfo.InvariantCulture);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconSize))
                {
                    bottombuttonsbar.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconColor))
                {
                    bottombuttonsbar.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconBackgroundColor))
                {
                    bottombuttonsbar.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconBackgroundColor);

                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconShape))
                {
                    bottombuttonsbar.IconShape = Theme.talrarelStyle.MasterDetailPage.BottomBar.IconShape.GetShape();

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor))
                {
                    // The same color goes on both the stack and the page, so any drawer area the
                    // stack does not cover matches it.
                    mainContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor);
                    masterPage.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor);

                }
            }

            // Add To Master
            masterPage.Content = mainContent;

            // Master Name
            masterPage.Title = "Menu";

            // set Master
            this.Master = masterPage;




        }
        /// <summary>
        /// Set Main Content To Detail
        /// </summary>
        /// <param name="homePage"></param>
        /// <param name="MenuSetName"></param>
        /// <param name="HomePageIcon"></param>
        /// <param name="menu"></param>
        /// <param name="defaultMenuset"></param>
        public void AddMenuSet(talrarelBaseContentPage homePage, string MenuSetName, IconSet HomePageIcon, talrarelMenuSet menu, bool defaultMenuset = false)
        {
            // Only the runtime type of homePage is kept and the instance itself is dropped,
            // because LoadMenuSet builds a fresh page from the type. homePage must not be null.
            Type type = homePage.GetType();

            GetMenuSet(type, MenuSetName, HomePageIcon, menu, defaultMenuset);
        }
        /// <summary>
        /// Set Main Content To Detail
        /// </summary>
        /// <typeparam name="HomePageType"></typeparam>
        /// <param name="MenuSetName"></param>
        /// <param name="HomePageIcon"></param>
        /// <param name="menu"></param>
        /// <param name="defaultMenuset"></param>
        public void AddMenuSet<HomePageType>(string MenuSetName, IconSet HomePageIcon, talrarelMenuSet menu, bool defaultMenuset = false)
        {
            // HomePageType has no constraint, so a wrong type is not caught here. It fails only
            // when the set is loaded: the type needs a public parameterless constructor and must
            // cast to talrarelBaseContentPage.
            Type type = typeof(HomePageType);

            GetMenuSet(type, MenuSetName, HomePageIcon, menu, defaultMenuset);
        }


        /// <summary>
        /// Registers a menu set rather than returning one. It stamps the home type, icon and name
        /// onto menu, builds and themes a tab item, adds the tab, records the set, loads it if
        /// default, and then updates the tab bar's visibility.
        /// </summary>
        public void GetMenuSet(Type homePageType, string MenuSetName, IconSet HomePageIcon, talrarelMenuSet menu, bool defaultMenuset = false)
        {
  

            // Set Menu Home Page
            menu.MenuHome = homePageType;
            menu.MenuIcon = HomePageIcon;
            menu.MenuName = MenuSetName;

            //Add to Menuset
            var tabbarItem = new talrarelTabBar.TabBarItem(defaultMenuset, "") { Icon = HomePageIcon };
            // The lambda captures this call's menu, so each tab always loads its own set, however
            // many sets are added later.
            tabbarItem.SwitchTabs += (a, c) => LoadMenuSet(menu);


            // Tab items get the same group bar theme values as the tab bar in the constructor,
            // plus BackgroundColor and Padding.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.BackgroundColor))
                {
                    tabbarItem.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize))
                {
                    tabbarItem.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor))
                {
                    tabbarItem.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape))
                {
                    tabbarItem.IconShape = Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape.GetShape();

                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor))
                {
                    tabbarItem.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor))
                {
                    tabbarItem.SelectedIconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor))
                {
                    tabbarItem.SelectedIconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor))
                {
                    tabbarItem.SelectedBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.Padding))
                {
                    tabbarItem.Padding = Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.Padding.GetThickness();
                }

            }




            // The tab is added before the dictionary entry. A second set whose home type has the
            // same Name, even from another namespace, makes Dictionary.Add throw
            // ArgumentException, and the tab stays added anyway.
            menuSetTab.AddTabBarItem(tabbarItem);


            //add to dictionary
            dicMenuSets.Add(menu.MenuHome.Name, menu);



            // The default set is loaded at once. If several sets are registered as default, the
            // one registered last ends up as the visible menu and detail.
            if (defaultMenuset)//if pass true you want menu set to be default 
            {
                LoadMenuSet(menu);
            }


            // With one set the bar is hidden. Registering a second set makes it visible, because
            // the check is recomputed on every registration.
            menuSetTab.IsVisible = dicMenuSets.Count > 1;

        }

        /// <summary>
        ///  Bottom Bar Buttons
        /// </summary>
        /// <param name="buttonName"></param>
        /// <param name="buttonIcon"></param>
        public void AddBottomBarButton(string buttonName, IconSet buttonIcon, talrarelIconTile.TextPositions textPosition = talrarelIconTile.TextPositions.DoNotShow)
        {

            //add buttons
            bottombuttonsbar.AddLink(buttonName, buttonIcon, textPosition);


            //add ontappedevent
            bottombuttonsbar.OnToolbarLinkClicked += (sender, e) =>
            {
                // Each call attaches its own handler to the toolbar's one click event, so every
                // click runs all handlers. This name check makes only the matching one raise; two
                // buttons with the same name would both raise.
                if (e.LinkName == buttonName)
                {
                    // Page is null because these buttons do not navigate; subscribers decide what
                    // to do from LinkName alone.
                    OnBottomBarButtonClicked?.Invoke(this, new ToolbarItemClickedEventArgs
                    {
                        Page = null,
                        LinkName = buttonName
                    });
                }

            };

        }

        /// <summary>
        /// Load Menu Set
        /// </summary>
        /// <param name="menu"></param>
        void LoadMenuSet(talrarelMenuSet menu)
        {
            // The menu must be set first, because SetSelectedMenuItemBackground walks
            // Menu.MenuItems, and the handler below is attached through Menu.
            Menu = menu;





            //launch home page 
            if (menu.MenuHome != null)
            {
                // On Android the navigation page is built with hasNavigationBar false, elsewhere
                // true. The last argument, true, makes talrarelNavigationPage mark the page as a
                // detail page and keep its menu icon.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // A new home page instance is created on every load, so switching tabs and
                    // back does not keep the earlier page's state.
                    Detail = new talrarelNavigationPage(this, (talrarelBaseContentPage)Activator.CreateInstance(menu.MenuHome), false, true);
                }
                else
                {
                    Detail = new talrarelNavigationPage(this, (talrarelBaseContentPage)Activator.CreateInstance(menu.MenuHome), true, true);

                }
                // Highlights the menu item whose MenuPage is exactly the home type and resets all
                // other items.
                SetSelectedMenuItemBackground(menu.MenuHome);
            }




            //set menu item event
            if (wiredMenuSets.Add(menu))
            Menu.OnMenuItemClicked += (o, e) =>
            {
                // Items that carry no page are ignored here. Items with a page go through
                // LoadDetail, which also closes the drawer and updates the highlight.
                if (e.Page != null)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        LoadDetail((new talrarelNavigationPage(this, e.Page, false, true)));

                    }
                    else
                    {

                        LoadDetail(new talrarelNavigationPage(this, e.Page, true, true));
                    }

                }
            };


        }


        /// <summary>
        /// Set Selected Menu Item
        /// </summary>
        /// <param name="page"></param>
        void SetSelectedMenuItemBackground(Type page)
        {
            // Matching uses exact Type equality, so a page that subclasses an item's MenuPage does
            // not highlight that item.
            for (int i = 0; i < Menu.MenuItems.Count; i++)
            {
                if (Menu.MenuItems[i].MenuPage == page)
                {
                    if (talrarelConfigurations.ApplyTheme)
                    {
                        // The selected item gets the SelectedItem background and a highlighter in
                        // StatusIconColor.
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                        {
                            Menu.MenuItems[i].BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);

                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
                        {
                            Menu.MenuItems[i].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);

                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
                        {
                            Menu.MenuItems[i].MenuVerticalHighlighter.Color = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);

                        }
                    }

                }
                else
                {
                    // Other items always lose their background, even with theming off. Their
                    // highlighter is painted with the SelectedItem color instead of
                    // StatusIconColor.
                    Menu.MenuItems[i].BackgroundColor = Color.Transparent;
                    if (talrarelConfigurations.ApplyTheme)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                        {
                            Menu.MenuItems[i].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);

                        }
                    }

                    if (talrarelConfigurations.ApplyTheme)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                        {
                            Menu.MenuItems[i].MenuVerticalHighlighter.Color = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);

                        }
                    }
                }

            }

        }
        /// <summary>
        /// Generic Load Detailed Page
        /// </summary>
        /// <param name="PageInstance"></param>
        public void LoadDetail(NavigationPage PageInstance)
        {
            // The drawer is closed first, so the new detail is not left hidden behind the open
            // menu.
            IsPresented = false;
            Detail = PageInstance;
            // The highlight follows the root page of the stack, index 0, not the top page; an
            // empty stack leaves the current highlight as it was.
            if (PageInstance.Navigation.NavigationStack.Count > 0)
            {
                SetSelectedMenuItemBackground(PageInstance.Navigation.NavigationStack[0].GetType());
            }
        }


    }

}
