/*
 * Builds the header row for a grouped list as a one-row grid with two equal star columns and a
 * fixed 15-unit third column. The first label shows the group's bound name and the second shows a
 * translated "Examples" caption.
 */
using ChatPointX.Helpers;
using Plugin.Multilingual;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class KeywordsMatrixMathExpressionPage : ContentPage, IDestructible
    {
        private ViewCell CreateGroupHeaderCell()
        {
            var grid = new Grid();
            // Styles are applied by resource key, so they follow any later change to those
            // resources.
            grid.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            // Nothing is placed in this narrow column, so it only reserves space at the right
            // edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });

            var label = new Label();
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            // This resolves against the cell's binding context, so each group object needs a
            // GroupName property.
            label.SetBinding(Label.TextProperty, "GroupName");
            label.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
            label.BackgroundColor = Color.Transparent;
            label.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            label.Margin = new Thickness(5, 0, 0, 0);
            label.HorizontalOptions = LayoutOptions.Center;
            label.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(label);


            var label2 = new Label();
            Grid.SetRow(label2, 0);
            Grid.SetColumn(label2, 1);
            // The extension is evaluated once, here in code, so the caption is a plain string
            // fixed when the cell is built, not a binding.
            label2.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Examples" }).ProvideValue(null);
            label2.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
            label2.BackgroundColor = Color.Transparent;
            label2.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            label2.Margin = new Thickness(5, 0, 0, 0);
            label2.HorizontalOptions = LayoutOptions.Center;
            label2.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(label2);

            var headerViewCell = new ViewCell();
            headerViewCell.View = grid;
            return headerViewCell;
        }

    }
}
