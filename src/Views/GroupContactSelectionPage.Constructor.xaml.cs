/*
 * Builds, in code, the header row for each section of the page's grouped list view. The
 * constructor loads the XAML and then gives lstView a factory, which the list calls once per
 * header. Bindings on each header resolve against that section's object, so every section needs
 * GroupIconImageSource and GroupName.
 */
using ChatPointX.Models;
using ChatPointX.Views;
using System;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class GroupContactSelectionPage : ContentPage
    {
        public GroupContactSelectionPage()
        {
            // Must run before the template is set, because lstView and the "transformer" resource
            // both come from the XAML it loads.
            InitializeComponent();

            // The template is built in code per section header, so each header gets its own image,
            // label and bindings to the section's GroupIconImageSource and GroupName.
            lstView.GroupHeaderTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                    RowDefinitions = { new RowDefinition { Height = 36 } }
                };

                // The same placeholder image is shown while the icon loads and when loading fails.
                // The image is cached for seven days, retried once, and downsampled to its 30x30
                // size.
                var image = new FFImageLoading.Forms.CachedImage()
                {
                     Aspect = Xamarin.Forms.Aspect.AspectFill,
                     WidthRequest=30,HeightRequest=30,
                     VerticalOptions=LayoutOptions.Center,
                     HorizontalOptions=LayoutOptions.Start,
                     DownsampleToViewSize=true,
                     Margin=new Thickness(3,0,0,0),
                     ErrorPlaceholder = "cp_user_unknown.png",
                     LoadingPlaceholder = "cp_user_unknown.png",
                     CacheDuration = TimeSpan.FromDays(7),
                     RetryCount=1
                };
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "GroupIconImageSource");
                // The same GroupIconImageSource value also passes through the page's "transformer"
                // converter to choose the image's transformations. That resource is looked up each
                // time a header is built.
                image.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty,
                    new Binding(
                         "GroupIconImageSource",
                         converter: (IValueConverter)Resources["transformer"]));

                var label = new Label { Font = Font.SystemFontOfSize(size: 13,attributes: FontAttributes.Bold),
                                        Margin = new Thickness(5,0,0,0),
                                        HorizontalOptions=LayoutOptions.StartAndExpand,
                                        VerticalOptions=LayoutOptions.CenterAndExpand
                };
                // A dynamic resource, unlike a fixed style, picks up later changes to
                // GroupHeaderTextStyle.
                label.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
                label.SetBinding(Label.TextProperty, "GroupName");

                StackLayout layout = new StackLayout
                {
                    Children =
                    {
                        image,
                        label
                    },

                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(2)
                };
                layout.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");

                grid.Children.Add(layout);
                // The cell height of 36 matches the grid's single 36-unit row.
                var viewCell = new ViewCell
                {
                    View = grid,
                    Height = 36
                };

                return viewCell;
            });
        }
    }
}
