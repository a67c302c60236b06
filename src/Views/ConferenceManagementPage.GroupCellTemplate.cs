/*
 * Builds, in code, a list cell for one conference group: a cached avatar image, a bold group name
 * and an add button laid out in a three-column grid. LoadDataTemplate creates these views and
 * binds them to the item's ImageSource and GroupName, while the button's command comes from the
 * page found by name. FindResource and FindByName resolve the "transformer" converter and that
 * page by walking parentValues, so parentValues must be assigned before LoadDataTemplate runs,
 * because a foreach over a null array throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChatPointX.Views
{
    public partial class ConferenceManagementPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed partial class GroupCellTemplate
        {
            /// <summary>
            /// Ancestor objects that FindResource and FindByName search in array order, so an
            /// earlier entry wins over a later one with the same key or name.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate ()
            {
                ViewCell cell = new ViewCell ();
                NameScope.SetNameScope (cell, new NameScope ());

                Grid grid = new Grid {
                    ColumnSpacing = 5D,
                    RowSpacing = 5D
                };
                // The image and button columns have fixed widths and the name takes the rest; a
                // 400-wide row leaves 400 - 70 - 40 - 2*5 spacing = 280 for the name.
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (70) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (40) });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });

                FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 45D,
                    HeightRequest = 45D,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cp_user_unknown.png"),
                    LoadingPlaceholder = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cp_user_unknown.png"),
                    CacheDuration = TimeSpan.FromDays (7),
                    RetryCount = 1
                };
                Grid.SetColumn (image, 0);
                image.SetBinding (FFImageLoading.Forms.CachedImage.SourceProperty, new Binding ("ImageSource"));
                // The same ImageSource path also feeds the "transformer" converter, which yields
                // the image's transformations; if the resource is not found, the binding gets a
                // null converter.
                image.SetBinding (FFImageLoading.Forms.CachedImage.TransformationsProperty, new Binding ("ImageSource", converter: (IValueConverter)FindResource ("transformer")));
                grid.Children.Add (image);

                StackLayout stackLayout = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn (stackLayout, 1);

                Label label = new Label {
                    Font = Font.SystemFontOfSize (15),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness (10D, 0D, 0D, 0D),
                    FontAttributes = FontAttributes.Bold
                };
                label.SetBinding (Label.TextProperty, new Binding ("GroupName"));
                // A dynamic resource reference lets the label pick up a later replacement of this
                // style in the resource dictionaries.
                label.SetDynamicResource (VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                stackLayout.Children.Add (label);
                grid.Children.Add (stackLayout);

                ImageButton imageButton = new ImageButton {
                    CornerRadius = 0,
                    Source = "cp_add_w.png",
                    Padding = new Thickness (10D)
                };
                Grid.SetColumn (imageButton, 2);
                imageButton.SetDynamicResource (VisualElement.BackgroundColorProperty, "alternate_background_color_2");
                // The command sits on the page's BindingContext, not on the group item, so the
                // binding uses the named page as its source; if FindByName returns null, no
                // explicit source is set.
                imageButton.SetBinding (ImageButton.CommandProperty, new Binding ("BindingContext.AddDomainCommand", source: FindByName ("conference_management_page")));
                // The "." path passes the whole group item to the command as its parameter.
                imageButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
                grid.Children.Add (imageButton);

                cell.View = grid;
                return cell;
            }

            private object FindResource (string key)
            {
                // Only VisualElement parents with resources are checked, and application resources
                // come after them; null comes back when neither has the key.
                foreach (object value in parentValues) {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out object resource))
                        return resource;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out object appResource))
                    return appResource;
                return null;
            }

            private object FindByName (string name)
            {
                foreach (object value in parentValues) {
                    if (value is BindableObject element) {
                        // Parents with no name scope are skipped through the null-conditional
                        // call, and the search goes on to the next parent.
                        object found = NameScope.GetNameScope (element)?.FindByName (name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
