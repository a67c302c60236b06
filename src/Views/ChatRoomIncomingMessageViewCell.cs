#pragma warning disable 1591

using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views {
    public partial class ChatRoomIncomingMessageViewCell : ViewCell {

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            incoming_message = this;

            // Cell resources
            var iconStyle = new Style(typeof(Button));
            iconStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 10 });
            iconStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            iconStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d });
            iconStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 3, 0, 0) });
            var htmlLabelConverter = new ChatPointX.Helpers.HtmlLabelConverter();
            var negator = new ChatPointX.Helpers.NegateBooleanConverter();
            var imageTransformer = new ChatPointX.Helpers.ChatRoomMessageFFImageTransformationConverter();
            var resources = new ResourceDictionary();
            resources.Add("ChatMessageIconStyle", iconStyle);
            resources.Add("HtmlLabelConverter", htmlLabelConverter);
            resources.Add("negator", negator);
            resources.Add("message_image_transformer", imageTransformer);

            var rootLayout = new RelativeLayout {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Resources = resources,
            };

            var rootGrid = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var marginColumn = new ColumnDefinition();
            marginColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("ParentContext.MessageMargin", source: this));
            rootGrid.ColumnDefinitions.Add(marginColumn);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Outer frame, highlighted while searching
            var outerFrame = new Frame {
                BorderColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
            };
            outerFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameIncomingStyle");
            Grid.SetColumn(outerFrame, 0);
            Grid.SetRow(outerFrame, 0);
            var searchingTrigger = new DataTrigger(typeof(Frame)) {
                Binding = new Binding("IsSearchingMessage"),
                Value = "true",
            };
            searchingTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Yellow });
            searchingTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Yellow });
            outerFrame.Triggers.Add(searchingTrigger);

            var messageFrame = new Frame {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                HasShadow = false,
                Margin = new Thickness(3, 3, 3, 3),
            };
            messageFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameIncomingStyle");

            var messageStack = new StackLayout { Orientation = StackOrientation.Vertical };

            // Sender
            var userNameStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            var userNameLabel = new Label {
                Margin = new Thickness(10, 3, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
            };
            userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName", stringFormat: "👤  {0:N}"));
            userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingUsernameStyle");
            userNameStack.Children.Add(userNameLabel);
            messageStack.Children.Add(userNameStack);

            // Quoted reply
            var replyFrame = new Frame {
                Margin = new Thickness(8, 0, 8, 0),
                CornerRadius = 3,
                HasShadow = false,
            };
            replyFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameIncomingReplyStyle");
            replyFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowReplyTo");
            var replyStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var replyTextStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            var replyUserLabel = new Label {
                Margin = new Thickness(10, 5, 10, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
            };
            replyUserLabel.SetBinding(Label.TextProperty, new Binding("ReplyToUserName", stringFormat: "➦ {0}"));
            replyUserLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            replyTextStack.Children.Add(replyUserLabel);
            var replyMessageLabel = new Label {
                Margin = new Thickness(10, 0, 10, 5),
                MaxLines = 5,
                TextColor = Color.FromHex("#338888"),
                FontSize = 12,
            };
            replyMessageLabel.SetBinding(Label.TextProperty, "ReplyToMessage");
            replyMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            replyTextStack.Children.Add(replyMessageLabel);
            replyStack.Children.Add(replyTextStack);
            var scrollToReplyButton = new ImageButton {
                Source = "cp_search_w.png",
                Padding = new Thickness(2),
                WidthRequest = 30,
                BackgroundColor = Color.FromHex("#cccccc"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            scrollToReplyButton.SetBinding(ImageButton.CommandProperty, new Binding("ParentContext.ScrollToReplyMessageCommand", source: this));
            scrollToReplyButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            replyStack.Children.Add(scrollToReplyButton);
            replyFrame.Content = replyStack;
            messageStack.Children.Add(replyFrame);

            var contentStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
            };

            // Image, video and PDF thumbnails
            var imageGrid = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            imageGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowImage");
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(310) });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var imageScroll = new ScrollView();
            Grid.SetRow(imageScroll, 0);
            Grid.SetColumn(imageScroll, 0);
            var pdfScrollTrigger = new DataTrigger(typeof(ScrollView)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
            };
            pdfScrollTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 100d });
            imageScroll.Triggers.Add(pdfScrollTrigger);

            var messageImage = new CachedImage {
                Aspect = Aspect.AspectFill,
                WidthRequest = 300,
                HeightRequest = 225,
                DownsampleToViewSize = true,
                Margin = new Thickness(5, 3, 5, 3),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 2,
            };
            messageImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource", BindingMode.OneTime));
            messageImage.SetBinding(CachedImage.TransformationsProperty, new Binding(".", converter: imageTransformer));
            var pdfImageTrigger = new DataTrigger(typeof(CachedImage)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
            };
            pdfImageTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 450d });
            pdfImageTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(8, 3, 8, 0) });
            messageImage.Triggers.Add(pdfImageTrigger);
            imageScroll.Content = messageImage;
            imageGrid.Children.Add(imageScroll);

            var playVideoButton = new Button {
                ImageSource = "cp_play_w.png",
                CornerRadius = 10,
                Padding = new Thickness(20),
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                Opacity = 0.7,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetColumn(playVideoButton, 0);
            Grid.SetRow(playVideoButton, 0);
            playVideoButton.SetBinding(Button.TextProperty, new Binding("DisplayFileSize", stringFormat: "({0})"));
            playVideoButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            playVideoButton.SetBinding(Button.CommandParameterProperty, ".");
            playVideoButton.SetBinding(VisualElement.IsVisibleProperty, "ShowVideoThumb");
            imageGrid.Children.Add(playVideoButton);

            var imageOverlayButton = new Button {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            imageOverlayButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            imageOverlayButton.SetBinding(Button.CommandParameterProperty, ".");
            var pdfButtonTrigger = new DataTrigger(typeof(Button)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
            };
            pdfButtonTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 100d });
            imageOverlayButton.Triggers.Add(pdfButtonTrigger);
            imageGrid.Children.Add(imageOverlayButton);
            contentStack.Children.Add(imageGrid);

            // File attachment
            var fileFrame = new Frame {
                Margin = new Thickness(8, 0, 8, 0),
                CornerRadius = 5,
                HasShadow = false,
            };
            fileFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameIncomingFileStyle");
            fileFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowFile");
            var fileGrid = new Grid();
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            fileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var fileIcon = new Image {
                Aspect = Aspect.AspectFit,
                Scale = 0.8,
            };
            Grid.SetColumn(fileIcon, 0);
            Grid.SetRow(fileIcon, 0);
            fileIcon.SetBinding(Image.SourceProperty, "IconSource");
            fileGrid.Children.Add(fileIcon);
            var fileNameLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                TextColor = Color.Blue,
            };
            Grid.SetColumn(fileNameLabel, 1);
            Grid.SetRow(fileNameLabel, 0);
            fileNameLabel.SetBinding(Label.TextProperty, "DisplayFileNameSize");
            fileGrid.Children.Add(fileNameLabel);
            var fileButton = new Button { BackgroundColor = Color.Transparent };
            Grid.SetColumn(fileButton, 0);
            Grid.SetRow(fileButton, 0);
            Grid.SetColumnSpan(fileButton, 2);
            fileButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            fileButton.SetBinding(Button.CommandParameterProperty, ".");
            fileGrid.Children.Add(fileButton);
            fileFrame.Content = fileGrid;
            contentStack.Children.Add(fileFrame);

            // Link preview
            var linkGrid = new Grid { BackgroundColor = Color.FromHex("#eeeeff") };
            linkGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowLink");
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            linkGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            linkGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var linkImage = new CachedImage {
                BackgroundColor = Color.FromHex("#cccccc"),
                Aspect = Aspect.AspectFill,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_loading_img.png",
                LoadingPlaceholder = "cp_loading_img.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1,
            };
            Grid.SetRowSpan(linkImage, 2);
            Grid.SetColumn(linkImage, 0);
            linkImage.SetBinding(CachedImage.SourceProperty, "LinkImage");
            var logoTrigger = new DataTrigger(typeof(CachedImage)) {
                Binding = new Binding("LinkImageIsLogo"),
                Value = "True",
            };
            logoTrigger.Setters.Add(new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit });
            linkImage.Triggers.Add(logoTrigger);
            linkGrid.Children.Add(linkImage);
            var linkTitleLabel = new Label {
                Style = (Style)Application.Current.Resources["ChatMessageLabelBasicStyle"],
                Margin = new Thickness(10, 5, 10, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetRow(linkTitleLabel, 0);
            Grid.SetColumn(linkTitleLabel, 1);
            linkTitleLabel.SetBinding(Label.TextProperty, "LinkTitle");
            linkGrid.Children.Add(linkTitleLabel);
            var linkDescLabel = new Label {
                Style = (Style)Application.Current.Resources["ChatMessageLabelBasicStyle"],
                Margin = new Thickness(10, 0, 10, 3),
                TextColor = Color.FromHex("#338888"),
                FontSize = 12,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetRow(linkDescLabel, 1);
            Grid.SetColumn(linkDescLabel, 1);
            linkDescLabel.SetBinding(Label.TextProperty, "LinkDesc");
            linkGrid.Children.Add(linkDescLabel);
            contentStack.Children.Add(linkGrid);

            // Message text, per platform
            var iosMessageStack = new StackLayout();
            var htmlMessageLabel = new Label {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 15,
                Margin = new Thickness(10, 1, 5, 1),
            };
            htmlMessageLabel.SetBinding(Label.FormattedTextProperty, new Binding("DisplayMessage", converter: htmlLabelConverter));
            htmlMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            htmlMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MarkDeleted", converter: negator));
            iosMessageStack.Children.Add(htmlMessageLabel);
            var deletedMessageLabel = new Label {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 1, 5, 1),
                TextColor = Color.FromHex("#bbbbbb"),
                FontSize = 15,
            };
            deletedMessageLabel.SetBinding(Label.TextProperty, "DisplayMessage");
            deletedMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            deletedMessageLabel.SetBinding(VisualElement.IsVisibleProperty, "MarkDeleted");
            iosMessageStack.Children.Add(deletedMessageLabel);

            var androidMessageLabel = new ChatPointX.Helpers.HyperlinkLabel {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 10, 1),
            };
            androidMessageLabel.SetBinding(Label.TextProperty, "DisplayMessage");
            androidMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            var deletedTrigger = new DataTrigger(typeof(ChatPointX.Helpers.HyperlinkLabel)) {
                Binding = new Binding("MarkDeleted"),
                Value = "true",
            };
            deletedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#bbbbbb") });
            androidMessageLabel.Triggers.Add(deletedTrigger);

            var platformMessage = new OnPlatform<View>();
            platformMessage.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosMessageStack });
            platformMessage.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = androidMessageLabel });
            var messageContent = new ContentView { Content = platformMessage };
            contentStack.Children.Add(messageContent);

            // Progress and time
            var progressBar = new ProgressBar {
                ProgressColor = Color.Yellow,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            progressBar.SetBinding(ChatPointX.Helpers.AttachedProperties.AnimatedProgressProperty, "Progress");
            progressBar.SetBinding(VisualElement.IsVisibleProperty, "ShowProgressBar");
            contentStack.Children.Add(progressBar);

            var timeLabel = new Label {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(10, 0, 5, 1),
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 10,
            };
            timeLabel.SetBinding(Label.TextProperty, "DisplayTime");
            timeLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelIncomingStyle");
            contentStack.Children.Add(timeLabel);

            messageStack.Children.Add(contentStack);
            messageFrame.Content = messageStack;
            outerFrame.Content = messageFrame;
            rootGrid.Children.Add(outerFrame);
            rootLayout.Children.Add(rootGrid, (Constraint)null);
            View = rootLayout;
        }
    }
}
