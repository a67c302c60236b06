/*
 * Builds the item template for a list of action items: each row is a two-row grid with a thin
 * strip of divider lines on top and an icon beside a text value below. Tapping a row sends the
 * bound item to a command on the list's view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileVersionPage : ContentPage, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// The factory lambda runs once per cell the list creates, so each row gets its own grid
        /// and child views.
        /// </summary>
        private DataTemplate CreateActionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                grid.SetValue(TouchEffect.ColorProperty, Color.Orange);
                // The cell's own BindingContext is the item, so the command is reached through
                // lstViewAction's BindingContext instead.
                grid.SetBinding(Commands.TapProperty, new Binding("BindingContext.ListActionItemTappedCommand", source: lstViewAction));
                // The "." path passes the whole item as the tap parameter.
                grid.SetBinding(Commands.TapParameterProperty, new Binding("."));
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is a 6-unit strip for the divider lines and row 1 holds the 45-unit
                // content, so each cell is 51 units tall.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // The 1-unit line sits at the middle of the 6-unit strip, starts 10 units from the
                // left, and is always visible.
                var centerLine = new StackLayout
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Grid.SetRow(centerLine, 0);
                Grid.SetColumnSpan(centerLine, 2);
                centerLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                grid.Children.Add(centerLine);

                var headLine = new StackLayout
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Grid.SetRow(headLine, 0);
                Grid.SetColumnSpan(headLine, 2);
                headLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                // This second line sits at the bottom of the strip and shows only when the item's
                // IsHead is true.
                headLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHead"));
                grid.Children.Add(headLine);

                // A corner radius of half the 24-unit size makes the button round, and the 4-unit
                // padding leaves 16 units for the image.
                var iconButton = new ImageButton
                {
                    WidthRequest = 24,
                    HeightRequest = 24,
                    CornerRadius = 12,
                    Padding = new Thickness(4),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(iconButton, 1);
                Grid.SetColumn(iconButton, 0);
                iconButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                iconButton.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
                grid.Children.Add(iconButton);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(valueLabel, 1);
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
                // A dynamic resource lets the style change whenever the resource entry is
                // replaced.
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                grid.Children.Add(valueLabel);

                // ListView templates must produce a Cell, so the grid is wrapped in a ViewCell.
                return new ViewCell { View = grid };
            });
        }
    }
}
