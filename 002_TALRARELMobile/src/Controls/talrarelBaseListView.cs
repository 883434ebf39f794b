/*
 * Adds scroll-direction reporting to ListView: RaiseEvents compares the internal bindable
 * LastScrollDirection with a private copy, and ScrollDirectionChanged fires only when the two
 * differ.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelBaseListView : ListView
    {
        public class talrarelListViewScrollArgs : EventArgs
        {
            public string ScrollDirection { get; set; }
        }

        public event EventHandler<talrarelListViewScrollArgs> ScrollDirectionChanged;

        public bool DisableScroll { get; set; } = false;

        public static readonly BindableProperty LastScrollDirectionProperty =
            BindableProperty.Create(nameof(LastScrollDirection), typeof(string), typeof(talrarelBaseListView), null, BindingMode.TwoWay);

        internal string LastScrollDirection
        {
            get => (string)GetValue(LastScrollDirectionProperty);
            set => SetValue(LastScrollDirectionProperty, value);
        }

        /// <summary>
        /// Last direction actually reported; it is updated only while someone subscribes, so a
        /// later subscriber gets the current direction on the next call even if it did not change.
        /// </summary>
        private string lastScrollDirection = "";

        public static readonly BindableProperty AtStartOfListProperty =
            BindableProperty.Create(nameof(AtStartOfList), typeof(bool), typeof(talrarelBaseListView), false, BindingMode.TwoWay);

        public bool AtStartOfList
        {
            get => (bool)GetValue(AtStartOfListProperty);
            set => SetValue(AtStartOfListProperty, value);
        }

        public talrarelBaseListView(ListViewCachingStrategy listViewCachingStrategy) : base(listViewCachingStrategy)
        {
        }

        public talrarelBaseListView()
        {
        }

        internal void RaiseEvents()
        {
            // Example: calls made while LastScrollDirection reads Up, Up, then Down raise the
            // event twice, once for Up and once for Down.
            if (ScrollDirectionChanged != null)
                if (lastScrollDirection != LastScrollDirection)
                {
                    lastScrollDirection = LastScrollDirection;
                    ScrollDirectionChanged(this, new talrarelListViewScrollArgs() { ScrollDirection = LastScrollDirection });
                }
        }
    }
}
