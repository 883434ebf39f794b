// Stand-in for Xamarin.Forms: Application (Current, MainPage with page lifecycle, modal stack, Resources, OnStart/OnSleep/OnResume, PageAppearing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        // The phone screen the pages are laid out on (device-independent pixels).
        internal static readonly Size ScreenSize = new Size(411, 731);
        static Application s_current;
        Page _mainPage;
        readonly List<Page> _modal = new List<Page>();
        ResourceDictionary _resources;

        public Application() { Current = this; }

        public static Application Current { get => s_current; set => s_current = value; }

        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set { _resources = value; OnPropertyChanged(); foreach (var e in SelfAndDescendants()) if (e != this) e.ApplyImplicitStyles(); } }

        public IReadOnlyList<Page> ModalStack => _modal.ToList();

        public event EventHandler<Page> PageAppearing;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        // The page the user sees: the top modal page, else MainPage.
        internal Page TopPage => _modal.Count > 0 ? _modal[_modal.Count - 1] : _mainPage;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (_mainPage == value) return;
                
                var old = _mainPage;
                TopPage?.SendDisappearing();
                // A new root replaces the whole screen: the modal pages go with the old one.
                foreach (var m in _modal.ToList()) { _modal.Remove(m); RemoveLogicalChild(m); }
                RemoveLogicalChild(old);
                _mainPage = value;
                AddLogicalChild(value);
                value.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
                value.SendAppearing();
                OnPropertyChanged();
            }
        }

        internal void PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var top = TopPage;
            _modal.Add(page);
            AddLogicalChild(page);
            page.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
            top?.SendDisappearing();
            page.SendAppearing();
        }

        internal void PopModal(Page page)
        {
            bool wasTop = TopPage == page;
            if (!_modal.Remove(page)) return;
            if (wasTop) { page.SendDisappearing(); TopPage?.SendAppearing(); }
            RemoveLogicalChild(page);
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
        }

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Called by the platform host (activity lifecycle): start, going to background, coming back.
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }

    public class ModalPoppedEventArgs : EventArgs { public ModalPoppedEventArgs(Page modal) { Modal = modal; } public Page Modal { get; } }
}
