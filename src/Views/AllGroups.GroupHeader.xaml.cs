/*
 * Builds the data template for the group headers in the AllGroups list. Each header is a
 * 36-unit-tall cell with a grid holding one horizontal stack: a cached icon bound to
 * GroupIconImageSource and a bold label bound to GroupName. Image transformations come from a
 * "transformer" converter, looked up in page resources first and then in application resources.
 * Styles are applied as dynamic resources.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class AllGroups : ContentPage
    {
        #region Const and var

        #region Multilingual

        #endregion
        #endregion
        #region Constructors

        #endregion
        #region Properties

        #endregion

        #region Priave methods

        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory lambda runs for every header cell the list creates, so no view instance
            // is shared between headers.
            return new DataTemplate(() =>
            {
                // The placeholder image covers both loading and failed loads, and the image is
                // cached for seven days with one retry.
                var groupIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "cp_user_unknown.png",
                    LoadingPlaceholder = "cp_user_unknown.png",
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1,
                    Margin = new Thickness(3, 0, 0, 0)
                };
                Grid.SetColumn(groupIcon, 0);
                Grid.SetRow(groupIcon, 0);
                groupIcon.SetBinding(CachedImage.SourceProperty, "GroupIconImageSource");

                // The page dictionary is checked first; the application dictionary is used only
                // when the key is absent there and an application exists.
                object transformer;
                if (!Resources.TryGetValue("transformer", out transformer) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("transformer", out transformer);
                // If no converter was found, the "as" cast yields null and the binding has no
                // converter.
                groupIcon.SetBinding(CachedImage.TransformationsProperty,
                    new Binding("GroupIconImageSource", converter: transformer as IValueConverter));

                var groupName = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 13,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(groupName, 0);
                Grid.SetColumn(groupName, 0);
                groupName.SetBinding(Label.TextProperty, "GroupName");
                // A dynamic resource reference makes the label follow the style if the resource is
                // replaced at runtime.
                groupName.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(2)
                };
                header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
                Grid.SetColumn(header, 0);
                Grid.SetRow(header, 0);
                header.Children.Add(groupIcon);
                header.Children.Add(groupName);

                // The fixed 36-unit row matches the cell Height set below.
                var grid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                    RowDefinitions = { new RowDefinition { Height = new GridLength(36) } }
                };
                grid.Children.Add(header);

                return new ViewCell
                {
                    Height = 36,
                    View = grid
                };
            });
        }

        #endregion
    }
}
