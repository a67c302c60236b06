/*
 * Fills CurrentOutgoingMessage with what the user composes (attachments, a mention, a reply, a
 * link preview and a text template selector) and drives the panels around the message editor. The
 * file, photo and video pickers copy the picked content to a local path and record its name and
 * path; a picked photo then goes through the image cropper, whose callback swaps in the cropped
 * file. Editor text changes start background work that waits a second and continues only if the
 * text is unchanged, then builds the template selector and link preview and applies the results on
 * the main thread. Temp folders made by the file picker are recorded in upload_tmp_folders.
 */
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NeoSmart.Unicode;
using Plugin.AudioRecorder;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Multilingual;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using SkiaSharp;
using Stormlion.ImageCropper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;
using ZXing.Net.Mobile.Forms;

namespace ChatPointX.ViewModels {
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible {

        /// <summary>
        /// A null result means the user cancelled, so the current attachment stays as it was.
        /// </summary>
        async void PickFile() {
            try {
                FileData fileData = await CrossFilePicker.Current.PickFile();
                if (fileData == null)
                    return;

                // Name and path are percent-decoded with Uri.UnescapeDataString, so
                // "my%20file.pdf" becomes "my file.pdf".
                CurrentOutgoingMessage.OutgoingUploadFileName = Uri.UnescapeDataString(fileData.FileName);
                CurrentOutgoingMessage.OutgoingUploadFilePath = Uri.UnescapeDataString(fileData.FilePath);
                if (CurrentOutgoingMessage.OutgoingUploadFilePath.StartsWith("file://")) {
                    CurrentOutgoingMessage.OutgoingUploadFilePath = CurrentOutgoingMessage.OutgoingUploadFilePath.Substring(7);
                }
                // On iOS the file at the picked path is copied into a new temp folder. File.Copy
                // throws if the target already exists, and that exception goes to the catch below.
                if (Device.RuntimePlatform == Device.iOS) {
                    String upload_temp_folder = Common.GetUploadTempFolderForIOS();
                    upload_tmp_folders.Add(upload_temp_folder);
                    String upload_file_path = upload_temp_folder + "/" + fileData.FileName;
                    File.Copy(CurrentOutgoingMessage.OutgoingUploadFilePath, upload_file_path);
                    CurrentOutgoingMessage.OutgoingUploadFilePath = upload_file_path;
                }
                else if (Device.RuntimePlatform == Device.Android) {
                    // On Android the picker's in-memory bytes are written out instead of reading
                    // the picked path. The folder is added to upload_tmp_folders, as on iOS.
                    string upload_temp_folder = Common.GetUploadTempFolderForAndroid();
                    upload_tmp_folders.Add(upload_temp_folder);
                    string upload_file_path = upload_temp_folder + "/" + fileData.FileName;
                    File.WriteAllBytes(upload_file_path, fileData.DataArray);
                    CurrentOutgoingMessage.OutgoingUploadFilePath = upload_file_path;
                }

                // The attachment is now an ordinary file rather than recorded audio;
                // ViewUploadFile opens a file only while this flag is false.
                CurrentOutgoingMessage.ShowPlaybackAudio = false;
            }
            catch (Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        async void PickImage() {
            try {
                // A null result means the user cancelled the photo picker.
                var imageFile = await MediaPicker.PickPhotoAsync();
                if (imageFile == null)
                    return;

                CurrentOutgoingMessage.OutgoingUploadFileName = imageFile.FileName;
                // The helper supplies a local temp path for the picked photo, and the cropper is
                // then turned on for it.
                CurrentOutgoingMessage.OutgoingUploadFilePath = await Common.GetTempFilePathFromEssentialFileResult(imageFile);
                CurrentOutgoingMessage.ShowPlaybackAudio = false;
                CurrentOutgoingMessage.ShowImageCropper = true;
            }
            catch (Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        async void PickVideo() {
            try {
                var videoFile = await MediaPicker.PickVideoAsync();
                if (videoFile == null)
                    return;

                CurrentOutgoingMessage.OutgoingUploadFileName = videoFile.FileName;
                CurrentOutgoingMessage.OutgoingUploadFilePath = await Common.GetTempFilePathFromEssentialFileResult(videoFile);
                CurrentOutgoingMessage.ShowPlaybackAudio = false;
            }
            catch (UnauthorizedAccessException) {
                CurrentOutgoingMessage.OutgoingUploadFileName = string.Empty;
                CurrentOutgoingMessage.OutgoingUploadFilePath = string.Empty;
                if (Device.RuntimePlatform == Device.iOS) {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, "Unable to access the video from your iOS device. Please try again.", AppResources.OK);
                }
                else if (Device.RuntimePlatform == Device.Android) {
                    await _pageDialogService.DisplayAlertAsync(AppResources.Error, "Unable to access the video from your Android device. Please try again.", AppResources.OK);
                }
            }
            catch (Exception ex) {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// The cropper is built first but is shown only when an upload path exists, through the
        /// platform wrapper resolved from DependencyService.
        /// </summary>
        void CropImage() {
            ImageCropper imageCropper = PrepareImageCropper();
            if (!String.IsNullOrWhiteSpace(CurrentOutgoingMessage.OutgoingUploadFilePath)) {
                DependencyService.Get<IImageCropperWrapper>().ShowFromFile(imageCropper, CurrentOutgoingMessage.OutgoingUploadFilePath);
            }
        }

        /// <summary>
        /// The Success callback runs its work on the main thread because it changes bound
        /// properties. It replaces the upload path with the cropped file's path and leaves
        /// OutgoingUploadFileName unchanged.
        /// </summary>
        private ImageCropper PrepareImageCropper() {
            ImageSource image_source = null;
            return new ImageCropper {
                CropShape = ImageCropper.CropShapeType.Rectangle,
                Success = (imageFile) => {
                    Device.BeginInvokeOnMainThread(() => {
                        try {
                            image_source = ImageSource.FromFile(imageFile);
                            int idx = imageFile.LastIndexOf("/");
                            string file_name = imageFile.Substring(idx + 1);
                            string file_path = imageFile;
                            CurrentOutgoingMessage.OutgoingUploadFilePath = file_path;
                            CurrentOutgoingMessage.ShowImageCropper = true;
                        }
                        catch (Exception) {
                        }
                        return;
                    });
                    return;
                }
            };
        }

        /// <summary>
        /// Groups Emoji.Basic into rows of 8 strings for EmojiList. Only full rows are added: with
        /// 20 emoji, two rows of 8 are added and the last 4 stay in em.
        /// </summary>
        private void PrepareEmojiList() {
            List<string> em = new List<string>();
            var basic_emoji = Emoji.Basic.Select(p => p.Sequence.AsString);
            foreach (var emoji in basic_emoji) {
                em.Add(emoji);
                if (em.Count == 8) {
                    EmojiList.Add(em.ToArray());
                    em = new List<string>();
                }
            }
        }

        /// <summary>
        /// Closes the contact panel first, so the two panels are not open at the same time.
        /// </summary>
        public void ToggleEmojiSelectorView() {
            ShowContactSelector = false;
            ShowEmojiSelector = !ShowEmojiSelector;
        }

        private void OnMessageEditorFocus(object obj) {
            // Keeps the focused editor for later use and closes both selector panels so the
            // keyboard has room.
            editor = (XEditor)obj;
            ShowEmojiSelector = false;
            ShowContactSelector = false;
            // On iOS, and only while the template selector is hidden, the text is set to
            // SECRET_PASTE_SYSTEM_MESSAGE and then back. The text ends up unchanged, but both
            // assignments go through the property setter.
            if (Device.RuntimePlatform == Device.iOS && !ShowChatTextTemplateSelector) {
                string orig_text = CurrentOutgoingMessage.OutGoingText;
                CurrentOutgoingMessage.OutGoingText = SECRET_PASTE_SYSTEM_MESSAGE;
                CurrentOutgoingMessage.OutGoingText = orig_text;
            }
        }

        public async void ToggleContactSelectorView() {
            ShowEmojiSelector = false;
            ShowContactSelector = !ShowContactSelector;
            // Contacts load lazily, only when the panel opens with an empty list.
            // IsContactListLoading stays true while the awaited GetContactList(false) runs.
            if (ShowContactSelector && ContactList.Count <= 0) {
                IsContactListLoading = true;
                await GetContactList(false);
                IsContactListLoading = false;
            }
        }

        private void MentionContact(GroupMember s) {
            CurrentOutgoingMessage.OutGoingMentionUserID = s.ID;
            CurrentOutgoingMessage.OutGoingMentionUserTag = "@" + s.UserName;
            string e_text = string.Empty;
            if (!string.IsNullOrWhiteSpace(CurrentOutgoingMessage.OutGoingText) && !string.IsNullOrEmpty(CurrentOutgoingMessage.MentioningContact)
                && CurrentOutgoingMessage.OutGoingText.StartsWith(CurrentOutgoingMessage.MentioningContact)) {
                e_text = CurrentOutgoingMessage.OutGoingMentionUserTag + CurrentOutgoingMessage.OutGoingText.Substring(CurrentOutgoingMessage.MentioningContact.Length);
            }
            else {
                e_text = CurrentOutgoingMessage.OutGoingMentionUserTag + " " + CurrentOutgoingMessage.OutGoingText;
            }
            // Remembering the inserted tag lets the next mention replace it instead of stacking a
            // second tag.
            CurrentOutgoingMessage.MentioningContact = CurrentOutgoingMessage.OutGoingMentionUserTag;
            CurrentOutgoingMessage.OutGoingText = e_text;
        }

        private void RemoveReplyMessage() {

            // A reply ID of 0 with empty fields means the message answers nothing; every reply
            // preview field is reset so no stale image or icon stays visible.
            CurrentOutgoingMessage.OutgoingReplyToID = 0;
            CurrentOutgoingMessage.OutgoingReplyToMessage = "";
            CurrentOutgoingMessage.OutgoingReplyToUserName = "";

            CurrentOutgoingMessage.OutgoingReplyToImageSource = string.Empty;
            CurrentOutgoingMessage.OutgoingReplyToIconSource = string.Empty;
            CurrentOutgoingMessage.OutgoingReplyToLinkImageIsLogo = false;
            CurrentOutgoingMessage.OutgoingReplyToShowImageSource = false;
        }

        /// <summary>
        /// Clears the attachment, including a forwarded file's ID, and also cancels any rename in
        /// progress.
        /// </summary>
        private void RemoveUploadFile() {
            CurrentOutgoingMessage.OutgoingUploadFileName = "";
            CurrentOutgoingMessage.OutgoingUploadFilePath = "";
            CurrentOutgoingMessage.OutgoingUploadFileID = 0;
            CurrentOutgoingMessage.ShowPlaybackAudio = false;

            RenamingUploadFileName = "";
            IsFileRenaming = false;
        }

        private void ViewUploadFile() {
            // Nothing opens while audio playback is shown. A local path is opened first; otherwise
            // a forwarded file, known by an ID above 0 and a ForwardFromHost, is opened through
            // the download service.
            if (!CurrentOutgoingMessage.ShowPlaybackAudio) {
                if (!String.IsNullOrWhiteSpace(CurrentOutgoingMessage.OutgoingUploadFilePath)) {
                    _downloadService.LaunchApp(CurrentOutgoingMessage.OutgoingUploadFilePath);
                }
                else if (CurrentOutgoingMessage.OutgoingUploadFileID > 0 && !String.IsNullOrWhiteSpace(CurrentOutgoingMessage.ForwardFromHost)) {
                    _downloadService.OpenDownloadedFile(
                        CurrentOutgoingMessage.ForwardFromHost,
                        CurrentOutgoingMessage.OutgoingUploadFileID,
                        CurrentOutgoingMessage.OutgoingUploadFileName);
                }
            }
        }

        /// <summary>
        /// Only the base name is edited, cut at the last dot: "report.v2.pdf" gives "report.v2",
        /// and a name with no dot is edited whole.
        /// </summary>
        private void RenameUploadFile(Object obj) {
            int idx = CurrentOutgoingMessage.OutgoingUploadFileName.LastIndexOf(".");
            if (idx >= 0) {
                RenamingUploadFileName = CurrentOutgoingMessage.OutgoingUploadFileName.Substring(0, idx);
            }
            else {
                RenamingUploadFileName = CurrentOutgoingMessage.OutgoingUploadFileName;
            }
            IsFileRenaming = true;

            // The focus flag alternates: one call only sets it, and the next call focuses the
            // Entry passed in obj and clears it. obj is cast to Entry only on that second call.
            if (!_focusRenameUploadFileEntry) {
                _focusRenameUploadFileEntry = true;
            }
            else {
                Entry entry = (Entry)obj;
                if (!entry.IsFocused) {
                    entry.Focus();
                }
                _focusRenameUploadFileEntry = false;
            }

        }

        private void CompleteRenameUploadFile() {
            // The original extension is added back, so renaming "report.v2.pdf" to "summary" gives
            // "summary.pdf". Blank input keeps the old name, but renaming still ends.
            if (!String.IsNullOrWhiteSpace(RenamingUploadFileName)) {
                int idx = CurrentOutgoingMessage.OutgoingUploadFileName.LastIndexOf(".");
                if (idx >= 0) {
                    CurrentOutgoingMessage.OutgoingUploadFileName = RenamingUploadFileName + CurrentOutgoingMessage.OutgoingUploadFileName.Substring(idx);
                }
                else {
                    CurrentOutgoingMessage.OutgoingUploadFileName = RenamingUploadFileName;
                }
            }
            IsFileRenaming = false;
        }

        private void ParseMessageEditorText() {
            // A non-blank text gets a link preview on a worker thread so typing is not held up;
            // blank text clears all preview fields at once.
            if (CurrentOutgoingMessage.OutGoingText.Trim() != string.Empty) {
                Task.Run(() => CreateLinkPreview(CurrentOutgoingMessage)); // Not sync here. Do not slow down message editor.
            }
            else {
                CurrentOutgoingMessage.OutGoingLinkTitle = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkDesc = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkImage = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkImageIsLogo = false;
                CurrentOutgoingMessage.OutGoingLink = string.Empty;
            }
        }

        private void ParseMessageEditorTextAfterTextChanged() {
            // Debounces editing: the trimmed text is captured, the template selector is updated at
            // once on the main thread, and after a one-second sleep the work continues only if the
            // text is unchanged. Typing "hel" and then "hello" within a second makes the first run
            // do nothing.
            if (CurrentOutgoingMessage.OutGoingText.Trim() != string.Empty) {
                Task.Run(() => {
                    string cur_text = CurrentOutgoingMessage.OutGoingText.Trim();
                    Device.BeginInvokeOnMainThread(() => UpdateTextTemplateSelector(CurrentOutgoingMessage.OutGoingText));
                    Thread.Sleep(1000);
                    if (cur_text == CurrentOutgoingMessage.OutGoingText.Trim()) {
                        Device.BeginInvokeOnMainThread(() => CreateTextTemplateSelector(cur_text));
                        CreateLinkPreview(CurrentOutgoingMessage);
                    }
                }); // Not sync here. Do not slow down message editor.
            }
            else {
                // Blank text clears the preview and also turns the template selector off.
                CurrentOutgoingMessage.OutGoingLinkTitle = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkDesc = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkImage = string.Empty;
                CurrentOutgoingMessage.OutGoingLinkImageIsLogo = false;
                CurrentOutgoingMessage.OutGoingLink = string.Empty;
                ChatTextTemplateSelectorOn = false;
                ShowChatTextTemplateSelector = false;
            }
        }

        private void OpenTextTemplateSelector(Object obj) {
            // Inserts "$" at the cursor and moves the cursor past it. It records "$" and its
            // position as the last edit so CreateTextTemplateSelector treats this as a typed "$";
            // that method still also requires LastMessageEditorTextAdded to be true.
            if (!ShowChatTextTemplateSelector) {
                XEditor editor = (XEditor)obj;
                int idx = editor.CursorPosition;
                CurrentOutgoingMessage.OutGoingText = CurrentOutgoingMessage.OutGoingText.Insert(idx, "$");
                editor.CursorPosition = idx + 1;

                string c_text = editor.Text;

                LastMessageEditorText = "$";
                LastMessageEditorTextPos = idx;

                CreateTextTemplateSelector(c_text);

                editor.Focus();
            }
        }

        /// <summary>
        /// Runs off the main thread and writes its results back only through
        /// BeginInvokeOnMainThread.
        /// </summary>
        private void CreateLinkPreview(OutgoingMessage outgoing_message) {
            string c_text = outgoing_message.OutGoingText.Trim();
            List<string> links_list = Common.ParseHyperlinks(c_text);
            // A preview is fetched only when the text holds exactly one link that differs from the
            // one already previewed. If the single link equals OutGoingLink, nothing changes and
            // the current preview stays.
            if (links_list.Count == 1 && outgoing_message.OutGoingLink != links_list[0]) {
                // A link that matches the email format gets no preview, and its fields are
                // cleared.
                if (!Common.ValidateEmailFormat(links_list[0])) {
                    LinkPreviewParser parser = new LinkPreviewParser();
                    var link_result = parser.Parse(links_list[0]);

                    Device.BeginInvokeOnMainThread(() => {
                        // Results are applied only if the text still matches what was parsed; if
                        // it changed meanwhile or parsing returned null, the preview is cleared.
                        if (link_result != null && outgoing_message.OutGoingText.Trim() == c_text) {
                            outgoing_message.OutGoingLinkTitle = link_result.Title;
                            outgoing_message.OutGoingLinkDesc = link_result.Description;
                            outgoing_message.OutGoingLinkImage = link_result.Image;
                            outgoing_message.OutGoingLinkImageIsLogo = link_result.IsLogo;
                            outgoing_message.OutGoingLink = links_list[0];
                        }
                        else {
                            outgoing_message.OutGoingLinkTitle = string.Empty;
                            outgoing_message.OutGoingLinkDesc = string.Empty;
                            outgoing_message.OutGoingLinkImage = string.Empty;
                            outgoing_message.OutGoingLinkImageIsLogo = false;
                            outgoing_message.OutGoingLink = string.Empty;
                        }
                    });
                }
                else {
                    Device.BeginInvokeOnMainThread(() => {
                        outgoing_message.OutGoingLinkTitle = string.Empty;
                        outgoing_message.OutGoingLinkDesc = string.Empty;
                        outgoing_message.OutGoingLinkImage = string.Empty;
                        outgoing_message.OutGoingLinkImageIsLogo = false;
                        outgoing_message.OutGoingLink = string.Empty;
                    });
                }
            }
            else {
                // Zero links or more than one link clear the preview, so text with two URLs shows
                // none.
                if (links_list.Count != 1) {
                    Device.BeginInvokeOnMainThread(() => {
                        outgoing_message.OutGoingLinkTitle = string.Empty;
                        outgoing_message.OutGoingLinkDesc = string.Empty;
                        outgoing_message.OutGoingLinkImage = string.Empty;
                        outgoing_message.OutGoingLinkImageIsLogo = false;
                        outgoing_message.OutGoingLink = string.Empty;
                    });
                }
            }
        }

        private void CreateTextTemplateSelector(string c_text) {
            // Opens only right after a "$" was added. The selector window starts and ends at the
            // "$" position with no highlight, and the list is a fresh copy of
            // Common.Chat_Text_Template_List. The selector is shown only when that list is not
            // empty.
            if (LastMessageEditorTextAdded && LastMessageEditorText == "$") {
                _chat_text_template_selector_window_start = LastMessageEditorTextPos;
                _chat_text_template_selector_window_end = LastMessageEditorTextPos;
                ChatTextTemplateSelectorHighlightText = string.Empty;
                ChatTextTemplateSelectorOn = true;
                ChatTextTemplateList = new ObservableCollection<ChatTextTemplate>(Common.Chat_Text_Template_List.ToList());
                ShowChatTextTemplateSelector = ChatTextTemplateSelectorOn && ChatTextTemplateList.Count > 0;
            }
        }

    }
}
