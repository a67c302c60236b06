/*
 * Defines the string keys under which values are passed to this page's view model, as one part of
 * the partial page class.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.ViewModels;
using Plugin.Multilingual.Abstractions;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class GroupRecycleBinPage : ContentPage, IDestructible
    {
        // Parameter to ViewModel
        public const string PARAM_FOLDER_ID = "FolderId";
        /// <summary>
        /// Being const, each value is copied into any referencing assembly at compile time, so
        /// those assemblies need rebuilding after a change.
        /// </summary>
        public const string PARAM_GROUP_PORTAL = "GroupPortal";
        public const string PARAM_TOPIC = "Topic";
        public const string PARAM_TASK = "TaskInfo";
    }
}
