/*
 * Builds, in code, the list cell for action items: a grid with a thin separator row above an icon
 * and a text row, each bound to the item's properties. Tapping anywhere on the grid runs the
 * list's command with that item.
 */
using Xamarin.Forms;
using XamEffects;

namespace ChatPointX.Views
{
    public partial class ChatRoomPro : ChatPointX.Helpers.KeyboardInputContentPage, Prism.Navigation.IDestructible
    {
        private object LoadDataTemplate()
        {
            // Each call returns a new cell, so every row gets its own controls.
            var cell = new ViewCell();

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // The orange colour is the touch feedback shown while the row is pressed.
            grid.SetValue(TouchEffect.ColorProperty, Color.Orange);
            // The source is lstViewAction, so the path reads the list's own binding context rather
            // than the row item that the cell is bound to.
            grid.SetBinding(Commands.TapProperty, new Binding("BindingContext.ListActionItemTappedCommand", source: lstViewAction));
            // The "." path passes the whole row item to the command as its parameter.
            grid.SetBinding(Commands.TapParameterProperty, new Binding("."));
            // The first column is a fixed 40 units for the icon, and the second column takes the
            // rest of the width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The 6-unit top row holds only the separator lines, so each cell is 6 + 45 = 51 units
            // tall.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            var topLine = new StackLayout
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(topLine, 0);
            Grid.SetColumnSpan(topLine, 2);
            // Setting this as a dynamic resource lets the colour follow any later change to that
            // resource.
            topLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            grid.Children.Add(topLine);

            // This line sits at the bottom of the top row and is shown only when IsHead is true.
            var headLine = new StackLayout
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(headLine, 0);
            Grid.SetColumnSpan(headLine, 2);
            headLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            headLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHead"));
            grid.Children.Add(headLine);

            var icon = new ImageButton
            {
                WidthRequest = 24,
                HeightRequest = 24,
                CornerRadius = 12
            };
            Grid.SetRow(icon, 1);
            Grid.SetColumn(icon, 0);
            icon.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            icon.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
            icon.Padding = new Thickness(4);
            icon.HorizontalOptions = LayoutOptions.Center;
            icon.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(icon);

            var label = new Label();
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, 1);
            label.SetBinding(Label.TextProperty, new Binding("Value"));
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            grid.Children.Add(label);

            cell.View = grid;
            return cell;
        }
    }
}
