/*
 * Shows message search results: it builds the list's row template in code, with labels bound to
 * each result item and with tap and download commands bound to the list's own binding context.
 * When navigation destroys the page, its title view is cleared.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChatPointX.Views
{
    public partial class SearchMessageResultPage : ContentPage, IDestructible
    {
        public SearchMessageResultPage ()
		{
			try
			{
                // The template binds to lstView, so InitializeComponent must run before
                // LoadResultItemTemplate.
                InitializeComponent();
            }
			catch (Exception ex)
			{

					throw;
			}		
		}

        /// <summary>
        /// One found message: the chat it is in (tap: the chat's details), who wrote it and when,
        /// its text, and for a document's chat the file's download with its progress. The blank
        /// first row ("#dummy#") shows nothing.
        /// </summary>
        private object LoadResultItemTemplate()
        {
            // Column 0 (star) holds the text rows; column 1 (auto) is only as wide as the download
            // button.
            var grid = new Grid { RowSpacing = 0, Padding = new Thickness(5) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The converter negates IsDummy, so a dummy item hides the whole row.
            grid.SetBinding(IsVisibleProperty, new Binding("IsDummy", converter: new Helpers.NegateBooleanConverter()));

            var roomLabel = new Label();
            roomLabel.SetBinding(Label.TextProperty, "ChatRoomName");
            roomLabel.SetDynamicResource(StyleProperty, "ViewCellHeaderLabelStyle");
            var roomTap = new TapGestureRecognizer();
            // Using lstView as the binding source looks the command up on the list's view model,
            // not on the item; "." passes the item as the parameter.
            roomTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GoToChatRoomDetailCommand", source: lstView));
            roomTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            roomLabel.GestureRecognizers.Add(roomTap);
            grid.Children.Add(roomLabel, 0, 0);

            var posterLabel = new Label { FontSize = 12 };
            // For example, UserName "u1" and Time "10:05" give "👤 u1  🕒 10:05".
            posterLabel.SetBinding(Label.TextProperty, new MultiBinding { Bindings = { new Binding("UserName"), new Binding("Time") }, StringFormat = "👤 {0}  🕒 {1}" });
            posterLabel.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
            grid.Children.Add(posterLabel, 0, 1);

            var commentsLabel = new Label();
            commentsLabel.SetBinding(Label.TextProperty, "Comments");
            commentsLabel.SetDynamicResource(StyleProperty, "ViewCellContentLabelStyle");
            grid.Children.Add(commentsLabel, 0, 2);

            var progressBar = new ProgressBar();
            progressBar.SetBinding(ProgressBar.ProgressProperty, "Progress");
            progressBar.SetBinding(IsVisibleProperty, "ShowProgressBar");
            grid.Children.Add(progressBar, 0, 3);

            // The text is translated once, when the cell is built, and is not bound.
            var downloadButton = new Button { Text = (string)new Helpers.TranslateExtension { Text = "Download" }.ProvideValue(null) };
            downloadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.FileDownloadCommand", source: lstView));
            downloadButton.SetBinding(Button.CommandParameterProperty, ".");
            downloadButton.SetBinding(IsVisibleProperty, "IsDownloadable");
            // The button spans rows 0–2 beside the room, poster and comments; the progress bar in
            // row 3 stays in column 0.
            Grid.SetRowSpan(downloadButton, 3);
            grid.Children.Add(downloadButton, 1, 0);

            return new ViewCell { View = grid };
        }

        void IDestructible.Destroy()
        {
            // Any exception from clearing the title view is swallowed, so Destroy itself never
            // throws.
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }
    }
}
