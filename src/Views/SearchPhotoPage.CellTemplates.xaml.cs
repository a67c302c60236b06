/*
 * Builds two list cell layouts in code for the search page, both grids wrapped in a ViewCell. The
 * hint cell holds one label bound to the item itself. The photo cell puts a cached image across
 * both rows of a wide left column and stacks a name label over a count label in a fixed right
 * column. Every binding resolves against the cell's BindingContext, so photo items need
 * ImageSource, ClassName and FileCount properties.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class SearchPhotoPage : ContentPage
    {
        public SearchPhotoPage()
        {
            // Fills page Resources declared in XAML, which the photo cell searches for its
            // converter, so it must run before any cell is built.
            InitializeComponent();
        }

        /// <summary>
        /// One search hint: the class name, in black on the hint list's white.
        /// </summary>
        private ViewCell CreateSearchHintCell()
        {
            var label = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The "." path binds the text to the whole item rather than to one of its properties.
            label.SetBinding(Label.TextProperty, ".");
            var grid = new Grid { ColumnSpacing = 5, RowSpacing = 1, Margin = new Thickness(5) };
            grid.Children.Add(label);
            return new ViewCell { View = grid };
        }

        private ViewCell CreatePhotoItemCell()
        {
            var grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 1,
                Margin = new Thickness(5, 5, 5, 5)
            };
            // The star column takes all width left after the fixed 100-unit column that holds the
            // labels.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            // Two equal star rows let the bottom-aligned name and top-aligned count meet at the
            // middle line.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // DownsampleToViewSize decodes near the 280-unit request instead of full size;
            // RetryCount 1 allows one retry before the error placeholder shows.
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 280,
                HeightRequest = 280,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            Grid.SetRow(image, 0);
            Grid.SetColumn(image, 0);
            Grid.SetRowSpan(image, 2);
            image.SetBinding(CachedImage.SourceProperty, "ImageSource");

            object transformer;
            // Page resources come first, then application ones; Application.Current is checked for
            // null, and if neither holds the key, transformer stays null and the binding has no
            // converter.
            if (!Resources.TryGetValue("transformer", out transformer) && Application.Current != null)
                Application.Current.Resources.TryGetValue("transformer", out transformer);
            image.SetBinding(CachedImage.TransformationsProperty,
                new Binding("ImageSource", converter: transformer as IValueConverter));
            grid.Children.Add(image);

            var nameLabel = new Label
            {
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "ClassName");
            // A dynamic resource follows later replacement of LabelStyle, unlike a one-time
            // lookup.
            nameLabel.SetDynamicResource(StyleProperty, "LabelStyle");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            var countLabel = new Label
            {
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // A FileCount of 12 shows as "(12)".
            countLabel.SetBinding(Label.TextProperty, new Binding("FileCount", stringFormat: "({0})"));
            countLabel.SetDynamicResource(StyleProperty, "LabelStyle");
            Grid.SetRow(countLabel, 1);
            Grid.SetColumn(countLabel, 1);
            grid.Children.Add(countLabel);

            return new ViewCell { View = grid };
        }
    }
}
