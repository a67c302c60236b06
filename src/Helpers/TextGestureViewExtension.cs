/*
 * Adds a bindable IsLink flag, false by default, to a Xamarin.Forms label so the Android renderer
 * can color link text differently.
 */
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    public class TextGestureViewExtension : Label
    {

        public static readonly BindableProperty IsLinkProperty = BindableProperty.Create(nameof(IsLink), typeof(bool), typeof(TextGestureViewExtension), false);


        public bool IsLink
        {
            get { return (bool)GetValue(IsLinkProperty); }
            set { SetValue(IsLinkProperty, value); }
        }

    }
}
