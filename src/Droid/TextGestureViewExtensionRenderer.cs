/*
 * Supplies the Android rendering for the link-aware label by setting the native text view's color
 * from the element's IsLink value: one fixed color for links, another for other text.
 */
using Android.Content;
using Android.Graphics;
using ChatPointX.Droid;
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TextGestureViewExtension), typeof(TextGestureViewExtensionRenderer))]
namespace ChatPointX.Droid
{
    public class TextGestureViewExtensionRenderer : LabelRenderer
    {
        public TextGestureViewExtensionRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);
            // The assembly attribute ties this renderer to TextGestureViewExtension, which is why
            // this cast is expected to hold.
            var element = (TextGestureViewExtension)Element;
            if (Control != null)
            {
                // The color is set only here, so it reflects IsLink as it stands when the element
                // is attached.
                if (element.IsLink)
                {
                    Control?.SetTextColor(Android.Graphics.Color.ParseColor("#3c78cb"));

                }
                else
                {
                    Control?.SetTextColor(Android.Graphics.Color.ParseColor("#2a2a2a"));
                }
            }
        }
    }
}
