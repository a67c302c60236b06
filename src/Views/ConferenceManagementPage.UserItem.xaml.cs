/*
 * Builds the row template for a conference user list, where each row is a ViewCell holding a
 * three-column grid with a cached user icon on the left and a bold user name beside it.
 * FindStaticResource supplies the icon's transformation converter, looking in the page's resources
 * first and then the application's.
 */
using System;
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConferenceManagementPage : ContentPage, IDestructible
    {
        private DataTemplate CreateUserItemTemplate()
        {
            // The factory runs for each realized row, and its bindings resolve against that row's
            // item, which must expose UserIconImageSource and UserName.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5,
                    RowSpacing = 5
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var userIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 45,
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true
                };
                Grid.SetColumn(userIcon, 0);
                userIcon.SetBinding(CachedImage.SourceProperty, "UserIconImageSource");
                // The same placeholder image is shown while loading and after a failed load.
                // Loaded icons are cached for seven days and retried once.
                userIcon.ErrorPlaceholder = "cp_user_unknown.png";
                userIcon.LoadingPlaceholder = "cp_user_unknown.png";
                userIcon.CacheDuration = TimeSpan.FromDays(7);
                userIcon.RetryCount = 1;
                // The transformations are derived from the icon source through the "transformer"
                // converter. If the lookup fails or the resource is not an IValueConverter, the as
                // cast yields null and the binding passes the value through unconverted.
                userIcon.SetBinding(CachedImage.TransformationsProperty,
                    new Binding("UserIconImageSource", converter: FindStaticResource("transformer") as IValueConverter));
                grid.Children.Add(userIcon);

                var nameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(nameLayout, 1);

                var userNameLabel = new Label();
                userNameLabel.SetBinding(Label.TextProperty, "UserName");
                // Properties set locally below override any matching setters in this style.
                userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                userNameLabel.FontSize = 15;
                userNameLabel.HorizontalOptions = LayoutOptions.Start;
                userNameLabel.VerticalOptions = LayoutOptions.Center;
                userNameLabel.Margin = new Thickness(10, 0, 0, 0);
                userNameLabel.FontAttributes = FontAttributes.Bold;
                nameLayout.Children.Add(userNameLabel);
                grid.Children.Add(nameLayout);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Page resources are checked first, so a page-level key shadows an application-level one.
        /// Returns null when neither holds the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
