/*
 * Each time the page appears, it gives its view model two callbacks: one scrolls the list to an
 * item on the main thread, and the other clears and unfocuses the message editor. On destroy, the
 * page removes its navigation title view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Prism.Navigation;
using Plugin.Settings;
using ChatPointX.i18n;

namespace ChatPointX.Views
{
	public partial class ChatRoomProChatTextTemplateList : ContentPage, IDestructible
	{
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the BindingContext is another type, the cast throws and the empty catch leaves
            // both callbacks unset.
            try
            {
				var vm = (ChatPointX.ViewModels.ChatRoomProChatTextTemplateListViewModel)BindingContext;
				
				// This runs on every appearance, so each assignment replaces the delegate from
				// before.
				vm.ScrollToChatTemplateAction = (i, pos) =>
				{
					Device.BeginInvokeOnMainThread(() => //Avoid render fail
					{
						if (lstView != null && i != null)
						{
							lstView.ScrollTo(i, pos, false);
							i = null;
						}
					});
				};

                vm.UnfocusMessageEditor = () => {
                    MessageEditor.Text = string.Empty;
                    MessageEditor.CursorPosition = 0;
                    MessageEditor.Unfocus();
                };
                
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        

        void IDestructible.Destroy()
        {
            try
            {
                Xamarin.Forms.NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        ~ChatRoomProChatTextTemplateList()
        {
        }
    }
}
