/*
 * Drives a tabbed page's navigation-bar filter through Prism's event aggregator. A
 * ShowNavBarFilterEvent shows or hides the bar and clears the term. A ChangeLanguageEvent reloads
 * the localized placeholder. ApplyFilterCommand publishes the current term as an ApplyFilterEvent
 * for subscribers to act on.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Mvvm;
using ChatPointX.i18n;
using ChatPointX.Events;

namespace ChatPointX.ViewModels
{
    public class ExternalUserTabbedPageViewModel : BindableBase
    {
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;

        private bool _showFilter;
        public bool ShowFilter
        {
            get { return _showFilter; }
            set { SetProperty(ref _showFilter, value); }
        }

        private string _filter_term = string.Empty;
        public string FilterTerm
        {
            get { return _filter_term; }
            set { SetProperty(ref _filter_term, value); }
        }

        /// <summary>
        /// Read once at construction, so ChangeLanguage must re-read it or the placeholder keeps
        /// the old language.
        /// </summary>
        private string _filterPlaceholderText = AppResources.Filter;
        public string FilterPlaceholderText
        {
            get { return _filterPlaceholderText; }
            set { SetProperty(ref _filterPlaceholderText, value); }
        }

        public DelegateCommand ApplyFilterCommand { get; set; }

        public ExternalUserTabbedPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ShowNavBarFilterEvent>().Subscribe(ShowFilterBar);
            _eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
        }

        /// <summary>
        /// The flag payload is ignored, so any language change reloads the placeholder.
        /// </summary>
        private void ChangeLanguage(bool is_change_lang)
        {
            FilterPlaceholderText = AppResources.Filter;
        }

        private void ShowFilterBar(bool show_filter)
        {
            ShowFilter = show_filter;
            // Showing or hiding resets the term, so a reopened bar starts empty.
            FilterTerm = string.Empty;
        }

        private void ApplyFilter()
        {
            // An empty term is published as is, for example right after the bar is reopened.
            _eventAggregator.GetEvent<ApplyFilterEvent>().Publish(FilterTerm);
        }

        ~ExternalUserTabbedPageViewModel()
        {
        }
    }
}
