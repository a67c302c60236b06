/*
 * Builds the row template for a keyword list, where each cell is a one-row grid showing an item's
 * key, its value and a copy button that hands the whole item to a command on the list's binding
 * context. The label styles and the button background come from dynamic resources, so they follow
 * resource changes at runtime.
 */
using ChatPointX.Helpers;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
        private ViewCell CreateKeywordItemCell()
        {
            // The fixed 15-unit column holds the button, and the rest, after two 5-unit gaps,
            // splits 3:2, so 175 units left gives the key 105 and the value 70.
            var grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 1,
                Margin = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(15) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // The strings "0" and "1" map to the same color, while "2" maps to a different one.
            grid.Triggers.Add(CreateSelectedThemeTrigger("0", Color.FromHex("#ccccff")));
            grid.Triggers.Add(CreateSelectedThemeTrigger("1", Color.FromHex("#ccccff")));
            grid.Triggers.Add(CreateSelectedThemeTrigger("2", Color.FromHex("#888822")));

            var keyLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Binding paths resolve against each row's item, so that item needs a Data member
            // exposing Key and Value.
            keyLabel.SetBinding(Label.TextProperty, "Data.Key");
            keyLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            grid.Children.Add(keyLabel, 0, 0);

            var valueLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            valueLabel.SetBinding(Label.TextProperty, "Data.Value");
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            grid.Children.Add(valueLabel, 1, 0);

            var copyButton = new ImageButton
            {
                Padding = new Thickness(0),
                Source = "cp_copy_w.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            copyButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            // The row's binding context is the list item, so the command comes from lstView's
            // binding context instead, and "." passes the row's own item as the parameter.
            copyButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.CopyCommand", source: lstView));
            copyButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            grid.Children.Add(copyButton, 2, 0);

            return new ViewCell { View = grid };
        }
    }
}
