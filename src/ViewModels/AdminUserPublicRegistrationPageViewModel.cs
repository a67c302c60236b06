/*
 * Backs an admin page that edits a domain's public user registration settings. On forward
 * navigation it takes a Domain from the navigation parameters and seeds PICSelector from the
 * stored person in charge. On return from the user selection page it writes the confirmed choice
 * back into Domain.UserPublicRegistration. Saving posts the registration fields through the API
 * service and, if the domain had no key yet, adopts the key in the response and rebuilds the link
 * that the share, copy and open commands use. Every command reads Domain without a null check, so
 * OnNavigatedTo must have received a Domain first.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
public class AdminUserPublicRegistrationPageViewModel : BindableBase, INavigatedAware
{
    INavigationService _navigationService;
    IPageDialogService _pageDialogService;
    IEventAggregator _eventAggregator;

    /// <summary>
    /// Built in the constructor with the arguments false and an empty string, and used only by
    /// SavePublicRegistration.
    /// </summary>
    protected ValnoDorAPIService api_service;

    public DelegateCommand SavePublicRegistrationCommand { get; set; }
    public DelegateCommand SharePublicRegistrationLinkCommand { get; set; }
    public DelegateCommand CopyPublicRegistrationLinkCommand { get; set; }
    public DelegateCommand OpenPublicRegistrationLinkCommand { get; set; }
    public DelegateCommand ShowPICSelectorCommand { get; set; }
    public DelegateCommand DefaultMessageEditorFocusCommand { get; set; }
    public DelegateCommand FormDescriptionEditorFocusCommand { get; set; }
    public DelegateCommand<string> ShowHelpCommand { get; set; }
    public DelegateCommand HideHelpCommand { get; set; }

    bool _canNavigate = true;
    public bool CanNavigate
    {
        get { return _canNavigate; }
        set { SetProperty(ref _canNavigate, value); }
    }
    bool _isNavigatedTo;
    public bool IsNavigatedTo
    {
        get { return _isNavigatedTo; }
        set { SetProperty(ref _isNavigatedTo, value); }
    }
    /// <summary>
    /// Set and cleared only by SavePublicRegistration, where it blocks a second save from starting
    /// while one is awaiting the API.
    /// </summary>
    bool _isSaving;
    public bool IsSaving
    {
        get { return _isSaving; }
        set { SetProperty(ref _isSaving, value); }
    }
    bool _isHelpVisible;
    public bool IsHelpVisible
    {
        get { return _isHelpVisible; }
        set { SetProperty(ref _isHelpVisible, value); }
    }
    string _help_text = string.Empty;
    public string HelpText
    {
        get { return _help_text; }
        set { SetProperty(ref _help_text, value); }
    }
    Domain _domain;
    public Domain Domain
    {
        get { return _domain; }
        set { SetProperty(ref _domain, value); }
    }
    bool _isLinkVisible;
    public bool IsLinkVisible
    {
        get { return _isLinkVisible; }
        set { SetProperty(ref _isLinkVisible, value); }
    }
    /// <summary>
    /// This one instance is handed to the user selection page and read again on return through
    /// IsConfirmed, UserIDs and Users. The selection therefore arrives through this shared object,
    /// and replacing it in between would lose the choice.
    /// </summary>
    UserSelector _picSelector = new UserSelector();
    public UserSelector PICSelector
    {
        get { return _picSelector; }
        set { SetProperty(ref _picSelector, value); }
    }

    public AdminUserPublicRegistrationPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator)
    {
        _navigationService = navigationService;
        _pageDialogService = pageDialogService;
        this._eventAggregator = eventAggregator;

        this.api_service = new ValnoDorAPIService(false, "");

        SavePublicRegistrationCommand = new DelegateCommand(SavePublicRegistration);
        SharePublicRegistrationLinkCommand = new DelegateCommand(SharePublicRegistrationLink);
        CopyPublicRegistrationLinkCommand = new DelegateCommand(CopyPublicRegistrationLink);
        OpenPublicRegistrationLinkCommand = new DelegateCommand(OpenPublicRegistrationLink);
        ShowPICSelectorCommand = new DelegateCommand(ShowPICSelector);
        DefaultMessageEditorFocusCommand = new DelegateCommand(OnDefaultMessageEditorFocused);
        FormDescriptionEditorFocusCommand = new DelegateCommand(OnFormDescriptionEditorFocused);
        ShowHelpCommand = new DelegateCommand<string>(ShowHelp);
        HideHelpCommand = new DelegateCommand(HideHelp);
    }

    async void SharePublicRegistrationLink()
    {
        try
        {
            // Shares only when both the key and the link are non-blank. Any exception from the
            // share sheet is swallowed with no message to the user.
            if (!string.IsNullOrWhiteSpace(Domain.UserPublicRegistration.Key) && !string.IsNullOrWhiteSpace(Domain.UserPublicRegistration.Link))
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Title = AppResources.PublicUserRegistrationFormLink,
                    Text = Domain.UserPublicRegistration.Link
                });
            }
        }
        catch (Exception)
        {
        }
    }

    async void CopyPublicRegistrationLink()
    {
        await Clipboard.SetTextAsync(Domain.UserPublicRegistration.Link);
    }

    async void OpenPublicRegistrationLink()
    {
        NavigationParameters p = new NavigationParameters();
        // The registration page receives the domain code and key as plain values, not the Domain
        // object.
        p.Add("Domain", Domain.Code);
        p.Add("Key", Domain.UserPublicRegistration.Key);

        await _navigationService.NavigateAsync("CustomNavigationPage/PublicUserRegistrationPage", p, useModalNavigation: true, animated: true);
    }

    async void ShowPICSelector()
    {
        // Makes the current user one of the choices, so an admin can name themselves as person in
        // charge.
        PICSelector.IncludeCurrentUser = true;

        NavigationParameters p = new NavigationParameters();
        p.Add("UserSelector", PICSelector);

        await _navigationService.NavigateAsync("CustomNavigationPage/UserSelectionPage", p, useModalNavigation: true);
    }

    void OnDefaultMessageEditorFocused()
    {
        if (Device.RuntimePlatform == Device.iOS)
        {
            // On iOS the text is set to empty and back again. MarkChanged is captured first and
            // restored last, so this round trip leaves the domain's changed flag as it was.
            bool oldmc = Domain.MarkChanged;
            string oldval = Domain.UserPublicRegistration.DefaultMessage;
            Domain.UserPublicRegistration.DefaultMessage = string.Empty;
            Domain.UserPublicRegistration.DefaultMessage = oldval;
            Domain.MarkChanged = oldmc;
        }
    }

    void OnFormDescriptionEditorFocused()
    {
        if (Device.RuntimePlatform == Device.iOS)
        {
            // Same empty-and-restore round trip as the default message editor, here for the form
            // description. The changed flag is again preserved.
            bool oldmc = Domain.MarkChanged;
            string oldval = Domain.UserPublicRegistration.FormDescription;
            Domain.UserPublicRegistration.FormDescription = string.Empty;
            Domain.UserPublicRegistration.FormDescription = oldval;
            Domain.MarkChanged = oldmc;
        }
    }

    void ShowHelp(string s)
    {
        HelpText = s;
        IsHelpVisible = true;
    }

    public void HideHelp()
    {
        IsHelpVisible = false;
    }

    void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
    {
        // Writes the field directly, so no property change notification is raised for
        // IsNavigatedTo. OnNavigatedTo does the same.
        _isNavigatedTo = false;
    }

    void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
    {
        CanNavigate = true;
        _isNavigatedTo = true;

        if (parameters.GetNavigationMode() == NavigationMode.Back)
        {
            // Only a return carrying BackFromUserSelector=true with a confirmed selection changes
            // anything. A cancelled selection leaves PIC and PICUser untouched.
            if (parameters.ContainsKey("BackFromUserSelector") && parameters.GetValue<bool>("BackFromUserSelector"))
                if (PICSelector.IsConfirmed)
                {
                    // Only the first selected user is taken. For example, UserIDs [42, 7] sets PIC
                    // to 42 and PICUser to Users[0]. An empty confirmed selection clears PIC to 0
                    // and PICUser to a new blank User.
                    if (PICSelector.UserIDs.Count > 0)
                    {
                        Domain.UserPublicRegistration.PIC = PICSelector.UserIDs[0];
                        Domain.UserPublicRegistration.PICUser = PICSelector.Users[0];
                    }
                    else
                    {
                        Domain.UserPublicRegistration.PIC = 0;
                        Domain.UserPublicRegistration.PICUser = new User();
                    }
                }
        }
        else
        {
            if (parameters.ContainsKey("Domain"))
            {
                Domain = parameters.GetValue<Domain>("Domain");
                IsLinkVisible = !string.IsNullOrWhiteSpace(Domain.UserPublicRegistration.Key);
                // A stored person in charge is kept only when PIC is positive and that user's
                // status is "A". In any other case PIC is reset to 0 and the selector keeps its
                // default, empty state.
                if (Domain.UserPublicRegistration.PIC > 0 && Domain.UserPublicRegistration.PICUser.UserStatus == "A")
                {
                    PICSelector.Users = new ObservableCollection<User>() { Domain.UserPublicRegistration.PICUser };

                    PICSelector.Description = Domain.UserPublicRegistration.PICUser.UserName;
                    PICSelector.UserIDs = new List<long> { Domain.UserPublicRegistration.PIC };
                }
                else
                {
                    Domain.UserPublicRegistration.PIC = 0;
                }
            }
        }
    }

    async void SavePublicRegistration()
    {
        // Guard against double taps. IsSaving is cleared in the finally block, so an exception or
        // a failed response never leaves saving locked.
        if (IsSaving)
            return;
        IsSaving = true;

        try
        {
            // The dynamic member names become the keys of the update request, and every field is
            // sent on each save.
            dynamic req = new ExpandoObject();

            req.public_user_registration_opened   = Domain.UserPublicRegistration.Opened;
            req.public_user_registration_pic_user_id = Domain.UserPublicRegistration.PIC;
            req.public_user_registration_default_message   = Domain.UserPublicRegistration.DefaultMessage;
            req.public_user_registration_form_description     = Domain.UserPublicRegistration.FormDescription;
            req.public_user_registration_form_description_is_html   = Domain.UserPublicRegistration.FormDescriptionIsHTML;
            req.public_user_registration_key = Domain.UserPublicRegistration.Key;

            // A null result is treated as the end of the session, and the user is logged out
            // through Common.Logout.
            var result = await api_service.UpdateDomainSetting(req);
            if (result != null)
            {
                // The response is expected to hold a "Result" object with "success" and either
                // "ret_val" or "error_code". A missing key throws and is handled by the catch
                // below.
                Dictionary<string, Dictionary<string, dynamic>> json = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                if (Convert.ToBoolean(json["Result"]["success"]))
                {
                    Domain.MarkChanged = false;

                    // A key the domain already has is never replaced. Only the first save of a
                    // keyless domain takes the key from ret_val, then rebuilds the link and shows
                    // the link controls.
                    if (string.IsNullOrWhiteSpace(Domain.UserPublicRegistration.Key))
                    {
                        Domain.UserPublicRegistration.Key = json["Result"]["ret_val"]["public_user_registration_key"];
                        Domain.UserPublicRegistration.UpdateUserPublicRegistrationLink();
                        IsLinkVisible = !string.IsNullOrWhiteSpace(Domain.UserPublicRegistration.Key);
                    }
                }
                else
                {
                    string error_code = json["Result"]["error_code"];
                    string error_msg = string.Empty;

                    // Error code "-900" maps to the missing admin privileges message. Every other
                    // code shows the generic system error.
                    if (error_code == "-900")
                    {
                        error_msg = AppResources.ErrorMsg_NoAdminPrivileges;
                    }
                    else
                    {
                        error_msg = AppResources.ErrorMsg_SystemError;
                    }

                    if (!string.IsNullOrWhiteSpace(error_msg))
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Error, error_msg, AppResources.OK);
                    }
                }
            }
            else
            {
                Common.Logout(_navigationService, "");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the request, the parsing or the alert all go to
            // Common.HandleCommonException with the dialog service.
            Common.HandleCommonException(ex, _pageDialogService);
        }
        finally
        {
            IsSaving = false;
        }
    }

    ~AdminUserPublicRegistrationPageViewModel()
    {
    }
}
}
