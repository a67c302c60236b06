/*
 * Builds a list group-header cell in code: a grid holds a horizontal stack, and the stack holds a
 * bold label showing the group's name. Styles come from resources looked up by key, so they follow
 * changes to those resources.
 */
using Xamarin.Forms;

namespace ChatPointX.Views
{
	public partial class GroupContactSelectionPage : ContentPage
	{
		/// <summary>
		/// Returns the finished ViewCell typed as object.
		/// </summary>
		private static object LoadGroupHeaderTemplate()
		{
			var headerCell = new ViewCell
			{
				Height = 36
			};

			var headerGrid = new Grid();
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// The 36-unit row matches the cell's Height.
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });

			var headerLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(2)
			};
			headerLayout.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
			Grid.SetColumn(headerLayout, 0);
			Grid.SetRow(headerLayout, 0);

			var headerLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 13,
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(headerLabel, 0);
			Grid.SetColumn(headerLabel, 0);
			// The path is resolved against the cell's BindingContext.
			headerLabel.SetBinding(Label.TextProperty, "GroupName");
			headerLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");

			headerLayout.Children.Add(headerLabel);
			headerGrid.Children.Add(headerLayout);
			headerCell.View = headerGrid;
			return headerCell;
		}
	}
}
