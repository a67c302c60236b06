/*
 * Builds a list section header cell in code: a grid holding a styled horizontal strip whose label
 * shows the bound group's GroupName.
 */
using ChatPointX.Helpers;
using ChatPointX.Services;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class Contacts : ContentPage
    {
        // A section header: the section's name on a 36-unit strip. The constructor used to set
        // this as lstView.ItemTemplate, which drew every contact as a header; it is the header
        // template that InitializeComponent names.
        private object LoadGroupHeaderTemplate()
        {
            // One star-sized column and one fixed 36-unit row, so the strip fills the cell's
            // width.
            var grid = new Grid();
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(36, GridUnitType.Absolute)
                });
            }

            var stackLayout = new StackLayout();
            {
                // Dynamic resources are looked up by key at runtime, so a changed GroupHeaderStyle
                // restyles headers already shown.
                stackLayout.SetDynamicResource(StackLayout.StyleProperty, "GroupHeaderStyle");
                grid.Children.Add(stackLayout, 0, 0);
                stackLayout.Orientation = StackOrientation.Horizontal;
                stackLayout.Padding = new Thickness(2);
            }

            var label = new Label();
            {
                label.SetDynamicResource(StackLayout.StyleProperty, "GroupHeaderTextStyle");
                stackLayout.Children.Add(label);
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, 0);
                // The binding resolves against the cell's binding context, so each header shows
                // its own group's name.
                label.SetBinding(Label.TextProperty,
                                new Binding("GroupName"));
                label.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
                label.Margin = new Thickness(5, 0, 0, 0);
                // The 5-unit left margin with StartAndExpand keeps the text left-aligned, and
                // CenterAndExpand centres it vertically.
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // The cell's Height of 36 matches the grid's fixed row height.
            return new ViewCell
            {
                View = grid,
                Height = 36
            };
        }
    }
}
