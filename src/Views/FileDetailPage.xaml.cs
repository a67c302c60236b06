/*
 * Builds in code the list cell that shows one group member's download status for a file. The cell
 * is a one-row, four-column grid holding the member's avatar with an admin badge, their name and
 * type, a download count, and the last download time. Every value is bound by path to the cell's
 * binding context. The one static resource the layout needs, the "transformer" converter, is found
 * by FindStaticResource, which checks parentValues first and then the application. parentValues
 * should therefore be set before LoadDataTemplate runs, or only application resources are
 * searched.
 */
using System;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class FileDetailPage : ContentPage, IDestructible
    {
        private sealed partial class DownloadStatusCellTemplate
        {
            /// <summary>The elements whose resources the template looks through, nearest first.</summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds a new view tree on each call and returns it as a ViewCell typed as object.
            /// The bound item must expose GroupMember (with UserIconImageSource, GroupAdmin,
            /// UserName and UserType), DisplayDownloadCount and DisplayLastDownloadedTime. The
            /// converter is resolved once, when the cell is built, not each time it is bound.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5d,
                    RowSpacing = 5d
                };
                // The fixed columns take 75, 65 and 75, and the star column gets the rest. On a
                // 360-wide row with three 5-unit gaps, the member column gets 360 - 215 - 15 =
                // 130.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75d) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // The unknown-user image shows while the avatar loads and when loading fails.
                // Loaded images stay cached for seven days, a failed load is retried once, and the
                // image is decoded at its 45x45 display size.
                var userIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 45d,
                    HeightRequest = 45d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "cp_user_unknown.png",
                    LoadingPlaceholder = "cp_user_unknown.png",
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1
                };
                Grid.SetColumn(userIcon, 0);
                userIcon.SetBinding(CachedImage.SourceProperty, "GroupMember.UserIconImageSource");
                // If no resource has this key, the null result casts to a null converter, so the
                // binding runs without one. A value that is not an IValueConverter makes this cast
                // throw InvalidCastException.
                var transformer = (IValueConverter)FindStaticResource("transformer");
                // This uses the same source path as the image, so the transformations are derived
                // from the avatar source itself.
                userIcon.SetBinding(CachedImage.TransformationsProperty,
                    new Binding("GroupMember.UserIconImageSource", converter: transformer));
                grid.Children.Add(userIcon);

                // Shares column 0 with the avatar and is drawn over it because it is added later,
                // sitting in the cell's top-right corner. It is visible only while GroupAdmin is
                // true.
                var adminIcon = new Image
                {
                    Source = "group_admin.png",
                    WidthRequest = 18d,
                    HeightRequest = 18d,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(adminIcon, 0);
                adminIcon.SetBinding(VisualElement.IsVisibleProperty, "GroupMember.GroupAdmin");
                grid.Children.Add(adminIcon);

                var memberStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(memberStack, 1);

                var userNameLabel = new Label();
                userNameLabel.SetBinding(Label.TextProperty, "GroupMember.UserName");
                // A dynamic resource picks up later changes to the style. The font size, margin
                // and attributes set here are local values, so they override whatever the style
                // sets for them.
                userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                userNameLabel.FontSize = 15d;
                userNameLabel.HorizontalOptions = LayoutOptions.Start;
                userNameLabel.VerticalOptions = LayoutOptions.Center;
                userNameLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                userNameLabel.FontAttributes = FontAttributes.Bold;
                memberStack.Children.Add(userNameLabel);

                var userTypeLabel = new Label();
                userTypeLabel.SetBinding(Label.TextProperty, "GroupMember.UserType");
                userTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                userTypeLabel.FontSize = 12d;
                userTypeLabel.HorizontalOptions = LayoutOptions.Start;
                userTypeLabel.VerticalOptions = LayoutOptions.Center;
                userTypeLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                memberStack.Children.Add(userTypeLabel);

                grid.Children.Add(memberStack);

                var downloadCountStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(downloadCountStack, 2);

                var downloadCountLabel = new Label();
                downloadCountLabel.SetBinding(Label.TextProperty, "DisplayDownloadCount");
                downloadCountLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                downloadCountLabel.FontSize = 15d;
                downloadCountLabel.HorizontalOptions = LayoutOptions.Center;
                downloadCountLabel.VerticalOptions = LayoutOptions.Center;
                downloadCountLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                downloadCountLabel.FontAttributes = FontAttributes.Bold;
                downloadCountStack.Children.Add(downloadCountLabel);

                grid.Children.Add(downloadCountStack);

                var lastDownloadStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(lastDownloadStack, 3);

                var lastDownloadLabel = new Label();
                lastDownloadLabel.SetBinding(Label.TextProperty, "DisplayLastDownloadedTime");
                lastDownloadLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                lastDownloadLabel.FontSize = 10d;
                lastDownloadLabel.HorizontalOptions = LayoutOptions.Center;
                lastDownloadLabel.VerticalOptions = LayoutOptions.Center;
                lastDownloadLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                lastDownloadLabel.FontAttributes = FontAttributes.Bold;
                // Wraps at word boundaries and is capped at two lines, so a long time string fits
                // the 75-wide column.
                lastDownloadLabel.MaxLines = 2;
                lastDownloadLabel.LineBreakMode = LineBreakMode.WordWrap;
                lastDownloadStack.Children.Add(lastDownloadLabel);

                grid.Children.Add(lastDownloadStack);

                // Wrapping the grid in a ViewCell lets a ListView use the result as a row.
                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Walks parentValues in order and returns the first value found in a VisualElement's
            /// Resources. Entries that are not VisualElements are skipped. If none match, it falls
            /// back to application resources, and it returns null if the key is not there either.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Application.Current can be null when no application object exists yet. The
                // null-conditional check covers that case and returns null.
                var application = Application.Current;
                if (application?.Resources != null && application.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
