/*
 * Code-behind for a Xamarin.Forms page that builds its XAML-defined layout in the constructor and,
 * when Prism destroys the page, removes the custom view shown in its navigation bar.
 */
using ChatPointX.Models;
using ChatPointX.Services;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Microsoft.AppCenter.Analytics;
using System;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class ChatRoomProMessageDetailPage : ContentPage, IDestructible
    {
        public ChatRoomProMessageDetailPage()
        {
            InitializeComponent();
        }

        #region IDestructible implementation  
        void IDestructible.Destroy()
        {
            try
            {
                // Any exception from clearing the title view is ignored, so Destroy never throws.
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        ~ChatRoomProMessageDetailPage()
        {
        }
    }
}
