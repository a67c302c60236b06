/*
 * Shows a list of outgoing messages handed in by the previous page and lets the user pick or
 * remove one. ResetIndex keeps each message's Index equal to its position in the list, and runs
 * when the list arrives and after each removal. Picking a message, by tap or by SelectCommand,
 * goes back and passes that index as CurrentOutgoingMessageIndex.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ChatPointX.ViewModels
{
    public class ChatRoomProOutgoingMessageListViewModel : BindableBase, INavigatedAware, IDestructible
    {
        private INavigationService _navigationService { get; }
        private IPageDialogService _pageDialogService { get; }
        private IDownloadService _downloadService { get; }
        private IEventAggregator _eventAggregator { get; }
        protected ValnoDorAPIService api_service { get; }
        protected ValnoDorAPIService cache_service { get; }

        private bool _canNavigate = true;
        private bool _isLoading = false;
        private ObservableCollection<OutgoingMessage> _outgoingMessageList = new ObservableCollection<OutgoingMessage>();

        public DelegateCommand<OutgoingMessage> SelectCommand { get; set; }
        public DelegateCommand<OutgoingMessage> RemoveCommand { get; set; }
        public DelegateCommand<OutgoingMessage> ItemTappedCommand { get; set; }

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
        public ObservableCollection<OutgoingMessage> OutgoingMessageList
        {
            get { return _outgoingMessageList; }
            set { SetProperty(ref _outgoingMessageList, value); }
        }

        public ChatRoomProOutgoingMessageListViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IUploadService uploadService,
            IDownloadService downloadService,
            IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _downloadService = downloadService;
            _eventAggregator = eventAggregator;

            // set dataservices for cache and non-cache
            api_service = new ValnoDorAPIService(apply_cache_mode: false);
            cache_service = new ValnoDorAPIService(apply_cache_mode: true);

            SelectCommand = new DelegateCommand<OutgoingMessage>(Select);
            RemoveCommand = new DelegateCommand<OutgoingMessage>(Remove);
            // A tap does the same as SelectCommand.
            ItemTappedCommand = new DelegateCommand<OutgoingMessage>(Select);

            IsLoading = true;
        }

        /// <summary>
        /// m.Index is kept equal to the item's position by ResetIndex, so the index passed back is
        /// its current place in the list.
        /// </summary>
        private void Select(OutgoingMessage m)
        {
            NavigationParameters navigationParams = new NavigationParameters
            {
                {
                    "CurrentOutgoingMessageIndex", m.Index
                }
            };
            _navigationService.GoBackAsync(navigationParams);
        }

        private void Remove(OutgoingMessage m)
        {
            // Removal is refused when only one message remains, so this command never empties the
            // list.
            if (OutgoingMessageList.Count > 1)
            {
                OutgoingMessageList.Remove(m);
                // Renumbers the rest: removing the message at index 1 from indexes 0, 1, 2 leaves
                // the other two as 0 and 1.
                ResetIndex();
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // CanNavigate is set true on every arrival at the page.
            CanNavigate = true;
            // On back navigation the current list and its indexes are kept; otherwise the passed
            // list replaces it.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                if (parameters.ContainsKey("OutgoingMessageList"))
                {
                    OutgoingMessageList = parameters.GetValue<ObservableCollection<OutgoingMessage>>("OutgoingMessageList");
                    ResetIndex();
                }
            }
        }

        /// <summary>
        /// Walks the list in order and writes 0, 1, 2 and so on into each message's Index.
        /// </summary>
        private void ResetIndex()
        {
            var i = 0;
            foreach (OutgoingMessage m in OutgoingMessageList)
            {
                m.Index = i;

                i++;
            }
        }

        public void Destroy()
        {
        }

        ~ChatRoomProOutgoingMessageListViewModel()
        {
        }
    }
}
