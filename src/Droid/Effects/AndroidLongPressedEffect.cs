using ChatPointX.Helpers;
using Xamarin.Forms.Platform.Android;
using NativeView = Android.Views.View;

[assembly: Xamarin.Forms.ResolutionGroupName(nameof(ChatPointX))]
[assembly: Xamarin.Forms.ExportEffect(typeof(ChatPointX.Droid.Effects.AndroidLongPressedEffect), nameof(LongPressedEffect))]
namespace ChatPointX.Droid.Effects
{
    /// <summary>
    /// Routes a native tap to the normal-press command and a long-press to the long-press command.
    /// Both receive the same command parameter.
    /// </summary>
    public class AndroidLongPressedEffect : PlatformEffect
    {
        private bool _attached;

        //call this function somewhere early in the application to make sure 
        //the DLL is not trimmed
        public static void Initialize()
        {
            //do nothing.
        }

        protected override void OnAttached()
        {
            // The flag stops handlers being subscribed twice, which would run each command twice
            // per gesture.
            if (!_attached)
            {
                //try to get the native control, and if it does not exist, just use the container itself.  
                //Different controls have different behaviors.
                if (Control != null)
                {
                    Control.Clickable = true;
                    Control.Click += Control_Click;
                    Control.LongClickable = true;
                    Control.LongClick += Control_LongClick;
                }
                else
                {
                    Container.Clickable = true;
                    Container.Click += Control_Click;
                    Container.LongClickable = true;
                    Container.LongClick += Control_LongClick;
                }

                _attached = true;
            }
        }

        private void Control_LongClick(object sender, NativeView.LongClickEventArgs e)
        {
            // A missing command is ignored. Tap uses GetNormalPressCommand instead of this one.
            LongPressedEffect.GetCommand(Element)?.Execute(LongPressedEffect.GetCommandParameter(Element));
        }

        private void Control_Click(object sender, System.EventArgs e)
        {
            LongPressedEffect.GetNormalPressCommand(Element)?.Execute(LongPressedEffect.GetCommandParameter(Element));
        }

        protected override void OnDetached()
        {
            // Unsubscribes from the same view that OnAttached chose, as long as Control has not
            // changed between the two calls.
            if (_attached)
            {
                //try to get the native control, and if it does not exist, just use the container itself.  
                //Different controls have different behaviors.
                if (Control != null)
                {
                    Control.Clickable = true;
                    Control.Click -= Control_Click;
                    Control.LongClickable = true;
                    Control.LongClick -= Control_LongClick;
                }
                else
                {
                    Container.Clickable = true;
                    Container.Click -= Control_Click;
                    Container.LongClickable = true;
                    Container.LongClick -= Control_LongClick;
                }

                _attached = false;
            }
        }
    }
}
