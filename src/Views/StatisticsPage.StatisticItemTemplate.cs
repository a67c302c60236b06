/*
 * Builds the list-item template for the statistics page: each cell is a fixed-height ViewCell
 * whose grid shows the item's bound Type on the left and its Value on the right.
 */
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class StatisticsPage
    {
        private static DataTemplate CreateStatisticItemTemplate()
        {
            // The factory lambda runs for each cell created, so every cell gets its own grid and
            // labels instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // Two equal star columns split the width evenly, so a 300-unit row gives each
                // label 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var typeLabel = new Label();
                Grid.SetRow(typeLabel, 0);
                Grid.SetColumn(typeLabel, 0);
                // The binding path resolves against each item's binding context.
                typeLabel.SetBinding(Label.TextProperty, "Type");
                // A dynamic resource lets the style follow later resource changes, and the local
                // FontSize below still overrides the style's setter.
                typeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                typeLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                typeLabel.FontSize = 10;
                typeLabel.MaxLines = 2;
                grid.Children.Add(typeLabel);

                var valueLabel = new Label();
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "Value");
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                valueLabel.HorizontalOptions = LayoutOptions.Center;
                valueLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                valueLabel.FontSize = 10;
                valueLabel.MaxLines = 2;
                grid.Children.Add(valueLabel);

                return new ViewCell
                {
                    Height = 36,
                    View = grid
                };
            });
        }
    }
}
