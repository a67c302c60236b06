/*
 * Builds in code the list cell for the document selection page. The cell is a ViewCell holding a
 * two-column grid: the left column stacks a cached thumbnail, a progress bar and a transparent
 * download button, and the right column holds the name, folder and file-detail rows.
 * LoadDataTemplate finds the page among parentValues to reach the "lstView" ListView, whose
 * BindingContext supplies the download and folder-path commands. Every other binding reads the row
 * item through "Data." paths. FindConverter looks up the "transformer" and "negator" converters in
 * the parent elements' resources first, then in the application resources.
 */
using FFImageLoading.Forms;
using Prism.Navigation;
using ChatPointX.Helpers;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class DocumentSelectionPage : ContentPage, IDestructible
    {
        private sealed partial class DocumentCellTemplate
        {
            /// <summary>
            /// Searched both for the owning DocumentSelectionPage and for resource dictionaries.
            /// When it is null, the command bindings get no ListView source and converter lookup
            /// goes straight to the application resources.
            /// </summary>
            internal object[] parentValues;
            internal object root;

            internal object LoadDataTemplate()
            {
                // Stays null when no DocumentSelectionPage is among parentValues, so the two
                // command bindings below then have a null source.
                var listView = parentValues?.OfType<DocumentSelectionPage>().FirstOrDefault()?.FindByName<ListView>("lstView");

                var cell = new ViewCell { Height = 60d };

                var grid = new Grid
                {
                    ColumnSpacing = 5d,
                    RowSpacing = 5d
                };
                // The fixed 65-unit left column holds the image, the progress bar and the download
                // button overlaid on each other. The star column takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Themes "0" and "1" share the light highlight and theme "2" uses the darker one.
                // Any other theme value gets no selection colour.
                grid.Triggers.Add(CreateSelectionTrigger("0", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectionTrigger("1", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectionTrigger("2", Color.FromHex("#888822")));

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 48d,
                    HeightRequest = 48d,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "cp_user_unknown.png",
                    LoadingPlaceholder = "cp_user_unknown.png",
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1
                };
                Grid.SetColumn(image, 0);
                Grid.SetRowSpan(image, 2);
                // Source and Transformations bind to the same ImageSource path, so the
                // "transformer" converter derives the transformations from the source value
                // itself.
                image.SetBinding(CachedImage.SourceProperty, "Data.ImageSource");
                image.SetBinding(CachedImage.TransformationsProperty, new Binding("Data.ImageSource", converter: FindConverter("transformer")));
                grid.Children.Add(image);

                var progressBar = new ProgressBar
                {
                    Margin = new Thickness(15d, 0d, 0d, 0d),
                    ProgressColor = Color.Yellow,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    ScaleY = 1d
                };
                // The bar spans both rows of column 0 and is aligned to End, so it sits along the
                // bottom of the thumbnail area, pushed 15 units in from the left.
                Grid.SetRow(progressBar, 0);
                Grid.SetColumn(progressBar, 0);
                Grid.SetRowSpan(progressBar, 2);
                progressBar.SetBinding(VisualElement.IsVisibleProperty, "Data.ShowProgressBar");
                progressBar.SetBinding(AttachedProperties.AnimatedProgressProperty, "Data.Progress");
                grid.Children.Add(progressBar);

                var downloadButton = new Button
                {
                    WidthRequest = 48d,
                    HeightRequest = 48d,
                    CornerRadius = 5,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(downloadButton, 0);
                Grid.SetRowSpan(downloadButton, 2);
                Grid.SetColumn(downloadButton, 0);
                // The transparent button covers the thumbnail only for files, so tapping a file's
                // thumbnail runs the list's FileDownloadCommand with the whole row item as
                // parameter (the "." path).
                downloadButton.SetBinding(VisualElement.IsVisibleProperty, "Data.IsFile");
                downloadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.FileDownloadCommand", source: listView));
                downloadButton.SetBinding(Button.CommandParameterProperty, ".");
                grid.Children.Add(downloadButton);

                var contentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(contentLayout, 1);
                Grid.SetRowSpan(contentLayout, 2);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Data.Name");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
#pragma warning disable CS0618
                // Font is obsolete, so the warning is suppressed only around this assignment.
                nameLabel.Font = Font.SystemFontOfSize(15);
#pragma warning restore CS0618
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                nameLabel.FontAttributes = FontAttributes.Bold;
                contentLayout.Children.Add(nameLabel);

                var folderLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The folder row appears only for non-file items; the negator inverts IsFile. The
                // label inside repeats the same condition.
                folderLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile", converter: FindConverter("negator")));

                var lastMessageLabel = new Label();
                lastMessageLabel.SetBinding(Label.TextProperty, "Data.LastUserMessage");
                lastMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
#pragma warning disable CS0618
                lastMessageLabel.Font = Font.SystemFontOfSize(12);
#pragma warning restore CS0618
                lastMessageLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                lastMessageLabel.VerticalOptions = LayoutOptions.Center;
                lastMessageLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                lastMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile", converter: FindConverter("negator")));
                folderLayout.Children.Add(lastMessageLabel);

                // Hidden by default. The DataTrigger below shows it only while Data.Type equals
                // "back", and hides it again when the value changes.
                var folderPathButton = new Button
                {
                    Text = "⇄",
                    WidthRequest = 28d,
                    HeightRequest = 30d,
                    CornerRadius = 0,
                    Padding = new Thickness(3d),
                    Margin = new Thickness(0d, 0d, 2d, 0d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = false
                };
                // Like the download button, this reads its command from the ListView's
                // BindingContext rather than from the row item, and passes the row item as the
                // parameter.
                folderPathButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleFullFolderPathCommand", source: listView));
                folderPathButton.SetBinding(Button.CommandParameterProperty, ".");
                var backTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("Data.Type"),
                    Value = "back"
                };
                backTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                folderPathButton.Triggers.Add(backTrigger);
                folderLayout.Children.Add(folderPathButton);

                contentLayout.Children.Add(folderLayout);

                var fileInfoGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                fileInfoGrid.SetBinding(VisualElement.IsVisibleProperty, "Data.IsFile");
                // The three columns share the width in the ratio 1.8:1:2. For example, 240 units
                // of width gives 4.8 star parts of 50 each, so the columns are 90, 50 and 100
                // units wide.
                fileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
                fileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                fileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                // The N specifier changes only numeric values, giving group separators and two
                // decimals. A string value is shown as is after the icon prefix.
                fileInfoGrid.Children.Add(CreateFileInfoLabel(0, "👤  {0:N}", "Data.UploadedBy"));
                fileInfoGrid.Children.Add(CreateFileInfoLabel(1, "💾  {0:N}", "Data.DisplayFileSize"));
                fileInfoGrid.Children.Add(CreateFileInfoLabel(2, "🕒  {0:N}", "Data.UploadedTime"));

                contentLayout.Children.Add(fileInfoGrid);
                grid.Children.Add(contentLayout);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Both conditions must hold at once: the global Settings.Theme value must equal the
            /// theme string, and the row's Selected value must match "true". When either stops
            /// holding, the background reverts.
            /// </summary>
            private static MultiTrigger CreateSelectionTrigger(string theme, Color color)
            {
                var trigger = new MultiTrigger(typeof(Grid));
                // The "." path with Settings.Theme as source binds to the theme value itself, not
                // to a property of it.
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding(".", source: Settings.Theme), Value = theme });
                // Selected is read directly from the row item, not under Data like the other
                // bindings.
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "true" });
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = color });
                return trigger;
            }

            /// <summary>
            /// Each label takes one column of the file-info grid. Its text comes from the given
            /// path, formatted with stringFormat.
            /// </summary>
            private static Label CreateFileInfoLabel(int column, string stringFormat, string path)
            {
                var label = new Label();
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
                label.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                label.FontSize = 10d;
                // NoWrap keeps each detail on one line within its narrow star column.
                label.LineBreakMode = LineBreakMode.NoWrap;
                // Each label is also hidden for non-files, in addition to its parent grid.
                label.SetBinding(VisualElement.IsVisibleProperty, "Data.IsFile");
                return label;
            }

            /// <summary>
            /// Scans the VisualElements in parentValues in order, and the first resource dictionary
            /// containing the key wins. If that entry is not an IValueConverter, the method returns
            /// null without trying the application resources.
            /// </summary>
            private IValueConverter FindConverter(string key)
            {
                if (parentValues != null)
                {
                    foreach (var element in parentValues.OfType<VisualElement>())
                    {
                        if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value as IValueConverter;
                    }
                }

                // Application-level fallback, used only when no parent element's resources hold
                // the key.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue as IValueConverter;

                // With no match the bindings above get a null converter, so their raw values pass
                // through unconverted.
                return null;
            }
        }
    }
}
