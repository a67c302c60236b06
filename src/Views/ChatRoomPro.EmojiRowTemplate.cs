/*
 * Builds one list row of eight emoji buttons and hands it back as a ViewCell. LoadDataTemplate
 * creates a Grid with one row and eight equal-width columns, then places one transparent button in
 * each column. Each button's Text is bound by indexer position to the row's BindingContext. Every
 * button's Clicked event goes to the root page's Emoji_Button_Clicked. The root field must be
 * assigned before LoadDataTemplate runs, because the handler subscriptions read it.
 */
using ChatPointX.Helpers;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class ChatRoomPro : KeyboardInputContentPage, IDestructible
    {
        private sealed partial class EmojiRowTemplate
        {
            /// <summary>The page whose Emoji_Button_Clicked the buttons call.</summary>
            internal ChatRoomPro root;

            /// <summary>
            /// Creates a new ViewCell and a new set of controls on every call, so no control is
            /// shared between rows. The returned object is the cell itself, with the grid as its
            /// View.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // All elements are created before any is configured; the grid is filled only after
                // its column and row definitions exist.
                ViewCell viewCell = new ViewCell();
                // Eight column definitions, one per emoji slot, so column indices 0 through 7 are
                // valid for the buttons below.
                ColumnDefinition columnDefinition = new ColumnDefinition();
                ColumnDefinition columnDefinition2 = new ColumnDefinition();
                ColumnDefinition columnDefinition3 = new ColumnDefinition();
                ColumnDefinition columnDefinition4 = new ColumnDefinition();
                ColumnDefinition columnDefinition5 = new ColumnDefinition();
                ColumnDefinition columnDefinition6 = new ColumnDefinition();
                ColumnDefinition columnDefinition7 = new ColumnDefinition();
                ColumnDefinition columnDefinition8 = new ColumnDefinition();
                // A single star-height row fills the cell's height, so every button stretches to
                // the full row height.
                RowDefinition rowDefinition = new RowDefinition();
                // The button for column 0 is btn_emoji0, so each later name is one behind its
                // column: btn_emoji sits in column 1 and btn_emoji7 in column 7.
                Button btn_emoji0 = new Button();
                Button btn_emoji = new Button();
                Button btn_emoji2 = new Button();
                Button btn_emoji3 = new Button();
                Button btn_emoji4 = new Button();
                Button btn_emoji5 = new Button();
                Button btn_emoji6 = new Button();
                Button btn_emoji7 = new Button();
                Grid grid = new Grid();

                // Giving every column GridLength.Star splits the width evenly. For example, on a
                // 400-unit-wide row each of the eight columns gets 50 units.
                columnDefinition.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition);
                columnDefinition2.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition2);
                columnDefinition3.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition3);
                columnDefinition4.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition4);
                columnDefinition5.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition5);
                columnDefinition6.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition6);
                columnDefinition7.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition7);
                columnDefinition8.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
                grid.ColumnDefinitions.Add(columnDefinition8);
                rowDefinition.SetValue(RowDefinition.HeightProperty, GridLength.Star);
                grid.RowDefinitions.Add(rowDefinition);

                // The transparent background and zero padding leave only the emoji glyph visible.
                btn_emoji0.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji0.SetValue(Grid.ColumnProperty, 0);
                // The path "[0]" binds through an indexer on the row's BindingContext, so the row
                // item must be indexable. Button k shows the item at index k.
                btn_emoji0.SetBinding(Button.TextProperty, "[0]");
                // A 30-point font sizes the glyph against the 1/8-width column.
                btn_emoji0.SetValue(Button.FontSizeProperty, 30.0);
                // All eight buttons share this one handler, so the handler can tell which was
                // pressed only from the sender argument. If root is still null here, the
                // subscription throws before the cell is built.
                btn_emoji0.Clicked += root.Emoji_Button_Clicked;
                btn_emoji0.SetValue(Button.PaddingProperty, new Thickness(0.0));
                // The child is added after its Grid.Column value is set, and the grid places it by
                // that value.
                grid.Children.Add(btn_emoji0);

                // The remaining buttons repeat the same five settings, changing only the column
                // and the index in the binding path.
                btn_emoji.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji.SetValue(Grid.ColumnProperty, 1);
                btn_emoji.SetBinding(Button.TextProperty, "[1]");
                btn_emoji.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji.Clicked += root.Emoji_Button_Clicked;
                btn_emoji.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji);

                btn_emoji2.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji2.SetValue(Grid.ColumnProperty, 2);
                btn_emoji2.SetBinding(Button.TextProperty, "[2]");
                btn_emoji2.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji2.Clicked += root.Emoji_Button_Clicked;
                btn_emoji2.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji2);

                btn_emoji3.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji3.SetValue(Grid.ColumnProperty, 3);
                btn_emoji3.SetBinding(Button.TextProperty, "[3]");
                btn_emoji3.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji3.Clicked += root.Emoji_Button_Clicked;
                btn_emoji3.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji3);

                btn_emoji4.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji4.SetValue(Grid.ColumnProperty, 4);
                btn_emoji4.SetBinding(Button.TextProperty, "[4]");
                btn_emoji4.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji4.Clicked += root.Emoji_Button_Clicked;
                btn_emoji4.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji4);

                btn_emoji5.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji5.SetValue(Grid.ColumnProperty, 5);
                btn_emoji5.SetBinding(Button.TextProperty, "[5]");
                btn_emoji5.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji5.Clicked += root.Emoji_Button_Clicked;
                btn_emoji5.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji5);

                btn_emoji6.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji6.SetValue(Grid.ColumnProperty, 6);
                btn_emoji6.SetBinding(Button.TextProperty, "[6]");
                btn_emoji6.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji6.Clicked += root.Emoji_Button_Clicked;
                btn_emoji6.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji6);

                // Column 7 is the last column defined above. A ninth button would need another
                // ColumnDefinition added first.
                btn_emoji7.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                btn_emoji7.SetValue(Grid.ColumnProperty, 7);
                btn_emoji7.SetBinding(Button.TextProperty, "[7]");
                btn_emoji7.SetValue(Button.FontSizeProperty, 30.0);
                btn_emoji7.Clicked += root.Emoji_Button_Clicked;
                btn_emoji7.SetValue(Button.PaddingProperty, new Thickness(0.0));
                grid.Children.Add(btn_emoji7);

                // The grid becomes the cell's only content, and the cell is what gets returned.
                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
