/*
 * Carries a view's press commands as attached properties and routes to a platform effect, which
 * reads them through the static getters when it sees a press. The effect must be in the view's
 * Effects, and the properties must be set on that same view.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Lets a view run one command on a tap (NormalPressCommand) and another on a long press
    /// (Command), both with CommandParameter; the platform's effect watches the presses.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// The platform effect is found by this group-qualified name, so it must match the name the
        /// platform code exports.
        /// </summary>
        public LongPressedEffect() : base("ChatPointX.LongPressedEffect") { }

        /// <summary>
        /// These are attached to the view, not to the effect, so XAML sets them on the element and
        /// the platform side reads them from its element.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);
        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);
        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static readonly BindableProperty NormalPressCommandProperty = BindableProperty.CreateAttached("NormalPressCommand", typeof(ICommand), typeof(LongPressedEffect), null);
        public static ICommand GetNormalPressCommand(BindableObject view) => (ICommand)view.GetValue(NormalPressCommandProperty);
        public static void SetNormalPressCommand(BindableObject view, ICommand value) => view.SetValue(NormalPressCommandProperty, value);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);
        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);
    }
}
