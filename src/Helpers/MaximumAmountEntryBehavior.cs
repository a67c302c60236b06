using System.Globalization;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Keeps a numeric entry at or below MaximumAmount: a typed value above it is set back to the maximum.
    /// </summary>
    public class MaximumAmountEntryBehavior : Behavior<Entry>
    {
        public double MaximumAmount { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (double.TryParse(e.NewTextValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) && amount > MaximumAmount)
                ((Entry)sender).Text = MaximumAmount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
