/*
 * Code-behind for a document list page, using Xamarin.Forms with Prism's IDestructible. The
 * constructor sets the row templates and gives the view model a callback that scrolls the list to
 * a document on the main thread. On Android it also scrolls back to the first item when the item
 * collection changes under a new folder id. Back presses close the first open panel or mode, in a
 * fixed order, before default navigation runs. Image error handlers retry a document's image load
 * up to five times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatPointX.Models;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMainPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Folder id for which the Android list was last scrolled to its top; starting at 0, the
        /// first qualifying change scrolls unless the current folder id is also 0.
        /// </summary>
        protected long list_view_folder_id = 0;

        public GroupMainPage()
        {
            InitializeComponent();
            cView.ItemTemplate = CreateDocumentRowTemplate();
            // Each action row template receives this page through parentValues.
            lstViewAction.ItemTemplate = new DataTemplate(() => new ActionItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());

            // BindingContext must already hold a GroupMainPageViewModel after InitializeComponent;
            // another type fails the cast, and null fails at the next line.
            var vm = (GroupMainPageViewModel)BindingContext;
            vm.ScrollToDocumentAction = (Selectable<Document> doc, ScrollToPosition pos) =>
            {
                // Posted to the main thread so the view model may call the callback from any
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (lstView != null && doc != null)
                    {
                        lstView.ScrollTo(doc, pos, false);
                        doc = null;
                    }
                });
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                vm.Items.CollectionChanged += (sender, e) =>
                {
                    // Any exception from the scroll is swallowed so it does not escape the
                    // collection change event.
                    try
                    {
                        // Items appended without removal carry no OldItems, so this does not
                        // scroll. Removing items while the list is not empty and the folder id
                        // differs from the last recorded one does scroll, for example id 12
                        // against a recorded 7; it then records 12.
                        if (vm.Items.Count > 0 && e.OldItems != null && e.OldItems.Count > 0 && list_view_folder_id != vm.CurrentFolderID)
                        {
                            lstView.ScrollTo(vm.Items.First(), ScrollToPosition.MakeVisible, false);
                            list_view_folder_id = vm.CurrentFolderID;
                        }
                    }
                    catch(Exception)
                    {

                    }
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The first flag that is set wins and consumes the press. With both ShowActionList and
        /// IsSelectionMode set, one press cancels only the action list, and a second press cancels
        /// selection mode.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            GroupMainPageViewModel vm = (GroupMainPageViewModel)BindingContext;
            if (vm.ShowDeleteGroup)
            {
                vm.CancelDeleteGroup();
                return true;
            }
            else if (vm.ShowCreateSubFolder)
            {
                vm.CancelCreateSubFolder();
                return true;
            }
            else if (vm.ShowShareLink)
            {
                vm.CancelShareLink();
                return true;
            }
            else if (vm.ShowRename)
            {
                vm.CancelRename();
                return true;
            }
            else if (vm.ShowActionList)
            {
                vm.CancelSelectionModeAction();
                return true;
            }
            else if(vm.ShowMove)
            {
                vm.CancelMove();
                return true;
            }
            else if (vm.ShowCopy)
            {
                vm.CancelCopy();
                return true;
            }
            else if (vm.IsSelectionMode)
            {
                vm.CancelSelectionMode();
                return true;
            }
            else if(vm.ShowMedia)
            {
                vm.ShowMediaCollection();
                return true;
            }
            // No panel or mode is open, so the base back handling runs.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The row's binding context is a single selectable document. After 800 ms its ImageSource
        /// is set to empty and back to the old value, and the attempt is counted. Counter values 0
        /// to 4 allow five retries, after which errors are ignored.
        /// </summary>
        private async void DocumentImageSource_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            CachedImage image = (CachedImage)sender;
            Selectable<Document> selectable = (Selectable<Document>)image.BindingContext;
            Document document = selectable.Data;
            if (document.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var old_source = document.ImageSource;
                document.ImageSource = string.Empty;
                document.ImageSource = old_source;
                document.ImageSourceRetry++;
            }
        }

        /// <summary>
        /// Same retry as above, but the binding context is a list of documents and this handler
        /// serves index 0. Indexes 1 and 2 follow, and a shorter list throws.
        /// </summary>
        private async void Document0ImageSource_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            CachedImage image = (CachedImage)sender;
            var selectables = (List<Selectable<Document>>)image.BindingContext;
            Document document = selectables[0].Data;
            if (document.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                string old_source = document.ImageSource;
                document.ImageSource = string.Empty;
                document.ImageSource = old_source;
                document.ImageSourceRetry++;
            }
        }

        private async void Document1ImageSource_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            CachedImage image = (CachedImage)sender;
            var selectables = (List<Selectable<Document>>)image.BindingContext;
            Document document = selectables[1].Data;
            if (document.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var old_source = document.ImageSource;
                document.ImageSource = string.Empty;
                document.ImageSource = old_source;
                document.ImageSourceRetry++;
            }
        }

        private async void Document2ImageSource_Error(object sender, CachedImageEvents.ErrorEventArgs e)
        {
            CachedImage image = (CachedImage)sender;
            var selectables = (List<Selectable<Document>>)image.BindingContext;
            Document document = selectables[2].Data;
            if (document.ImageSourceRetry < 5)
            {
                await Task.Delay(800);
                var old_source = document.ImageSource;
                document.ImageSource = string.Empty;
                document.ImageSource = old_source;
                document.ImageSourceRetry++;
            }
        }
        void IDestructible.Destroy()
        {
            try
            {
                // Clears the navigation title view when Prism destroys the page, and ignores any
                // failure.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~GroupMainPage()
        {
        }
    }
}
