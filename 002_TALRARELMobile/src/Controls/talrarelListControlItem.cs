/*
 * Renders one selectable row: a name label and a 30-unit radio or checkbox image, followed by a
 * silver separator unless it is the last row. A tap flips isChecked, swaps the image to suit the
 * current mode and raises OnItemChecked or OnItemUnChecked. The row also listens on
 * MessagingCenter, under names prefixed with the owning list's identity, for search filtering,
 * clear and forced re-check messages.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelListControlItem : ViewCell
	{
		public event EventHandler<talrarelListControlEventArgs> OnItemChecked;
		public event EventHandler<talrarelListControlEventArgs> OnItemUnChecked;

		private talrarelListItem lstOpt;
		private bool isMultipleSelection;
		/// <summary>
		/// Public so the owning list can switch a row off directly in single-selection mode.
		/// </summary>
		public bool isChecked;

		public string RadioOn = "icon_on_single.png";
		public string RadioOff = "icon_off_single.png";
		public string CheckOn = "icon_on_multi.png";
		public string CheckOff = "icon_off_multi.png";

		private StackLayout stkpMain;
		private Label lblItem;
		public Image imgToggle;
		private Grid oItemGrid;

		public talrarelListControlItem(talrarelListItem lOpt, string itemIdentity, bool isMultiple, bool isLastItem = false)
		{
			lstOpt = lOpt;
			isMultipleSelection = isMultiple;

			lblItem = new Label
			{
				Text = lstOpt.Name,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			imgToggle = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};

			if (isMultipleSelection)
			{
				imgToggle.Source = CheckOff;
			}
			else
			{
				imgToggle.Source = RadioOff;
			}

			isChecked = false;

			oItemGrid = new Grid
			{
				Padding = new Thickness(15, 7, 15, 7),
				BackgroundColor = Color.Transparent
			};

			oItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// This fixed 30-unit column matches the image's WidthRequest; the label takes the
			// remaining width.
			oItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

			oItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			oItemGrid.Children.Add(lblItem, 0, 0);
			oItemGrid.Children.Add(imgToggle, 1, 0);

			stkpMain = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};

			stkpMain.Children.Add(oItemGrid);

			if (!isLastItem)
			{
				stkpMain.Children.Add(GetSeparator());
			}

			View = stkpMain;

			// The owner must attach OnItemChecked and OnItemUnChecked before any tap, because both
			// are invoked without a handler check.
			stkpMain.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					talrarelListControlEventArgs oEventArgs = null;

					isChecked = !isChecked;

					if(isChecked)
					{
						if (isMultipleSelection)
						{
							imgToggle.Source = CheckOn;
						}
						else
						{
							imgToggle.Source = RadioOn;
						}

						oEventArgs = new talrarelListControlEventArgs(lstOpt, isChecked);
						OnItemChecked(this, oEventArgs);
					}
					else
					{
						if (isMultipleSelection)
						{
							imgToggle.Source = CheckOff;
						}
						else
						{
							imgToggle.Source = RadioOff;
						}

						oEventArgs = new talrarelListControlEventArgs(lstOpt, isChecked);
						OnItemUnChecked(this, oEventArgs);
					}
				})
			});

			// Empty text shows the row. Otherwise the row stays visible only if its name contains
			// the text, ignoring case, so "ap" keeps "Apple" and hides "Banana".
			MessagingCenter.Subscribe<talrarelListControl, String>(this, itemIdentity + "Search", (sender, args) =>
			{
				if (args.Equals(""))
				{
					stkpMain.IsVisible = true;
				}
				else
				{
					if (lstOpt.Name.ToLower().Contains(args.ToLower()))
					{
						stkpMain.IsVisible = true;
					}
					else
					{
						stkpMain.IsVisible = false;
					}
				}
			});

			// Turns the row off without raising OnItemUnChecked, since the owning list has already
			// reset its own selection state.
			MessagingCenter.Subscribe<talrarelListControl>(this, itemIdentity + "Clear", (sender) =>
			{
				if (isChecked)
				{
					isChecked = false;

					if (isMultipleSelection)
					{
						imgToggle.Source = CheckOff;
					}
					else
					{
						imgToggle.Source = RadioOff;
					}
				}
			});

			// Only an unchecked row whose name equals the sender's name, ignoring case, turns back
			// on; this restores the row whose uncheck was refused. No event is raised.
			MessagingCenter.Subscribe<talrarelListControlItem>(this, itemIdentity + "Check", (sender) =>
			{
				if (!isChecked)
				{
					if (sender.lstOpt.Name.ToLower() == lstOpt.Name.ToLower())
					{
						isChecked = true;

						if (isMultipleSelection)
						{
							imgToggle.Source = CheckOn;
						}
						else
						{
							imgToggle.Source = RadioOn;
						}
					}
				}
			});
		}

		private View GetSeparator()
		{
			return new BoxView
			{
				HeightRequest = 1,
				Color = Color.Silver
			};
		}

		/// <summary>
		/// Marks the row as preselected and raises OnItemChecked, so the owner's handler must be
		/// attached before this is called.
		/// </summary>
		public void SetItemAsDefault()
		{
			isChecked = true;

			if (isMultipleSelection)
			{
				imgToggle.Source = CheckOn;
			}
			else
			{
				imgToggle.Source = RadioOn;
			}

			talrarelListControlEventArgs oEventArgs = new talrarelListControlEventArgs(lstOpt, isChecked);
			OnItemChecked(this, oEventArgs);
		}
	}
}
