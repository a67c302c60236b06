/*
 * Builds, in code, the row shown for each entry in the page's action list: a two-row grid holding
 * a thin separator strip, an extra line that appears only for items whose IsHead is true, a round
 * icon button and a text label. Tapping the grid runs ListActionItemTappedCommand from the binding
 * context of the element named lstViewAction and passes the row's own item. FindReference finds
 * that element by searching the name scopes of parentValues, so parentValues must be set before
 * LoadDataTemplate runs.
 */
using ChatPointX.Models;
using ChatPointX.ViewModels;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class GroupRecycleBinPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed partial class ActionItemTemplate
        {
            /// <summary>The elements the template's bindings look through for lstViewAction, nearest first.</summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0.0,
                    RowSpacing = 0.0
                };
                grid.SetValue(global::XamEffects.TouchEffect.ColorProperty, Color.Orange);
                // The command comes from the list element's BindingContext, not the row's, because
                // each row's context is its item; the source is looked up once per
                // LoadDataTemplate call.
                grid.SetBinding(global::XamEffects.Commands.TapProperty, new Binding("BindingContext.ListActionItemTappedCommand", source: FindReference("lstViewAction")));
                // The path "." passes the whole bound item as the command parameter.
                grid.SetBinding(global::XamEffects.Commands.TapParameterProperty, new Binding("."));
                // Column 0 is 40 units wide, enough for the 24-unit icon with margin; column 1
                // takes the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is only 6 units high and holds just the two strips; row 1 holds the icon
                // and text.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Centred in row 0 and indented 10 units from the left, with no visibility
                // binding.
                var separator = new StackLayout
                {
                    HeightRequest = 1.0,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10.0, 0.0, 0.0, 0.0)
                };
                Grid.SetRow(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                grid.Children.Add(separator);

                // Sits at the bottom edge of row 0, just above the content, and shows only when
                // IsHead is true.
                var headLine = new StackLayout
                {
                    HeightRequest = 1.0,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(10.0, 0.0, 0.0, 0.0)
                };
                Grid.SetRow(headLine, 0);
                Grid.SetColumnSpan(headLine, 2);
                headLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                headLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHead"));
                grid.Children.Add(headLine);

                // A 24 by 24 button with CornerRadius 12 is drawn as a circle; Padding 4 leaves a
                // 16 by 16 area for the icon.
                var imageButton = new ImageButton
                {
                    WidthRequest = 24.0,
                    HeightRequest = 24.0,
                    CornerRadius = 12,
                    Padding = new Thickness(4.0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(imageButton, 1);
                Grid.SetColumn(imageButton, 0);
                imageButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                imageButton.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
                grid.Children.Add(imageButton);

                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(label, 1);
                Grid.SetColumn(label, 1);
                label.SetBinding(Label.TextProperty, new Binding("Value"));
                label.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                grid.Children.Add(label);

                var viewCell = new ViewCell
                {
                    View = grid
                };
                return viewCell;
            }

            /// <summary>
            /// Returns the first non-null match, walking parentValues in order; entries that are
            /// not BindableObject or have no name scope are skipped, and null comes back when
            /// nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
