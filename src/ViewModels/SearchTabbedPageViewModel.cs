/*
 * Gives a search tabbed page a bindable title, which is set from the localized resources each time
 * navigation reaches the page.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using ChatPointX.i18n;
using ChatPointX.Helpers;
using ChatPointX.Events;

namespace ChatPointX.ViewModels
{
	public class SearchTabbedPageViewModel : BindableBase, INavigatedAware
	{
		INavigationService _navigationService;
		IEventAggregator _eventAggregator;

		string _group_name = string.Empty;
		public string GroupName
		{
			get { return _group_name; }
			set { SetProperty(ref _group_name, value); }
		}

		string _title = string.Empty;
		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		public SearchTabbedPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base()
		{
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;
		}

		void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
		{
			// Assigned on every arrival rather than once, so a language change made while away
			// from the page shows when it is reached again.
			Title = AppResources.Search;
		}

		~SearchTabbedPageViewModel()
		{
		}
	}
}
