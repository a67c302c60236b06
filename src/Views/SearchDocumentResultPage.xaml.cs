/*
 * Builds in code the row template for a list of document search results. Each row is a ViewCell
 * holding a ContentView with a tap gesture, and inside it a Grid of five rows and four columns.
 * Command bindings reach the list's view model through lstView's BindingContext and pass the row
 * item itself as the parameter. Display values bind to properties under the item's Data. A
 * long-press effect and theme-dependent triggers on the Grid handle selection mode and the tint of
 * selected rows.
 */
using Prism.Navigation;

using System;



using Xamarin.Forms;


namespace ChatPointX.Views
{
	/// <summary>
	/// Page to show the search result for documents
	/// </summary>
	public partial class SearchDocumentResultPage : ContentPage, IDestructible
	{
		/// <summary>
		/// The DataTemplate factory runs once for each cell the list creates, so every row gets its
		/// own controls, triggers and bindings.
		/// </summary>
		private object LoadDataTemplate()
		{
			return new DataTemplate(() =>
			{
				// Template
				var viewCell = new ViewCell();
				var contentView = new ContentView();
				var tapGesture = new TapGestureRecognizer();
				// The row's own BindingContext is the item, so the command is reached through
				// lstView's BindingContext, and "." passes the whole item as the parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				contentView.GestureRecognizers.Add(tapGesture);
				var contentGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
				// A long press raises ActivateSelectionModeCommand, while a normal press goes to
				// the same SelectCommand as the tap gesture, again with the item as parameter.
				contentGrid.SetBinding(Helpers.LongPressedEffect.CommandProperty, new Binding("BindingContext.ActivateSelectionModeCommand", source: lstView));
				contentGrid.SetBinding(Helpers.LongPressedEffect.NormalPressCommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
				contentGrid.SetBinding(Helpers.LongPressedEffect.CommandParameterProperty, new Binding("."));

				// The converter turns "90" into an absolute width, "*" into a star width and
				// "Auto" into auto sizing. Column 0 holds the thumbnail, columns 1 and 2 hold the
				// text, and column 3 holds the small action icons.
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("90") });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("120") });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });

				// Row 0 is an 8-unit top spacer, row 1 is the header, rows 2 and 3 are detail
				// lines, and row 4 sizes to its content for file size, time and the progress bar.
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("28") });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("23") });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("23") });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

				// The theme is read once, when the cell is built. Binding "." with this value as
				// source binds to the value itself, which the conditions below compare with "0",
				// "1" and "2".
				var currentTheme = Helpers.Settings.Theme;
				// A MultiTrigger applies its setter only while every condition holds, here the
				// matching theme and a true Selected on the item. Themes 0 and 1 share the light
				// tint and theme 2 gets a darker one. Any other theme value leaves selected rows
				// untinted.
				contentGrid.Triggers.Add(new MultiTrigger(typeof(Grid))
				{
					Conditions = {
						new BindingCondition { Binding = new Binding(".", source: currentTheme), Value = "0" },
						new BindingCondition { Binding = new Binding("Selected"), Value = "true" }
					},
					Setters = { new Setter { Property = BackgroundColorProperty, Value = Color.FromHex("#ccccff") } }
				});
				contentGrid.Triggers.Add(new MultiTrigger(typeof(Grid))
				{
					Conditions = {
						new BindingCondition { Binding = new Binding(".", source: currentTheme), Value = "1" },
						new BindingCondition { Binding = new Binding("Selected"), Value = "true" }
					},
					Setters = { new Setter { Property = BackgroundColorProperty, Value = Color.FromHex("#ccccff") } }
				});
				contentGrid.Triggers.Add(new MultiTrigger(typeof(Grid))
				{
					Conditions = {
						new BindingCondition { Binding = new Binding(".", source: currentTheme), Value = "2" },
						new BindingCondition { Binding = new Binding("Selected"), Value = "true" }
					},
					Setters = { new Setter { Property = BackgroundColorProperty, Value = Color.FromHex("#888822") } }
				});

				// The effect reads the command properties bound to this Grid above.
				contentGrid.Effects.Add(new Helpers.LongPressedEffect());

				// The thumbnail is 65 by 65 and is downsampled to that view size. It shows the
				// same placeholder while loading and on error, keeps cached images for three days
				// (TimeSpan of 3 days, 0 hours), retries once, and rounds all four corners by 10.
				var cachedImage = new FFImageLoading.Forms.CachedImage
				{
					Aspect = Aspect.AspectFill,
					WidthRequest = 65,
					HeightRequest = 65,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					DownsampleToViewSize = true,
					LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_loading_img.png"),
					ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_loading_img.png"),
					CacheDuration = new TimeSpan(3, 0, 0, 0),
					RetryCount = 1,
					Transformations = {
						new FFImageLoading.Transformations.CornersTransformation
						{
							CornersTransformType = FFImageLoading.Transformations.CornerTransformType.AllRounded,
							BottomLeftCornerSize = 10,
							BottomRightCornerSize = 10,
							TopLeftCornerSize = 10,
							TopRightCornerSize = 10
						}
					}
				};
				// Rows 1 to 3 span the header and both detail lines, which leaves row 4 free for
				// the progress bar.
				Grid.SetRow(cachedImage, 1);
				Grid.SetRowSpan(cachedImage, 3);
				Grid.SetColumn(cachedImage, 0);
				cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Data.ImageSource"));
				contentGrid.Children.Add(cachedImage);

				// This is a small marker drawn at the right of the thumbnail, in its lowest
				// spanned row, and it is shown only for downloadable files.
				var openInAppIcon = new ImageButton
				{
					WidthRequest = 20,
					HeightRequest = 20,
					CornerRadius = 8,
					BackgroundColor = Color.Black,
					Opacity = 0.4,
					Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_download_w.png"),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 8, 0)
				};
				Grid.SetRow(openInAppIcon, 3);
				Grid.SetColumn(openInAppIcon, 0);
				openInAppIcon.SetBinding(Button.IsVisibleProperty, new Binding("Data.IsDownloadableFile"));
				contentGrid.Children.Add(openInAppIcon);

				// This nearly transparent overlay matches the thumbnail's size. It is added after
				// the marker icon, so it lies above it in the Grid and receives taps on the
				// thumbnail, sending FileDownloadCommand with the item.
				var fileDownloadButton = new Button
				{
					WidthRequest = 65,
					HeightRequest = 65,
					CornerRadius = 5,
					BackgroundColor = Color.Black,
					Opacity = 0.08,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				Grid.SetRow(fileDownloadButton, 1);
				Grid.SetRowSpan(fileDownloadButton, 3);
				Grid.SetColumn(fileDownloadButton, 0);
				fileDownloadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.FileDownloadCommand", source: lstView));
				fileDownloadButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				fileDownloadButton.SetBinding(Button.IsVisibleProperty, new Binding("Data.IsDownloadableFile"));
				contentGrid.Children.Add(fileDownloadButton);

				// This uses the same marker-plus-overlay pattern as the download pair, shown only
				// when the item is a note.
				var noteViewIcon = new ImageButton
				{
					WidthRequest = 20,
					HeightRequest = 20,
					CornerRadius = 8,
					BackgroundColor = Color.Black,
					Opacity = 0.2,
					Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_edit_w.png"),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 8, 0),
				};
				Grid.SetRow(noteViewIcon, 3);
				Grid.SetColumn(noteViewIcon, 0);
				noteViewIcon.SetBinding(Button.IsVisibleProperty, new Binding("Data.IsNote"));
				contentGrid.Children.Add(noteViewIcon);

				// If both IsDownloadableFile and IsNote were true, this overlay would be added
				// last and sit above the download overlay.
				var noteViewButton = new Button
				{
					WidthRequest = 65,
					HeightRequest = 65,
					CornerRadius = 5,
					BackgroundColor = Color.Black,
					Opacity = 0.08,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				Grid.SetRow(noteViewButton, 1);
				Grid.SetRowSpan(noteViewButton, 3);
				Grid.SetColumn(noteViewButton, 0);
				noteViewButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenNoteViewerCommand", source: lstView));
				noteViewButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				noteViewButton.SetBinding(Button.IsVisibleProperty, new Binding("Data.IsNote"));
				contentGrid.Children.Add(noteViewButton);

				// Middle truncation keeps the start and end of a long name. The label spans
				// columns 1 and 2, so it gets 120 units plus the star width.
				var headerLabel = new Label
				{
					LineBreakMode = LineBreakMode.MiddleTruncation,
					Margin = new Thickness(5, 0)
				};
				Grid.SetRow(headerLabel, 1);
				Grid.SetColumn(headerLabel, 1);
				Grid.SetColumnSpan(headerLabel, 2);
				headerLabel.SetBinding(Label.TextProperty, new Binding("Data.Name"));
				headerLabel.SetDynamicResource(StyleProperty, "ViewCellHeaderLabelStyle");

				contentGrid.Children.Add(headerLabel);

				var folderPathLabel = new Label();
				Grid.SetRow(folderPathLabel, 2);
				Grid.SetColumn(folderPathLabel, 1);
				Grid.SetColumnSpan(folderPathLabel, 2);
				// With String.Format, "N" gives group separators and two decimals only for numeric
				// values, while a string value is shown unchanged.
				folderPathLabel.SetBinding(Label.TextProperty, new Binding("Data.FolderPath", stringFormat: "📁  {0:N}"));
				folderPathLabel.SetDynamicResource(Label.StyleProperty, "ViewCellContentLabelStyle");
				contentGrid.Children.Add(folderPathLabel);

				var uploadedByLabel = new Label();
				Grid.SetRow(uploadedByLabel, 3);
				Grid.SetColumn(uploadedByLabel, 1);
				Grid.SetColumnSpan(uploadedByLabel, 2);
				uploadedByLabel.SetBinding(Label.TextProperty, new Binding("Data.UploadedBy", stringFormat: "👤  {0:N}"));
				uploadedByLabel.SetDynamicResource(Label.StyleProperty, "ViewCellContentLabelStyle");

				contentGrid.Children.Add(uploadedByLabel);

				// The size label and the time label below share row 4. The size label starts at
				// column 1 and the time label at column 2.
				var bottomSizeLabel = new Label();
				Grid.SetRow(bottomSizeLabel, 4);
				Grid.SetColumn(bottomSizeLabel, 1);
				Grid.SetColumnSpan(bottomSizeLabel, 2);
				bottomSizeLabel.SetBinding(Label.TextProperty, new Binding("Data.DisplayFileSize", stringFormat: "💾  {0:N}"));
				bottomSizeLabel.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
				contentGrid.Children.Add(bottomSizeLabel);

				var bottomUploadedTimeLabel = new Label();
				Grid.SetRow(bottomUploadedTimeLabel, 4);
				Grid.SetColumn(bottomUploadedTimeLabel, 2);
				// Spanning columns 2 and 3 lets the time run under the narrow icon column.
				Grid.SetColumnSpan(bottomUploadedTimeLabel, 2);
				bottomUploadedTimeLabel.SetBinding(Label.TextProperty, new Binding("Data.UploadedTime", stringFormat: "🕒  {0:N}"));
				bottomUploadedTimeLabel.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
				contentGrid.Children.Add(bottomUploadedTimeLabel);

				// This shows the ArchFileCount value in the top row of the narrow icon column,
				// only while Data.ArchOn is true.
				var archFileCountLabel = new Label
				{
					FontSize = 10,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness(0, 4, 0, 0),
					Opacity = 0.75
				};
				Grid.SetRow(archFileCountLabel, 1);
				Grid.SetColumn(archFileCountLabel, 3);
				archFileCountLabel.SetBinding(Label.TextProperty, new Binding("Data.ArchFileCount", stringFormat: "🕓{0}"));
				archFileCountLabel.SetBinding(Label.IsVisibleProperty, new Binding("Data.ArchOn"));
				archFileCountLabel.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
				contentGrid.Children.Add(archFileCountLabel);

				// The key button is created hidden, and this template binds only its command and
				// parameter, so IsVisible stays false here. It shares row 1, column 3 with the
				// count label.
				var keyIcon = new ImageButton
				{
					WidthRequest = 25,
					HeightRequest = 25,
					CornerRadius = 5,
					Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_key_w.png"),
					Padding = new Thickness(2),
					Margin = new Thickness(0, 0, 2, 0),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					IsVisible = false
				};
				Grid.SetRow(keyIcon, 1);
				Grid.SetColumn(keyIcon, 3);
				// A dynamic resource makes the background follow later changes to that resource
				// key.
				keyIcon.SetDynamicResource(ImageButton.BackgroundColorProperty, "alternate_background_color_3");
				keyIcon.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.FileKeyCommand", source: lstView));
				keyIcon.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				contentGrid.Children.Add(keyIcon);

				// A CornerRadius of 14 is half of the 28-unit size, which makes the button
				// circular.
				var moreButton = new ImageButton
				{
					WidthRequest = 28,
					HeightRequest = 28,
					CornerRadius = 14,
					Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_more_w.png"),
					Padding = new Thickness(2),
					Margin = new Thickness(0, 0, 2, 0),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				// It spans rows 2 and 3 of the icon column, under the count label and key icon.
				Grid.SetRow(moreButton, 2);
				Grid.SetColumn(moreButton, 3);
				Grid.SetRowSpan(moreButton, 2);
				moreButton.SetDynamicResource(ImageButton.BackgroundColorProperty, "alternate_background_color_3");
				moreButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.FileActionCommand", source: lstView));
				moreButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				// Visibility passes the view model's IsSelectionMode through
				// Helpers.NegateBooleanConverter, and the item's FileActionCommand is sent with
				// the item as parameter.
				moreButton.SetBinding(ImageButton.IsVisibleProperty, new Binding("BindingContext.IsSelectionMode", converter: new Helpers.NegateBooleanConverter(), source: lstView));
				contentGrid.Children.Add(moreButton);

				// This sits under the thumbnail in row 4. ScaleY 2 doubles its drawn height, and
				// the color components (1, 1, 0, 1) give opaque yellow.
				var progressBar = new ProgressBar
				{
					Margin = new Thickness(5, 0, 5, 0),
					ProgressColor = new Color(1, 1, 0, 1),
					VerticalOptions = LayoutOptions.Center,
					ScaleY = 2
				};
				Grid.SetRow(progressBar, 4);
				Grid.SetColumn(progressBar, 0);
				progressBar.SetBinding(ProgressBar.IsVisibleProperty, new Binding("Data.ShowProgressBar"));
				// ProgressBar expects Progress between 0 and 1, and ShowProgressBar controls
				// whether the bar is shown at all.
				progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Data.Progress"));
				contentGrid.Children.Add(progressBar);

				// The ContentView carries the tap gesture around the whole Grid, and the finished
				// ViewCell is returned to the list for this row.
				contentView.Content = contentGrid;
				viewCell.View = contentView;
				return viewCell;
			});
		}
	}
}
