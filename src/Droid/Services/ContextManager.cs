/*
 * Finishes the ActionMode last stored in a shared static property; when none is stored, closing
 * does nothing.
 */
using Android.App;
using AndroidX.AppCompat.View;

using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    public class ContextManager : IContextManager
    {
        public static ActionMode LastActionMode { get; set; }

        public void CloseLastContextMenu()
        {
            LastActionMode?.Finish();
        }
    }
}
