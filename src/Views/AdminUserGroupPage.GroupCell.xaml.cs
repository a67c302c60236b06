/*
 * Builds in code the list cell for one group row, with no XAML. The cell is a 60-unit-high
 * ViewCell holding a two-row grid with an avatar image, the group name and description, and a
 * disconnection icon. Every binding path starts with "Data.", so each row's binding context must
 * expose a Data object with those members. Grid triggers dim rows for groups not yet created and
 * tint the selected row by theme. FindResource supplies the image-transformation converter,
 * looking in parent resources before application resources.
 */
namespace ChatPointX.Views {
    using System;
    using FFImageLoading.Forms;
    using Xamarin.Forms;

    public partial class AdminUserGroupPage : ContentPage, Prism.Navigation.IDestructible {
        private sealed partial class GroupCellTemplate {
            /// <summary>
            /// Each call builds a fresh cell tree, so template instances never share views or
            /// triggers.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell { Height = 60D };

                var grid = new Grid { ColumnSpacing = 5D, RowSpacing = 5D };
                // Column widths are 75 (image), star (text), 100 and 30 (icon). The text spans the
                // star and 100 columns, so only column 3 sits apart for the icon.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75D) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100D) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30D) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1D, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1D, GridUnitType.Star) });

                // This MultiTrigger has a single condition: while Data.IsGroupCreated compares
                // equal to "False", the whole row is drawn at half opacity.
                var notCreatedTrigger = new MultiTrigger(typeof(Grid));
                notCreatedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.IsGroupCreated"), Value = "False" });
                notCreatedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5D });
                grid.Triggers.Add(notCreatedTrigger);
                // There is one trigger per theme value "0", "1" and "2". Each fires only when the
                // theme and the selection both match, so at most one background applies to a
                // selected row.
                grid.Triggers.Add(CreateSelectedTrigger("0", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectedTrigger("1", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectedTrigger("2", Color.FromHex("#888822")));

                var image = new CachedImage {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 45D,
                    HeightRequest = 45D,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                };
                Grid.SetColumn(image, 0);
                // Spanning both rows centers the 45x45 avatar vertically within the cell's height.
                Grid.SetRowSpan(image, 2);
                image.SetBinding(CachedImage.SourceProperty, new Binding("Data.ImageSource"));
                // The same file serves as the loading and error placeholder, so a failed download
                // looks the same as one still in progress.
                image.ErrorPlaceholder = ImageSource.FromFile("cp_user_unknown.png");
                image.LoadingPlaceholder = ImageSource.FromFile("cp_user_unknown.png");
                image.CacheDuration = TimeSpan.FromDays(7D);
                image.RetryCount = 1;
                // The transformations come from the same ImageSource value, run through the
                // "transformer" converter. If that resource is not found, FindResource throws and
                // the cell cannot be built.
                image.SetBinding(CachedImage.TransformationsProperty,
                    new Binding("Data.ImageSource", converter: (IValueConverter)FindResource("transformer")));
                grid.Children.Add(image);

                var textStack = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                Grid.SetColumn(textStack, 1);
                Grid.SetColumnSpan(textStack, 2);
                Grid.SetRowSpan(textStack, 2);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Data.GroupName"));
                // A dynamic resource keeps the style in step with later changes to
                // "ViewCellContentLabelStyle". The local FontSize, margin and options set below
                // take precedence over that style's setters.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                nameLabel.FontSize = 15D;
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.Margin = new Thickness(10D, 0D, 0D, 0D);
                nameLabel.FontAttributes = FontAttributes.Bold;
                textStack.Children.Add(nameLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Data.Description"));
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                descriptionLabel.FontSize = 12D;
                descriptionLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                descriptionLabel.VerticalOptions = LayoutOptions.Center;
                descriptionLabel.Margin = new Thickness(10D, 0D, 0D, 0D);
                textStack.Children.Add(descriptionLabel);

                grid.Children.Add(textStack);

                var disconnectedButton = new ImageButton {
                    Source = ImageSource.FromFile("cp_linkbreak_g.png"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0D),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 1D,
                };
                // The icon sits only in the top row of the last column and shows only while
                // Data.Target.IsDisconnected is true.
                Grid.SetRow(disconnectedButton, 0);
                Grid.SetColumn(disconnectedButton, 3);
                disconnectedButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.Target.IsDisconnected"));
                grid.Children.Add(disconnectedButton);

                cell.View = grid;
                return cell;
            }

            private static MultiTrigger CreateSelectedTrigger(string theme, Color color) {
                var trigger = new MultiTrigger(typeof(Grid));
                trigger.Conditions.Add(new BindingCondition {
                    Binding = new Binding(".", source: global::ChatPointX.Helpers.Settings.Theme),
                    Value = theme,
                });
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "true" });
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = color });
                return trigger;
            }

            /// <summary>
            /// Searches parentValues in order and returns the value from the first VisualElement
            /// whose Resources contain the key. It falls back to application resources and
            /// otherwise throws. For example, if a parent and the app both define "transformer",
            /// the parent's value wins.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }
        }
    }
}
