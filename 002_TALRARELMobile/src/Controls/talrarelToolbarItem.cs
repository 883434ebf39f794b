/*
 * Plain data holders: one describes a toolbar entry by link name, icon and button flag, and the
 * other carries a link name and page with a click event.
 */
using System;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
namespace TALRAREL.Mobile.Controls
{
    public class ToolbarItemClickedEventArgs : EventArgs
    {
        public string LinkName { get; set; }

        public talrarelBaseContentPage Page { get; set; }
    }

    public class talrarelToolbarItem
    {
        public string LinkName { get; set; }

        public IconSet LinkIcon { get; set; }

        public bool IsButton { get; set; }
    }
}
