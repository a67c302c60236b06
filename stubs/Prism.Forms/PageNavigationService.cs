// Stand-in for Prism.Forms' PageNavigationService: builds pages by name through the container, pushes, pops and replaces them, and runs the page lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    // One per page (the view model's page; null: the app's, which navigates from the page on top).
    public class PageNavigationService : INavigationService
    {
        internal static IContainerProvider Container;
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        private static Application app;
        // Pops made here; the Popped/ModalPopped handlers run the Back lifecycle for the others (hardware back).
        private static readonly HashSet<Page> ownPops = new HashSet<Page>();

        private readonly Element owner;

        internal PageNavigationService(Element owner) => this.owner = owner;

        internal static void Init(Application application, IContainerProvider container)
        {
            app = application;
            Container = container;
            app.ModalPopped += (s, e) => { if (!ownPops.Remove(e.Modal)) AfterPop(e.Modal, Current(TopRoot), null); };
        }

        // The last modal page, else MainPage.
        internal static Page TopRoot => app?.MainPage == null ? null : app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        // The page on screen: TopRoot, down through Detail / CurrentPage.
        internal static Page TopPage => Chain(TopRoot).LastOrDefault();

        private Page From
        {
            get
            {
                var page = owner as Page;
                for (var e = owner?.Parent; page == null && e != null; e = e.Parent) page = e as Page;
                if (page?.Parent is FlyoutPage flyout && flyout.Flyout == page) page = flyout;
                return page ?? TopPage;
            }
        }

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            NavigateAsync(uri.OriginalString, parameters, useModalNavigation, animated);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run(() => Navigate(name, parameters, useModalNavigation, animated));

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null) => Run(() => GoBack(parameters));

        private static async Task<INavigationResult> Run(Func<Task<bool>> navigation)
        {
            try
            {
                return new NavigationResult(await navigation(), null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Prism navigation failed: " + e);
                return new NavigationResult(false, e);
            }
        }

        // "/A/B" replaces MainPage; "A/B", "../../A" navigate from this service's page.
        private async Task<bool> Navigate(string path, INavigationParameters parameters, bool? modal, bool animated)
        {
            // Unlike Prism, no IConfirmNavigation or IConfirmNavigationAsync check runs before
            // leaving, and new pages and view models get no IInitialize, IInitializeAsync or
            // INavigatingAware call; only INavigatedAware, IActiveAware and IDestructible take
            // part.
            var segments = Segments(path);
            var created = new List<(Page Page, INavigationParameters Parameters)>();
            var destroy = new List<object>();
            var removeFromStack = new List<Page>();
            NavigationPage backFrom = null;
            var leaving = true;
            Page current;
            if (path.StartsWith("/") || app.MainPage == null)
            {
                var root = await Build(segments, created, parameters);
                NavigatedFrom(Current(TopRoot), created[0].Parameters);
                leaving = false;
                if (app.MainPage != null)
                {
                    var modals = app.MainPage.Navigation.ModalStack.Reverse().ToList();
                    foreach (var page in modals.Append(app.MainPage)) Collect(page, destroy);
                    foreach (var page in modals)
                    {
                        ownPops.Add(page);
                        await app.MainPage.Navigation.PopModalAsync(false);
                    }
                }
                app.MainPage = root;
                current = Chain(root).Last();
            }
            else
            {
                current = From;
                var back = 0;
                while (segments.Count > 0 && segments.Peek() == "..") { segments.Dequeue(); back++; }
                if (back > 0)
                {
                    backFrom = NavigationPageOf(current) ?? throw new InvalidOperationException("../ needs a NavigationPage");
                    var stack = backFrom.Navigation.NavigationStack;
                    removeFromStack.AddRange(stack.Skip(Math.Max(0, stack.Count - back)));
                    foreach (var page in removeFromStack) Collect(page, destroy);
                }
            }

            while (segments.Count > 0)
            {
                var page = await Build(segments, created, parameters);
                var leaveParameters = created[0].Parameters;
                var navigationPage = NavigationPageOf(current);
                if (current is FlyoutPage flyout && modal != true)
                {
                    if (leaving) NavigatedFrom(Current(flyout.Detail), leaveParameters);
                    Collect(flyout.Detail, destroy);
                    flyout.Detail = page;
                    SetPresented(flyout);
                }
                else if (modal != true && !(page is NavigationPage) && navigationPage != null)
                {
                    if (leaving) NavigatedFrom(Current(navigationPage.CurrentPage), leaveParameters);
                    await navigationPage.PushAsync(page, animated);
                }
                else
                {
                    if (leaving) NavigatedFrom(Current(TopRoot), leaveParameters);
                    await app.MainPage.Navigation.PushModalAsync(page, animated);
                }
                leaving = false;
                current = Chain(page).Last();
            }

            foreach (var page in removeFromStack) backFrom.Navigation.RemovePage(page);
            foreach (var tabs in created.Select(c => c.Page).OfType<TabbedPage>().Where(t => !(t.Parent is NavigationPage)))
                SetActive(tabs.CurrentPage, true);
            var done = new HashSet<object>();
            var createdPages = created.Select(c => c.Page).ToList();
            foreach (var (page, p) in created)
                foreach (var shown in Chain(page).TakeWhile((x, i) => i == 0 || !createdPages.Contains(x)))
                    Invoke<INavigatedAware>(shown, done, a => a.OnNavigatedTo(p));
            Destroy(destroy);
            return true;
        }

        // Pops this page's NavigationPage, else the modal this page is in.
        private async Task<bool> GoBack(INavigationParameters parameters)
        {
            // Prism's GoBackAsync also asks IConfirmNavigation first; this stub pops without that
            // check.
            var from = From;
            var navigationPage = NavigationPageOf(from);
            var root = from;
            while (root.Parent is Page parent) root = parent;
            var modals = app.MainPage.Navigation.ModalStack;
            var inStack = navigationPage?.Navigation.NavigationStack.Count > 1;
            if (!inStack && !modals.Contains(root)) return false;
            var popped = inStack ? navigationPage.CurrentPage : modals.Last();
            var destroy = Collect(popped, new List<object>());
            ownPops.Add(popped);
            if (inStack) await navigationPage.PopAsync();
            else await app.MainPage.Navigation.PopModalAsync();
            AfterPop(popped, inStack ? navigationPage.CurrentPage : Current(TopRoot), parameters, destroy);
            return true;
        }

        // The Back lifecycle: OnNavigatedFrom on what left, OnNavigatedTo on what shows now, then Destroy.
        private static void AfterPop(Page popped, Page shown, INavigationParameters parameters, List<object> destroy = null)
        {
            var p = Parameters(null, parameters, NavigationMode.Back);
            NavigatedFrom(popped, p);
            var done = new HashSet<object>();
            foreach (var page in Chain(shown)) Invoke<INavigatedAware>(page, done, a => a.OnNavigatedTo(p));
            Destroy(destroy ?? Collect(popped, new List<object>()));
        }

        // One segment's page, with the segments its container takes: a NavigationPage the rest as its stack,
        // a FlyoutPage the next as Detail; a TabbedPage selects its selectedTab child.
        private static async Task<Page> Build(Queue<string> segments, List<(Page, INavigationParameters)> created, INavigationParameters given)
        {
            var segment = segments.Dequeue();
            var query = segment.IndexOf('?');
            var name = query < 0 ? segment : segment.Substring(0, query);
            var p = Parameters(query < 0 ? null : segment.Substring(query + 1), given, NavigationMode.New);
            var page = Create(name);
            created.Add((page, p));
            switch (page)
            {
                case NavigationPage navigationPage:
                    while (segments.Count > 0 && segments.Peek() != "..")
                        await navigationPage.PushAsync(await Build(segments, created, given), false);
                    break;
                case FlyoutPage flyout when segments.Count > 0:
                    flyout.Detail = await Build(segments, created, given);
                    SetPresented(flyout);
                    break;
                case TabbedPage tabs when p.TryGetValue("selectedTab", out string selected):
                    Pages.TryGetValue(selected, out var selectedType);
                    tabs.CurrentPage = tabs.Children.FirstOrDefault(c =>
                    {
                        var type = (c is NavigationPage n ? n.CurrentPage : c)?.GetType();
                        return type == selectedType || type?.Name == selected;
                    }) ?? tabs.CurrentPage;
                    break;
            }
            return page;
        }

        private static Page Create(string name)
        {
            if (!Pages.TryGetValue(name, out var type)) throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            var page = (Page)Container.Resolve(type);
            if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
            switch (page)
            {
                case TabbedPage tabs:
                    foreach (var child in tabs.Children.Where(c => ViewModelLocator.GetAutowireViewModel(c) == null))
                        ViewModelLocator.SetAutowireViewModel(child, true);
                    var selected = tabs.CurrentPage;
                    tabs.CurrentPageChanged += (s, e) =>
                    {
                        SetActive(selected, false);
                        selected = tabs.CurrentPage;
                        SetActive(selected, true);
                    };
                    break;
                case NavigationPage navigationPage:
                    var top = navigationPage.CurrentPage;
                    navigationPage.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName != nameof(NavigationPage.CurrentPage) || navigationPage.CurrentPage == top) return;
                        SetActive(top, false);
                        top = navigationPage.CurrentPage;
                        SetActive(top, true);
                    };
                    navigationPage.Popped += (s, e) => { if (!ownPops.Remove(e.Page)) AfterPop(e.Page, navigationPage.CurrentPage, null); };
                    break;
            }
            return page;
        }

        // "A?x=1/B": a '/' inside a query value stays in it unless a registered name (or "..") follows.
        private static Queue<string> Segments(string path)
        {
            var result = new List<string>();
            foreach (var piece in path.Trim('/').Split('/'))
            {
                if (result.Count > 0 && result[^1].Contains('?') && piece != ".." && !Pages.ContainsKey(piece.Split('?')[0])) result[^1] += "/" + piece;
                else if (piece.Length > 0) result.Add(piece);
            }
            return new Queue<string>(result);
        }

        private static NavigationParameters Parameters(string query, INavigationParameters given, NavigationMode mode)
        {
            var p = new NavigationParameters(query);
            foreach (var kv in given ?? Enumerable.Empty<KeyValuePair<string, object>>())
                if (kv.Key != INavigationParametersExtensions.NavigationModeKey && !p.ContainsKey(kv.Key)) p.Add(kv.Key, kv.Value);
            p.Add(INavigationParametersExtensions.NavigationModeKey, mode);
            return p;
        }

        private static void SetPresented(FlyoutPage flyout)
        {
            var presented = (flyout as IMasterDetailPageOptions ?? flyout.BindingContext as IMasterDetailPageOptions)?.IsPresentedAfterNavigation ?? false;
            if (flyout.IsPresented != presented) flyout.IsPresented = presented;
        }

        // The page and what it shows: Detail, NavigationPage.CurrentPage, TabbedPage.CurrentPage, down to the leaf.
        private static IEnumerable<Page> Chain(Page page)
        {
            for (var p = page; p != null; p = p is FlyoutPage f ? f.Detail : p is NavigationPage n ? n.CurrentPage : (p as TabbedPage)?.CurrentPage)
                yield return p;
        }

        // Past the FlyoutPage / NavigationPage shells to the page they show.
        private static Page Current(Page page) => Chain(page).FirstOrDefault(p => !(p is FlyoutPage || p is NavigationPage));

        private static NavigationPage NavigationPageOf(Page page)
        {
            if (page is NavigationPage self) return self;
            for (var p = page; p != null; p = p.Parent as Page)
                if (p.Parent is NavigationPage navigationPage) return navigationPage;
            return null;
        }

        // A page's own view model: a BindingContext it was given, not one inherited from its parent.
        private static object ViewModelOf(Page page) => page.IsSet(BindableObject.BindingContextProperty) ? page.BindingContext : null;

        private static void Invoke<T>(Page page, HashSet<object> done, Action<T> action)
        {
            if (page is T view && done.Add(page)) action(view);
            if (ViewModelOf(page) is T viewModel && done.Add(viewModel)) action(viewModel);
        }

        private static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            var done = new HashSet<object>();
            foreach (var p in Chain(page)) Invoke<INavigatedAware>(p, done, a => a.OnNavigatedFrom(parameters));
        }

        private static void SetActive(Page page, bool active)
        {
            var done = new HashSet<object>();
            foreach (var p in Chain(page)) Invoke<IActiveAware>(p, done, a => a.IsActive = active);
        }

        // A page tree's IDestructible pages and view models, children first; gathered before the tree comes apart.
        private static List<object> Collect(Page page, List<object> targets)
        {
            if (page == null) return targets;
            var children = page is FlyoutPage f ? new[] { f.Flyout, f.Detail }
                : page is NavigationPage n ? n.Navigation.NavigationStack.Reverse()
                : page is TabbedPage t ? t.Children
                : Enumerable.Empty<Page>();
            foreach (var child in children.ToList()) Collect(child, targets);
            targets.Add(page);
            targets.Add(ViewModelOf(page));
            return targets;
        }

        private static void Destroy(List<object> targets)
        {
            foreach (var target in targets.Distinct().OfType<IDestructible>().ToList()) target.Destroy();
        }

        private class NavigationResult : INavigationResult
        {
            public NavigationResult(bool success, Exception exception) { Success = success; Exception = exception; }
            public bool Success { get; }
            public Exception Exception { get; }
        }
    }
}
