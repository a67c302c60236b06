using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Attached properties the views set from bindings.
    /// </summary>
    public static class AttachedProperties
    {
        /// <summary>
        /// A download or upload progress in percent (0–100) that moves a ProgressBar to it.
        /// </summary>
        public static readonly BindableProperty AnimatedProgressProperty = BindableProperty.CreateAttached(
            "AnimatedProgress", typeof(double), typeof(AttachedProperties), 0d,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is ProgressBar bar)
                {
                    bar.Progress = (double)newValue / 100d;
                }
            });

        public static double GetAnimatedProgress(BindableObject view) => (double)view.GetValue(AnimatedProgressProperty);

        public static void SetAnimatedProgress(BindableObject view, double value) => view.SetValue(AnimatedProgressProperty, value);
    }
}
