/*
 * Builds a grouped list's header row in code: a ViewCell holds a one-cell grid, and inside it a
 * horizontal stack shows a cached group icon, the bound group name and two controls that both
 * invoke the list view's help command. The icon and label bind to each header's own context, while
 * the buttons bind through the list view to reach its BindingContext. Resources and the list view
 * are found through parentValues, which is searched in order before falling back to application
 * resources.
 */
namespace ChatPointX.Views
{
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using ChatPointX.Helpers;

    public partial class AdminUserGroupPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed partial class GroupHeaderTemplate
        {
            internal object LoadDataTemplate()
            {
                // The 36 height matches the single grid row below, so every header has the same
                // fixed height whatever its content.
                var cell = new ViewCell { Height = 36d };

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36d) });

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1d,
                    Padding = new Thickness(2d)
                };
                // As a dynamic resource, a later replacement of "GroupHeaderStyle" in the resource
                // dictionaries restyles existing headers.
                header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
                Grid.SetColumn(header, 0);
                Grid.SetRow(header, 0);

                // Both placeholders use the same local image, so a failed icon looks the same as
                // one still loading; loaded images are cached for seven days and retried once.
                var icon = new global::FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30d,
                    HeightRequest = 30d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
                    LoadingPlaceholder = ImageSource.FromFile("cp_user_unknown.png"),
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1,
                    Margin = new Thickness(3d, 0d, 0d, 0d)
                };
                Grid.SetColumn(icon, 0);
                Grid.SetRow(icon, 0);
                icon.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, "GroupIconImageSource");
                // A missing key returns null, and the cast passes null through; a resource of
                // another type throws InvalidCastException when the template is loaded.
                var transformer = (IValueConverter)FindResource("transformer");
                // Uses the same path as the source binding, so the converter derives the
                // transformations from the icon source value itself.
                icon.SetBinding(global::FFImageLoading.Forms.CachedImage.TransformationsProperty, new Binding("GroupIconImageSource", converter: transformer));
                header.Children.Add(icon);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d,
                    Margin = new Thickness(5d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "GroupName");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
                header.Children.Add(nameLabel);

                // Looked up once per loaded template; null when no AdminUserGroupPage is in
                // parentValues or it has no element named lstView.
                var listView = FindListView();

                var supervisorButton = new Button
                {
                    Text = (string)new TranslateExtension { Text = "Supervisor" }.ProvideValue(null),
                    BackgroundColor = Color.Transparent,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13d,
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    Padding = new Thickness(0d),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                supervisorButton.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
                // The explicit source makes the path start at the list view and read its
                // BindingContext, rather than the header's own context.
                supervisorButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ShowHelpCommand", source: listView));
                supervisorButton.CommandParameter = new TranslateExtension { Text = "HelpText_Supervisor" }.ProvideValue(null);
                header.Children.Add(supervisorButton);

                var helpButton = new ImageButton
                {
                    Source = ImageSource.FromFile("cp_help.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 20d,
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.End
                };
                helpButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowHelpCommand", source: listView));
                // Same command and parameter as the text button, so either control shows the same
                // help text.
                helpButton.CommandParameter = new TranslateExtension { Text = "HelpText_Supervisor" }.ProvideValue(null);
                header.Children.Add(helpButton);

                grid.Children.Add(header);
                cell.View = grid;
                return cell;
            }

            private ListView FindListView()
            {
                // Takes the first matching page; a null parentValues yields null rather than
                // throwing.
                var page = parentValues?.OfType<AdminUserGroupPage>().FirstOrDefault();
                return page?.FindByName<ListView>("lstView");
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    // Scans in parentValues order, so the first element defining the key shadows
                    // later ones and the application dictionary.
                    foreach (var element in parentValues.OfType<VisualElement>())
                    {
                        if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Returns null when Application.Current, its Resources, or the key is missing.
                object appValue = null;
                Application.Current?.Resources?.TryGetValue(key, out appValue);
                return appValue;
            }
        }
    }
}
