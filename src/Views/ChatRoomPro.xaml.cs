/*
 * Code-behind for a chat room page whose bound ChatRoomProViewModel owns the messages and the UI
 * state flags. On each appearance, the page gives the view model a callback for scrolling the
 * message list, removes the download toolbar item when downloads are off, and trims extra tabbed
 * pages from the navigation stack. List visibility events start loading of newer or older messages
 * when the last or first grouped message comes into view, using view model flags to block repeated
 * loads. The back button first closes any open overlay or selection state, and the editor handlers
 * cap its height, record the last typed character and re-apply pasted text on iOS.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomPro : KeyboardInputContentPage, IDestructible
    {
        protected System.Collections.Generic.List<MenuItem> menu_items = new System.Collections.Generic.List<MenuItem>();
        protected bool isBottom = true;
        public ChatRoomPro()
        {
            InitializeComponent();
            // Each list builds its rows from a factory. The chat text template and emoji rows get
            // this page as a parent or root reference.
            MessagesListView.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            lstViewAction.ItemTemplate = new DataTemplate(LoadDataTemplate);
            lstViewChatTextTemplateSelector.ItemTemplate = new DataTemplate(() => new ChatTextTemplateSelectorRowTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            lstViewEmoji.ItemTemplate = new DataTemplate(() => new EmojiRowTemplate { root = this }.LoadDataTemplate());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                ChatRoomProViewModel vm = (ChatRoomProViewModel)this.BindingContext;
                // The view model calls this to jump to a message. The scroll is sent to the main
                // thread, runs without animation and clears IsScrollToBottom so later paging
                // checks see that the automatic scroll is done.
                vm.ScrollToMessageAction = (msg, pos) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (MessagesListView != null && msg != null)
                        {
                            MessagesListView.ScrollTo(msg, pos, false);
                            vm.IsScrollToBottom = false;
                            msg = null;
                        }
                    });
                };
                // Matching on the Command reference means the item is removed only while it is
                // still the download button, so a repeated OnAppearing cannot remove some other
                // item that has moved into index 1.
                if (!vm.IsDownloadable && ToolbarItems.Count >= 2 && ToolbarItems[1].Command == vm.DownloadCommand)
                {
                    ToolbarItems.RemoveAt(1);
                }
                System.Collections.Generic.IReadOnlyList<Page> pages = this.Navigation.NavigationStack;
                int cnt = this.Navigation.NavigationStack.Count((p) => p is CustomTabbedPage);
                System.Collections.Generic.List<Page> cleans = new System.Collections.Generic.List<Page>();
                int max_tabbed_pages = 1;
                // On Android, a tabbed page at the top of the stack is left out of the count. If
                // the stack is empty, Last() throws and the catch below logs the exception.
                if (Device.RuntimePlatform == Device.Android && pages.Last() is CustomTabbedPage) { cnt -= 1; }
                // Removes the pages after the first tabbed page up to and including the second
                // one. For example, [Root, Tab1, A, B, Tab2, C] loses A, B and Tab2, and C stays.
                if (cnt > max_tabbed_pages)
                {
                    bool bFound = false;
                    foreach (var page in this.Navigation.NavigationStack)
                    {
                        if (page is CustomTabbedPage)
                        {
                            if (bFound)
                            {
                                cleans.Add(page);
                                break;
                            }
                            bFound = true;
                        }
                        else
                        {
                            if (bFound)
                            {
                                cleans.Add(page);
                            }
                        }
                    }
                    foreach (var item in cleans)
                    {
                        this.Navigation.RemovePage(item);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exp at ChatRoomPro OnAppearing:" + ex.ToString());
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        /// <summary>
        /// The last message of the last group counts as the bottom of the list, and the first
        /// message of the first group counts as the top. Appearance of either one may start paging
        /// in the view model.
        /// </summary>
        public async void ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                ChatRoomProViewModel vm = (ChatRoomProViewModel)this.BindingContext;
                if (e.Item is ChatRoomMessage)
                {
                    var item = (ChatRoomMessage)e.Item;
                    if (item != null && vm != null && vm.GroupItems != null && vm.GroupItems.Count > 0 && vm.GroupItems[vm.GroupItems.Count - 1].Count > 0 && item == vm.GroupItems[vm.GroupItems.Count - 1][vm.GroupItems[vm.GroupItems.Count - 1].Count - 1])
                    {
                        if (!vm.IsLoadingNextMessages)
                        {
                            vm.IsScrolledToBottom = true;
                            // IsLoadingNextMessages is set before the load is sent to the main
                            // thread, so if the last item appears again before the load ends, no
                            // second load starts.
                            if (vm.MessageID > 0 && vm.IsHistoryMode)
                            {
                                vm.IsLoadingNextMessages = true;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await vm.PopulateNextChatMessagesList();
                                });
                            }
                        }
                    }
                    else if (item != null && vm != null && vm.GroupItems != null && vm.GroupItems.Count > 0 && vm.GroupItems[0].Count > 0 && item == vm.GroupItems[0][0])
                    {
                        // The top load is skipped while a load is running, while the list sits at
                        // the bottom or while an automatic scroll to the bottom is pending.
                        // IsLoading is set before the 800 ms wait, so appearances during the wait
                        // cannot queue more loads.
                        if (!vm.IsLoading && !vm.IsScrolledToBottom && !vm.IsScrollToBottom)
                        {
                            vm.IsLoading = true;
                            await Task.Delay(800);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await vm.PopulatePreviousChatMessagesList();
                            });
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Any message leaving the view clears IsScrolledToBottom. ItemAppearing sets it again when
        /// the last message becomes visible.
        /// </summary>
        public void ItemDisAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                ChatRoomProViewModel vm = (ChatRoomProViewModel)this.BindingContext;
                if (vm != null && e.Item is ChatRoomMessage)
                {
                    vm.IsScrolledToBottom = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// States are closed one at a time in this order. Returning true uses up the press, so
        /// navigation back happens only when none of them is active.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ChatRoomProViewModel vm = (ChatRoomProViewModel)this.BindingContext;
            if (vm.ShowActionList)
            {
                vm.CancelSelectionModeAction();
                return true;
            }
            else if(vm.IsFileRenaming)
            {
                vm.IsFileRenaming = false;
                return true;
            }
            if (vm.ShowEmojiSelector)
            {
                vm.ShowEmojiSelector = false;
                return true;
            }
            if (vm.ShowContactSelector)
            {
                vm.ShowContactSelector = false;
                return true;
            }
            if (vm.IsSelectionMode)
            {
                vm.CancelSelectionMode();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private void ScrollToDateButton_Clicked(object sender, EventArgs e)
        {
            // Focusing the date picker opens its date selection dialog.
            this.scroll_to_datepicker.Focus();
        }

        private async void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var vm = (ChatRoomProViewModel)BindingContext;
                //https://stackoverflow.com/questions/2244677/locating-spaces-in-a-string
                //Get cursor position
                int cursor_pos = MessageEditor.CursorPosition;
                var old_text = e.OldTextValue;
                var new_text = e.NewTextValue;
                //Text added check
                vm.LastMessageEditorTextAdded = (new_text.Length > old_text.Length);
                vm.LastMessageEditorTextRemoved = (new_text.Length < old_text.Length);
                // The character just typed sits before the cursor. For example, typing "b" after
                // "a" leaves the cursor at 2, so the position is 1 and text_added is "b". An empty
                // new text gives an empty string.
                int last_added_pos = cursor_pos - 1;
                //https://forums.xamarin.com/discussion/117825/get-last-written-character-in-entry
                string text_added = new_text.Length > 0 ? new_text.Substring(last_added_pos, 1) : string.Empty;
                vm.LastMessageEditorText = text_added;
                vm.LastMessageEditorTextPos = last_added_pos;
                var editor = (XEditor)sender;
                // Setting HeightRequest to -1 lets the editor size to its content again, and a
                // height of 99 or more is then held at 99.
                editor.HeightRequest = -1;
                if (!string.IsNullOrEmpty(editor.Text))
                {
                    if (((XEditor)sender).Height >= 99)
                        editor.HeightRequest = 99;
                }
                // More than 10 characters added in one change is treated as a possible paste. The
                // sentinel checks keep the temporary text set in the timer below from starting
                // this block again.
                if (vm.LastMessageEditorTextAdded && !vm.ShowChatTextTemplateSelector && new_text.Length - old_text.Length > 10 && old_text != vm.SECRET_PASTE_SYSTEM_MESSAGE && new_text != vm.SECRET_PASTE_SYSTEM_MESSAGE)
                {
                    int length_diff = new_text.Length - old_text.Length;
                    var clipboard_text = await Xamarin.Essentials.Clipboard.GetTextAsync();
                    // Takes the length_diff characters that end at the cursor, trimmed, and
                    // compares them with the clipboard to confirm a paste.
                    var added_text = new_text.Substring(cursor_pos - length_diff, length_diff).Trim();
                    if (Device.RuntimePlatform == Device.iOS && clipboard_text == added_text)
                    {
                        try
                        {
                            //https://forums.xamarin.com/discussion/146114/c-editor-clipboard-paste-increases-text
                            Device.StartTimer(new TimeSpan(1000), () =>
                            {
                                var outgoing_text = vm.CurrentOutgoingMessage.OutGoingText;
                                vm.CurrentOutgoingMessage.OutGoingText = vm.SECRET_PASTE_SYSTEM_MESSAGE;
                                vm.CurrentOutgoingMessage.OutGoingText = outgoing_text;
                                editor.CursorPosition = cursor_pos;
                                return false; // True = Repeat again, False = Stop the timer
                            });
                        }
                        catch
                        {
                            
                        }                        
                    }
                }

                }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exp at ChatRoomPro Editor_TextChanged:" + ex.ToString());
            }
        }

        private void Editor_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Holds the editor at 99 units tall. Once it grows past 60, the clear message
                // button is shown.
                var editor = (Editor)sender;
                if (editor.Height >= 99)
                {
                    editor.HeightRequest = 99;
                }
                var vm = (ChatRoomProViewModel)BindingContext;
                vm.ShowClearMessageButton = editor.Height > 60;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exp at ChatRoomPro Editor_SizeChanged:" + ex.ToString());
            }
        }

        private void Emoji_Button_Clicked(object sender, EventArgs e)
        {
            var emoji_button = (Button)sender;
            int cursor_pos = MessageEditor.CursorPosition;
            MessageEditor.Text = MessageEditor.Text.Insert(cursor_pos, emoji_button.Text);
            // UTF-16 byte count divided by 2 is the number of UTF-16 code units. An emoji outside
            // the Basic Multilingual Plane takes 4 bytes, which gives 2, so the cursor moves past
            // both surrogates.
            int length_diff = System.Text.Encoding.Unicode.GetByteCount(emoji_button.Text) / 2;
            MessageEditor.CursorPosition = cursor_pos + length_diff;
        }

        void IDestructible.Destroy()
        {
            // Clears the custom title view when Prism destroys the page.
            NavigationPage.SetTitleView(this, null);
        }

        ~ChatRoomPro()
        {
        }
    }
}
