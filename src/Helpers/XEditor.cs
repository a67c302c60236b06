using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// The chat's message editor: an Editor that knows where its cursor is. CursorPosition is kept
    /// at the end of the text as it is typed; the chat moves it when it inserts a template, an
    /// emoji or the template key.
    /// </summary>
    public class XEditor : Editor
    {
        public static readonly BindableProperty CursorPositionProperty =
            BindableProperty.Create(nameof(CursorPosition), typeof(int), typeof(XEditor), 0);

        public int CursorPosition
        {
            get => (int)GetValue(CursorPositionProperty);
            set => SetValue(CursorPositionProperty, value);
        }

        public XEditor()
        {
            TextChanged += (sender, e) => CursorPosition = e.NewTextValue?.Length ?? 0;
        }
    }
}
