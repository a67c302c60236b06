/*
 * Builds in code the list cell for one link search result and hands it back as a ViewCell. A grid
 * holds a thumbnail on the left across both rows, a bold title and a time at the top, and a
 * description below. Each child binds to a property on the row's binding context: Image, IsLogo,
 * Title, Description or Time. Nothing is shared between calls, so every call makes a fresh,
 * independent view tree.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views {
    public partial class SearchLinkPage : ContentPage {
        private sealed partial class LinkCellTemplate {
            /// <summary>
            /// Returns the ViewCell typed as object. Each call builds all four child views and
            /// their bindings anew.
            /// </summary>
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    Margin = new Thickness(3, 0, 3, 0),
                    RowSpacing = 0d,
                    ColumnSpacing = 0d
                };
                // Columns are 80 units for the thumbnail, whatever width remains for the text, and
                // 120 units for the time.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
                // The rows total 40 + 75 = 115 units, so the 70-unit thumbnail centred across both
                // rows leaves vertical slack.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });

                var image = new CachedImage {
                    BackgroundColor = new Color(0.8, 0.8, 0.8, 1),
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 70d,
                    HeightRequest = 70d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true
                };
                // Spanning rows 0 and 1 lets the image centre on the cell's full height rather
                // than on the title row alone.
                Grid.SetRowSpan(image, 2);
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                image.SetBinding(CachedImage.SourceProperty, "Image");
                // The same picture serves as both loading and error placeholder, so a failed load
                // looks the same as one still in progress.
                image.ErrorPlaceholder = ImageSource.FromFile("cp_loading_link.png");
                image.LoadingPlaceholder = ImageSource.FromFile("cp_loading_link.png");
                // Cached images are kept for seven days, and a failed download is retried once
                // before the error placeholder stays.
                image.CacheDuration = TimeSpan.FromDays(7);
                image.RetryCount = 1;

                // When IsLogo matches the trigger value, Aspect switches from fill to fit, so the
                // whole logo is shown inside the 70x70 box instead of being cropped.
                var logoTrigger = new DataTrigger(typeof(CachedImage)) {
                    Binding = new Binding("IsLogo"),
                    Value = "True"
                };
                logoTrigger.Setters.Add(new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit });
                image.Triggers.Add(logoTrigger);
                grid.Children.Add(image);

                var titleLabel = new Label();
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, "Title");
                // A dynamic resource is used so the style is looked up by key and follows later
                // changes to that resource.
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                titleLabel.Margin = new Thickness(10d, 5d, 0d, 0d);
                titleLabel.FontSize = 12d;
                titleLabel.MaxLines = 2;
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;
                titleLabel.FontAttributes = FontAttributes.Bold;
                titleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(titleLabel);

                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 1);
                // The description spans the star column and the 120-unit time column, since the
                // time only occupies the top row.
                Grid.SetColumnSpan(descriptionLabel, 2);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                descriptionLabel.Margin = new Thickness(10d, 0d, 10d, 0d);
                descriptionLabel.FontSize = 12d;
                descriptionLabel.MaxLines = 4;
                descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
                descriptionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(descriptionLabel);

                var timeLabel = new Label();
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "Time");
                timeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                timeLabel.Margin = new Thickness(10d, 0d, 10d, 0d);
                timeLabel.FontSize = 10d;
                timeLabel.MaxLines = 1;
                timeLabel.LineBreakMode = LineBreakMode.WordWrap;
                // EndAndExpand pushes the single-line time to the right edge of its 120-unit
                // column.
                timeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                timeLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(timeLabel);

                var cell = new ViewCell();
                cell.View = grid;
                return cell;
            }
        }
    }
}
