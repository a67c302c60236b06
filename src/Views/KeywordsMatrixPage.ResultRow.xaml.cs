/*
 * Builds the cell for one key/value result row: a two-column grid with the item's Key on the left
 * and its Value on the right. Each call creates a new cell with its own views, and both labels
 * bind against the binding context the cell receives.
 */
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixPage : ContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed class CalculationResultCellTemplate
        {
            internal object[] parentValues;
            internal KeywordsMatrixPage root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 3,
                    RowSpacing = 0,
                    Margin = new Thickness(15, 0, 15, 0)
                };
                // Two star columns split the leftover width evenly. For example, a 360-wide row
                // loses 30 to margins and 3 to spacing, leaving 163.5 for each column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The row height is fixed at 40, so two lines of size-12 text must fit inside it.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var keyLabel = new Label();
                Grid.SetColumn(keyLabel, 0);
                keyLabel.SetBinding(Label.TextProperty, "Key");
                // Font settings assigned locally afterwards take precedence over the same
                // properties in this dynamic style.
                keyLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                keyLabel.FontSize = 12;
                keyLabel.FontAttributes = FontAttributes.Bold;
                keyLabel.HorizontalOptions = LayoutOptions.Start;
                keyLabel.LineBreakMode = LineBreakMode.WordWrap;
                keyLabel.MaxLines = 2;
                keyLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(keyLabel);

                var valueLabel = new Label();
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Value");
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                valueLabel.FontSize = 12;
                valueLabel.FontAttributes = FontAttributes.Bold;
                valueLabel.HorizontalOptions = LayoutOptions.End;
                // CharacterWrap breaks long values that have no spaces mid-word, unlike the key's
                // WordWrap.
                valueLabel.LineBreakMode = LineBreakMode.CharacterWrap;
                valueLabel.MaxLines = 2;
                valueLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(valueLabel);

                return new ViewCell { View = grid };
            }
        }
    }
}
