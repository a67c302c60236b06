/*
 * Builds, in code, the row template for the action list: a narrow divider band on top and a
 * content band holding a round icon and a text value, each bound to properties of the row's item.
 * Tapping anywhere on the row runs a command on the list's view model and passes it that item.
 */
using System.Runtime.CompilerServices;
using ChatPointX.Helpers;
using ChatPointX.Models;
using Prism.Navigation;
using Xamarin.Forms;

#nullable enable
namespace ChatPointX.Views
{
    public partial class SearchDocumentResultPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Each call creates a new cell, so rows never share controls.
        /// </summary>
        object LoadActionDataTemplate()
        {
            Grid grid = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
            grid.SetValue(XamEffects.TouchEffect.ColorProperty, Color.Orange);
            // Inside a cell the binding context is the row item, so the command is looked up
            // through the list's own BindingContext instead.
            grid.SetBinding(XamEffects.Commands.TapProperty, new Binding("BindingContext.ListActionItemTappedCommand", source: lstViewAction));
            // The path "." passes the whole row item as the tap parameter.
            grid.SetBinding(XamEffects.Commands.TapParameterProperty, new Binding("."));
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // Row 0 is a 6-unit divider band above a 45-unit content row, giving each cell 51
            // units of height.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(6) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45) });

            // The line is centred in the 6-unit band, at about 3 units, and is shown on every row;
            // the left margin of 10 leaves the start of each line indented.
            StackLayout centerLine = new StackLayout()
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
            };
            Grid.SetRow(centerLine, 0);
            Grid.SetColumnSpan(centerLine, 2);
            centerLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            grid.Children.Add(centerLine);

            StackLayout headLine = new StackLayout()
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 0, 0),
            };
            Grid.SetRow(headLine, 0);
            Grid.SetColumnSpan(headLine, 2);
            headLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            // The second line sits at the band's bottom edge and is shown only when the item's
            // IsHead is true.
            headLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHead"));
            grid.Children.Add(headLine);

            // A corner radius of 12 on a 24-by-24 button draws a circle, and the padding of 4
            // leaves 16 by 16 for the image, centred in the 40-wide column.
            ImageButton iconButton = new ImageButton()
            {
                WidthRequest = 24,
                HeightRequest = 24,
                CornerRadius = 12,
                Padding = new Thickness(4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(iconButton, 1);
            Grid.SetColumn(iconButton, 0);
            iconButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
            iconButton.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
            grid.Children.Add(iconButton);

            Label valueLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetRow(valueLabel, 1);
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            // Dynamic resources let a swapped resource dictionary restyle rows that already exist.
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            grid.Children.Add(valueLabel);

            // Return an assembled ViewCell.
            return new ViewCell
            {
                View = grid,
            };
        }
    }
}
