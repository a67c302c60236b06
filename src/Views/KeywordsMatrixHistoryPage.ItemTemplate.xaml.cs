/*
 * Supplies the code-behind for a keyword-history page and a hand-built row template for its list.
 * HistoryItemTemplate.LoadDataTemplate creates a ViewCell holding a four-column, four-row grid.
 * The grid shows a bound item's document name, thumbnail, log time, path, keyword group and key,
 * and old and new values. Every field binds through the item's Data property, and the selection
 * highlight binds to the item's Selected property and the app theme setting. The shared label
 * style and text colours are applied as dynamic resources, so replacing those resources restyles
 * existing rows.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;

using ChatPointX.Helpers;
using ChatPointX.Models;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using ChatPointX.Services;
using FFImageLoading.Forms;
using ChatPointX.i18n;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeywordsMatrixHistoryPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Builds the page from its compiled XAML; the row template below is built in code rather
        /// than by this call.
        /// </summary>
        public KeywordsMatrixHistoryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 歷程列表的項目樣板
        /// </summary>
        private sealed class HistoryItemTemplate
        {
            /// <summary>
            /// Every text label in the row looks up this resource key dynamically. Properties set
            /// directly on a label take precedence over the style's setters.
            /// </summary>
            private const string ContentLabelStyleKey = "ViewCellContentLabelStyle";

            /// <summary>
            /// Builds one complete row per call and returns it as object, the shape a DataTemplate
            /// factory expects. The grid has columns 70, 15, star and 100 wide, and rows 25, 20, 20
            /// and 35 high. Row 0 holds the name and time, column 0 holds the thumbnail over rows
            /// 1–3, and column 1 holds one icon per row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                // Gives each cell its own name scope, so the name registered below stays unique
                // within that cell rather than across the whole list.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);

                var grid = new Xamarin.Forms.Grid
                {
                    ColumnSpacing = 3,
                    RowSpacing = 1,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

                // 依主題設定選取時的背景色
                grid.Triggers.Add(CreateSelectedTrigger("0", Xamarin.Forms.Color.FromHex("#ccccff")));
                // Themes "0" and "1" share the same highlight, and "2" uses a darker one. Under
                // any other theme value, selection adds no background trigger.
                grid.Triggers.Add(CreateSelectedTrigger("1", Xamarin.Forms.Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectedTrigger("2", Xamarin.Forms.Color.FromHex("#888822")));

                // 文件名稱
                var documentNameLabel = new Xamarin.Forms.Label
                {
                    Font = Xamarin.Forms.Font.SystemFontOfSize(12),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 2)
                };
                // Spans columns 0–2 (70 + 15 + star) in row 0, leaving column 3 for the log time.
                Xamarin.Forms.Grid.SetColumnSpan(documentNameLabel, 3);
                documentNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Data.DocumentName");
                documentNameLabel.SetDynamicResource(VisualElement.StyleProperty, ContentLabelStyleKey);
                grid.Children.Add(documentNameLabel);

                // 文件縮圖
                var cachedImage = new CachedImage
                {
                    Aspect = Xamarin.Forms.Aspect.AspectFill,
                    WidthRequest = 65,
                    HeightRequest = 65,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_loading_img.png"),
                    LoadingPlaceholder = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("cp_loading_img.png"),
                    CacheDuration = TimeSpan.FromDays(30),
                    RetryCount = 1,
                    Margin = new Thickness(5)
                };
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("cachedImage", cachedImage);
                // Keeps any StyleId already present and only falls back to the registered name.
                if (cachedImage.StyleId == null)
                {
                    cachedImage.StyleId = "cachedImage";
                }
                // Row 1 with a span of 3 covers rows 1–3, 20 + 20 + 35 = 75 units. That fits the
                // 65-unit image plus its 5-unit margin on each side.
                Xamarin.Forms.Grid.SetRow(cachedImage, 1);
                Xamarin.Forms.Grid.SetColumn(cachedImage, 0);
                Xamarin.Forms.Grid.SetRowSpan(cachedImage, 3);
                // The thumbnail comes from the item's Data.DocumentImageSource. The same
                // placeholder file is shown while loading and after a failed load, so the two
                // cases look alike.
                cachedImage.SetBinding(CachedImage.SourceProperty, "Data.DocumentImageSource");
                // Rounds all four corners by 10 after loading, on the image downsampled to the
                // 65-unit view.
                cachedImage.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation
                {
                    CornersTransformType = FFImageLoading.Transformations.CornerTransformType.AllRounded,
                    BottomLeftCornerSize = 10,
                    BottomRightCornerSize = 10,
                    TopLeftCornerSize = 10,
                    TopRightCornerSize = 10
                });
                grid.Children.Add(cachedImage);

                // 紀錄時間
                var logTimeLabel = new Xamarin.Forms.Label
                {
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    FontSize = 9,
                    Margin = new Thickness(8, 2, 0, 0),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    MaxLines = 2
                };
                // No row is set, so the label stays in row 0 of the 100-wide column. MaxLines 2
                // lets a long time value wrap to a second line instead of being cut off.
                Xamarin.Forms.Grid.SetColumn(logTimeLabel, 3);
                // Prefixes the bound text with a clock. For example, a Data.LogTimeDisplay of
                // "10:30" renders as "🕒 10:30".
                logTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Data.LogTimeDisplay", stringFormat: "🕒 {0}");
                logTimeLabel.SetDynamicResource(VisualElement.StyleProperty, ContentLabelStyleKey);
                grid.Children.Add(logTimeLabel);

                // Places one icon per content row in the 15-wide column 1: folder by the path, key
                // by the keyword, pencil by the value change.
                grid.Children.Add(CreateIconLabel("📁", 1));
                grid.Children.Add(CreateIconLabel("🔑", 2));
                grid.Children.Add(CreateIconLabel("✏", 3));

                // 文件路徑
                var documentPathLabel = new Xamarin.Forms.Label
                {
                    Font = Xamarin.Forms.Font.SystemFontOfSize(12),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path starts in row 1 at the star column and spans into column 3, using the
                // width under the time label.
                Xamarin.Forms.Grid.SetRow(documentPathLabel, 1);
                Xamarin.Forms.Grid.SetColumn(documentPathLabel, 2);
                Xamarin.Forms.Grid.SetColumnSpan(documentPathLabel, 2);
                documentPathLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Data.DocumentPath");
                documentPathLabel.SetDynamicResource(VisualElement.StyleProperty, ContentLabelStyleKey);
                grid.Children.Add(documentPathLabel);

                // 關鍵字群組 - 關鍵字
                var searchKeyLayout = new Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                // Row 2 shows the group name, a dash and the key name side by side with zero
                // spacing, so the result reads as "Group-Key".
                Xamarin.Forms.Grid.SetRow(searchKeyLayout, 2);
                Xamarin.Forms.Grid.SetColumn(searchKeyLayout, 2);
                Xamarin.Forms.Grid.SetColumnSpan(searchKeyLayout, 2);

                var searchKeyGroupLabel = CreateSingleLineLabel("Data.SearchKeyGroupName", null);
                searchKeyLayout.Children.Add(searchKeyGroupLabel);

                // The separator has fixed text and no binding, so it still shows when both bound
                // names are empty.
                var separatorLabel = new Xamarin.Forms.Label
                {
                    Text = "-",
                    Font = Xamarin.Forms.Font.SystemFontOfSize(12)
                };
                separatorLabel.SetDynamicResource(VisualElement.StyleProperty, ContentLabelStyleKey);
                searchKeyLayout.Children.Add(separatorLabel);

                var searchKeyNameLabel = CreateSingleLineLabel("Data.SearchKeyName", null);
                searchKeyLayout.Children.Add(searchKeyNameLabel);
                grid.Children.Add(searchKeyLayout);

                // 舊值 → 新值
                var valueLayout = new Xamarin.Forms.StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Row 3 is the tallest (35) because it stacks two single-line labels, the old
                // value above the new.
                Xamarin.Forms.Grid.SetRow(valueLayout, 3);
                Xamarin.Forms.Grid.SetColumn(valueLayout, 2);
                Xamarin.Forms.Grid.SetColumnSpan(valueLayout, 2);

                var oldValueLabel = CreateSingleLineLabel("Data.SearchKeyOldValue", null);
                // This colour resource is set as a value on the label itself, so it takes
                // precedence over the shared style's text colour. The old and new values therefore
                // keep distinct colours.
                oldValueLabel.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "alternate_text_color_2");
                valueLayout.Children.Add(oldValueLabel);

                // Marks the new value with an arrow. An old value "A" and new value "B" show as
                // "A" over "→ B".
                var newValueLabel = CreateSingleLineLabel("Data.SearchKeyNewValue", "→ {0}");
                newValueLabel.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "alternate_text_color_1");
                valueLayout.Children.Add(newValueLabel);
                grid.Children.Add(valueLayout);

                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Sets the grid background to selectedColor only while both conditions hold at once.
            /// The theme binding's source is the value of Settings.Theme read when this method
            /// runs, and "." binds to that value itself. "Selected" is resolved against the grid's
            /// binding context, which is the list item.
            /// </summary>
            private static MultiTrigger CreateSelectedTrigger(string theme, Xamarin.Forms.Color selectedColor)
            {
                var trigger = new MultiTrigger(typeof(Xamarin.Forms.Grid));
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding(".", source: Helpers.Settings.Theme),
                    Value = theme
                });
                trigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("Selected"),
                    Value = "true"
                });
                trigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = selectedColor
                });
                return trigger;
            }

            /// <summary>
            /// Produces a fixed 12-point icon in column 1 of the given row. Callers pass rows 1–3
            /// only.
            /// </summary>
            private static Xamarin.Forms.Label CreateIconLabel(string icon, int row)
            {
                var label = new Xamarin.Forms.Label
                {
                    Text = icon,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Xamarin.Forms.Grid.SetRow(label, row);
                Xamarin.Forms.Grid.SetColumn(label, 1);
                return label;
            }

            /// <summary>
            /// Creates a 12-point label clipped to one line without wrapping, so long text is cut
            /// rather than growing the fixed-height row. Passing null for stringFormat shows the
            /// bound value unchanged.
            /// </summary>
            private static Xamarin.Forms.Label CreateSingleLineLabel(string path, string stringFormat)
            {
                var label = new Xamarin.Forms.Label
                {
                    Font = Xamarin.Forms.Font.SystemFontOfSize(12),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    MaxLines = 1
                };
                label.SetBinding(Xamarin.Forms.Label.TextProperty, path, stringFormat: stringFormat);
                // The style is applied after the properties above, and those directly set
                // properties still override matching setters in the style.
                label.SetDynamicResource(VisualElement.StyleProperty, ContentLabelStyleKey);
                return label;
            }
        }

        #region Interface Implementation

        /// <summary>
        /// 介面(IDestructible)::解构
        /// </summary>
        public void Destroy()
        {

        }
        #endregion
    }
}
