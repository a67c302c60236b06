/*
 * Page code-behind that only handles teardown: when Prism destroys the page through IDestructible,
 * Destroy clears its navigation title view.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatRoomProOutgoingMessageList : ContentPage, IDestructible
	{
        #region Public Properties
        #endregion

        #region Private fields
        #endregion

        #region Ctor
        ~ChatRoomProOutgoingMessageList()
        {
        }

        #endregion

        #region Overrride Methods

        protected override bool OnBackButtonPressed()
        {
            // Returning the base result keeps the platform's default back navigation.
            return base.OnBackButtonPressed();
        }


        #endregion

        #region IDestructible Methods

        void IDestructible.Destroy()
        {
            try
            {
                // Passing null removes this page's title view; any exception here is caught and
                // ignored.
                Xamarin.Forms.NavigationPage.SetTitleView(this, null);
            }
            catch (Exception ex)
            {

            }
        }

        #endregion
    }
}
