using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ChatPointX.Helpers;
using ChatPointX.i18n;
using ChatPointX.Models;
using FFImageLoading;
using Newtonsoft.Json;
using Prism.Commands;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using File = System.IO.File;

namespace ChatPointX.ViewModels
{
    public partial class ChatRoomProViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Runs the action picked for the selected messages, then leaves selection mode on every
        /// path except a declined permanent-remove prompt. The key is matched against localized
        /// resource strings, so it must come from the same resources.
        /// </summary>
        private async void GoSelectionModeAction(dynamic s)
        {
            
            if (s.Key == AppResources.Reply)
            {
                // Single-message actions use only the first selected item. SelectedItems must not
                // be empty here, or indexing throws.
                ChatRoomMessage message = SelectedItems[0];
                ReplyMessage(message);
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.Remove)
            {
                // ToList takes a snapshot, so the action works on a fixed list even if the
                // selection changes while it runs.
                RemoveMessage(SelectedItems.ToList());
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.PermanentRemove)
            {
                // Permanent removal waits for confirmation. On Cancel, nothing is removed and
                // selection mode stays on, so the user can pick another action.
                var result = await _pageDialogService.DisplayAlertAsync(AppResources.PermanentRemove,
                    AppResources.ConfirmMsg_PermanentRemoveItems, AppResources.OK, AppResources.Cancel);
                if (result)
                {
                    PermanentRemoveMessage(SelectedItems.ToList());
                    CancelSelectionModeAction();
                }
            }
            else if (s.Key == AppResources.Recover)
            {
                RecoverMessage(SelectedItems.ToList());
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.Copy)
            {
                CopyMessage(SelectedItems.ToList());
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.Speak)
            {
                SpeakMessage(SelectedItems.ToList());
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.ShareMessage)
            {
                // The message is taken before selection mode is cancelled, because cancelling may
                // clear SelectedItems and a later [0] would then have nothing to read.
                ChatRoomMessage message = SelectedItems[0];
                CancelSelectionModeAction();
                ShareMessage(message);
            }
            else if (s.Key == AppResources.ShareFile)
            {
                ChatRoomMessage message = SelectedItems[0];
                CancelSelectionModeAction();
                ShareMessageFile(message);
            }
            else if (s.Key == AppResources.Download)
            {
                ChatRoomMessage message = SelectedItems[0];
                DownloadMessageFile(message);
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.DocumentChat)
            {
                ChatRoomMessage message = SelectedItems[0];
                GoToDocumentChat(message);
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.Forward)
            {
                ForwardMessage(SelectedItems.ToList());
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.ForwardSignedInAccounts)
            {
                ForwardMessage(SelectedItems.ToList(), true);
                CancelSelectionModeAction();
            }
            else if (s.Key == AppResources.Info)
            {
                ChatRoomMessage message = SelectedItems[0];
                GoToMessageDetail(message);
                CancelSelectionModeAction();
            }
            else
            {
                CancelSelectionModeAction();
            }
        }
    }
}
