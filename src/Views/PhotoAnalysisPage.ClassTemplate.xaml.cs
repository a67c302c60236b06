/*
 * Builds the row template for a list of photo classes. Each cell is a two-column grid: a rounded,
 * cached 90 by 90 thumbnail sits on the left and a bold class-name label on the right, both filled
 * by binding to the row item. Every cell the template produces subscribes the page's
 * PhotoImageSource_Success handler to its image's Success event.
 */
using System;
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{

    public partial class PhotoAnalysisPage : Helpers.KeyboardInputContentPage, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Each generated cell binds to an item's image_source and class_name. A misspelt path
        /// fails silently and leaves the row blank.
        /// </summary>
        private DataTemplate CreatePhotoClassTemplate()
        {
            // The factory runs for each cell the list creates, so no control is shared between
            // rows; only the Success handler is common to all of them.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5,
                    RowSpacing = 1,
                    Margin = new Thickness(5, 8, 5, 8)
                };
                // The fixed 180 column is twice the 90 image width, so the centred thumbnail keeps
                // a 45 margin on each side.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The same file serves as both the loading and the error placeholder, so a failed
                // load looks the same as one still in progress; RetryCount 1 allows a single
                // retry.
                var photoImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 90,
                    HeightRequest = 90,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    BackgroundColor = Color.Transparent,
                    ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                    LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1
                };
                Grid.SetColumn(photoImage, 0);
                photoImage.SetBinding(CachedImage.SourceProperty, "image_source");
                photoImage.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
                // Subscribed once per created cell, not per bound item.
                photoImage.Success += PhotoImageSource_Success;
                grid.Children.Add(photoImage);

                // The AA alpha in the hex colour makes the grey backdrop partly transparent, and
                // NoWrap keeps long class names on one line.
                var classLabel = new Label
                {
                    BackgroundColor = Color.FromHex("#AA999999"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                    Padding = new Thickness(30, 12, 30, 12),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                classLabel.SetBinding(Label.TextProperty, "class_name");
                // Values set locally above take precedence over LabelStyle's setters.
                classLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
                // No row definitions are added, so row 0 is the single implicit row, which the
                // image also uses.
                Grid.SetRow(classLabel, 0);
                Grid.SetColumn(classLabel, 1);
                classLabel.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
                grid.Children.Add(classLabel);

                return new ViewCell { View = grid };
            });
        }
    }
}
