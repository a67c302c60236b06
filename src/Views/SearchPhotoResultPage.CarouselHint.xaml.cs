/*
 * Builds two cell templates in code for the search-result page. One is a zoomable photo bound to
 * each item's Data.ImageSourceL and linked to the page's carousel; the other is a list cell
 * showing the bound item itself as one unwrapped label.
 */
using System;
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views {
	
	
	public partial class SearchPhotoResultPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
		
		private Grid CreatePhotoItem() {
			Grid grid = new Grid();
			// Looks up the carousel named "carouselView" on this page, shows one shared local
			// placeholder while loading and on error, caches for seven days and retries a failed
			// load once.
			ZoomableImage image = new ZoomableImage {
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				DownsampleToViewSize = true,
				CarouselView = this.FindByName<CarouselView>("carouselView"),
				ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
				LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 1
			};
			// The path is resolved against each item's binding context.
			image.SetBinding(CachedImage.SourceProperty, "Data.ImageSourceL");
			grid.Children.Add(image);
			return grid;
		}
		
		private ViewCell CreateTextItem() {
			Grid grid = new Grid {
				ColumnSpacing = 5,
				RowSpacing = 1,
				Margin = new Thickness(5, 5, 5, 5)
			};
			Label label = new Label {
				TextColor = Color.Black,
				Font = Font.SystemFontOfSize(15),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End,
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = new Thickness(15, 0, 0, 0)
			};
			// "." binds the item itself, so its own string form becomes the text.
			label.SetBinding(Label.TextProperty, ".");
			Grid.SetRow(label, 0);
			Grid.SetColumn(label, 0);
			grid.Children.Add(label);
			return new ViewCell { View = grid };
		}
	}
}
