/*
 * Builds the list-row template that shows three documents side by side, each cell bound to one
 * slot of the row's indexable binding context. CreateDocumentRowTemplate lays out a three-column
 * grid and asks CreateDocumentCell for each column. Each cell binds its visibility, thumbnail,
 * video overlay and progress bar to that slot's path. The tap command and the thumbnail size come
 * from cView's binding context rather than the row's.
 */
using ChatPointX.Helpers;
using System;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using XamEffects;
using Xamarin.Forms.Xaml;


namespace ChatPointX.Views
{
    public partial class GroupMainPage : ContentPage, IDestructible
    {
        private DataTemplate CreateDocumentRowTemplate()
        {
            // The factory runs for each realized cell, so every row gets its own grid, images and
            // error-handler subscriptions.
            return new DataTemplate(() =>
            {
                var rowGrid = new Grid
                {
                    RowSpacing = 1,
                    ColumnSpacing = 1
                };
                // Three equal star columns; CreateDocumentCell places each cell by its index, so
                // the indices passed below must stay 0 to 2 to match these columns.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                rowGrid.Children.Add(CreateDocumentCell(0, "cachedImage1", Document0ImageSource_Error));
                rowGrid.Children.Add(CreateDocumentCell(1, "cachedImage2", Document1ImageSource_Error));
                rowGrid.Children.Add(CreateDocumentCell(2, "cachedImage3", Document2ImageSource_Error));

                return new ViewCell { View = rowGrid };
            });
        }

        private Grid CreateDocumentCell(int index, string imageName, EventHandler<CachedImageEvents.ErrorEventArgs> errorHandler)
        {
            // Builds an indexer path such as "[1]", so "[1].Data.IsVisible" reads element 1 of the
            // row's binding context.
            string item = "[" + index + "]";

            var cell = new Grid();
            Grid.SetColumn(cell, index);
            TouchEffect.SetColor(cell, Color.Yellow);
            // With cView as source, the path runs through cView's BindingContext instead of the
            // row's, while the tap parameter is still the row's indexed item.
            cell.SetBinding(Commands.TapProperty, new Binding("BindingContext.FileDownloadCommand", source: cView));
            cell.SetBinding(Commands.TapParameterProperty, new Binding(item));
            // Hides the whole cell, its tap target included, when the item's Data.IsVisible is
            // false.
            cell.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.IsVisible"));

            var image = new CachedImage
            {
                StyleId = imageName,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                CacheDuration = TimeSpan.FromDays(3),
                RetryCount = 1
            };
            // Width and height both take MediaItemWidth, so each thumbnail is square.
            image.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.MediaItemWidth", source: cView));
            image.SetBinding(VisualElement.HeightRequestProperty, new Binding("BindingContext.MediaItemWidth", source: cView));
            image.SetBinding(CachedImage.SourceProperty, new Binding(item + ".Data.ImageSource"));
            // Each column subscribes the error handler it was given, so a failed load is reported
            // per column.
            image.Error += errorHandler;
            cell.Children.Add(image);

            var playFrame = new Frame
            {
                BackgroundColor = Color.Black,
                Opacity = 0.7,
                CornerRadius = 20f,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The frame and the icon inside it both follow IsVideo, so the play overlay appears
            // only on video items.
            playFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.IsVideo"));

            var playIcon = new Image
            {
                Source = ImageSource.FromFile("cp_play_w.png"),
                BackgroundColor = Color.Black,
                Opacity = 0.7,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            playIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.IsVideo"));
            playFrame.Content = playIcon;
            cell.Children.Add(playFrame);

            // VerticalOptions.End pins the bar to the bottom of the thumbnail, and ScaleY 2 draws
            // it at double thickness.
            var progressBar = new ProgressBar
            {
                Margin = new Thickness(5, 0, 5, 5),
                ProgressColor = Color.Yellow,
                VerticalOptions = LayoutOptions.End,
                ScaleY = 2
            };
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.ShowProgressBar"));
            // Progress follows the item's Data.Progress, which ProgressBar expects in the 0 to 1
            // range.
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding(item + ".Data.Progress"));
            cell.Children.Add(progressBar);

            return cell;
        }
    }
}
