// Stand-in for XamEffects: TouchEffect.Color (the pressed colour, not drawn here) and Commands.Tap /
// TapParameter, which the console screen finds on a view and runs on `tap`.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class TouchEffect
    {
        /// <summary>
        /// Like TapProperty, this has no change handler, so setting it only stores the value;
        /// XamEffects also attaches its touch effect.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);
        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);
        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);
    }

    public static class Commands
    {
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null);
        public static readonly BindableProperty TapParameterProperty =
            BindableProperty.CreateAttached("TapParameter", typeof(object), typeof(Commands), null);
        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);
        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);
        public static void SetTapParameter(BindableObject view, object value) => view.SetValue(TapParameterProperty, value);
        public static object GetTapParameter(BindableObject view) => view.GetValue(TapParameterProperty);
    }
}
