using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// A list whose cells the platform keeps (its own cell reuse is the renderer's part); here a
    /// ListView.
    /// </summary>
    public class PlatformDependentListView : ListView
    {
    }
}
