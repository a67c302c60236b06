/*
 * Code-behind for a page whose back button first closes the view model's icon view and only
 * otherwise navigates back. It also builds the group list rows in code: ItemTemplateLoader hands
 * out cells from CreateGroupCell, each a grid with a cached image and a group-name label bound to
 * the row's item.
 */
using System;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
	public partial class UserDetailPage : ContentPage, IDestructible
	{
		private Label group_name_label;
		private Entry filter_bar;
		private ListView lstView;

		public UserDetailPage()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			// BindingContext must be a UserDetailPageViewModel, or the cast or member access
			// throws.
			var vm = (UserDetailPageViewModel)BindingContext;
			if (vm.IsIconViewVisible)
			{
				vm.HideIconView();
				// Returning true consumes the press, so the page stays and only the icon view
				// closes.
				return true;
			}
			return base.OnBackButtonPressed();
		}

		void IDestructible.Destroy()
		{
		}

		/// <summary>Makes the rows of the shared groups from CreateGroupCell.</summary>
		private sealed class ItemTemplateLoader
		{
			public object[] parentValues;
			public UserDetailPage root;

			/// <summary>
			/// Each call builds a new cell, so no two rows share view instances.
			/// </summary>
			public object LoadDataTemplate() => root.CreateGroupCell();
		}

		private ViewCell CreateGroupCell()
		{
			var grid = new Grid
			{
				ColumnSpacing = 5,
				RowSpacing = 5
			};
			// The fixed 60-unit column holds the 45-unit image; the star column gives the label
			// the rest of the width.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var image = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				WidthRequest = 45,
				HeightRequest = 45,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				DownsampleToViewSize = true,
				ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
				LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
				CacheDuration = TimeSpan.FromDays(7),
				RetryCount = 1
			};
			Grid.SetColumn(image, 0);
			image.SetBinding(CachedImage.SourceProperty, "ImageSource");

			object transformer;
			// Page resources are searched before application resources; if neither yields an
			// IValueConverter, the binding has no converter.
			if (!Resources.TryGetValue("transformer", out transformer) && Application.Current != null)
			{
				Application.Current.Resources.TryGetValue("transformer", out transformer);
			}
			image.SetBinding(CachedImage.TransformationsProperty, new Binding("ImageSource", converter: transformer as IValueConverter));
			grid.Children.Add(image);

			var label = new Label();
			label.SetBinding(Label.TextProperty, "GroupName");
			// Locally set values below, such as FontSize, take precedence over the style's
			// setters.
			label.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
			Grid.SetColumn(label, 1);
			label.FontSize = 15;
			label.HorizontalOptions = LayoutOptions.Start;
			label.VerticalOptions = LayoutOptions.Center;
			label.Margin = new Thickness(10, 0, 0, 0);
			grid.Children.Add(label);

			return new ViewCell { View = grid };
		}
	}
}
