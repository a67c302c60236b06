/*
 * Drives a tabbed page's navigation bar: the title shows the stored company name when one exists,
 * and a filter bar is toggled and fed through Prism's event aggregator. The constructor subscribes
 * ShowNavBarFilterEvent to showing or hiding the bar, and ChangeLanguageEvent to reloading the
 * placeholder text. ApplyFilterCommand publishes the current FilterTerm as an ApplyFilterEvent for
 * any subscriber to act on.
 */
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System;

namespace ChatPointX.ViewModels
{
	public class CustomTabbedPageViewModel : BindableBase
	{
		INavigationService _navigationService;
		IEventAggregator _eventAggregator;

		string _companyName = string.Empty;
		public string CompanyName
		{
			get { return _companyName; }
			set { SetProperty(ref _companyName, value); }
		}

		bool _isChatPointTitleVisible;
		public bool IsChatPointTitleVisible
		{
			get { return _isChatPointTitleVisible; }
			set { SetProperty(ref _isChatPointTitleVisible, value); }
		}

		bool _isCompanyNameTitleVisible;
		public bool IsCompanyNameTitleVisible
		{
			get { return _isCompanyNameTitleVisible; }
			set { SetProperty(ref _isCompanyNameTitleVisible, value); }
		}

		private bool _showFilter;
		public bool ShowFilter
		{
			get { return _showFilter; }
			set { SetProperty(ref _showFilter, value); }
		}

		string _filter_term = string.Empty;
		public string FilterTerm
		{
			get { return _filter_term; }
			set { SetProperty(ref _filter_term, value); }
		}

		/// <summary>
		/// Read from the resources in the current culture when the view model is built;
		/// ChangeLanguage reads it again so the placeholder follows a language switch.
		/// </summary>
		string _filterPlaceholderText = AppResources.Filter;
		public string FilterPlaceholderText
		{
			get { return _filterPlaceholderText; }
			set { SetProperty(ref _filterPlaceholderText, value); }
		}

		public DelegateCommand ApplyFilterCommand { get; set; }

		public CustomTabbedPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base()
		{
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;

			_eventAggregator.GetEvent<ShowNavBarFilterEvent>().Subscribe(ShowFilterBar);
			_eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(ChangeLanguage);

            ApplyFilterCommand = new DelegateCommand(ApplyFilter);


			CompanyName = Settings.CompanyName;
			IsChatPointTitleVisible = true;
			// The company-name title shows only for a non-blank name, so an empty or all-space
			// setting hides it.
			IsCompanyNameTitleVisible = !string.IsNullOrWhiteSpace(CompanyName);
		}

		/// <summary>
		/// The flag is ignored; every language event refreshes the placeholder.
		/// </summary>
		private void ChangeLanguage(bool is_change_lang)
		{
			FilterPlaceholderText = AppResources.Filter;
		}

		void ShowFilterBar(bool show_filter)
		{
			ShowFilter = show_filter;
			// The term is cleared on both show and hide, so a reopened bar starts empty.
			FilterTerm = string.Empty;
		}

		private void ApplyFilter()
		{
			_eventAggregator.GetEvent<ApplyFilterEvent>().Publish(FilterTerm);
		}

		~CustomTabbedPageViewModel()
		{
		}
	}
}
