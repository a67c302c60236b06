/*
 * Builds the page's list templates in code once the XAML is loaded. The constructor gives four
 * list views their item and group-header templates, taken from this class's factory methods and
 * from loader classes. The keyword item template lays out a row holding a key, a value and a copy
 * button, and adds triggers that tint the row while it is selected under certain theme values.
 * Destroy and the appearing hooks add nothing beyond the base behaviour.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;

namespace ChatPointX.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
        public void Destroy()
        {
        }

		protected override void OnAppearing()
		{
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public KeywordsMatrixMathExpressionPage ()
		{
            // The list view fields used below are set by InitializeComponent, so it has to run
            // before any template is assigned.
            InitializeComponent ();
            lstView.GroupHeaderTemplate = new DataTemplate(new VariableGroupHeaderTemplate().LoadDataTemplate);
            lstView2.ItemTemplate = new DataTemplate(CreateKeywordItemCell);
            // The loader gets this page through its root field.
            lstView2.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplateLoader { root = this }.LoadDataTemplate);
            // Unlike the other assignments, this factory already returns a finished DataTemplate
            // rather than being passed as a cell-creating delegate.
            lstView3.ItemTemplate = CreateKeywordItemTemplate();
            lstView3.GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderCell);
            lstView_Exp.ItemTemplate = new DataTemplate(CreateExpressionItemCell);
		}

        private DataTemplate CreateKeywordItemTemplate()
        {
            // The lambda runs for every cell the list creates, so each row gets its own grid,
            // labels, button and triggers.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 5,
                    RowSpacing = 1,
                    Margin = new Thickness(5, 5, 5, 5)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The first two columns split the remaining width equally, and the copy button
                // gets a fixed 15-unit column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Theme values "0" and "1" get the same light tint and "2" a darker one. Any other
                // theme value adds no selected tint.
                grid.Triggers.Add(CreateSelectedThemeTrigger("0", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectedThemeTrigger("1", Color.FromHex("#ccccff")));
                grid.Triggers.Add(CreateSelectedThemeTrigger("2", Color.FromHex("#888822")));

                var keyLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path resolves against the row item's BindingContext, so each item needs a
                // Data member with Key and Value.
                keyLabel.SetBinding(Label.TextProperty, "Data.Key");
                keyLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(keyLabel, 0);
                Grid.SetColumn(keyLabel, 0);
                grid.Children.Add(keyLabel);

                var valueLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty, "Data.Value");
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 1);
                grid.Children.Add(valueLabel);

                var copyButton = new ImageButton
                {
                    Padding = new Thickness(0),
                    Source = "cp_copy_w.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                copyButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_3");
                // The command comes from lstView3's BindingContext rather than the row's item. The
                // parameter "." passes the row item itself.
                copyButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.CopyCommand", source: lstView3));
                copyButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                Grid.SetRow(copyButton, 0);
                Grid.SetColumn(copyButton, 2);
                grid.Children.Add(copyButton);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// A MultiTrigger applies its setters only while every condition holds. Here the theme must
        /// match and the item's Selected must match "true".
        /// </summary>
        private static MultiTrigger CreateSelectedThemeTrigger(string theme, Color color)
        {
            var trigger = new MultiTrigger(typeof(Grid));
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(".", source: Settings.Theme),
                Value = theme
            });
            trigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("Selected"),
                Value = "true"
            });
            // The background is reset when either condition stops holding.
            trigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = color
            });
            return trigger;
        }
    }
}
