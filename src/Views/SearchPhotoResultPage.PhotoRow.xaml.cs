/*
 * Builds, in code, the cell template for a list of photo rows where each row shows three
 * equal-width photo tiles. LoadDataTemplate makes a one-row, three-column grid and calls
 * CreatePhotoCell once per column, passing the column index, an image name and that column's load
 * handlers. Each tile binds to element [index] of the row's binding context, so a row's data must
 * be indexable with at least three entries, while the tap command and tile size come from cView's
 * binding context.
 */
using System;
using FFImageLoading.Forms;
using Prism.Navigation;
using XamEffects;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class SearchPhotoResultPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Used both while loading and after a failed load, so an error looks the same as a pending
        /// image.
        /// </summary>
        private const string LoadingImage = "cp_loading_img.png";

        #region 图片行模板
        /// <summary>
        /// Each call builds a new grid, images and handlers, so no views are shared between rows.
        /// </summary>
        private object LoadDataTemplate()
        {
            var rowGrid = new Grid
            {
                RowSpacing = 1d,
                ColumnSpacing = 1d
            };
            // Three star columns split the row width equally, with one-unit gaps from the spacing
            // above.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Index, image name and handlers must stay matched: column 0 reads item [0] and
            // reports through the Document0 handlers.
            rowGrid.Children.Add(CreatePhotoCell(0, "cachedImage1", Document0ImageSource_Error, Document0ImageSource_Success));
            rowGrid.Children.Add(CreatePhotoCell(1, "cachedImage2", Document1ImageSource_Error, Document1ImageSource_Success));
            rowGrid.Children.Add(CreatePhotoCell(2, "cachedImage3", Document2ImageSource_Error, Document2ImageSource_Success));

            return new ViewCell { View = rowGrid };
        }

        private Grid CreatePhotoCell(int index, string imageName,
            EventHandler<CachedImageEvents.ErrorEventArgs> onError,
            EventHandler<CachedImageEvents.SuccessEventArgs> onSuccess)
        {
            // For index 2 this gives "[2]", an indexer path, so later paths read e.g.
            // "[2].Data.IsVisible".
            var item = "[" + index + "]";

            var cell = new Grid();
            cell.SetValue(Grid.ColumnProperty, index);
            cell.SetValue(TouchEffect.ColorProperty, Color.Yellow);
            // Sourced from cView because the command sits on the page-level binding context, not
            // on the row item.
            cell.SetBinding(Commands.TapProperty, new Binding("BindingContext.OpenPhotoCommand", source: cView));
            cell.SetBinding(Commands.TapParameterProperty, new Binding(item));
            cell.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.IsVisible"));

            var image = new CachedImage
            {
                StyleId = imageName,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = ImageSource.FromFile(LoadingImage),
                LoadingPlaceholder = ImageSource.FromFile(LoadingImage),
                CacheDuration = TimeSpan.FromDays(3),
                RetryCount = 1
            };
            // Width and height both bind to ItemWidth, keeping each tile square.
            image.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.ItemWidth", source: cView));
            image.SetBinding(VisualElement.HeightRequestProperty, new Binding("BindingContext.ItemWidth", source: cView));
            image.SetBinding(CachedImage.SourceProperty, new Binding(item + ".Data.ImageSourceL"));
            image.Error += onError;
            image.Success += onSuccess;
            cell.Children.Add(image);

            var progressBar = new ProgressBar
            {
                Margin = new Thickness(5d, 0d, 5d, 5d),
                ProgressColor = new Color(1d, 1d, 0d, 1d),
                VerticalOptions = LayoutOptions.End,
                ScaleY = 2d
            };
            // Added last, so it draws over the image at the tile's bottom; ScaleY 2 doubles its
            // thickness.
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding(item + ".Data.ShowProgressBar"));
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding(item + ".Data.Progress"));
            cell.Children.Add(progressBar);

            return cell;
        }
        #endregion
    }
}
