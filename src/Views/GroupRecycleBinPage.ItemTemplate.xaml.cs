/*
 * Builds, in code, the row cell for the recycle bin list and hands the action list its own
 * template. The constructor gives each list a factory that makes a fresh set of views per cell.
 * CreateItemCell stacks a file layout and a folder layout in the same grid cells: file views bind
 * visibility to Data.IsFile, and folder views bind the same flag through the "negator" converter.
 * Every command binding reaches the list's BindingContext through lstView, because each cell's own
 * context is the item, and passes that item as the parameter. Destroy runs when Prism tears the
 * page down.
 */
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupRecycleBinPage : ContentPage, IDestructible
    {
        public GroupRecycleBinPage ()
        {
            InitializeComponent ();
            // DataTemplate with a factory calls CreateItemCell each time the list creates a cell,
            // so no view instance is shared between rows.
            lstView.ItemTemplate = new DataTemplate(CreateItemCell);
            // The action list gets a template whose items receive this page through parentValues.
            lstViewAction.ItemTemplate = new DataTemplate(() => new ActionItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
        }

        /// <summary>
        /// Selection mode is stopped when Prism destroys the page, so it does not carry over. This
        /// assumes the BindingContext is a GroupRecycleBinPageViewModel.
        /// </summary>
        public void Destroy()
        {
            var bindingContext = BindingContext as ViewModels.GroupRecycleBinPageViewModel;
            bindingContext.CancelSelectionMode();
        }

        private ViewCell CreateItemCell()
        {
            // The page's own resources are checked first, then the application's. The indexer
            // fallback throws KeyNotFoundException if neither dictionary holds "negator".
            var negator = (IValueConverter)(Resources.TryGetValue("negator", out var converter) ? converter : Application.Current.Resources["negator"]);

            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            // The cell's BindingContext is the list item, so the view model's commands are reached
            // through lstView's BindingContext. Path "." passes the item itself as the parameter.
            // These attached properties are the settings for the LongPressedEffect added below: a
            // long press activates selection mode and a normal press selects.
            grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.ActivateSelectionModeCommand", source: lstView));
            grid.SetBinding(LongPressedEffect.NormalPressCommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
            grid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));

            // Column 0 (90) holds the thumbnail and its overlays, and columns 1 and 2 (140 plus
            // the rest) hold the text. The 5-wide column 3 is spanned by the time and message and
            // hosts the path toggle. The fixed columns add up to 235 before the star column takes
            // what is left.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 90 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 140 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 5 });

            // Row heights 8, 28, 24 and 20 pad the top and hold the name, folder path and
            // uploader. The star row takes the size and time, the auto row takes the message, and
            // the last 5 pads the bottom.
            grid.RowDefinitions.Add(new RowDefinition { Height = 8 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 28 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 24 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 5 });

            // A trigger is added for each theme value, and only the one matching the current theme
            // can apply. Values "0" and "1" share a colour and "2" gets a darker one.
            grid.Triggers.Add(CreateSelectionTrigger("0", Color.FromHex("#ccccff")));
            grid.Triggers.Add(CreateSelectionTrigger("1", Color.FromHex("#ccccff")));
            grid.Triggers.Add(CreateSelectionTrigger("2", Color.FromHex("#888822")));
            // Without this effect in Effects, the attached command bindings above would not be
            // read.
            grid.Effects.Add(new LongPressedEffect());

            // Thumbnail
            var cachedImage = new CachedImage
            {
                StyleId = "cachedImage",
                Aspect = Aspect.AspectFill,
                WidthRequest = 65,
                HeightRequest = 65,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 1
            };
            // Rows 1 to 3 give the image 28 + 24 + 20 = 72 units of height, so the 65×65 request
            // fits with room to centre.
            Grid.SetRow(cachedImage, 1);
            Grid.SetRowSpan(cachedImage, 3);
            Grid.SetColumn(cachedImage, 0);
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("Data.ImageSource"));
            cachedImage.Transformations.Add(new CornersTransformation
            {
                CornersTransformType = CornerTransformType.AllRounded,
                BottomLeftCornerSize = 10,
                BottomRightCornerSize = 10,
                TopLeftCornerSize = 10,
                TopRightCornerSize = 10
            });
            // Grid children later in the list draw above earlier ones, so the buttons added after
            // the image can sit on top of it and take taps.
            grid.Children.Add(cachedImage);

            var linkLabel = new Label
            {
                Text = "🔗",
                FontSize = 9,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 4, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(linkLabel, 1);
            Grid.SetColumn(linkLabel, 0);
            var linkTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("Data.IsFile"), Value = "False" };
            linkTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 8, 0, 0) });
            linkLabel.Triggers.Add(linkTrigger);
            grid.Children.Add(linkLabel);

            // Download
            var downloadIcon = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 8,
                BackgroundColor = Color.Black,
                Opacity = 0.4,
                Source = "cp_download_w.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            // The small icon sits at the right edge of the bottom thumbnail row and shows only for
            // downloadable files.
            Grid.SetRow(downloadIcon, 3);
            Grid.SetColumn(downloadIcon, 0);
            downloadIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsDownloadableFile"));
            grid.Children.Add(downloadIcon);

            // This nearly transparent 65×65 button covers the same rows and column as the
            // thumbnail. Because it is added after the image, tapping the thumbnail runs
            // FileDownloadCommand with the item. Opacity 0.08 only tints the image slightly.
            var downloadButton = new Button
            {
                WidthRequest = 65,
                HeightRequest = 65,
                CornerRadius = 5,
                BackgroundColor = Color.Black,
                Opacity = 0.08,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(downloadButton, 1);
            Grid.SetRowSpan(downloadButton, 3);
            Grid.SetColumn(downloadButton, 0);
            // Visibility follows the same flag as the icon, so the tap target and its hint appear
            // together.
            downloadButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsDownloadableFile"));
            downloadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.FileDownloadCommand", source: lstView));
            downloadButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(downloadButton);

            // Note
            var noteIcon = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 8,
                BackgroundColor = Color.Black,
                Opacity = 0.2,
                Source = "cp_edit_w.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetRow(noteIcon, 3);
            Grid.SetColumn(noteIcon, 0);
            // Shown only for notes, in the same spot as the download icon.
            noteIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsNote"));
            grid.Children.Add(noteIcon);

            // This works like the download overlay but runs OpenNoteViewerCommand. If an item were
            // both downloadable and a note, this button, added later, would be on top and get the
            // tap.
            var noteButton = new Button
            {
                WidthRequest = 65,
                HeightRequest = 65,
                CornerRadius = 5,
                BackgroundColor = Color.Black,
                Opacity = 0.08,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(noteButton, 1);
            Grid.SetRowSpan(noteButton, 3);
            Grid.SetColumn(noteButton, 0);
            noteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsNote"));
            noteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenNoteViewerCommand", source: lstView));
            noteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(noteButton);

            // File details
            var fileNameLabel = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Margin = new Thickness(5, 0)
            };
            // File and folder views share rows 1 to 3 of columns 1 and 2. Only the set whose
            // IsFile binding comes out true is visible.
            Grid.SetRow(fileNameLabel, 1);
            Grid.SetColumn(fileNameLabel, 1);
            Grid.SetColumnSpan(fileNameLabel, 2);
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("Data.Name"));
            fileNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            fileNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            grid.Children.Add(fileNameLabel);

            // A horizontal scroll view lets a long folder path be scrolled instead of wrapped or
            // cut off.
            var fileFolderScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(fileFolderScroll, 2);
            Grid.SetRowSpan(fileFolderScroll, 1);
            Grid.SetColumn(fileFolderScroll, 1);
            Grid.SetColumnSpan(fileFolderScroll, 2);
            fileFolderScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            // The file and folder layouts each get their own path label, since one view instance
            // can have only one parent.
            fileFolderScroll.Content = CreateFolderPathLabel();
            grid.Children.Add(fileFolderScroll);

            var fileUploaderLabel = new Label();
            Grid.SetRow(fileUploaderLabel, 3);
            Grid.SetColumn(fileUploaderLabel, 1);
            Grid.SetColumnSpan(fileUploaderLabel, 2);
            // The format adds a prefix to the bound value. For a string value the N specifier has
            // no effect, while a numeric value would get group separators.
            fileUploaderLabel.SetBinding(Label.TextProperty, new Binding("Data.UploadedBy", stringFormat: "👤  {0:N}"));
            fileUploaderLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            fileUploaderLabel.FontSize = 11;
            fileUploaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            grid.Children.Add(fileUploaderLabel);

            // Size sits in row 4 from column 1, and the last message sits below it in row 5.
            var fileSizeLabel = new Label();
            Grid.SetRow(fileSizeLabel, 4);
            Grid.SetColumn(fileSizeLabel, 1);
            Grid.SetColumnSpan(fileSizeLabel, 2);
            fileSizeLabel.SetBinding(Label.TextProperty, new Binding("Data.DisplayFileSize", stringFormat: "💾  {0:N}"));
            fileSizeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            fileSizeLabel.FontSize = 11;
            fileSizeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            grid.Children.Add(fileSizeLabel);

            var fileTimeLabel = new Label();
            Grid.SetRow(fileTimeLabel, 4);
            Grid.SetColumn(fileTimeLabel, 2);
            // Spanning columns 2 and 3 lets the time run into the narrow right padding column.
            Grid.SetColumnSpan(fileTimeLabel, 2);
            fileTimeLabel.SetBinding(Label.TextProperty, new Binding("Data.UploadedTime", stringFormat: "🕒  {0:N}"));
            fileTimeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            fileTimeLabel.FontSize = 11;
            fileTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            grid.Children.Add(fileTimeLabel);

            // Hidden by default. Its trigger below shows it only while Data.Type equals "back",
            // and a DataTrigger undoes its setter as soon as the value stops matching.
            var togglePathButton = new Button
            {
                Text = "⇄",
                WidthRequest = 28,
                HeightRequest = 30,
                CornerRadius = 0,
                Padding = new Thickness(3),
                Margin = new Thickness(0, 0, 2, 5),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false
            };
            Grid.SetRow(togglePathButton, 2);
            Grid.SetColumn(togglePathButton, 3);
            Grid.SetRowSpan(togglePathButton, 2);
            // Sends the item to ToggleFullFolderPathCommand, in the top-right area of rows 2 and
            // 3.
            togglePathButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleFullFolderPathCommand", source: lstView));
            togglePathButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            var backTrigger = new DataTrigger(typeof(Button)) { Binding = new Binding("Data.Type"), Value = "back" };
            backTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            togglePathButton.Triggers.Add(backTrigger);
            grid.Children.Add(togglePathButton);

            var lastMessageLabel = new Label();
            Grid.SetRow(lastMessageLabel, 5);
            Grid.SetColumn(lastMessageLabel, 1);
            // The message spans columns 1 to 3 in the auto-height row, so its height request
            // decides how tall that row is.
            Grid.SetColumnSpan(lastMessageLabel, 3);
            lastMessageLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_2");
            lastMessageLabel.SetBinding(Label.TextProperty, new Binding("Data.LastUserMessage", stringFormat: "💬  {0:N}"));
            lastMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            lastMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile"));
            lastMessageLabel.Margin = new Thickness(5, 0, 0, 0);
            lastMessageLabel.HorizontalTextAlignment = TextAlignment.Start;
            lastMessageLabel.VerticalTextAlignment = TextAlignment.Center;
            lastMessageLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lastMessageLabel.VerticalOptions = LayoutOptions.Start;
            lastMessageLabel.HeightRequest = 20;
            lastMessageLabel.FontSize = 11;
            // Because the string format adds a prefix, an empty message would still show text.
            // This trigger instead makes the background and text transparent and drops the height
            // from 20 to 8, so the auto row shrinks to a small gap. The value 8d is a double
            // because HeightRequest is a double property.
            var emptyMessageTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("Data.LastUserMessage"), Value = "" };
            emptyMessageTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            emptyMessageTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Transparent });
            emptyMessageTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 8d });
            lastMessageLabel.Triggers.Add(emptyMessageTrigger);
            grid.Children.Add(lastMessageLabel);

            // ScaleY 2 draws the bar twice as thick as its measured height.
            var progressBar = new ProgressBar
            {
                Margin = new Thickness(5, 0, 5, 0),
                ProgressColor = Color.Yellow,
                VerticalOptions = LayoutOptions.Center,
                ScaleY = 2
            };
            // By default the bar sits under the thumbnail in row 4, column 0, and shows only while
            // Data.ShowProgressBar is true.
            Grid.SetRow(progressBar, 4);
            Grid.SetColumn(progressBar, 0);
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.ShowProgressBar"));
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Data.Progress"));
            // For uploads the bar moves to row 2 and spans columns 1 to 3, into the area the
            // file's folder path would use. Leaving the "upload" state puts it back in row 4,
            // column 0.
            var uploadTrigger = new DataTrigger(typeof(ProgressBar)) { Binding = new Binding("Data.Type"), Value = "upload" };
            uploadTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 2 });
            uploadTrigger.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 1 });
            uploadTrigger.Setters.Add(new Setter { Property = Grid.ColumnSpanProperty, Value = 3 });
            progressBar.Triggers.Add(uploadTrigger);
            grid.Children.Add(progressBar);

            // Folder details
            var folderNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Margin = new Thickness(5, 0)
            };
            // The folder name takes row 1, the same cell as the file name. The two never show
            // together because this one binds the negated IsFile.
            Grid.SetRow(folderNameLabel, 1);
            Grid.SetRowSpan(folderNameLabel, 1);
            Grid.SetColumn(folderNameLabel, 1);
            Grid.SetColumnSpan(folderNameLabel, 2);
            folderNameLabel.SetBinding(Label.TextProperty, new Binding("Data.Name"));
            folderNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            folderNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile", converter: negator));
            grid.Children.Add(folderNameLabel);

            var folderPathScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The folder path spans rows 2 and 3, taking more height than the file path's single
            // row because a folder shows fewer lines.
            Grid.SetRow(folderPathScroll, 2);
            Grid.SetRowSpan(folderPathScroll, 2);
            Grid.SetColumn(folderPathScroll, 1);
            Grid.SetColumnSpan(folderPathScroll, 2);
            folderPathScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile", converter: negator));
            folderPathScroll.Content = CreateFolderPathLabel();
            grid.Children.Add(folderPathScroll);

            var folderUploaderLabel = new Label { VerticalOptions = LayoutOptions.Center };
            // The uploader spans rows 3 and 4, so the folder layout fills the space that the size
            // and time use for files.
            Grid.SetRow(folderUploaderLabel, 3);
            Grid.SetRowSpan(folderUploaderLabel, 2);
            Grid.SetColumn(folderUploaderLabel, 1);
            Grid.SetColumnSpan(folderUploaderLabel, 2);
            folderUploaderLabel.SetBinding(Label.TextProperty, new Binding("Data.UploadedBy", stringFormat: "👤  {0:N}"));
            folderUploaderLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            folderUploaderLabel.FontSize = 11;
            folderUploaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Data.IsFile", converter: negator));
            grid.Children.Add(folderUploaderLabel);

            // A ContentView wraps the grid, and the tap recognizer runs SelectCommand with the
            // item when the cell is tapped.
            var content = new ContentView { Content = grid };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            content.GestureRecognizers.Add(tap);

            return new ViewCell { View = content };
        }

        /// <summary>
        /// Each call returns a new label, which lets both layouts hold one. The label's own tap
        /// recognizer, bound to SelectCommand through lstView, means tapping inside the path scroll
        /// view also selects the item.
        /// </summary>
        private Label CreateFolderPathLabel()
        {
            var label = new Label { VerticalOptions = LayoutOptions.Center };
            // The folder icon is added by the string format, and for a string path the N specifier
            // leaves the text as it is.
            label.SetBinding(Label.TextProperty, new Binding("Data.FolderPath", stringFormat: "📁  {0:N}"));
            label.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            label.FontSize = 11;
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            label.GestureRecognizers.Add(tap);
            return label;
        }

        /// <summary>
        /// A MultiTrigger applies its setters only while all conditions hold. Here that means the
        /// app theme matches the given value and the item's Selected is true.
        /// </summary>
        private static MultiTrigger CreateSelectionTrigger(string theme, Color color)
        {
            var trigger = new MultiTrigger(typeof(Grid));
            // Path "." binds to the Settings.Theme object itself, and its value is compared with
            // the theme string passed in.
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding(".", source: Settings.Theme), Value = theme });
            // Without an explicit source, this condition reads Selected from the grid's
            // BindingContext, which is the list item.
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "true" });
            trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = color });
            return trigger;
        }
    }
}
