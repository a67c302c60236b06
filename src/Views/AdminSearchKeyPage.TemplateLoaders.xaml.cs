namespace ChatPointX.Views
{
    public partial class AdminSearchKeyPage
    {
        // The list's templates (LoadDataTemplate of the two cell classes below), given the elements
        // whose name scopes and resources they look into.
        private object LoadGroupHeaderTemplate() => new SearchKeyGroupHeaderTemplate { parentValues = new object[] { lstView, this } }.LoadDataTemplate();

        private object LoadItemTemplate() => new SearchKeyCellTemplate { parentValues = new object[] { lstView, this } }.LoadDataTemplate();


        private sealed partial class SearchKeyGroupHeaderTemplate
        {
            internal object[] parentValues;
        }

        private sealed partial class SearchKeyCellTemplate
        {
            internal object[] parentValues;
        }
    }
}
