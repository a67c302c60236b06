/*
 * A single command checks the name, asks the service to create the group with either the
 * conference type or an empty type, and on success refreshes the cached group list before going
 * back. IsConference stays false unless the view sets it, and the type choice is shown only to
 * users who are not external. A null response logs the user out; a response reporting failure
 * shows a generic system error.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Creates a group with the name typed: a collaboration group, or a conference with other
    /// companies, which external users cannot host.
    /// </summary>
    public class AddChatGroupPageViewModel : BindableBase
    {
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        string _group_name = string.Empty;
        public string GroupName
        {
            get { return _group_name; }
            set { SetProperty(ref _group_name, value); }
        }

        bool _is_conference;
        public bool IsConference
        {
            get { return _is_conference; }
            set { SetProperty(ref _is_conference, value); }
        }

        bool _is_type_selection_visible;
        public bool IsTypeSelectionVisible
        {
            get { return _is_type_selection_visible; }
            set { SetProperty(ref _is_type_selection_visible, value); }
        }

        public DelegateCommand AddGroupCommand { get; set; }

        public AddChatGroupPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService();

            AddGroupCommand = new DelegateCommand(AddGroup);
            // Set once at construction; it does not follow later changes to Settings.IsExternal.
            IsTypeSelectionVisible = !Settings.IsExternal;
        }

        /// <summary>
        /// A blank name is refused. On success the cached list of my groups is renewed, so the new
        /// group shows there, and the page closes.
        /// </summary>
        async void AddGroup()
        {
            // Names that are only whitespace are refused; accepted names are trimmed before
            // sending, so "  Sales " is sent as "Sales".
            if (string.IsNullOrWhiteSpace(GroupName))
            {
                await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.EnterYourGroupName, i18n.AppResources.OK);
                return;
            }
            try
            {
                // An empty type string asks for an ordinary collaboration group.
                var res = await api_service.CreateChatGroup(GroupName.Trim(), IsConference ? ContactTarget.TARGETTYPE_CONFERENCE : string.Empty);
                if (res == null)
                {
                    Common.Logout(_navigationService, "", false);
                    return;
                }
                var result = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)res);
                if (Convert.ToBoolean(result["Result"]["success"]))
                {
                    // The refresh is awaited before going back.
                    await api_service.GetMyChatGroupList(false, true);
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    // The server's own reason is not shown; any failed result gives the same
                    // system-error message.
                    await _pageDialogService.DisplayAlertAsync(i18n.AppResources.Error, i18n.AppResources.ErrorMsg_SystemError, i18n.AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                // Errors, including a response without a "Result" entry, go to the common handler
                // and the page stays open.
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
