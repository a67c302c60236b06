/*
 * Supplies a data template for list group headers, where each header shows the bound group name in
 * a fixed-width middle column with a thin colored line filling each side. Platform checks set the
 * cell height and add a negative bottom margin on iOS only.
 */
using Prism.Events;
using Prism.Navigation;
using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.Events;
using ChatPointX.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using HtmlAgilityPack;
using ChatPointX.Models;
using FFImageLoading;
using AutoMapper;
using ChatPointX.ViewModels;

namespace ChatPointX.Views
{
    public partial class ChatRoomPro : KeyboardInputContentPage, IDestructible
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs each time a header is created, so every header gets its own cell,
            // grid and label.
            return new DataTemplate(() =>
            {
                // Android gets 40, iOS 35, and any other platform 0.
                var groupHeaderCell = new ViewCell
                {
                    Height = Device.RuntimePlatform == Device.Android ? 40
                           : Device.RuntimePlatform == Device.iOS ? 35
                           : 0
                };

                var headerGrid = new Grid
                {
                    Margin = Device.RuntimePlatform == Device.iOS
                        ? new Thickness(0, 0, 0, -1)
                        : new Thickness(0, 0, 0, 0)
                };
                headerGrid.SetDynamicResource(VisualElement.StyleProperty, "ContentPageStyle");
                // The star columns split whatever width remains. For example, a 350-wide list
                // gives the middle 150 and each side 100.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The rows total 31 units, and the 1-unit middle row sets the thickness of the
                // side lines.
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

                var leftLine = new Xamarin.Forms.StackLayout
                {
                    BackgroundColor = Color.FromHex("#008888")
                };
                Grid.SetRow(leftLine, 1);
                Grid.SetColumn(leftLine, 0);
                headerGrid.Children.Add(leftLine);

                var groupNameLabel = new Xamarin.Forms.Label();
                Grid.SetRow(groupNameLabel, 0);
                Grid.SetColumn(groupNameLabel, 1);
                // Spanning all three rows centres the label on the line's row.
                Grid.SetRowSpan(groupNameLabel, 3);
                // The path resolves against the cell's binding context, which is the group item.
                groupNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "GroupName");
                groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                groupNameLabel.VerticalOptions = LayoutOptions.Center;
                groupNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // With the middle column fixed at 150, longer names are not wrapped onto a second
                // line.
                groupNameLabel.LineBreakMode = LineBreakMode.NoWrap;
                groupNameLabel.FontSize = 12;
                headerGrid.Children.Add(groupNameLabel);

                var rightLine = new Xamarin.Forms.StackLayout
                {
                    BackgroundColor = Color.FromHex("#008888")
                };
                // Mirrors the left line in the last column, so the name sits between the two
                // lines.
                Grid.SetRow(rightLine, 1);
                Grid.SetColumn(rightLine, 2);
                headerGrid.Children.Add(rightLine);

                groupHeaderCell.View = headerGrid;
                return groupHeaderCell;
            });
        }
    }
}
