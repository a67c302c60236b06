// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity, PlatformEffect, LabelRenderer and ExportRenderer, over the console screen.
using System;
using Android.Content;
using Android.OS;
using ConsoleScreen;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Starts Xamarin.Forms on the phone: its platform services (the console screen's), then the
        /// renderers and effects that the loaded assemblies export, and their DependencyService classes.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Screen.Init();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>handler: the Xamarin.Forms element type; target: the renderer type.</summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the app: it runs on the console screen.</summary>
        protected void LoadApplication(Application application) => Screen.Current.Load(application);
    }

    /// <summary>An effect on a native view: Container is the view group around it, Control the view itself.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
    }

    /// <summary>The native view of a Label. The console screen prints labels itself, so none is made.</summary>
    public class LabelRenderer
    {
        public LabelRenderer(Context context) { }

        public Label Element { get; }

        public global::Android.Widget.TextView Control { get; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Label> e) { }
    }
}
