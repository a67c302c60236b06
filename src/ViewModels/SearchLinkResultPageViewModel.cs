/*
 * Runs a link search from criteria received on navigation and shows the results as a filterable,
 * sortable list of link previews. SearchLink calls the API service with the criteria, sort
 * settings and a fixed row limit, stores the returned rows in link_list, then calls ApplyFilter.
 * ApplyFilter is the only step that rebuilds Items: it narrows link_list by the filter text, sorts
 * in memory when fewer rows than the limit came back, and wraps each row in a LinkPreview.
 * Returning from the group/contact selection page triggers a new search only when the confirmed
 * group IDs differ from the criteria.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Plugin.Settings;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
	public class SearchLinkResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
	{
		/// <summary>
		/// Row cap sent to the server; link_list reaching this count switches sorting from
		/// in-memory to a new server query.
		/// </summary>
		private const int SEARCH_RESULT_LIMIT = 500;
		private INavigationService _navigationService;
		private IPageDialogService _pageDialogService;
		protected ValnoDorAPIService api_service;

		private bool _canNavigate = true;
		private string _filter_term = string.Empty;
		private string _highlight_text = string.Empty;
		private bool _isLoading;
		private bool _isActive;
		private bool _showFilter;
		private bool _isLinkNotFound;
		private bool _sortAsc;

		private GroupContactFilter _group_contact_filter = new GroupContactFilter();

		private SearchLinkCriteria _search_link_criteria;
		/// <summary>
		/// Raw rows from the last search, each keyed by column names such as link, link_title,
		/// link_desc and change_time; ApplyFilter reads from this list and never replaces it.
		/// </summary>
		protected List<Dictionary<string, dynamic>> link_list = new List<Dictionary<string, dynamic>>();

		public DelegateCommand<object> ShowFilterCommand { get; set; }
		public DelegateCommand<object> HideFilterCommand { get; set; }
		public DelegateCommand ApplyFilterCommand { get; set; }
		public DelegateCommand ShowGroupContactFilterCommand { get; set; }
		public DelegateCommand ShowSortCommand { get; set; }
		public DelegateCommand<LinkPreview> ItemTappedCommand { get; set; }

		public bool CanNavigate
		{
			get { return _canNavigate; }
			set { SetProperty(ref _canNavigate, value); }
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set { SetProperty(ref _isLoading, value); }
		}

		public bool IsActive
		{
			get { return _isActive; }
			// SetProperty runs RaiseIsActiveChanged only when the value actually changes.
			set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
		}

		protected virtual void RaiseIsActiveChanged()
		{
			var handler = IsActiveChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		public bool ShowFilter
		{
			get { return _showFilter; }
			set { SetProperty(ref _showFilter, value); }
		}

		public string FilterTerm
		{
			get { return _filter_term; }
			set { SetProperty(ref _filter_term, value); }
		}

		public bool IsLinkNotFound
		{
			get { return _isLinkNotFound; }
			set { SetProperty(ref _isLinkNotFound, value); }
		}

		public string HighlightText
		{
			get { return _highlight_text; }
			set { SetProperty(ref _highlight_text, value); }
		}

		public GroupContactFilter GroupContactFilter
		{
			get { return _group_contact_filter; }
			set { SetProperty(ref _group_contact_filter, value); }
		}

		/// <summary>
		/// Only 0 (date) and 1 (title) select an in-memory sort, so the initial 4 leaves rows in
		/// the order they were received; the value is also sent with every search.
		/// </summary>
		private int _sortBy = 4;
		public int SortBy
		{
			get { return _sortBy; }
			set { SetProperty(ref _sortBy, value); }
		}

		public bool SortAsc
		{
			get { return _sortAsc; }
			set { SetProperty(ref _sortAsc, value); }
		}

		public event EventHandler IsActiveChanged;

		public SearchLinkCriteria SearchLinkCriteria
		{
			get { return _search_link_criteria; }
			set { SetProperty(ref _search_link_criteria, value); }
		}

		private ObservableCollection<LinkPreview> _items;
		public ObservableCollection<LinkPreview> Items
		{
			get { return _items; }
			set { SetProperty(ref _items, value); }
		}

		public SearchLinkResultPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
		{
			_navigationService = navigationService;
			_pageDialogService = pageDialogService;
			api_service = new ValnoDorAPIService(false, string.Empty);

			ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
			HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
			ApplyFilterCommand = new DelegateCommand(ApplyFilter);
			ShowGroupContactFilterCommand = new DelegateCommand(ShowGroupContactFilter);
			ShowSortCommand = new DelegateCommand(ListSortOption);
			ItemTappedCommand = new DelegateCommand<LinkPreview>(OpenLink);

			Items = new ObservableCollection<LinkPreview>();
			IsLoading = true;
		}

		private void ShowFilterBar(object obj)
		{
			// The command parameter must be an Entry, or the cast throws.
			ShowFilter = true;
			((Entry)obj).Focus();
		}

		private void HideFilterBar(object obj)
		{
			// Clearing the term makes ApplyFilter hide the bar and restore the full list.
			FilterTerm = string.Empty;
			ApplyFilter();
		}

		private void ApplyFilter()
		{
			ObservableCollection<LinkPreview> search_link_result_tmp = new ObservableCollection<LinkPreview>();
			List<Dictionary<string, dynamic>> link_list_tmp = new List<Dictionary<string, dynamic>>();

			// With an empty term, link_list_tmp is the same list object as link_list, so the sorts
			// below reorder link_list itself.
			if (FilterTerm.Trim() == string.Empty)
			{
				ShowFilter = false;
				link_list_tmp = link_list;
			}
			else
			{
				// Case-insensitive substring match on link, title or description after trimming;
				// for example "  News " becomes "news" and matches a title "Daily NEWS".
				link_list_tmp = link_list.FindAll(
					d => Convert.ToString(d["link"]).ToLower().Contains(FilterTerm.Trim().ToLower()) ||
					Convert.ToString(d["link_title"]).ToLower().Contains(FilterTerm.Trim().ToLower()) ||
					Convert.ToString(d["link_desc"]).ToLower().Contains(FilterTerm.Trim().ToLower())
				);
			}

			// Below the cap, rows are sorted locally; at the cap, the server's order is kept and a
			// sort change goes back to the server in ListSortOption.
			if (link_list.Count < SEARCH_RESULT_LIMIT)
			{
				if (SortAsc)
				{
					if (SortBy == 1)
					{
						link_list_tmp.Sort((x, y) => x["link_title"].CompareTo(y["link_title"]));
					}
					else if (SortBy == 0)
					{
						link_list_tmp.Sort((x, y) => x["change_time"].CompareTo(y["change_time"]));
					}
				}
				else
				{
					if (SortBy == 1)
					{
						link_list_tmp.Sort((x, y) => y["link_title"].CompareTo(x["link_title"]));
					}
					else if (SortBy == 0)
					{
						link_list_tmp.Sort((x, y) => y["change_time"].CompareTo(x["change_time"]));
					}
				}
			}

			// An empty match sets IsLinkNotFound and leaves Items as a new empty collection.
			if (link_list_tmp.Count > 0)
			{
				IsLinkNotFound = false;
				foreach (Dictionary<string, object> link_item in link_list_tmp)
				{
					search_link_result_tmp.Add(new LinkPreview(link_item));
				}
			}
			else
			{
				IsLinkNotFound = true;
			}

			// Items gets a new collection instead of an in-place update, so bindings are notified
			// once through SetProperty.
			Items = search_link_result_tmp;
		}

		private async void ShowGroupContactFilter()
		{
			var parameters = new NavigationParameters();
			parameters.Add("GroupContactFilter", GroupContactFilter);
			// Passes the current filter object to the selection page, using modal navigation.
			await _navigationService.NavigateAsync(new Uri("CustomNavigationPage/GroupContactSelectionPage", UriKind.Relative), parameters, true);
		}

		private async void ListSortOption()
		{
			string[] sort_option = {
				AppResources.SortBy_Title_Asc, AppResources.SortBy_Title_Desc,
				AppResources.SortBy_Date_Asc, AppResources.SortBy_Date_Desc
			};
			string action = string.Empty;

			// The two Sort fields are set together from the chosen option; Cancel or any other
			// result returns with nothing changed.
			action = await _pageDialogService.DisplayActionSheetAsync(AppResources.Sort, AppResources.Cancel, null, sort_option);

			if (action == AppResources.SortBy_Title_Asc)
			{
				SortBy = 1;
				SortAsc = true;
			}
			else if (action == AppResources.SortBy_Title_Desc)
			{
				SortBy = 1;
				SortAsc = false;
			}
			else if (action == AppResources.SortBy_Date_Asc)
			{
				SortBy = 0;
				SortAsc = true;
			}
			else if (action == AppResources.SortBy_Date_Desc)
			{
				SortBy = 0;
				SortAsc = false;
			}
			else
			{
				return;
			}

			// At the cap, the visible list and filter term are cleared and a new server search
			// runs with the new SortBy and SortAsc.
			if (link_list.Count >= SEARCH_RESULT_LIMIT)
			{
				IsLoading = true;
				Items.Clear();
				FilterTerm = string.Empty;
				await SearchLink();
			}
			else
			{
				ApplyFilter();
			}
		}

		private async void OpenLink(LinkPreview s)
		{
			await Browser.OpenAsync(s.Address, BrowserLaunchMode.SystemPreferred);
		}

		#region Overrides
		void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
		{

		}

		async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
		{
			try
			{
				CanNavigate = true;

				// Back navigation reuses the existing criteria and only re-searches for a changed
				// group selection; other navigation loads fresh criteria.
				if (parameters.GetNavigationMode() == NavigationMode.Back)
				{
					if (parameters.ContainsKey("BackFromGroupContactFilter") && parameters.GetValue<bool>("BackFromGroupContactFilter"))
					{
						// Group sets count as different when their counts differ or when the
						// criteria hold an ID that the filter lacks; for example, criteria {1,2}
						// and filter {2,3} have equal counts, but Except yields {1}, so a search
						// runs.
						if (GroupContactFilter.IsConfirmed && (
							SearchLinkCriteria.group_ids.Count != GroupContactFilter.GroupIDs.Count ||
							SearchLinkCriteria.group_ids.Except(GroupContactFilter.GroupIDs).ToList().Count > 0))
						{
							SearchLinkCriteria.group_ids = GroupContactFilter.GroupIDs.ToList();
							await SearchLink();
						}
					}
				}
				else
				{
					if (parameters.ContainsKey("SearchLinkCriteria"))
					{
						SearchLinkCriteria = parameters.GetValue<SearchLinkCriteria>("SearchLinkCriteria");
						// The search text is kept as HighlightText for the view.
						HighlightText = SearchLinkCriteria.search_text;

						await SearchLink();
					}

					if (parameters.ContainsKey("GroupContactFilter"))
					{
						GroupContactFilter = parameters.GetValue<GroupContactFilter>("GroupContactFilter");
					}
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}

		private async Task SearchLink()
		{
			try
			{
				var search_link_result = await api_service.SearchSiteLinks(SearchLinkCriteria, SortBy, SortAsc, 1, SEARCH_RESULT_LIMIT);

				if (search_link_result != null)
				{
					// IsLoading is cleared only when a response arrives; a null response goes to
					// Common.Logout instead.
					IsLoading = false;

					// The response is a JSON string whose Result.Table entry is serialized again
					// and parsed into a list of row dictionaries.
					var search_link_result_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)search_link_result);
					link_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(search_link_result_dict["Result"]["Table"]));

					ApplyFilter();
				}
				else
				{
					Common.Logout(_navigationService);
				}
			}
			catch (Exception ex)
			{
				Common.HandleCommonException(ex, _pageDialogService);
			}
		}

		void IDestructible.Destroy()
		{
			// Drops references to results and criteria when the page is destroyed.
			Items = null;
			link_list = null;
			SearchLinkCriteria = null;
		}
		#endregion

		~SearchLinkResultPageViewModel()
		{
		}
	}
}
