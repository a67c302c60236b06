/*
 * Loads one note's title, HTML text and handwriting strokes from the server when the page is
 * opened forward, and sends them back on save. The page wires the stroke delegates: GetNote fills
 * HandWritternNoteStrokes and calls SetSignaturePadViewStroke to draw them. Save first calls
 * GetSignaturePadViewStroke to pull the pad's current strokes, and only then serializes them. Save
 * updates when an ID was given and creates otherwise, then goes back on success; CanNavigate
 * blocks a second save while one is running.
 */
using ChatPointX.Helpers;
using ChatPointX.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// Shows a note (rich text in the web view, handwriting on the pad) and saves it. Opened with
    /// "ID" (the note), "IsEditable" and "IsSearchPermitted"; without an ID, "FolderID" and "Name"
    /// make a new note there on save.
    /// </summary>
    public class NotePageViewModel : BindableBase, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        protected ValnoDorAPIService api_service;

        private long _id;
        private long _folder_id;
        /// <summary>
        /// Empty for a new note; for a loaded note it holds the server's type, which is sent back
        /// unchanged on save.
        /// </summary>
        private string _type = string.Empty;

        /// <summary>Set by the page: they move the strokes between the pad and HandWritternNoteStrokes,
        /// which holds them on the page's 0–1000 grid.</summary>
        public Action GetSignaturePadViewStroke { get; set; }
        public Action SetSignaturePadViewStroke { get; set; }
        public Func<Task<Stream>> GetSignaturePadViewImageStream { get; set; }
        public IEnumerable<IEnumerable<Point>> HandWritternNoteStrokes { get; set; }

        // The pad's size in NotePage.xaml.
        public double NoteViewWidth { get; set; } = 480;
        public double NoteViewHeight { get; set; } = 240;

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _content = string.Empty;
        public string Content
        {
            get => _content;
            // ContentSource is rebuilt from Content on every read, so raising its change makes the
            // web view load the new HTML.
            set => SetProperty(ref _content, value, () => RaisePropertyChanged(nameof(ContentSource)));
        }

        public HtmlWebViewSource ContentSource => new HtmlWebViewSource { Html = Content };

        private bool _isEditable;
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

        public NotePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            api_service = new ValnoDorAPIService(false, "");
            SaveCommand = new DelegateCommand(async () => await Save());
            CloseCommand = new DelegateCommand(async () => await Close());
        }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        async void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from a page pushed on top keeps the note as it is, rather than reading
            // it again and losing edits.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }
            // A missing IsEditable key leaves the note read-only, and Save then does nothing.
            IsEditable = parameters.ContainsKey("IsEditable") && parameters.GetValue<bool>("IsEditable");
            if (parameters.ContainsKey("FolderID"))
            {
                _folder_id = parameters.GetValue<long>("FolderID");
            }
            if (parameters.ContainsKey("Name"))
            {
                // For a note opened with an ID, GetNote later replaces this with the stored
                // filename.
                Title = parameters.GetValue<string>("Name");
            }
            if (parameters.ContainsKey("ID"))
            {
                _id = parameters.GetValue<long>("ID");
                await GetNote();
            }
        }

        private async Task GetNote()
        {
            try
            {
                var result = await api_service.GetChatGroupNote(_id);
                if (result == null)
                {
                    Common.Logout(_navigationService);
                    return;
                }
                var data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>((string)result);
                // An empty table leaves the page blank and shows no message.
                var note = data["Result"]["Table"].FirstOrDefault();
                if (note == null)
                {
                    return;
                }
                _folder_id = Convert.ToInt64(note["folder_id"]);
                _type = Convert.ToString(note["type"]);
                Title = Convert.ToString(note["filename"]);
                Content = Convert.ToString(note["content"]);
                var handwriting = note.ContainsKey("handwriting") ? Convert.ToString(note["handwriting"]) : string.Empty;
                // A missing or empty handwriting value sets the strokes to null, which Save sends
                // back as an empty string.
                HandWritternNoteStrokes = string.IsNullOrEmpty(handwriting) ? null : JsonConvert.DeserializeObject<List<List<Point>>>(handwriting);
                // The strokes must be set before this call, since the page draws them on the pad
                // from HandWritternNoteStrokes.
                SetSignaturePadViewStroke?.Invoke();
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// Sends the text, the strokes (0–1000 grid, as JSON) and their PNG (base64), then closes
        /// the page. A new note is created in its folder.
        /// </summary>
        private async Task Save()
        {
            // A read-only note, or a save that is still in progress, is ignored.
            if (!IsEditable || !CanNavigate)
            {
                return;
            }
            CanNavigate = false;
            try
            {
                // Pulls the pad's strokes into HandWritternNoteStrokes first; without this call,
                // the strokes last loaded or pulled would be sent instead of the current ones.
                GetSignaturePadViewStroke?.Invoke();
                var image = string.Empty;
                // If the delegate is unset or returns null, image stays an empty string; a using
                // statement accepts a null resource.
                using (var stream = GetSignaturePadViewImageStream == null ? null : await GetSignaturePadViewImageStream())
                {
                    if (stream != null)
                    {
                        var bytes = new MemoryStream();
                        await stream.CopyToAsync(bytes);
                        image = Convert.ToBase64String(bytes.ToArray());
                    }
                }

                dynamic note = new ExpandoObject();
                note.name = Title;
                note.folder_id = _folder_id;
                note.content = Content;
                note.type = _type;
                // Null or empty strokes are sent as an empty string, not as "[]".
                note.handwriting = HandWritternNoteStrokes == null || !HandWritternNoteStrokes.Any() ? string.Empty : JsonConvert.SerializeObject(HandWritternNoteStrokes);
                note.handwriting_image = image;
                object result;
                // An ID received on navigation means update. Otherwise the note is created in
                // _folder_id, which came from FolderID.
                if (_id > 0)
                {
                    note.id = _id;
                    result = await api_service.UpdateChatGroupNote(note);
                }
                else
                {
                    result = await api_service.CreateChatGroupNote(note);
                }
                if (result == null)
                {
                    Common.Logout(_navigationService);
                    return;
                }
                var data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)result);
                if (Convert.ToBoolean(data["Result"]["success"]))
                {
                    // On success the page closes; on failure it stays open with its edits after
                    // the alert.
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("", i18n.AppResources.ErrorMsg_SystemError, i18n.AppResources.OK);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
            finally
            {
                // Also runs after GoBackAsync and after the early return that follows Logout.
                CanNavigate = true;
            }
        }

        private async Task Close()
        {
            // Leaves without saving, even while a save is still running.
            await _navigationService.GoBackAsync();
        }
    }
}
