/*
 * Builds the registration page's view tree in code and binds it to view model properties; the
 * form, not-allowed and success panels share grid row 1, and IsRegistrationAllowed and
 * IsRegistered decide which one shows, with a passcode overlay spanning rows 0 and 1.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

using Specifics = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Windows = Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using ChatPointX;
using ChatPointX.Models;
using ChatPointX.Helpers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class PublicUserRegistrationPage : global::Xamarin.Forms.ContentPage, IDestructible
    {
        /// <summary>
        /// Renders Description as HTML when IsDescriptionHTML is true; otherwise the negated
        /// binding shows the plain label instead.
        /// </summary>
        private global::Xamarin.Forms.WebView webView;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            var negator = new NegateBooleanConverter();
            Resources = new ResourceDictionary();
            Resources.Add("negator", negator);

            BackgroundColor = Color.FromHex("#CCCCCC");
            SetBinding(Page.TitleProperty, new Binding("Title"));

            // Title bar
            var titleImage = new Image
            {
                Source = "cp_home_w.png",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                Margin = new Thickness(1)
            };
            titleView.Children.Add(titleImage);
            titleView.Children.Add(titleLabel);
            NavigationPage.SetTitleView(this, titleView);

            var mainGrid = new Grid();
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Footer
            var footer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(footer, 3);
            var logoFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            logoFrame.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            var logoButton = new Button
            {
                ImageSource = "cp_chatpoint.png",
                HorizontalOptions = LayoutOptions.Center
            };
            logoButton.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            logoButton.BackgroundColor = Color.Transparent;
            logoFrame.Children.Add(logoButton);
            footer.Children.Add(logoFrame);
            var copyrightLabel = new Label
            {
                Text = "© ChatPoint - All Rights Reserved",
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 12
            };
            copyrightLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
            copyrightLabel.TextColor = Color.Black;
            footer.Children.Add(copyrightLabel);
            mainGrid.Children.Add(footer);

            // Description
            var descriptionGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 2,
                Margin = new Thickness(15, 15, 15, 5),
                VerticalOptions = LayoutOptions.Start
            };
            descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var descriptionStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(descriptionStack, 0);
            webView = new WebView
            {
                StyleId = "webView",
                BackgroundColor = Color.Transparent,
                HeightRequest = 250,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            webView.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            webView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDescriptionHTML"));
            var htmlSource = new HtmlWebViewSource();
            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Description"));
            webView.Source = htmlSource;
            descriptionStack.Children.Add(webView);
            var descriptionScroll = new ScrollView
            {
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            descriptionScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDescriptionHTML", converter: negator));
            var descriptionLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionScroll.Content = descriptionLabel;
            descriptionStack.Children.Add(descriptionScroll);
            descriptionGrid.Children.Add(descriptionStack);
            mainGrid.Children.Add(descriptionGrid);

            // Registration form
            var registrationGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 2,
                Margin = new Thickness(15, 5, 15, 5),
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            Grid.SetRow(registrationGrid, 1);
            registrationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            registrationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var registrationTrigger = new MultiTrigger(typeof(Grid));
            registrationTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsRegistrationAllowed"), Value = "true" });
            registrationTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsRegistered"), Value = "false" });
            registrationTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            registrationGrid.Triggers.Add(registrationTrigger);

            var nameStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(nameStack, 0);
            var nameLabel = new Label
            {
                Text = Translate("PublicUserRegistration_EnterName"),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 17
            };
            Grid.SetColumn(nameLabel, 1);
            Grid.SetRow(nameLabel, 0);
            nameStack.Children.Add(nameLabel);
            var nameEntry = new Entry
            {
                Placeholder = Translate("UserName")
            };
            nameEntry.SetBinding(Entry.TextProperty, new Binding("UserName"));
            nameEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            nameEntry.Keyboard = Keyboard.Plain;
            nameEntry.TabIndex = 1;
            nameStack.Children.Add(nameEntry);
            registrationGrid.Children.Add(nameStack);

            var emailStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(emailStack, 2);
            var emailLabel = new Label
            {
                Text = Translate("PublicUserRegistration_EnterEmail"),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 17
            };
            Grid.SetColumn(emailLabel, 1);
            Grid.SetRow(emailLabel, 0);
            emailStack.Children.Add(emailLabel);
            var emailEntry = new Entry
            {
                Placeholder = Translate("EmailAddress")
            };
            emailEntry.SetBinding(Entry.TextProperty, new Binding("Email"));
            emailEntry.SetDynamicResource(VisualElement.StyleProperty, "EntryStyle");
            emailEntry.Keyboard = Keyboard.Email;
            emailEntry.TabIndex = 3;
            emailStack.Children.Add(emailEntry);
            registrationGrid.Children.Add(emailStack);

            var registerButton = new Button
            {
                BackgroundColor = Color.FromHex("#BBFF00"),
                Text = Translate("Register"),
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16
            };
            Grid.SetColumn(registerButton, 0);
            Grid.SetRow(registerButton, 4);
            registerButton.SetBinding(Button.CommandProperty, new Binding("OnRegisterCommand"));
            var loadingTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsLoading"),
                Value = "True"
            };
            loadingTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
            registerButton.Triggers.Add(loadingTrigger);
            registrationGrid.Children.Add(registerButton);

            var cancelButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = Translate("Cancel"),
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16
            };
            Grid.SetColumn(cancelButton, 0);
            Grid.SetRow(cancelButton, 6);
            cancelButton.SetBinding(Button.CommandProperty, new Binding("OnCancelCommand"));
            registrationGrid.Children.Add(cancelButton);

            var registerIndicator = new ActivityIndicator
            {
                Color = Color.Blue,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(registerIndicator, 0);
            Grid.SetRow(registerIndicator, 4);
            registerIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            registerIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            registrationGrid.Children.Add(registerIndicator);
            mainGrid.Children.Add(registrationGrid);

            // Registration not allowed
            var notAllowedGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 2,
                Margin = new Thickness(15, 5, 15, 5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(notAllowedGrid, 1);
            notAllowedGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRegistrationAllowed", converter: negator));
            var statusLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusLabel, 0);
            Grid.SetRow(statusLabel, 0);
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            notAllowedGrid.Children.Add(statusLabel);
            var notAllowedCancelButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = Translate("Cancel"),
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16
            };
            Grid.SetColumn(notAllowedCancelButton, 0);
            Grid.SetRow(notAllowedCancelButton, 1);
            notAllowedCancelButton.SetBinding(Button.CommandProperty, new Binding("OnCancelCommand"));
            notAllowedGrid.Children.Add(notAllowedCancelButton);
            mainGrid.Children.Add(notAllowedGrid);

            // Registration done
            var successGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 2,
                Margin = new Thickness(15, 5, 15, 5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(successGrid, 1);
            successGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRegistered"));
            var successLabel = new Label
            {
                Text = Translate("PublicUserRegistration_Success"),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(successLabel, 0);
            Grid.SetRow(successLabel, 0);
            successGrid.Children.Add(successLabel);
            var chatNowButton = new Button
            {
                Text = Translate("QuickChatNow"),
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 40),
                ImageSource = "cp_message.png",
                CornerRadius = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#AABBCC"),
                TextColor = Color.FromHex("#0044FF"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HeightRequest = 70
            };
            Grid.SetColumn(chatNowButton, 0);
            Grid.SetRow(chatNowButton, 1);
            chatNowButton.SetBinding(Button.CommandProperty, new Binding("OnLoginCommand"));
            successGrid.Children.Add(chatNowButton);
            mainGrid.Children.Add(successGrid);

            // Passcode overlay
            var passCodeOverlay = new ContentView
            {
                BackgroundColor = Color.FromRgba(0.8, 0.8, 0.8, 0.8),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(passCodeOverlay, 2);
            passCodeOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPassCodeInputVisible"));
            AbsoluteLayout.SetLayoutBounds(passCodeOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(passCodeOverlay, AbsoluteLayoutFlags.All);
            var passCodeHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 100, 0, 0)
            };
            var passCodeFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#555555"),
                BorderColor = Color.FromHex("#555555"),
                CornerRadius = 8f,
                Padding = new Thickness(5)
            };
            var passCodeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 250,
                BackgroundColor = Color.Transparent
            };
            var passCodeTitle = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFFFF"),
                Text = Translate("EnterPasscode"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5)
            };
            passCodeStack.Children.Add(passCodeTitle);
            var passCodeInputStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#777777")
            };
            var passCodePrompt = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFFFFF"),
                Text = Translate("PublicUserRegistration_EnterPasscode"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                Margin = new Thickness(5)
            };
            passCodeInputStack.Children.Add(passCodePrompt);
            var passCodeEntry = new Entry
            {
                BackgroundColor = Color.FromHex("#DDDDDD"),
                TextColor = Color.FromHex("#000000"),
                Placeholder = Translate("Passcode"),
                PlaceholderColor = Color.FromHex("#888888"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                Keyboard = Keyboard.Numeric
            };
            passCodeEntry.SetBinding(Entry.TextProperty, new Binding("PassCode"));
            passCodeInputStack.Children.Add(passCodeEntry);
            passCodeStack.Children.Add(passCodeInputStack);
            var passCodeButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            passCodeButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: negator));
            var okButton = new Button
            {
                Text = Translate("OK"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            okButton.SetBinding(Button.CommandProperty, new Binding("OnAuthenticateCommand"));
            passCodeButtons.Children.Add(okButton);
            var passCodeCancelButton = new Button
            {
                Text = Translate("Cancel"),
                WidthRequest = 100,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#AAFFCC"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            passCodeCancelButton.SetBinding(Button.CommandProperty, new Binding("OnCancelRegistrationCommand"));
            passCodeButtons.Children.Add(passCodeCancelButton);
            passCodeStack.Children.Add(passCodeButtons);
            var passCodeIndicator = new ActivityIndicator
            {
                Color = Color.Yellow,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            passCodeIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            passCodeIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            passCodeStack.Children.Add(passCodeIndicator);
            passCodeFrame.Content = passCodeStack;
            passCodeHolder.Children.Add(passCodeFrame);
            passCodeOverlay.Content = passCodeHolder;
            mainGrid.Children.Add(passCodeOverlay);

            Content = mainGrid;
        }

        private static string Translate(string key)
        {
            // Resolves the key through TranslateExtension, passing a null service provider.
            return (string)((global::Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
