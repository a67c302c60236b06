/*
 * Builds, in code, the row template for a list of outgoing chat messages on a page that Prism can
 * tear down. The constructor hands CreateMessageCell to the list as a DataTemplate factory, so
 * every row gets its own view tree. That tree's bindings read properties of the row's item, while
 * the select and remove commands are read from the list's own BindingContext and receive the row
 * item as their parameter. Each card stacks a reply preview, an upload or voice panel, a link
 * preview and the message text, and data triggers hide sections based on the item's values.
 * FindResource supplies shared styles and a converter, searching page resources before application
 * resources.
 */
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class ChatRoomProOutgoingMessageList : ContentPage, IDestructible
    {
        public ChatRoomProOutgoingMessageList()
        {
            // This runs before the template is assigned because lstView is set by
            // InitializeComponent from the XAML.
            InitializeComponent();
            // Passing the method itself, not a built cell, makes the list call CreateMessageCell
            // for each cell it needs, so no view or binding object is shared between rows.
            lstView.ItemTemplate = new DataTemplate(CreateMessageCell);
        }

        /// <summary>
        /// Prism calls this when the page is destroyed. Clearing BindingContext first leaves the
        /// command bindings that go through lstView's BindingContext with nothing to resolve before
        /// the list reference is dropped.
        /// </summary>
        public void Destroy()
        {
            BindingContext = null;
            lstView = null;
            InitializeComponent();
        }

        /// <summary>
        /// Looks the key up in the page dictionary first, then in the application dictionary, so a
        /// page-level entry shadows an app-wide one with the same key. It returns null when neither
        /// has the key; callers cast the result directly, and casting null gives no style or no
        /// converter rather than an exception.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The null-conditional covers the case where Application.Current is not set.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// The list calls this once per cell it builds, so every resource lookup and object
        /// creation below is repeated for each row.
        /// </summary>
        private ViewCell CreateMessageCell()
        {
            var cell = new ViewCell();
            var container = new ContentView();

            var tapGesture = new TapGestureRecognizer();
            // The source is lstView rather than the row, so the path reaches SelectCommand through
            // the list's BindingContext. The "." parameter binding passes the row item itself, so
            // tapping the third message invokes SelectCommand with that message object.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            container.GestureRecognizers.Add(tapGesture);

            // The outer card has a fixed 30-unit header row above a star row for the body, and its
            // 10-unit bottom margin separates consecutive cards.
            var cardGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#AAAAAA"),
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 10),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Title bar
            var headerBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#777777")
            };
            // Column and row 0 are the Grid defaults; they are set here explicitly.
            Grid.SetColumn(headerBar, 0);
            Grid.SetRow(headerBar, 0);

            var titleLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            headerBar.Children.Add(titleLabel);

            var removeButton = new Button
            {
                Text = "X",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(2),
                WidthRequest = 35,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // This uses the same lstView routing as the tap gesture, here to RemoveCommand, with
            // the row item as the parameter.
            removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoveCommand", source: lstView));
            removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            headerBar.Children.Add(removeButton);

            cardGrid.Children.Add(headerBar);

            // Message body
            var messageGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#DDDDCC"),
                Padding = new Thickness(5),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // The body fills the card's star row. Its four Auto rows hold, in order, the reply
            // preview (0), the upload panel (1), the link preview (2) and the message text (3),
            // and each row is sized to its content.
            Grid.SetRow(messageGrid, 1);
            // The long-press effect's normal press is also bound to SelectCommand with the row
            // item, matching the container's tap gesture.
            messageGrid.SetBinding(LongPressedEffect.NormalPressCommandProperty, new Binding("BindingContext.SelectCommand", source: lstView));
            messageGrid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
            // The press highlight colour is yellow on iOS and default(Color) on every other
            // platform.
            messageGrid.SetValue(TouchEffect.ColorProperty, Device.RuntimePlatform == Device.iOS ? Color.Yellow : default(Color));
            messageGrid.Effects.Add(new LongPressedEffect());

            // Reply preview
            var replyPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(8, 2, 8, 0),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Spacing = 2
            };
            Grid.SetColumn(replyPanel, 0);
            Grid.SetRow(replyPanel, 0);
            Grid.SetColumnSpan(replyPanel, 1);
            // RoundCornersEffect rounds the panel with a radius of 3; panels 1 and 2 below do the
            // same.
            replyPanel.SetValue(RoundCornersEffect.CornerRadiusProperty, 3);
            // This hides the whole reply preview when OutgoingReplyToID compares equal to "0"; any
            // other value leaves it visible.
            replyPanel.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("OutgoingReplyToID"),
                Value = "0",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            var replyTextPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var replyUserLabel = new Label
            {
                Style = (Style)FindResource("ChatMessageLabelBasicStyle"),
                Margin = new Thickness(10, 3, 10, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            // The string format prefixes the name with an arrow, so "user1" is shown as "➦ user1".
            replyUserLabel.SetBinding(Label.TextProperty, new Binding("OutgoingReplyToUserName", stringFormat: "➦ {0}"));
            replyTextPanel.Children.Add(replyUserLabel);

            // MaxLines 2 with WordWrap caps the quoted message at two wrapped lines.
            var replyMessageLabel = new Label
            {
                Style = (Style)FindResource("ChatMessageLabelBasicStyle"),
                Margin = new Thickness(10, 0, 10, 3),
                TextColor = Color.FromHex("#338888"),
                FontSize = 12,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            replyMessageLabel.SetBinding(Label.TextProperty, new Binding("OutgoingReplyToMessage"));
            replyTextPanel.Children.Add(replyMessageLabel);

            replyPanel.Children.Add(replyTextPanel);

            // DownsampleToViewSize decodes the thumbnail near the 60×40 request rather than at
            // full size. The image is cached for 30 days and retried twice before the error
            // placeholder appears.
            var replyImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 60,
                HeightRequest = 40,
                Opacity = 0.8,
                DownsampleToViewSize = true,
                Margin = new Thickness(3, 3, 3, 3),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 2
            };
            replyImage.SetBinding(CachedImage.SourceProperty, new Binding("OutgoingReplyToImageSource"));
            // Visibility follows the item's own flag, not whether a source is bound.
            replyImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("OutgoingReplyToShowImageSource"));
            // For logos, AspectFill, which crops to fill 60×40, switches to AspectFit, which shows
            // the whole image; the setter is reverted when the flag changes.
            replyImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("OutgoingReplyToLinkImageIsLogo"),
                Value = "True",
                Setters = { new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit } }
            });
            replyPanel.Children.Add(replyImage);

            var replyIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 35,
                Opacity = 0.8
            };
            replyIcon.SetBinding(Image.SourceProperty, new Binding("OutgoingReplyToIconSource"));
            // The icon's visibility is driven by its own flag, separately from the image above, so
            // either, both or neither can appear.
            replyIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("OutgoingReplyToShowIconSource"));
            replyPanel.Children.Add(replyIcon);

            messageGrid.Children.Add(replyPanel);

            // Uploaded file / voice clip
            var uploadPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.FromHex("#CCFF99")
            };
            Grid.SetRow(uploadPanel, 1);
            Grid.SetColumn(uploadPanel, 0);
            Grid.SetColumnSpan(uploadPanel, 1);
            uploadPanel.SetValue(RoundCornersEffect.CornerRadiusProperty, 3);
            // This hides the upload panel when OutgoingUploadFileName equals the empty string.
            uploadPanel.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("OutgoingUploadFileName"),
                Value = "",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            var filePanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // The file row binds ShowPlaybackAudio through the converter stored under "negator",
            // while audioPanel below binds the same flag directly. If that key is found nowhere,
            // the binding runs without a converter.
            filePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPlaybackAudio", converter: (IValueConverter)FindResource("negator")));

            // CacheType.None makes the picked-file preview skip FFImageLoading's caches, so it is
            // loaded again each time it is bound.
            var fileImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 40,
                HeightRequest = 40,
                DownsampleToViewSize = true,
                Margin = new Thickness(5, 3, 3, 3),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheType = CacheType.None
            };
            fileImage.SetBinding(CachedImage.SourceProperty, new Binding("PickedFileImageSource"));
            // When IsImageFilePicked matches "false", the preview fits rather than crops and is
            // drawn at 80% scale. Both setters revert when the value changes.
            fileImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsImageFilePicked"),
                Value = "false",
                Setters =
                {
                    new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = VisualElement.ScaleProperty, Value = 0.8 }
                }
            });
            filePanel.Children.Add(fileImage);

            var fileNameLabel = new Label
            {
                Margin = new Thickness(3, 5, 0, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("OutgoingUploadFileName", stringFormat: "⬆\uFE0F {0}"));
            filePanel.Children.Add(fileNameLabel);

            uploadPanel.Children.Add(filePanel);

            var audioPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            audioPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowPlaybackAudio"));

            // No command is bound to this button here; it starts with the play image.
            var playButton = new ImageButton
            {
                Source = "cp_play_button.png",
                WidthRequest = 40,
                HeightRequest = 40,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            // While IsVoicePlaying matches "true", the trigger swaps in the stop image. When the
            // value changes, the setter is undone and the play image returns.
            playButton.Triggers.Add(new DataTrigger(typeof(ImageButton))
            {
                Binding = new Binding("IsVoicePlaying"),
                Value = "true",
                Setters = { new Setter { Property = ImageButton.SourceProperty, Value = ImageSource.FromFile("cp_stop_button.png") } }
            });
            audioPanel.Children.Add(playButton);

            var audioFileNameLabel = new Label
            {
                Margin = new Thickness(3, 5, 0, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // This uses the same format as the file row, so the name looks the same in both modes.
            audioFileNameLabel.SetBinding(Label.TextProperty, new Binding("OutgoingUploadFileName", stringFormat: "⬆\uFE0F {0}"));
            audioPanel.Children.Add(audioFileNameLabel);

            uploadPanel.Children.Add(audioPanel);

            messageGrid.Children.Add(uploadPanel);

            // Link preview
            var linkGrid = new Grid
            {
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.FromHex("#EEEEFF"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 70 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(linkGrid, 0);
            // The link preview sits in body row 2. Inside it, a 70-unit image column sits beside a
            // star column for text, over two Auto rows.
            Grid.SetRow(linkGrid, 2);
            Grid.SetColumnSpan(linkGrid, 1);
            linkGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 3);
            // The whole preview is hidden when OutGoingLinkTitle equals the empty string, whatever
            // the image or description hold.
            linkGrid.Triggers.Add(new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("OutGoingLinkTitle"),
                Value = "",
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });

            // The link image is cached for 7 days and retried once, compared with 30 days and two
            // retries for the reply thumbnail.
            var linkImage = new CachedImage
            {
                BackgroundColor = Color.FromHex("#CCCCCC"),
                Aspect = Aspect.AspectFill,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            // Spanning both rows lets the 60×60 image sit beside the title and the description
            // together.
            Grid.SetRowSpan(linkImage, 2);
            Grid.SetColumn(linkImage, 0);
            linkImage.SetBinding(CachedImage.SourceProperty, new Binding("OutGoingLinkImage"));
            // This uses the same logo rule as the reply thumbnail: AspectFit instead of cropping
            // when the flag matches "True".
            linkImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("OutGoingLinkImageIsLogo"),
                Value = "True",
                Setters = { new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit } }
            });
            linkGrid.Children.Add(linkImage);

            var linkTitleLabel = new Label
            {
                Style = (Style)FindResource("ChatMessageLabelBasicStyle"),
                Margin = new Thickness(10, 3, 10, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(linkTitleLabel, 0);
            Grid.SetColumn(linkTitleLabel, 1);
            linkTitleLabel.SetBinding(Label.TextProperty, new Binding("OutGoingLinkTitle"));
            linkGrid.Children.Add(linkTitleLabel);

            var linkDescLabel = new Label
            {
                Style = (Style)FindResource("ChatMessageLabelBasicStyle"),
                Margin = new Thickness(10, 0, 10, 3),
                TextColor = Color.FromHex("#338888"),
                FontSize = 12,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(linkDescLabel, 1);
            Grid.SetColumn(linkDescLabel, 1);
            linkDescLabel.SetBinding(Label.TextProperty, new Binding("OutGoingLinkDesc"));
            linkGrid.Children.Add(linkDescLabel);

            messageGrid.Children.Add(linkGrid);

            // Message text
            var outgoingTextLabel = new Label
            {
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                TextColor = Color.FromHex("#222222"),
                FontSize = 14
            };
            // The message text takes the last Auto row, below any visible preview panels.
            Grid.SetRow(outgoingTextLabel, 3);
            Grid.SetColumn(outgoingTextLabel, 0);
            outgoingTextLabel.SetBinding(Label.TextProperty, new Binding("OutGoingText"));
            messageGrid.Children.Add(outgoingTextLabel);

            cardGrid.Children.Add(messageGrid);

            // The ContentView wraps the card so the tap gesture added to it covers the whole cell
            // area.
            container.Content = cardGrid;
            cell.View = container;
            return cell;
        }
    }
}
