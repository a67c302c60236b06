/*
 * Builds the row view for a list of search keys: a cell whose grid shows the row's key text, a
 * pair of up and down buttons, and a delete image button. Each button takes its command from the
 * binding context of the element named "lstView", found by searching parentValues for a name
 * scope. Its command parameter is the row's own item, so that command receives the entry to move
 * or delete. Each call to LoadDataTemplate creates a new cell and grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace ChatPointX.Views
{
    public partial class AdminSearchKeyPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed partial class SearchKeyCellTemplate
        {
            internal object LoadDataTemplate()
            {
                // The cell height of 40 matches the grid's single 40-unit row below.
                var cell = new ViewCell { Height = 40 };

                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 5,
                    Margin = new Thickness(30, 0, 0, 0),
                };
                // The star column gets whatever width the two fixed columns leave. For example, a
                // 360-wide cell minus the 30 left margin leaves 330, and 330 minus 60 minus 40
                // gives the key column 230, since ColumnSpacing is 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var keyLabel = new Label();
                // The "Key" path resolves against the row item, which is the cell's binding
                // context.
                keyLabel.SetBinding(Label.TextProperty, "Key");
                keyLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(keyLabel, 0);
                Grid.SetColumn(keyLabel, 0);
                Grid.SetColumnSpan(keyLabel, 1);
                // These values are set locally, so they override any matching setters in the style
                // applied from the dynamic resource above.
                keyLabel.Font = Font.SystemFontOfSize(13);
                keyLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                keyLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                keyLabel.FontAttributes = FontAttributes.Bold;
                grid.Children.Add(keyLabel);

                var moveLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(moveLayout, 0);
                Grid.SetColumn(moveLayout, 1);
                moveLayout.GestureRecognizers.Add(new TapGestureRecognizer());

                var moveUpButton = new Button
                {
                    Text = "▲",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.FromHex("#7777BB"),
                    HeightRequest = 38,
                    WidthRequest = 20,
                    Padding = new Thickness(2),
                    Scale = 1.3,
                    Margin = new Thickness(0, 2, 0, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                };
                // The source is the named list element, so this path goes through that element's
                // BindingContext rather than the row item.
                moveUpButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.MoveUpSearchKeyCommand", source: FindReference("lstView")));
                // "." binds the parameter to the row item itself, telling the command which entry
                // to move.
                moveUpButton.SetBinding(Button.CommandParameterProperty, ".");
                moveLayout.Children.Add(moveUpButton);

                var moveDownButton = new Button
                {
                    Text = "▼",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.FromHex("#7777BB"),
                    HeightRequest = 38,
                    WidthRequest = 20,
                    Padding = new Thickness(2),
                    Scale = 1.3,
                    Margin = new Thickness(0, 2, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                };
                // This uses the same pattern as the up button, but for the move-down command.
                moveDownButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.MoveDownSearchKeyCommand", source: FindReference("lstView")));
                moveDownButton.SetBinding(Button.CommandParameterProperty, ".");
                moveLayout.Children.Add(moveDownButton);
                grid.Children.Add(moveLayout);

                var deleteLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(deleteLayout, 0);
                Grid.SetColumn(deleteLayout, 2);
                deleteLayout.GestureRecognizers.Add(new TapGestureRecognizer());

                var deleteButton = new ImageButton
                {
                    Source = ImageSource.FromFile("cp_remove_w.png"),
                    BackgroundColor = Color.FromHex("#7777BB"),
                    CornerRadius = 10,
                    HeightRequest = 30,
                    WidthRequest = 26,
                    Aspect = Aspect.AspectFit,
                    Padding = new Thickness(3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                // The delete command comes from the list's context, and the row item is passed as
                // the entry to remove.
                deleteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.DeleteSearchKeyCommand", source: FindReference("lstView")));
                deleteButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                deleteLayout.Children.Add(deleteButton);
                grid.Children.Add(deleteLayout);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Checks parentValues in order and returns the first element with the given name found
            /// in any bindable value's name scope. Values that are not bindable are skipped, and
            /// the method returns null when nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // The ?. covers a bindable value that has no name scope attached.
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
