// Stand-in for Xamarin.Forms: INavigation, resolved at call time to the nearest NavigationPage (push/pop) and the application's modal stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;
        public NavigationProxy(Element owner) { _owner = owner; }

        NavigationPage NavPage => _owner as NavigationPage ?? _owner.Ancestors().OfType<NavigationPage>().FirstOrDefault();
        NavigationPage Required => NavPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application.Current");

        public IReadOnlyList<Page> NavigationStack => NavPage?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new List<Page>();
        public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Required.PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = App.ModalStack;
            if (modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = modal[modal.Count - 1];
            App.PopModal(page);
            return Task.FromResult(page);
        }
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Required.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// The animated flag is ignored, and the returned task is already complete, in both modal
        /// calls of this stub, while Xamarin.Forms completes the task only once the platform has
        /// shown or removed the page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
        public void RemovePage(Page page) => Required.RemovePage(page);
    }
}
