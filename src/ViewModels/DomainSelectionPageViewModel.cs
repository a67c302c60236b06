/*
 * Lets the user pick one or more domains from a list passed in by the calling page, with a text
 * filter, and sends the choice back through a shared DomainSelector. On forward navigation,
 * OnNavigatedTo stores the incoming selector and the full list, then ApplyFilter builds the
 * visible Items from that list. Taps toggle the Selected flag on the shared Selectable objects in
 * the full list, so selections persist when the filter changes. Confirm copies the selected
 * domains into the selector and navigates back, while Cancel navigates back without changing it.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Plugin.Multilingual;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public class DomainSelectionPageViewModel : BindableBase, INavigatedAware, IDestructible
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IEventAggregator _eventAggregator;
        protected ValnoDorAPIService api_service;
        protected ValnoDorAPIService cache_service;
        /// <summary>
        /// Domain rows loaded by the caller; the filter narrows Items from this list, and selection
        /// state lives on its elements.
        /// </summary>
        protected List<Dictionary<string, object>> domain_list = new List<Dictionary<string, object>>();

        public DelegateCommand<object> ShowFilterCommand { get; set; }
        public DelegateCommand<object> HideFilterCommand { get; set; }
        public DelegateCommand ApplyFilterCommand { get; set; }
        public DelegateCommand ShowSortCommand { get; set; }
        public DelegateCommand<Selectable<Domain>> ItemTappedCommand { get; set; }
        public DelegateCommand ConfirmCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Guard for Confirm and Cancel: while one navigation is running, further taps do nothing,
        /// so a double tap cannot call GoBackAsync twice.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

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

        private bool _isDomainNotFound;
        public bool IsDomainNotFound
        {
            get { return _isDomainNotFound; }
            set { SetProperty(ref _isDomainNotFound, value); }
        }

        /// <summary>
        /// Shared with the calling page through the "DomainSelector" parameter; Confirm writes the
        /// result into this object before going back.
        /// </summary>
        private DomainSelector _domainSelector = new DomainSelector();
        public DomainSelector DomainSelector
        {
            get { return _domainSelector; }
            set { SetProperty(ref _domainSelector, value); }
        }

        private List<Selectable<Domain>> _full_items = new List<Selectable<Domain>>();

        private List<long> _selected_domain_ids = new List<long>();

        /// <summary>
        /// The filtered view bound to the page. It holds the same Selectable instances as the full
        /// list, so toggling a visible row also changes the full list.
        /// </summary>
        private ObservableCollection<Selectable<Domain>> _items;
        public ObservableCollection<Selectable<Domain>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public DomainSelectionPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
                                       IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            api_service = new ValnoDorAPIService();
            cache_service = new ValnoDorAPIService(apply_cache_mode: true);
            ShowFilterCommand = new DelegateCommand<object>(ShowFilterBar);
            HideFilterCommand = new DelegateCommand<object>(HideFilterBar);
            ApplyFilterCommand = new DelegateCommand(ApplyFilter);
            ItemTappedCommand = new DelegateCommand<Selectable<Domain>>(Select);
            ConfirmCommand = new DelegateCommand(async () => await Confirm());
            ResetCommand = new DelegateCommand(Reset);
            CancelCommand = new DelegateCommand(async () => await Cancel());
            Items = new ObservableCollection<Selectable<Domain>>();
            IsLoading = true;
        }

        /// <summary>
        /// Toggles the tapped row. In single-select mode, every other row in the full list is
        /// cleared, including rows hidden by the filter, but only when the tap selects rather than
        /// deselects.
        /// </summary>
        private void Select(Selectable<Domain> ss)
        {
            ss.Selected = !ss.Selected;

            if (!DomainSelector.AllowMultipleSelect && ss.Selected)
            {
                _full_items.ForEach(x => { if (x != ss) x.Selected = false; });
            }
        }

        /// <summary>
        /// Rebuilds the selector from every selected row in the full list, in list order, so
        /// selected rows hidden by the current filter are still included.
        /// </summary>
        private async Task Confirm()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    DomainSelector.Reset();
                    DomainSelector.Domains.AddRange(_full_items.Where(x => x.Selected).Select(y => y.Data).ToList());
                    // Apply runs after the domains are added so it sees the final selection.
                    DomainSelector.Apply();
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    // Runs on both success and failure, so the buttons work again after an error
                    // dialog.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Clears every selection in the full list without navigating; the selector is changed only
        /// by Confirm.
        /// </summary>
        private void Reset()
        {
            _full_items.ForEach(x => { x.Selected = false; });
        }

        /// <summary>
        /// Leaves DomainSelector untouched, so the caller keeps its previous selection.
        /// </summary>
        private async Task Cancel()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Common.HandleCommonException(ex, _pageDialogService);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter must be an Entry, because the cast throws for any other type;
        /// focusing it opens the keyboard on the filter box.
        /// </summary>
        private void ShowFilterBar(object obj)
        {
            ShowFilter = true;
            ((Entry)obj).Focus();
        }

        private void HideFilterBar(object obj)
        {
            ShowFilter = false;
            // The term is cleared before ApplyFilter runs so that every domain is listed again.
            FilterTerm = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Keeps rows whose Name, Code or PlanName contains the trimmed term, ignoring case. For
        /// example, " lab " becomes "lab" and matches a Name of "Main Lab". An empty term matches
        /// every row, because Contains with an empty string is true.
        /// </summary>
        void ApplyFilter()
        {
            if (_full_items.Count >= 0)
            {
                List<Selectable<Domain>> Target = _full_items.FindAll
                                                     (delegate (Selectable<Domain> sd)
                                                     { return sd.Data.Name.Contains(_filter_term.Trim(), System.StringComparison.OrdinalIgnoreCase) || sd.Data.Code.Contains(_filter_term.Trim(), System.StringComparison.OrdinalIgnoreCase) || sd.Data.PlanName.Contains(_filter_term.Trim(), System.StringComparison.OrdinalIgnoreCase); }
                                                     );

                Items = new ObservableCollection<Selectable<Domain>>(Target);
                // Drives the "not found" state when the term matches nothing.
                IsDomainNotFound = Items.Count == 0;
            }
        }

        /// <summary>
        /// Marks the parameters passed back to the previous page so it can tell that it is
        /// returning from this selector.
        /// </summary>
        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                parameters.Add("BackFromDomainSelector", true);
            }
            catch (System.Exception)
            {
            }
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            CanNavigate = true;

            try
            {
                // Loads data only on forward navigation; returning to this page from a later one
                // keeps the current list, filter and selection.
                if (parameters.GetNavigationMode() != NavigationMode.Back)
                {
                    if (parameters.ContainsKey("DomainSelector"))
                    {
                        DomainSelector = parameters.GetValue<DomainSelector>("DomainSelector");
                        // Cleared on arrival, so the selector is reported as confirmed only when
                        // the selector's Apply runs in Confirm.
                        DomainSelector.IsConfirmed = false;
                        _selected_domain_ids = DomainSelector.DomainIDs;
                    }

                    if (parameters.ContainsKey("DomainList"))
                    {
                        _full_items = parameters.GetValue<List<Selectable<Domain>>>("DomainList");
                        // Applies the current filter term right away, which shows all rows on
                        // first arrival because the term starts empty.
                        ApplyFilter();
                    }

                    // Reached only when the parameters load without an exception, so a failure
                    // leaves the loading state on after the error dialog.
                    IsLoading = false;
                }
            }
            catch (System.Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        public void Destroy()
        {            
        }

        ~DomainSelectionPageViewModel()
        {
        }
    }
}
