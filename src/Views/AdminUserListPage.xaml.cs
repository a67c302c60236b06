/*
 * Builds in code the row template for a list of users. Each row is a ViewCell around a four-column
 * grid holding the user's picture, status markers, name, delete button and text details. Most
 * controls bind to properties of the row's item. The detail and delete buttons take their commands
 * from lstView's BindingContext and pass the row item as the command parameter. Converters are
 * looked up by key through FindStaticResource, which searches lstView and its parents before the
 * application resources.
 */
using System;
using Xamarin.Forms;
using ChatPointX.Models;
using ChatPointX.ViewModels;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using ChatPointX.Helpers;
using Microsoft.AppCenter.Crashes;
using FFImageLoading.Forms;
using Prism.Navigation;

namespace ChatPointX.Views
{
    public partial class AdminUserListPage : ContentPage, IDestructible
    {
        /// <summary>
        /// The factory lambda runs each time the list needs a new cell, so every row gets its own
        /// controls. The converter lookups inside it happen at cell creation, not when this method
        /// returns.
        /// </summary>
        private DataTemplate CreateUserItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5,
                    RowSpacing = 1,
                    Margin = new Thickness(5, 5, 5, 5)
                };
                // Column widths are 95 for the picture and markers, 150 for the name, type, email
                // and storage text, the remaining width (star) for the created date, and 30 for
                // the delete button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                // Four fixed 20-unit rows plus one Auto row. With RowSpacing 1, the fixed rows
                // take 4 × 20 + 3 × 1 = 83 units before the Auto row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // User picture
                var userIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 60,
                    HeightRequest = 60,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "cp_user_unknown.png",
                    LoadingPlaceholder = "cp_user_unknown.png",
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1
                };
                Grid.SetRow(userIcon, 0);
                Grid.SetColumn(userIcon, 0);
                // Spanning all five rows keeps the picture beside every text row in column 1.
                Grid.SetRowSpan(userIcon, 5);
                userIcon.SetBinding(CachedImage.SourceProperty, "UserIconImageSource");
                // The transformations bind to the same source path, run through the "transformer"
                // converter. The converter receives the image source value, and its result becomes
                // the transformation list.
                userIcon.SetBinding(CachedImage.TransformationsProperty,
                    new Binding("UserIconImageSource", converter: (IValueConverter)FindStaticResource("transformer")));
                grid.Children.Add(userIcon);

                // Transparent button over the picture that opens the user's details
                var detailButton = new Button
                {
                    WidthRequest = 60,
                    HeightRequest = 60,
                    CornerRadius = 10,
                    BackgroundColor = Color.Transparent,
                    Opacity = 0.08,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(detailButton, 0);
                Grid.SetColumn(detailButton, 0);
                // The button covers the same cells as the picture and is added after it, so it
                // sits on top and gets the taps. A transparent background at opacity 0.08 leaves
                // the picture visible underneath.
                Grid.SetRowSpan(detailButton, 5);
                // Because the source is lstView, the path resolves against lstView's
                // BindingContext rather than the row item. The "." parameter binding hands the row
                // item itself to the command.
                detailButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.GoToUserDetailCommand", source: lstView));
                detailButton.SetBinding(Button.CommandParameterProperty, ".");
                grid.Children.Add(detailButton);

                var userNameLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };
                userNameLabel.SetBinding(Label.TextProperty, "UserName");
                // A dynamic resource reapplies the style whenever the keyed resource changes,
                // unlike a one-time assignment.
                userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                Grid.SetRow(userNameLabel, 0);
                Grid.SetColumn(userNameLabel, 1);
                // The name spans columns 1 and 2, leaving column 3 of row 0 to the delete button.
                Grid.SetColumnSpan(userNameLabel, 2);
                grid.Children.Add(userNameLabel);

                var deleteButton = new ImageButton
                {
                    Source = "cp_remove_w.png",
                    BackgroundColor = Color.FromHex("#888888"),
                    WidthRequest = 24,
                    HeightRequest = 24,
                    CornerRadius = 11,
                    Padding = new Thickness(3),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(deleteButton, 0);
                Grid.SetColumn(deleteButton, 3);
                Grid.SetColumnSpan(deleteButton, 1);
                // The delete button spans the first two rows of the narrow last column. It shows
                // only while the item's CanDelete binding evaluates true.
                Grid.SetRowSpan(deleteButton, 2);
                deleteButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.DeleteUserCommand", source: lstView));
                deleteButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, "CanDelete");
                grid.Children.Add(deleteButton);

                // Active marker
                var activeMarker = new Button
                {
                    BackgroundColor = new Color(0, 1, 0, 1),
                    Opacity = 0.5,
                    WidthRequest = 12,
                    HeightRequest = 12,
                    CornerRadius = 6,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 2, 2, 0)
                };
                // Both status markers sit at the right end of row 0, column 0, over the top-right
                // part of the picture area. Which one shows depends on IsActive.
                Grid.SetRow(activeMarker, 0);
                Grid.SetColumn(activeMarker, 0);
                Grid.SetColumnSpan(activeMarker, 1);
                activeMarker.SetBinding(VisualElement.IsVisibleProperty, "IsActive");
                grid.Children.Add(activeMarker);

                // Inactive marker
                var inactiveMarker = new Button
                {
                    BackgroundColor = new Color(1, 0, 0, 1),
                    Opacity = 0.5,
                    WidthRequest = 12,
                    HeightRequest = 12,
                    CornerRadius = 6,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 2, 0)
                };
                Grid.SetRow(inactiveMarker, 0);
                Grid.SetColumn(inactiveMarker, 0);
                Grid.SetColumnSpan(inactiveMarker, 1);
                // The inactive marker's visibility is IsActive passed through the "negator"
                // converter, looked up when the cell is created.
                inactiveMarker.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsActive", converter: (IValueConverter)FindStaticResource("negator")));
                grid.Children.Add(inactiveMarker);

                var lockedLabel = new Label
                {
                    Text = "🔒",
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, -2, 0)
                };
                // The lock glyph shares the markers' cell. The -2 right margin lets it extend
                // slightly past the column edge. It is visible while Locked is true.
                Grid.SetRow(lockedLabel, 0);
                Grid.SetColumn(lockedLabel, 0);
                Grid.SetColumnSpan(lockedLabel, 1);
                lockedLabel.SetBinding(VisualElement.IsVisibleProperty, "Locked");
                grid.Children.Add(lockedLabel);

                var userTypeLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                userTypeLabel.SetBinding(Label.TextProperty, "UserType");
                userTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(userTypeLabel, 1);
                Grid.SetColumn(userTypeLabel, 1);
                Grid.SetColumnSpan(userTypeLabel, 2);
                grid.Children.Add(userTypeLabel);

                var emailLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // stringFormat places the bound value after the emoji prefix, so the label reads
                // the emoji, two spaces, then the value.
                emailLabel.SetBinding(Label.TextProperty, new Binding("Email", stringFormat: "📭  {0}"));
                emailLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(emailLabel, 2);
                Grid.SetColumn(emailLabel, 1);
                Grid.SetColumnSpan(emailLabel, 2);
                grid.Children.Add(emailLabel);

                var storageLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                storageLabel.SetBinding(Label.TextProperty, new Binding("DisplayUserStorage", stringFormat: "💾  {0}"));
                storageLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                // With no column span, storage stays in the 150-wide column 1. The created date
                // takes columns 2 and 3 of the same row. For example, a DisplayUserStorage of "12
                // MB" renders as "💾  12 MB".
                Grid.SetRow(storageLabel, 3);
                Grid.SetColumn(storageLabel, 1);
                grid.Children.Add(storageLabel);

                var createdDateLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // {0} formats CreatedDate with its default string conversion, since no format
                // specifier is given.
                createdDateLabel.SetBinding(Label.TextProperty, new Binding("CreatedDate", stringFormat: "🕒  {0}"));
                createdDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(createdDateLabel, 3);
                Grid.SetColumn(createdDateLabel, 2);
                Grid.SetColumnSpan(createdDateLabel, 2);
                grid.Children.Add(createdDateLabel);

                // ViewCell wraps the grid because list templates need a cell, not a bare view.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Returns the resource stored under key in the nearest dictionary, starting at lstView and
        /// walking up through Parent. The first match wins, so a dictionary nearer the list
        /// overrides one on the page or the application.
        /// </summary>
        private object FindStaticResource(string key)
        {
            for (Element element = lstView; element != null; element = element.Parent)
            {
                // Parents that are not VisualElements are skipped, and the walk continues to their
                // own parents.
                if (element is VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            // Reached only when no ancestor holds the key. This uses the application dictionary's
            // indexer, which throws for a missing key instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
