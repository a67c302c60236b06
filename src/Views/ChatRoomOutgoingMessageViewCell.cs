/*
 * Builds an outgoing chat message cell in code, showing sections by message flags.
 */
using System;
using System.Collections.Generic;
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views {
    public partial class ChatRoomOutgoingMessageViewCell : ViewCell {

        /// <summary>
        /// Commands and margin bind through ParentContext on the cell; other bindings use the
        /// message item.
        /// </summary>
        private void InitializeComponent() {
            var htmlLabelConverter = new HtmlLabelConverter();
            var negator = new NegateBooleanConverter();
            var messageImageTransformer = new ChatRoomMessageFFImageTransformationConverter();
            var resources = new ResourceDictionary();
            resources.Add("HtmlLabelConverter", htmlLabelConverter);
            resources.Add("negator", negator);
            resources.Add("message_image_transformer", messageImageTransformer);

            if (StyleId == null) {
                StyleId = "outgoing_message";
            }
            outgoing_message = this;

            var rootLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Resources = resources
            };

            var parentGrid = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var marginColumn = new ColumnDefinition();
            marginColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("ParentContext.MessageMargin", source: this));
            parentGrid.ColumnDefinitions.Add(marginColumn);
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Outer bubble, highlighted while the message matches a search
            var outerFrame = new Frame {
                BorderColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(outerFrame, 1);
            outerFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameOutgoingStyle");
            outerFrame.Triggers.Add(new DataTrigger(typeof(Frame)) {
                Binding = new Binding("IsSearchingMessage"),
                Value = "true",
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Yellow },
                    new Setter { Property = Frame.BorderColorProperty, Value = Color.Yellow }
                }
            });

            var innerFrame = new Frame {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                HasShadow = false,
                Margin = new Thickness(3, 3, 3, 3)
            };
            innerFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameOutgoingStyle");

            var bubbleLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            bubbleLayout.Children.Add(new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            // Quoted reply
            var replyFrame = new Frame {
                Margin = new Thickness(8, 0, 8, 0),
                CornerRadius = 3f,
                HasShadow = false
            };
            replyFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameOutgoingReplyStyle");
            replyFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReplyTo"));

            var replyLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var replyTextLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var replyUserLabel = new Label {
                Margin = new Thickness(10, 5, 10, 0),
                TextColor = Color.FromHex("#336666"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            replyUserLabel.SetBinding(Label.TextProperty, new Binding("ReplyToUserName", stringFormat: "➦ {0}"));
            replyUserLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            replyTextLayout.Children.Add(replyUserLabel);

            var replyMessageLabel = new Label {
                Margin = new Thickness(10, 0, 10, 5),
                MaxLines = 5,
                TextColor = Color.FromHex("#338888"),
                FontSize = 12
            };
            replyMessageLabel.SetBinding(Label.TextProperty, new Binding("ReplyToMessage"));
            replyMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            replyTextLayout.Children.Add(replyMessageLabel);
            replyLayout.Children.Add(replyTextLayout);

            var scrollToReplyButton = new ImageButton {
                Source = ImageSource.FromFile("cp_search_w.png"),
                Padding = new Thickness(2),
                WidthRequest = 30,
                BackgroundColor = Color.FromHex("#cccccc"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            scrollToReplyButton.SetBinding(ImageButton.CommandProperty, new Binding("ParentContext.ScrollToReplyMessageCommand", source: this));
            scrollToReplyButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            replyLayout.Children.Add(scrollToReplyButton);
            replyFrame.Content = replyLayout;
            bubbleLayout.Children.Add(replyFrame);

            var contentLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            // Image, video and PDF previews
            var imageGrid = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            imageGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowImage"));
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(310) });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var imageScrollView = new ScrollView { HorizontalOptions = LayoutOptions.EndAndExpand };
            Grid.SetRow(imageScrollView, 0);
            Grid.SetColumn(imageScrollView, 0);
            imageScrollView.Triggers.Add(new DataTrigger(typeof(ScrollView)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 100.0 }
                }
            });

            var messageImage = new CachedImage {
                Aspect = Aspect.AspectFill,
                WidthRequest = 300,
                HeightRequest = 225,
                DownsampleToViewSize = true,
                Margin = new Thickness(5, 3, 5, 3),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                CacheDuration = TimeSpan.FromDays(3),
                RetryCount = 2
            };
            messageImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageSource", BindingMode.OneTime));
            messageImage.SetBinding(CachedImage.TransformationsProperty, new Binding(".", converter: messageImageTransformer));
            messageImage.Triggers.Add(new DataTrigger(typeof(CachedImage)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 450.0 },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(8, 3, 8, 0) }
                }
            });
            imageScrollView.Content = messageImage;
            imageGrid.Children.Add(imageScrollView);

            var playVideoButton = new Button {
                ImageSource = "cp_play_w.png",
                CornerRadius = 10,
                Padding = new Thickness(20),
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                Opacity = 0.7,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(playVideoButton, 0);
            Grid.SetRow(playVideoButton, 0);
            playVideoButton.SetBinding(Button.TextProperty, new Binding("DisplayFileSize", stringFormat: "({0})"));
            playVideoButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            playVideoButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            playVideoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowVideoThumb"));
            imageGrid.Children.Add(playVideoButton);

            var openImageButton = new Button {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(openImageButton, 0);
            Grid.SetRow(openImageButton, 0);
            openImageButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            openImageButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            openImageButton.Triggers.Add(new DataTrigger(typeof(Button)) {
                Binding = new Binding("ShowPdfThumb"),
                Value = "true",
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 100.0 }
                }
            });
            imageGrid.Children.Add(openImageButton);
            contentLayout.Children.Add(imageGrid);

            // File attachment
            var fileFrame = new Frame {
                Margin = new Thickness(8, 0, 8, 0),
                CornerRadius = 3f,
                HasShadow = false
            };
            fileFrame.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageFrameOutgoingFileStyle");
            fileFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFile"));

            var fileGrid = new Grid();
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var fileIcon = new Image { Scale = 0.8 };
            Grid.SetColumn(fileIcon, 0);
            Grid.SetRow(fileIcon, 0);
            fileIcon.SetBinding(Image.SourceProperty, new Binding("IconSource"));
            fileGrid.Children.Add(fileIcon);

            var fileNameLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                TextColor = Color.Blue
            };
            Grid.SetColumn(fileNameLabel, 1);
            Grid.SetRow(fileNameLabel, 0);
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("DisplayFileNameSize"));
            fileGrid.Children.Add(fileNameLabel);

            var downloadFileButton = new Button { BackgroundColor = Color.Transparent };
            Grid.SetColumn(downloadFileButton, 0);
            Grid.SetRow(downloadFileButton, 0);
            Grid.SetColumnSpan(downloadFileButton, 2);
            downloadFileButton.SetBinding(Button.CommandProperty, new Binding("ParentContext.DownloadMessageFileCommand", source: this));
            downloadFileButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            fileGrid.Children.Add(downloadFileButton);
            fileFrame.Content = fileGrid;
            contentLayout.Children.Add(fileFrame);

            // Link preview
            var basicLabelStyle = (Style)Application.Current.Resources["ChatMessageLabelBasicStyle"];
            var linkGrid = new Grid { BackgroundColor = Color.FromHex("#eeeeff") };
            linkGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLink"));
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
                ErrorPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                LoadingPlaceholder = ImageSource.FromFile("cp_loading_img.png"),
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            Grid.SetRowSpan(linkImage, 2);
            Grid.SetColumn(linkImage, 0);
            linkImage.SetBinding(CachedImage.SourceProperty, new Binding("LinkImage"));
            linkImage.Triggers.Add(new DataTrigger(typeof(CachedImage)) {
                Binding = new Binding("LinkImageIsLogo"),
                Value = "True",
                Setters = {
                    new Setter { Property = CachedImage.AspectProperty, Value = Aspect.AspectFit }
                }
            });
            linkGrid.Children.Add(linkImage);

            var linkTitleLabel = new Label();
            Grid.SetRow(linkTitleLabel, 0);
            Grid.SetColumn(linkTitleLabel, 1);
            linkTitleLabel.SetBinding(Label.TextProperty, new Binding("LinkTitle"));
            linkTitleLabel.Style = basicLabelStyle;
            linkTitleLabel.Margin = new Thickness(10, 5, 10, 0);
            linkTitleLabel.TextColor = Color.FromHex("#336666");
            linkTitleLabel.FontSize = 12;
            linkTitleLabel.FontAttributes = FontAttributes.Bold;
            linkTitleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            linkGrid.Children.Add(linkTitleLabel);

            var linkDescLabel = new Label();
            Grid.SetRow(linkDescLabel, 1);
            Grid.SetColumn(linkDescLabel, 1);
            linkDescLabel.SetBinding(Label.TextProperty, new Binding("LinkDesc"));
            linkDescLabel.Style = basicLabelStyle;
            linkDescLabel.Margin = new Thickness(10, 0, 10, 3);
            linkDescLabel.TextColor = Color.FromHex("#338888");
            linkDescLabel.FontSize = 12;
            linkDescLabel.MaxLines = 2;
            linkDescLabel.LineBreakMode = LineBreakMode.WordWrap;
            linkDescLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            linkGrid.Children.Add(linkDescLabel);
            contentLayout.Children.Add(linkGrid);

            // Message text, per platform
            var iosMessageLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var iosMessageLabel = new Label();
            iosMessageLabel.SetBinding(Label.FormattedTextProperty, new Binding("DisplayMessage", converter: htmlLabelConverter));
            iosMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            iosMessageLabel.FontSize = 15;
            iosMessageLabel.Margin = new Thickness(10, 1, 5, 1);
            iosMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MarkDeleted", converter: negator));
            iosMessageLayout.Children.Add(iosMessageLabel);

            var iosDeletedLabel = new Label();
            iosDeletedLabel.SetBinding(Label.TextProperty, new Binding("DisplayMessage"));
            iosDeletedLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            iosDeletedLabel.Margin = new Thickness(10, 1, 5, 1);
            iosDeletedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MarkDeleted"));
            iosDeletedLabel.TextColor = Color.FromHex("#bbbbbb");
            iosDeletedLabel.FontSize = 15;
            iosMessageLayout.Children.Add(iosDeletedLabel);

            var androidMessageLabel = new HyperlinkLabel();
            androidMessageLabel.SetBinding(Label.TextProperty, new Binding("DisplayMessage"));
            androidMessageLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            androidMessageLabel.HorizontalOptions = LayoutOptions.Start;
            androidMessageLabel.Margin = new Thickness(10, 5, 10, 1);
            androidMessageLabel.Triggers.Add(new DataTrigger(typeof(HyperlinkLabel)) {
                Binding = new Binding("MarkDeleted"),
                Value = "true",
                Setters = {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#bbbbbb") }
                }
            });

            var platformMessage = new OnPlatform<View>();
            platformMessage.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosMessageLayout });
            platformMessage.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = androidMessageLabel });
            var messageContent = new ContentView { Content = platformMessage };
            contentLayout.Children.Add(messageContent);

            // Upload progress
            var progressBar = new ProgressBar {
                ProgressColor = Color.Yellow,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            progressBar.SetBinding(AttachedProperties.AnimatedProgressProperty, new Binding("Progress"));
            progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowProgressBar"));
            contentLayout.Children.Add(progressBar);

            // Send time
            var timeLabel = new Label();
            timeLabel.SetBinding(Label.TextProperty, new Binding("DisplayTime"));
            timeLabel.SetDynamicResource(VisualElement.StyleProperty, "ChatMessageLabelOutgoingStyle");
            timeLabel.HorizontalOptions = LayoutOptions.End;
            timeLabel.Margin = new Thickness(10, 0, 5, 1);
            timeLabel.VerticalOptions = LayoutOptions.Start;
            timeLabel.HorizontalTextAlignment = TextAlignment.End;
            timeLabel.FontSize = 10;
            contentLayout.Children.Add(timeLabel);

            bubbleLayout.Children.Add(contentLayout);
            innerFrame.Content = bubbleLayout;
            outerFrame.Content = innerFrame;
            parentGrid.Children.Add(outerFrame);
            rootLayout.Children.Add(parentGrid);
            View = rootLayout;
        }
    }
}
