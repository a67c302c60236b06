using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;

namespace ChatPointX.Views
{
    /// <summary>
    /// 關鍵字矩陣數字運算式頁面
    /// </summary>
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
    }
}
