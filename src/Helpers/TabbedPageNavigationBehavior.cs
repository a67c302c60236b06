using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Tells a tab page and its view model when the user switches tabs: the tab left gets
    /// OnNavigatedFrom, the tab chosen OnNavigatedTo, with the same parameters (marked
    /// "TabbedPageChange"), so what the tab left adds to them reaches the tab chosen.
    /// </summary>
    public class TabbedPageNavigationBehavior : Behavior<TabbedPage>
    {
        TabbedPage _tabbedPage;
        Page _currentPage;

        protected override void OnAttachedTo(TabbedPage bindable)
        {
            base.OnAttachedTo(bindable);
            _tabbedPage = bindable;
            _currentPage = bindable.CurrentPage;
            bindable.CurrentPageChanged += OnCurrentPageChanged;
        }

        protected override void OnDetachingFrom(TabbedPage bindable)
        {
            bindable.CurrentPageChanged -= OnCurrentPageChanged;
            _tabbedPage = null;
            base.OnDetachingFrom(bindable);
        }

        void OnCurrentPageChanged(object sender, System.EventArgs e)
        {
            var parameters = new NavigationParameters();
            parameters.Add("TabbedPageChange", true);

            var previousPage = _currentPage;
            _currentPage = _tabbedPage.CurrentPage;
            // The first child becoming current while the page is built is no switch: that tab is told
            // by the navigation itself, with its parameters.
            if (previousPage == null)
            {
                return;
            }

            (previousPage as INavigatedAware)?.OnNavigatedFrom(parameters);
            (previousPage.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            if (_currentPage != null)
            {
                (_currentPage as INavigatedAware)?.OnNavigatedTo(parameters);
                (_currentPage.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
            }
        }
    }
}
