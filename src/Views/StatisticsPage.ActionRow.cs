/*
 * Builds the row cell for a statistics list: a ViewCell 36 units high holding a one-row grid of
 * three equal columns, with labels bound to the row item's Action, Platform and DataTransfer.
 * LoadDataTemplate assembles the grid, and CreateLabel configures each label from its binding path
 * and column.
 */
#pragma warning disable 1591

namespace ChatPointX.Views {
    using System;
    
    
    /// <summary>
    ///  Statistics Page 
    /// </summary>
    public partial class StatisticsPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
        
        private sealed class ActionRowTemplate {
            
            /// <summary>
            /// Every call builds a fresh cell and grid, so rows never share view instances.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new global::Xamarin.Forms.ViewCell();
                cell.Height = 36d;
                
                var grid = new global::Xamarin.Forms.Grid();
                grid.ColumnSpacing = 0d;
                grid.RowSpacing = 0d;
                // Three star columns split the width equally; a 300-unit row gives each column
                // 100.
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
                grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = global::Xamarin.Forms.GridLength.Star });
                
                // Only the Action column keeps its default horizontal alignment, while Platform
                // and DataTransfer are centered in their columns.
                grid.Children.Add(CreateLabel("Action", 0, false));
                grid.Children.Add(CreateLabel("Platform", 1, true));
                grid.Children.Add(CreateLabel("DataTransfer", 2, true));
                
                cell.View = grid;
                return cell;
            }
            
            private static global::Xamarin.Forms.Label CreateLabel(string path, int column, bool centerHorizontally) {
                var label = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetRow(label, 0);
                global::Xamarin.Forms.Grid.SetColumn(label, column);
                // The path is resolved against the cell's binding context, which is the row's
                // item.
                label.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding(path));
                // A dynamic resource means the label picks up a later change to that style
                // resource.
                label.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                if (centerHorizontally) {
                    label.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                }
                label.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                label.FontSize = 10d;
                // Two lines at font size 10 are meant to fit within the 36-unit cell height.
                label.MaxLines = 2;
                return label;
            }
        }
    }
}
