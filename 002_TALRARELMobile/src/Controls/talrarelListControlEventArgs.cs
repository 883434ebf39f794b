/*
 * Carries the toggled item and its new on state from a row to the row's event listeners.
 */
using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelListControlEventArgs : EventArgs
	{
		public talrarelListItem SelectedItem;
		public bool IsOn;

		public talrarelListControlEventArgs(talrarelListItem _selectedItem, bool _isOn)
		{
			SelectedItem = _selectedItem;
			IsOn = _isOn;
		}
	}
}
