/*
 * Builds the group header cell for the page's grouped list in code. The header is a three-column
 * grid: the group's name, a translated "Examples" caption, and a narrow empty column. It is
 * wrapped in a ViewCell. ItemTemplateLoader carries the same two fields as the header loader.
 */
using ChatPointX.Helpers;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
        private sealed class GroupHeaderTemplateLoader
        {
            internal object[] parentValues;
            internal KeywordsMatrixMathExpressionPage root;

            public GroupHeaderTemplateLoader()
            {
            }

            /// <summary>
            /// Each call builds a new grid and labels, so every group header gets its own ViewCell
            /// rather than sharing views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // A dynamic resource means the style follows later changes to the
                // "GroupHeaderStyle" resource entry instead of being copied once.
                grid.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The two star columns split what is left after the fixed 15 units equally. For
                // example, a 315-wide header gives each text column 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var label = new Label();
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 0);
                // The path is resolved against the cell's binding context, so each group object
                // needs a GroupName property for the text to show.
                label.SetBinding(Label.TextProperty, "GroupName");
                label.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
                label.FontAttributes = FontAttributes.Bold;
                label.FontSize = 13;
                label.Margin = new Thickness(5, 0, 0, 0);
                label.HorizontalOptions = LayoutOptions.Center;
                label.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(label);

                var label1 = new Label();
                Grid.SetRow(label1, 0);
                Grid.SetColumn(label1, 1);
                // The caption is looked up once when the cell is built and stored as plain text,
                // not as a binding.
                label1.Text = (string)new TranslateExtension { Text = "Examples" }.ProvideValue(null);
                label1.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
                label1.FontAttributes = FontAttributes.Bold;
                label1.FontSize = 13;
                label1.Margin = new Thickness(5, 0, 0, 0);
                label1.HorizontalOptions = LayoutOptions.Center;
                label1.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(label1);

                var viewCell = new ViewCell();
                viewCell.View = grid;
                return viewCell;
            }
        }

        private sealed partial class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal KeywordsMatrixMathExpressionPage root;

            public ItemTemplateLoader()
            {
            }
        }
    }
}
