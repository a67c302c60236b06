/*
 * Builds the add-contact page in code: an ID entry with search, result panels bound to the
 * auto-wired view model, and a QR scanner overlay.
 */
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class AddContactPage : ContentPage, IDestructible
    {
        /// <summary>
        /// The QR overlay is added last and spans all six rows and both columns, so when visible it
        /// covers the whole page and a tap on it hides it.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension() { Text = key }).ProvideValue(null);

            // Use Autowire Locator
            ViewModelLocator.SetAutowireViewModel(this, true);

            this.Resources = new ResourceDictionary()
            {
                { "negator", new NegateBooleanConverter() },
                { "transformer", new FFImageTransformationConverter() },
            };
            IValueConverter negator = (IValueConverter)this.Resources["negator"];
            IValueConverter transformer = (IValueConverter)this.Resources["transformer"];

            //Set Label
            this.Title = Translate("AddContact");

            this.SetDynamicResource(StyleProperty, "ContentPageStyle");

            //Title View
            StackLayout titleview = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40.0,
                Margin = new Thickness(1),
                Spacing = 0.0,
            };
            titleview.Children.Add(new Label()
            {
                Text = Translate("AddContact"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18.0,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            });
            Button scan_qr_button = new Button()
            {
                Text = Translate("ScanQR"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                TextColor = new Color(1.0, 1.0, 0.533333361148834),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15.0,
            };
            scan_qr_button.SetBinding(Button.CommandProperty, "ShowScanQRCommand");
            scan_qr_button.SetBinding(IsVisibleProperty, new Binding("IsScanQRVisible", converter: negator));
            titleview.Children.Add(scan_qr_button);
            Button cancel_button = new Button()
            {
                Text = Translate("Cancel"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                TextColor = new Color(1.0, 1.0, 0.533333361148834),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15.0,
            };
            cancel_button.SetBinding(Button.CommandProperty, "HideScanQRCommand");
            cancel_button.SetBinding(IsVisibleProperty, "IsScanQRVisible");
            titleview.Children.Add(cancel_button);
            this.SetValue(NavigationPage.TitleViewProperty, titleview);

            //Content
            Grid myGrid = new Grid()
            {
                Margin = new Thickness(20, 0, 20, 0),
            };

            // Define Row and Column definitions
            myGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(80),
                });
            myGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Star,
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto,
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(10),
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto,
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto,
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto,
                });
            myGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Star,
                });

            //<!-- *** Enter UID *** -->
            StackLayout uid_layout = new StackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout uid_header_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0.0,
            };
            Label uid_label = new Label()
            {
                Text = "ChatPoint ID",
                Font = Font.SystemFontOfSize(16, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100.0,
            };
            uid_label.SetDynamicResource(StyleProperty, "LabelStyle");
            uid_header_layout.Children.Add(uid_label);
            Button paste_button = new Button()
            {
                Text = Translate("PasteFromClipboard"),
                FontSize = 12.0,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
            };
            paste_button.SetBinding(Button.CommandProperty, "PasteCommand");
            paste_button.SetDynamicResource(StyleProperty, "LinkButtonStyle");
            uid_header_layout.Children.Add(paste_button);
            Label separator_label = new Label()
            {
                Text = " | ",
                Font = Font.SystemFontOfSize(14, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            separator_label.SetDynamicResource(StyleProperty, "LabelStyle");
            uid_header_layout.Children.Add(separator_label);
            Button clear_button = new Button()
            {
                Text = Translate("Clear"),
                FontSize = 12.0,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                WidthRequest = 40.0,
            };
            clear_button.SetBinding(Button.CommandProperty, "CancelCommand");
            clear_button.SetDynamicResource(StyleProperty, "LinkButtonStyle");
            uid_header_layout.Children.Add(clear_button);
            uid_layout.Children.Add(uid_header_layout);

            //<!-- *** Entry UID **** -->
            Grid ent_chatpoint_id_layout = new Grid();
            ent_chatpoint_id_layout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Star,
                });
            ent_chatpoint_id_layout.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(30),
                });
            Entry uid_entry = new Entry()
            {
                Placeholder = Translate("EnterChatPointID"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            uid_entry.SetBinding(Entry.TextProperty, "UID");
            uid_entry.SetDynamicResource(StyleProperty, "EntryStyle");
            ent_chatpoint_id_layout.Children.Add(uid_entry, 0, 0);
            ImageButton search_button = new ImageButton()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(2),
                Source = "cp_search_w.png",
                HeightRequest = 40.0,
            };
            search_button.SetDynamicResource(BackgroundColorProperty, "alternate_background_color_2");
            search_button.SetBinding(ImageButton.CommandProperty, "ConfirmCommand");
            ent_chatpoint_id_layout.Children.Add(search_button, 1, 0);
            uid_layout.Children.Add(ent_chatpoint_id_layout);
            myGrid.Children.Add(uid_layout, 0, 2, 0, 1);

            //<!-- *** UID Search result error *** -->
            StackLayout am_not_found_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.Center,
            };
            am_not_found_layout.SetBinding(IsVisibleProperty, "IsUserNotFound");
            Label not_found_label = new Label()
            {
                Text = Translate("InvalidChatPointID"),
                Font = Font.SystemFontOfSize(15, FontAttributes.Bold),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
            };
            not_found_label.SetDynamicResource(StyleProperty, "LabelStyle");
            am_not_found_layout.Children.Add(not_found_label);
            myGrid.Children.Add(am_not_found_layout, 0, 2, 2, 3);

            //UID Search result
            FFImageLoading.Forms.CachedImage user_icon = new FFImageLoading.Forms.CachedImage()
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 50.0,
                HeightRequest = 50.0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_user_unknown.png"),
                LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_user_unknown.png"),
                CacheDuration = new TimeSpan(7, 0, 0, 0),
                RetryCount = 1,
            };
            user_icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "UserIconImageSource");
            user_icon.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty, new Binding("UserIconImageSource", converter: transformer));
            myGrid.Children.Add(user_icon, 0, 3);

            StackLayout user_profile_layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 20, 0, 20),
            };
            Label user_name_label = new Label()
            {
                Font = Font.SystemFontOfSize(16, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 0, 0),
            };
            user_name_label.SetBinding(Label.TextProperty, "UserName");
            user_name_label.SetDynamicResource(StyleProperty, "LabelStyle");
            user_profile_layout.Children.Add(user_name_label);

            Label company_name_label = new Label()
            {
                Font = Font.SystemFontOfSize(15),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 0, 0),
            };
            company_name_label.SetBinding(Label.TextProperty, "CompanyName");
            company_name_label.SetDynamicResource(StyleProperty, "LabelStyle");
            user_profile_layout.Children.Add(company_name_label);
            myGrid.Children.Add(user_profile_layout, 1, 3);

            StackLayout user_found_layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.Center,
            };
            user_found_layout.SetBinding(IsVisibleProperty, "IsUserFound");

            //Invitation allowed
            StackLayout invitation_allowed_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            };
            invitation_allowed_layout.SetBinding(IsVisibleProperty, "IsInvitationAllowed");
            Button invite_button = new Button()
            {
                Text = Translate("SendInvitation"),
                Font = Font.SystemFontOfSize(16, FontAttributes.Bold),
            };
            invite_button.SetBinding(Button.CommandProperty, "InviteCommand");
            invite_button.SetDynamicResource(StyleProperty, "LinkButtonStyle");
            invitation_allowed_layout.Children.Add(invite_button);
            user_found_layout.Children.Add(invitation_allowed_layout);

            //Is existing contact
            StackLayout already_added_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            };
            already_added_layout.SetBinding(IsVisibleProperty, "IsExistingContact");
            Label already_added_label = new Label()
            {
                Text = Translate("AlreadyAddedToYourContactList"),
                Font = Font.SystemFontOfSize(15, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10),
            };
            already_added_label.SetDynamicResource(StyleProperty, "LabelStyle");
            already_added_layout.Children.Add(already_added_label);
            user_found_layout.Children.Add(already_added_layout);

            //Already invited
            StackLayout already_invited_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            };
            already_invited_layout.SetBinding(IsVisibleProperty, "IsInvitingContact");
            Label already_invited_label = new Label()
            {
                Text = Translate("AlreadySentYourInvitation"),
                Font = Font.SystemFontOfSize(15, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10),
            };
            already_invited_label.SetDynamicResource(StyleProperty, "LabelStyle");
            already_invited_layout.Children.Add(already_invited_label);
            user_found_layout.Children.Add(already_invited_layout);

            //Invitation received
            StackLayout is_invited_layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
            };
            is_invited_layout.SetBinding(IsVisibleProperty, "IsBeingInvitedContact");
            Label is_invited_label = new Label()
            {
                Text = Translate("AlreadyReceivedInvitaion"),
                Font = Font.SystemFontOfSize(15, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0),
            };
            is_invited_label.SetDynamicResource(StyleProperty, "LabelStyle");
            is_invited_layout.Children.Add(is_invited_label);
            Button accept_button = new Button()
            {
                Text = Translate("AcceptInvitation"),
                Font = Font.SystemFontOfSize(16, FontAttributes.Bold),
            };
            accept_button.SetBinding(Button.CommandProperty, "AcceptCommand");
            accept_button.SetDynamicResource(StyleProperty, "LinkButtonStyle");
            is_invited_layout.Children.Add(accept_button);
            user_found_layout.Children.Add(is_invited_layout);
            myGrid.Children.Add(user_found_layout, 0, 2, 4, 5);

            //QR Viewer
            ContentView qr_viewer = new ContentView()
            {
                BackgroundColor = new Color(0.800000011920929, 0.800000011920929, 0.800000011920929, 0.800000011920929),
                Padding = new Thickness(0),
            };
            qr_viewer.SetBinding(IsVisibleProperty, "IsScanQRVisible");
            AbsoluteLayout.SetLayoutBounds(qr_viewer, new Rectangle(0.0, 0.0, 1.0, 1.0));
            AbsoluteLayout.SetLayoutFlags(qr_viewer, AbsoluteLayoutFlags.All);
            TapGestureRecognizer hide_qr_tap = new TapGestureRecognizer();
            hide_qr_tap.SetBinding(TapGestureRecognizer.CommandProperty, "HideScanQRCommand");
            qr_viewer.GestureRecognizers.Add(hide_qr_tap);

            StackLayout qr_layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 100, 0, 100),
            };
            chatpoint_id_scan_view = new ZXing.Net.Mobile.Forms.ZXingScannerView()
            {
                StyleId = "chatpoint_id_scan_view",
            };
            chatpoint_id_scan_view.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.ResultProperty, new Binding("ScanQRResult", BindingMode.TwoWay));
            chatpoint_id_scan_view.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.IsAnalyzingProperty, "IsAnalyzingQR");
            chatpoint_id_scan_view.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.IsScanningProperty, "IsScanningQR");
            chatpoint_id_scan_view.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.ScanResultCommandProperty, "ManipulateScanQRResultCommand");
            qr_layout.Children.Add(chatpoint_id_scan_view);
            qr_viewer.Content = qr_layout;
            myGrid.Children.Add(qr_viewer, 0, 2, 0, 6);

            this.Content = myGrid;
        }
    }
}
