/*
 * Loads and holds the statistics shown on one page for a single scope: a user, a company, a group
 * or the whole host, chosen by which navigation parameters arrive. Navigating to the page sets the
 * scope and title, then GetStatistics calls the API method for that scope. It parses the "stat"
 * entries of the response's "Result" object into the per-chart data sources and invokes
 * ShowChartViewAction so the page draws every chart. Changing the date or period runs the same
 * fetch again through two commands, and SeriesSelectedCommand routes a "chart:series" string to
 * the redraw action of that one chart. IsLoading keeps fetches from overlapping, and IsAllowed
 * stops all fetching below the required domain level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The statistics of a user, the company, a group (or conference) or the whole ChatPoint host,
    /// for the month of a date or over the months up to it. The server answers every chart's series
    /// at once; the page draws them (StatisticsPage's ShowChartViewAction) and redraws one chart
    /// when its series is switched.
    /// </summary>
    public class StatisticsPageViewModel : BindableBase, INavigatedAware
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        /// <summary>
        /// Created once in the constructor; all four statistics requests go through this instance.
        /// </summary>
        protected ValnoDorAPIService api_service;

        /// <summary>
        /// Set by the page and invoked after a successful fetch to draw every chart; each
        /// Show*ChartViewAction below redraws one chart with the series name that ShowSeries passes
        /// it.
        /// </summary>
        public Action ShowChartViewAction { get; set; }
        public Action<string> ShowDPChartViewAction { get; set; }
        public Action<string> ShowDQChartViewAction { get; set; }
        public Action<string> ShowUSRChartViewAction { get; set; }
        public Action<string> ShowGIChartViewAction { get; set; }
        public Action<string> ShowGRPChartViewAction { get; set; }
        public Action<string> ShowDTChartViewAction { get; set; }
        public Action<string> ShowSTChartViewAction { get; set; }
        public Action<string> ShowTSHChartViewAction { get; set; }

        // Charts with several series, by series name; each series is its labels and values in order.
        public Dictionary<string, List<KeyValuePair<string, float>>> DP_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> DQ_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> USR_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> GI_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> GRP_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> DT_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> ST_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        public Dictionary<string, List<KeyValuePair<string, float>>> TSH_Data_Source { get; private set; } = new Dictionary<string, List<KeyValuePair<string, float>>>();
        // Charts with one series.
        public List<KeyValuePair<string, float>> UAM_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> TOD_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> UT_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> S_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> SK_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> TDL_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> FC_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();
        public List<KeyValuePair<string, float>> TPC_Data_Source { get; private set; } = new List<KeyValuePair<string, float>>();

        /// <summary>
        /// Both the date and period commands fetch everything again, and they read StatDate and
        /// PeriodSelectedIndex when they run, so the bound picker values must already be updated by
        /// then.
        /// </summary>
        public DelegateCommand DateSelectedCommand { get; set; }
        public DelegateCommand PeriodSelectedCommand { get; set; }
        public DelegateCommand<string> SeriesSelectedCommand { get; set; }
        public DelegateCommand OpenReportCommand { get; set; }

        private string _title = string.Empty;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private User _user;
        public User User { get => _user; set => SetProperty(ref _user, value); }

        private Domain _domain;
        public Domain Domain { get => _domain; set => SetProperty(ref _domain, value); }

        private ChatGroup _group;
        public ChatGroup Group { get => _group; set => SetProperty(ref _group, value); }

        private string _chatPointHost = string.Empty;
        public string ChatPointHost { get => _chatPointHost; set => SetProperty(ref _chatPointHost, value); }

        /// <summary>The host's companies (host statistics only), and whether their list is shown.</summary>
        public ObservableCollection<Domain> DomainList { get; } = new ObservableCollection<Domain>();
        private bool _isDomainSelectorVisible;
        public bool IsDomainSelectorVisible { get => _isDomainSelectorVisible; set => SetProperty(ref _isDomainSelectorVisible, value); }

        /// <summary>0: the month of the date; 1: the months up to it.</summary>
        public List<string> PeriodList { get; } = new List<string> { AppResources.Date, AppResources.Periodic };
        private int _periodSelectedIndex;
        public int PeriodSelectedIndex { get => _periodSelectedIndex; set => SetProperty(ref _periodSelectedIndex, value); }
        /// <summary>
        /// Computed on each read, with no change notification of its own; GetStatistics and
        /// GetReportURL read it at call time.
        /// </summary>
        public bool IsPeriodicity => PeriodSelectedIndex == 1;

        private DateTime _statDate = DateTime.Today;
        public DateTime StatDate { get => _statDate; set => SetProperty(ref _statDate, value); }
        /// <summary>
        /// Caps the picker at today; StatDate also starts at today, so the first fetch covers the
        /// current month.
        /// </summary>
        public DateTime MaxDate => DateTime.Today;

        private bool _isLoading;
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }

        private bool _isAllowed;
        /// <summary>Statistics come with the plan; below it the page only offers the upgrade.</summary>
        public bool IsAllowed { get => _isAllowed; set => SetProperty(ref _isAllowed, value); }

        // Which series each switchable chart shows.
        public List<string> GISeriesList { get; } = new List<string> { "user_file_count", "user_file_size_sum" };
        public List<string> GRPSeriesList { get; } = new List<string> { "group_member_count", "group_recycle_bin_file_count" };
        public List<string> DTSeriesList { get; } = new List<string> { "Upload", "Download" };

        // The scope's visibility in the page: which charts belong to it.
        public bool IsUserScope => User != null;
        /// <summary>
        /// Each later scope requires every earlier one to be null, so exactly one of the four is
        /// true: with both User and Domain set the page is in user scope, and with none set it is
        /// in host scope and uses ChatPointHost.
        /// </summary>
        public bool IsDomainScope => User == null && Domain != null;
        public bool IsGroupScope => User == null && Domain == null && Group != null;
        public bool IsHostScope => User == null && Domain == null && Group == null;

        public StatisticsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false);

            // The fetch catches its own exceptions inside its try block, so these async lambdas do
            // not let errors out to the command.
            DateSelectedCommand = new DelegateCommand(async () => await GetStatistics());
            PeriodSelectedCommand = new DelegateCommand(async () => await GetStatistics());
            SeriesSelectedCommand = new DelegateCommand<string>(ShowSeries);
            // The report address is built when the command runs, so it reflects the scope, date
            // and period current at that moment.
            OpenReportCommand = new DelegateCommand(async () => await Browser.OpenAsync(GetReportURL(), BrowserLaunchMode.SystemPreferred));

            // IsAllowed is computed here from the domain level against the statistics threshold,
            // before any command or navigation can start a fetch.
            IsAllowed = Common.GetDomainLevel() >= Common.RequiredDomainLevel_Statistics;
        }

        /// <summary>"GI:user_file_size_sum" redraws the GI chart with that series.</summary>
        private void ShowSeries(string chart_series)
        {
            // The text before ':' picks the chart and the text after it is the series, e.g.
            // "DT:Download" invokes ShowDTChartViewAction with "Download". An unknown prefix does
            // nothing, and a known prefix needs a ':' because parts[1] is read.
            var parts = chart_series.Split(':');
            switch (parts[0])
            {
                case "DP": ShowDPChartViewAction?.Invoke(parts[1]); break;
                case "DQ": ShowDQChartViewAction?.Invoke(parts[1]); break;
                case "USR": ShowUSRChartViewAction?.Invoke(parts[1]); break;
                case "GI": ShowGIChartViewAction?.Invoke(parts[1]); break;
                case "GRP": ShowGRPChartViewAction?.Invoke(parts[1]); break;
                case "DT": ShowDTChartViewAction?.Invoke(parts[1]); break;
                case "ST": ShowSTChartViewAction?.Invoke(parts[1]); break;
                case "TSH": ShowTSHChartViewAction?.Invoke(parts[1]); break;
            }
        }

        private string GetReportURL()
        {
            // Uses the same scope order as the Is*Scope properties, e.g. user scope with ID 42
            // gives "user=42".
            string scope = IsUserScope ? $"user={User.ID}" : IsDomainScope ? $"domain={Domain.Code}" : IsGroupScope ? $"group={Group.GroupID}" : $"host={ChatPointHost}";
            // The date is written as yyyy-MM-dd and the periodicity as lowercase "true" or
            // "false", so a periodic request ends with periodicity=true.
            return $"https://datastudio.google.com/reporting/REPORT_ID?{scope}&date={StatDate:yyyy-MM-dd}&periodicity={IsPeriodicity.ToString().ToLower()}";
        }

        private async Task GetStatistics()
        {
            // Returns without doing anything when statistics are not allowed or a fetch is already
            // running, so fast date and period changes start no overlapping requests; finally
            // clears the flag even after an error.
            if (!IsAllowed || IsLoading) return;
            IsLoading = true;
            try
            {
                object data_src;
                // Same scope order as the Is*Scope properties; the group and host calls take their
                // identifier first, while the user and company calls take it last.
                if (IsUserScope)
                    data_src = await api_service.GetUserStatistics(IsPeriodicity, StatDate, User.ID);
                else if (IsDomainScope)
                    data_src = await api_service.GetDomainStatistics(IsPeriodicity, StatDate, Domain.ID);
                else if (IsGroupScope)
                    data_src = await api_service.GetGroupStatistics(Group.GroupID, IsPeriodicity, StatDate);
                else
                    data_src = await api_service.GetChatPointStatistics(ChatPointHost, IsPeriodicity, StatDate);

                // A null response logs the user out through Common.Logout and stops without
                // parsing or changing any chart data.
                if (data_src == null)
                {
                    Common.Logout(_navigationService, "", false);
                    return;
                }
                // The response is parsed as a JSON string with a "Result" object; a parse failure,
                // a bad cast or a missing Result ends in the catch block below.
                JObject result = (JObject)JObject.Parse((string)data_src)["Result"];
                // New data replaces the old only when "stat" is an object; otherwise every data
                // source keeps its previous contents.
                if (result["stat"] is JObject stat)
                {
                    // Reads one chart's entry as a map from series name to ordered label/value
                    // pairs, each in Newtonsoft's Key/Value object form; a missing chart gives an
                    // empty dictionary, so no data source is ever set to null.
                    Dictionary<string, List<KeyValuePair<string, float>>> series(string name) =>
                        stat[name]?.ToObject<Dictionary<string, List<KeyValuePair<string, float>>>>() ?? new Dictionary<string, List<KeyValuePair<string, float>>>();
                    // For charts with one series, this keeps the first series the dictionary
                    // enumerates and drops any others; a chart with no series gives an empty list.
                    List<KeyValuePair<string, float>> single(string name) =>
                        series(name).Values.FirstOrDefault() ?? new List<KeyValuePair<string, float>>();

                    // Each assignment replaces the collection object instead of filling it, and
                    // these properties raise no change notification, so the page has to read them
                    // again when ShowChartViewAction runs.
                    DP_Data_Source = series("DP");
                    DQ_Data_Source = series("DQ");
                    USR_Data_Source = series("USR");
                    GI_Data_Source = series("GI");
                    GRP_Data_Source = series("GRP");
                    DT_Data_Source = series("DT");
                    ST_Data_Source = series("ST");
                    TSH_Data_Source = series("TSH");
                    UAM_Data_Source = single("UAM");
                    TOD_Data_Source = single("TOD");
                    UT_Data_Source = single("UT");
                    S_Data_Source = single("S");
                    SK_Data_Source = single("SK");
                    TDL_Data_Source = single("TDL");
                    FC_Data_Source = single("FC");
                    TPC_Data_Source = single("TPC");

                    // The company list is rebuilt only in host scope and only when the response
                    // has a "domains" array; otherwise the earlier list stays. Each entry is read
                    // as string pairs and turned into a Domain by its factory with the statistics
                    // type, and the selector shows only when at least one company came back.
                    if (IsHostScope && result["domains"] is JArray domains)
                    {
                        DomainList.Clear();
                        foreach (var d in domains.ToObject<List<Dictionary<string, string>>>())
                            DomainList.Add(Domain.Factory.Create(d, Domain.Factory.TYPE_CHATPOINT_STATISTICS));
                        IsDomainSelectorVisible = DomainList.Count > 0;
                    }
                    // Runs only after every data source and the company list are set, so the page
                    // draws from complete data.
                    ShowChartViewAction?.Invoke();
                }
                else if (Convert.ToString(result["error"]) != string.Empty)
                {
                    // Reached when there is no stat object; a non-empty "error" is shown in an
                    // alert, while a missing one converts to an empty string and shows nothing.
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, Convert.ToString(result["error"]), AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or from parsing goes to the shared handler
                // together with the dialog service.
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                IsLoading = false;
            }
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from a page pushed on top keeps the loaded scope and data instead of
            // fetching again.
            if (parameters.GetNavigationMode() == NavigationMode.Back) return;
            // Only the keys that are present overwrite a scope, so each parameter is applied
            // independently of the others.
            if (parameters.ContainsKey("User")) User = parameters.GetValue<User>("User");
            if (parameters.ContainsKey("Domain")) Domain = parameters.GetValue<Domain>("Domain");
            if (parameters.ContainsKey("Group")) Group = parameters.GetValue<ChatGroup>("Group");
            if (parameters.ContainsKey("ChatPointHost")) ChatPointHost = parameters.GetValue<string>("ChatPointHost");

            // The title follows the same scope order, e.g. a navigation with only Group shows the
            // group's name.
            Title = IsUserScope ? User.UserName : IsDomainScope ? Domain.Name : IsGroupScope ? Group.GroupName : ChatPointHost;
            // The Is*Scope properties are computed from User, Domain and Group, whose setters do
            // not notify for them, so they are raised here once, after all three are set.
            RaisePropertyChanged(nameof(IsUserScope));
            RaisePropertyChanged(nameof(IsDomainScope));
            RaisePropertyChanged(nameof(IsGroupScope));
            RaisePropertyChanged(nameof(IsHostScope));
            // async void is acceptable here only because GetStatistics handles its exceptions
            // inside its own try block.
            await GetStatistics();
        }
    }
}
