/*
 * Builds, in code, the list cell used for each group row of the contact selection page. The cell
 * is a three-column grid holding an avatar, the group name, a description and a member count,
 * wrapped in a ViewCell. LoadDataTemplate assembles the views and binds them to paths under Data,
 * so the cell's binding context must expose Data and Selected. Background highlighting comes from
 * three multi-triggers made by CreateSelectionTrigger, each tied to one theme value. The
 * transformer converter is found through FindStaticResource, which reads parentValues, so that
 * array must be assigned before a cell is built.
 */
namespace ChatPointX.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using FFImageLoading.Forms;

    public partial class GroupContactSelectionPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class GroupCellTemplate {
            /// <summary>
            /// Ancestor objects searched in order by FindStaticResource. Only the entries that are
            /// VisualElements are consulted, and the array must be set before LoadDataTemplate
            /// runs.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new ViewCell on each call, so every row gets its own view tree and
            /// bindings. Throws KeyNotFoundException if the transformer resource cannot be found.
            /// </summary>
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // Column 0 holds the avatar at a fixed 90 units and column 1 takes the remaining
                // width for text. Column 2 is a fixed 32-unit gutter that gets no content here.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
                // Rows of 24, 20 and 30 units hold the header, the description and the count, and
                // the avatar spans all three.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                // There is one trigger per theme value. Only the trigger whose theme matches the
                // current setting, while the row is selected, applies its background. Values "0"
                // and "1" share the same color.
                grid.Triggers.Add(CreateSelectionTrigger("0", new Color(0.800000011920929, 0.800000011920929, 1d, 1d)));
                grid.Triggers.Add(CreateSelectionTrigger("1", new Color(0.800000011920929, 0.800000011920929, 1d, 1d)));
                grid.Triggers.Add(CreateSelectionTrigger("2", new Color(0.5333333611488342, 0.5333333611488342, 0.13333334028720856, 1d)));

                var avatar = new CachedImage {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 64,
                    HeightRequest = 64,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true
                };
                Grid.SetColumn(avatar, 0);
                Grid.SetRowSpan(avatar, 3);
                avatar.SetBinding(CachedImage.SourceProperty, "Data.ImageSource");
                // Both placeholders use the same file, so a failed load looks the same as one
                // still in progress.
                avatar.ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png");
                avatar.LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png");
                avatar.CacheDuration = TimeSpan.FromDays(7);
                avatar.RetryCount = 1;
                // Resolved once per cell, so a missing key stops the cell from being built at all.
                var transformer = (IValueConverter)FindStaticResource("transformer");
                // The transformations are recomputed from the same ImageSource path, which lets
                // the converter choose them per image.
                avatar.SetBinding(CachedImage.TransformationsProperty, new Binding("Data.ImageSource", converter: transformer));
                grid.Children.Add(avatar);

                var header = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(header, 1);
                // When Description equals the empty string, the header spans rows 0 and 1 and
                // takes over the space the blank description row would otherwise leave empty.
                var noDescriptionTrigger = new DataTrigger(typeof(StackLayout)) {
                    Binding = new Binding("Data.Description"),
                    Value = ""
                };
                noDescriptionTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
                header.Triggers.Add(noDescriptionTrigger);

                var groupNameLabel = new Label();
                groupNameLabel.SetBinding(Label.TextProperty, "Data.GroupName");
                groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                groupNameLabel.Margin = new Thickness(5, 3, 5, 0);
                groupNameLabel.HorizontalOptions = LayoutOptions.Center;
                groupNameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                header.Children.Add(groupNameLabel);

                var conferenceIcon = new Image {
                    Source = ImageSource.FromFile("cp_conference_g.png"),
                    Aspect = Aspect.Fill,
                    WidthRequest = 32,
                    HeightRequest = 22,
                    Opacity = 0.9,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The conference icon shows only while the bound Target reports a connected
                // conference.
                conferenceIcon.SetBinding(VisualElement.IsVisibleProperty, "Data.Target.IsConnectedConference");
                header.Children.Add(conferenceIcon);
                grid.Children.Add(header);

                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "Data.Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                descriptionLabel.Margin = new Thickness(6, 0, 0, 0);
                descriptionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                descriptionLabel.FontSize = 12;
                descriptionLabel.MaxLines = 1;
                descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
                descriptionLabel.Opacity = 0.65;
                grid.Children.Add(descriptionLabel);

                var countLabel = new Label();
                Grid.SetRow(countLabel, 2);
                Grid.SetColumn(countLabel, 1);
                countLabel.SetBinding(Label.TextProperty, "Data.CountDescription");
                countLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                countLabel.Margin = new Thickness(5, 0, 0, 0);
                countLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                // With an empty description, the count label anchors to the top of row 2 instead
                // of centering. This keeps it near the header, which has grown into row 1.
                var countTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("Data.Description"),
                    Value = ""
                };
                countTrigger.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
                countLabel.Triggers.Add(countTrigger);
                grid.Children.Add(countLabel);

                var cell = new ViewCell {
                    Height = 72,
                    View = grid
                };
                return cell;
            }

            /// <summary>
            /// Builds a trigger that sets the grid background only while both conditions hold:
            /// Settings.Theme equals theme, and the row's Selected binding equals "true". The theme
            /// binding uses Settings.Theme as its source with path ".", so it compares that object
            /// itself rather than a property of the row.
            /// </summary>
            private static MultiTrigger CreateSelectionTrigger(string theme, Color background) {
                var trigger = new MultiTrigger(typeof(Grid));
                trigger.Conditions.Add(new BindingCondition {
                    Binding = new Binding(".", source: ChatPointX.Helpers.Settings.Theme),
                    Value = theme
                });
                trigger.Conditions.Add(new BindingCondition {
                    Binding = new Binding("Selected"),
                    Value = "true"
                });
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = background });
                return trigger;
            }

            /// <summary>
            /// Looks up key first in each VisualElement of parentValues, in array order, and
            /// returns the first match, then falls back to the application's resources. For
            /// example, a key present both on a parent and in Application.Current resolves to the
            /// parent's value. Throws KeyNotFoundException when neither holds the key.
            /// </summary>
            private object FindStaticResource(string key) {
                foreach (var parent in parentValues.OfType<VisualElement>()) {
                    if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
