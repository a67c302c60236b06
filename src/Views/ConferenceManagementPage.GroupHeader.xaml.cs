/*
 * Builds the template the page's grouped list uses for each group header: a 50-unit cell holding a
 * one-column grid, whose single row contains a horizontal stack with a bold label showing the
 * group's name. Styles are looked up as dynamic resources by key, so a change to those resources
 * restyles headers already on screen. The method is static and shares no state with the page
 * instance.
 */
using ChatPointX.i18n;
using ChatPointX.Models;
using ChatPointX.Services;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.SQLite;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class ConferenceManagementPage : ContentPage,IDestructible
    {
        private static Xamarin.Forms.DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory lambda runs whenever the list needs a new header cell, so each header
            // gets its own view tree instead of sharing controls.
            return new Xamarin.Forms.DataTemplate(() =>
            {
                var cell = new ViewCell
                {
                    Height = 50d
                };

                var grid = new Xamarin.Forms.Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0d
                };
                grid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The one row is fixed at 40 units inside the 50-unit cell height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var header = new Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(2d)
                };
                header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
                Xamarin.Forms.Grid.SetColumn(header, 0);
                Xamarin.Forms.Grid.SetRow(header, 0);

                var groupNameLabel = new Xamarin.Forms.Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d,
                    Margin = new Thickness(5d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The path resolves against the group object the list assigns as each header
                // cell's binding context.
                groupNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "GroupName");
                groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");

                header.Children.Add(groupNameLabel);
                grid.Children.Add(header);
                cell.View = grid;
                return cell;
            });
        }
    }
}
