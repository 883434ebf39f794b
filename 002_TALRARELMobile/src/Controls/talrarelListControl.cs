/*
 * Builds a collapsible picker. A tappable header shows a title and a summary of the chosen names.
 * Below it, a body holds an optional search bar and a scrolling stack of item rows. Each row is a
 * talrarelListControlItem built from Items, and its checked and unchecked events feed
 * OnItem_Checked and OnItem_Unchecked. Those handlers keep SelectedItem, SelectedItems and the
 * summary label in step, then raise OnSelectionChange. Search text, clear-all and forced re-check
 * requests reach the rows through MessagingCenter under names prefixed by a per-instance GUID, so
 * rows of other list controls do not react to them. Setting Items, IsMultipleSelection or
 * AllowNoSelection rebuilds every row.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelListControl : ContentView
	{
		/// <summary>
		/// Raised with a null sender and null args after a row's checked or unchecked handling;
		/// ClearSelectedItems does not raise it.
		/// </summary>
		public event EventHandler OnSelectionChange;

		private bool _isMultipleSelection;
		private bool _AllowNoSelection = true;

		private Label lblTitle;
		private Label lblSelectedItems;

		private StackLayout stkpMain;
		private StackLayout stkpHeader;
		private StackLayout stkpSearch;
		private StackLayout stkpBody;
		private StackLayout stkpItems;

		private ScrollView scrlItems;

		private SearchBar txtSearch;

		/// <summary>
		/// Row currently on in single-selection mode; when another row is checked it is switched
		/// off directly, so only one radio shows on.
		/// </summary>
		private talrarelListControlItem lastCheckedItem;

		private View initialSeparator;

		/// <summary>
		/// Set to a new GUID in the constructor and used as the prefix of every Search, Clear and
		/// Check message name, so only this control's rows receive them.
		/// </summary>
		private string ItemIdentity = "";

		private List<talrarelListItem> _items = new List<talrarelListItem>();
		private talrarelListItem _selectedItem;
		/// <summary>
		/// Filled only in multiple-selection mode; single mode tracks just SelectedItem.
		/// </summary>
		private List<talrarelListItem> _selectedItems = new List<talrarelListItem>();

		/// <summary>
		/// Assigning rebuilds the rows. The list is kept by reference, so items added to it later
		/// appear only after another rebuild.
		/// </summary>
		public List<talrarelListItem> Items
		{
			set
			{
				_items = value;
				LoadListViewContent();
			}
			get
			{
				return _items;
			}
		}
		public talrarelListItem SelectedItem
		{
			set
			{
				_selectedItem = value;
			}
			get
			{
				return _selectedItem;
			}
		}
		public List<talrarelListItem> SelectedItems { get { return _selectedItems; } }

		public Color HeaderBackgroundColor
		{
			set
			{
				stkpHeader.BackgroundColor = value;
			}
		}
		public Color ItemsBackgroundColor
		{
			set
			{
				stkpBody.BackgroundColor = value;
			}
		}
		public double TitleFontSize
		{
			set
			{
				lblTitle.FontSize = value;
			}
		}
		public FontAttributes TitleFontAttributes
		{
			set
			{
				lblTitle.FontAttributes = value;
			}
		}
		public Color TitleTextColor
		{
			set
			{
				lblTitle.TextColor = value;
			}
		}
		public double SelectedItemsFontSize
		{
			set
			{
				lblSelectedItems.FontSize = value;
			}
		}
		public Color SelectedItemsTextColor
		{
			set
			{
				lblSelectedItems.TextColor = value;
			}
		}
		public bool IsMultipleSelection
		{
			set
			{
				_isMultipleSelection = value;
				LoadListViewContent();
			}
			get
			{
				return _isMultipleSelection;
			}
		}
		public bool AllowNoSelection
		{
			set
			{
				_AllowNoSelection = value;
				LoadListViewContent();
			}
			get
			{
				return _AllowNoSelection;
			}
		}
		public string Title
		{
			set
			{
				lblTitle.Text = value;
			}
			get
			{
				return lblTitle.Text;
			}
		}
		public Boolean IsSearchEnabled
		{
			set
			{
				stkpSearch.IsVisible = value;
			}
		}
		/// <summary>
		/// Hiding the header keeps the body shown for good, since the header tap is the only thing
		/// that toggles it; showing the header collapses the body.
		/// </summary>
		public Boolean IsHeaderVisible
		{
			set
			{
				stkpBody.IsVisible = !value;
				stkpHeader.IsVisible = value;
			}
		}
		/// <summary>
		/// Fixes the scroll view height so a long list scrolls inside the control instead of making
		/// it taller.
		/// </summary>
		public double CustomHeight
		{
			set
			{
				scrlItems.HeightRequest = value;
			}
		}
		public Boolean ShowInitialSeparator
		{
			set
			{
				initialSeparator.IsVisible = false;
			}
		}

		/// <summary>
		/// A null list keeps the empty default list, which renders a "No items found." label.
		/// </summary>
		public talrarelListControl(List<talrarelListItem> listOfItems)
		{
			ItemIdentity = Guid.NewGuid().ToString();

			if (listOfItems != null)
			{
				_items = listOfItems;
			}

			var imgToggle = new Image
			{
				Source = "icon_expand.png",
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var stkToggle = new StackLayout
			{
				Padding = 10,
				Spacing = 0,
				BackgroundColor = Color.Transparent,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					imgToggle
				}
			};

			lblTitle = new Label
			{
				Text = "Title",
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalOptions = LayoutOptions.Center,
			};
			lblSelectedItems = new Label
			{
				Text = "Choose...",
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			var stkpLbls = new StackLayout
			{
				Padding = new Thickness(5, 3, 0, 3),
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children =
				{
					lblTitle,
					lblSelectedItems
				}
			};

			var imgClear = new Image
			{
				Source = "icon_clear.png",
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var stkClear = new StackLayout
			{
				Padding = 10,
				Spacing = 0,
				BackgroundColor = Color.Transparent,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					imgClear
				}
			};

			stkpHeader = new StackLayout
			{
				Padding = 5,
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.Transparent,
				Children =
				{
					stkToggle,
					stkpLbls,
					stkClear
				}
			};

			initialSeparator = GetSeparator();

			txtSearch = new SearchBar
			{
				TextColor = Color.Black,
				Placeholder = "Search...",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			stkpSearch = new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Children =
				{
					txtSearch,
					GetSeparator()
				}
			};

			stkpItems = new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent
			};

			scrlItems = new ScrollView
			{
				Padding = 0,
				BackgroundColor = Color.Transparent,
				Content = stkpItems
			};

			stkpBody = new StackLayout
			{
				IsVisible = false,
				Spacing = 0,
				Padding = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Children =
				{
					initialSeparator,
					stkpSearch,
					scrlItems
				}
			};

			stkpMain = new StackLayout
			{
				Spacing = 0,
				Padding = 0,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Children =
				{
					stkpHeader,
					stkpBody
				}
			};

			Padding = 0;
			BackgroundColor = Color.Transparent;

			Content = stkpMain;

			// Tapping the header expands or collapses the body and swaps the toggle icon to match
			// its new state.
			stkpHeader.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					stkpBody.IsVisible = !stkpBody.IsVisible;

					if (stkpBody.IsVisible)
					{
						imgToggle.Source = "icon_collapse.png";
					}
					else
					{
						imgToggle.Source = "icon_expand.png";
					}
				})
			});

			// Ignored while AllowNoSelection is false, because ClearSelectedItems checks that
			// flag.
			stkClear.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					ClearSelectedItems();
				})
			});

			// A null new value, as when the search is cleared, is sent as an empty string, which
			// makes every row visible again.
			txtSearch.TextChanged += (sender, args) =>
			{
				if (args.NewTextValue == null)
				{
					MessagingCenter.Send<talrarelListControl, string>(this, ItemIdentity + "Search", "");
				}
				else
				{
					MessagingCenter.Send<talrarelListControl, string>(this, ItemIdentity + "Search", txtSearch.Text);
				}
			};

			// Runs last because rows subscribe to messages under ItemIdentity and are added to
			// stkpItems, so both must already exist.
			LoadListViewContent();
		}

		/// <summary>
		/// Discards and recreates every row. Each row gets the current mode and a last-row flag so
		/// the final row has no separator: with 3 items, only index 2 gets true.
		/// </summary>
		private void LoadListViewContent()
		{
			stkpItems.Children.Clear();

			if (Items.Count > 0)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					talrarelListControlItem oViewCell = new talrarelListControlItem(Items[i], ItemIdentity, IsMultipleSelection, (i == Items.Count - 1));

					oViewCell.OnItemChecked += (sender, args) =>
					{
						OnItem_Checked(sender, args);
						if (OnSelectionChange != null)
						{
							OnSelectionChange(null, null);
						}
					};

					oViewCell.OnItemUnChecked += (sender, args) =>
					{
						OnItem_Unchecked(sender, args);
						if (OnSelectionChange != null)
						{
							OnSelectionChange(null, null);
						}
					};

					// Handlers are attached before this call because SetItemAsDefault raises
					// OnItemChecked directly. That way preselected items pass through
					// OnItem_Checked and fill SelectedItem, SelectedItems and the summary label.
					if (Items[i].IsSelected)
					{
						oViewCell.SetItemAsDefault();
					}

					stkpItems.Children.Add(oViewCell.View);
				}
			}
			else
			{
				stkpItems.Children.Add(new Label
				{
					Text = "No items found.",
					TextColor = Color.Black,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.CenterAndExpand
				});
			}
		}

		/// <summary>
		/// In multiple mode the item is appended and SelectedItem follows the latest check. In
		/// single mode the previous row is switched off silently, without raising its unchecked
		/// event, and SelectedItem simply moves to the new item.
		/// </summary>
		private void OnItem_Checked(object sender, talrarelListControlEventArgs args)
		{
			if (IsMultipleSelection)
			{
				SelectedItem = args.SelectedItem;
				SelectedItems.Add(args.SelectedItem);
				UpdateSelectedItemsLable();
			}
			else
			{
				if (lastCheckedItem != null)
				{
					lastCheckedItem.imgToggle.Source = lastCheckedItem.RadioOff;
					lastCheckedItem.isChecked = false;
				}

				lastCheckedItem = ((talrarelListControlItem)sender);
				SelectedItem = args.SelectedItem;

				lblSelectedItems.Text = SelectedItem.Name;
			}
		}
		private void OnItem_Unchecked(object sender, talrarelListControlEventArgs args)
		{
			// Applies when an empty selection is not allowed and this uncheck would leave nothing
			// chosen, that is in single mode or for the last of the multiple selections. The row
			// is then told through the Check message to turn itself back on, and the selection
			// state is left unchanged. Example: in single mode with B on, tapping B sets its
			// isChecked to false, the Check message flips it back on, and SelectedItem stays B.
			if (!AllowNoSelection && args.SelectedItem != null && (!IsMultipleSelection || SelectedItems.Count == 1))
			{
				MessagingCenter.Send<talrarelListControlItem>((talrarelListControlItem)sender, ItemIdentity + "Check");
			}
			else
			{
				if (IsMultipleSelection)
				{
					// Removes the first entry equal to the item, as found by IndexOf.
					SelectedItems.RemoveAt(SelectedItems.IndexOf(args.SelectedItem));
					UpdateSelectedItemsLable();
				}
				else
				{
					lastCheckedItem = null;
					SelectedItem = null;

					lblSelectedItems.Text = "Choose...";
				}
			}
		}

		private View GetSeparator()
		{
			return new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = Color.Gray
			};
		}

		/// <summary>
		/// Resets the state and sends Clear, so each checked row turns its image off without
		/// raising events; OnSelectionChange therefore does not fire.
		/// </summary>
		private void ClearSelectedItems()
		{
			if (AllowNoSelection)
			{
				lblSelectedItems.Text = "Choose...";
				lastCheckedItem = null;
				SelectedItem = null;
				SelectedItems.Clear();

				MessagingCenter.Send<talrarelListControl>(this, ItemIdentity + "Clear");
			}
		}

		/// <summary>
		/// Joins the names by appending ", " after each one and then trimming the last two
		/// characters: A and B give "A, B, " and then "A, B". An empty selection falls back to
		/// "Choose...".
		/// </summary>
		private void UpdateSelectedItemsLable()
		{
			lblSelectedItems.Text = "";

			foreach (talrarelListItem item in SelectedItems)
			{
				lblSelectedItems.Text += item.Name + ", ";
			}

			if (lblSelectedItems.Text == "")
			{
				lblSelectedItems.Text = "Choose...";
			}
			else
			{
				lblSelectedItems.Text = lblSelectedItems.Text.Substring(0, lblSelectedItems.Text.Length - 2);
			}
		}
	}
}
