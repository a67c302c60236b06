namespace ChatPointX.Views {
	
	
	public partial class AdminUserGroupPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
		
		private
		
		sealed
		
		class GroupHeaderTemplate
		{
			internal
			
			object[] parentValues;
			
			internal AdminUserGroupPage root;
			
			internal
			
			object LoadDataTemplate()
			{
				var viewCell = new global::Xamarin.Forms.ViewCell();
				// Row height matches the grid's single 36-unit row; change both together.
				viewCell.Height = 36;

				var grid = new global::Xamarin.Forms.Grid();
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(36) });

				var header = new global::Xamarin.Forms.StackLayout {
					Orientation = global::Xamarin.Forms.StackOrientation.Horizontal,
					Padding = new global::Xamarin.Forms.Thickness(2)
				};
				// Dynamic resource lookup, so the row restyles if the shared GroupHeaderStyle is
				// replaced at runtime; a missing key leaves the default look.
				header.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderStyle");
				global::Xamarin.Forms.Grid.SetColumn(header, 0);
				global::Xamarin.Forms.Grid.SetRow(header, 0);

				var groupName = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Grid.SetRow(groupName, 0);
				global::Xamarin.Forms.Grid.SetColumn(groupName, 0);
				// Binds to GroupName on each row's binding context; a null name shows an empty
				// label.
				groupName.SetBinding(global::Xamarin.Forms.Label.TextProperty, "GroupName");
				groupName.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderTextStyle");
				// Set after the dynamic style, so this 13-point bold font overrides any font that
				// GroupHeaderTextStyle supplies; moving it above the style line would not change
				// that, since a local value beats a style setter.
				groupName.SetValue(global::Xamarin.Forms.Label.FontProperty, global::Xamarin.Forms.Font.SystemFontOfSize(13, global::Xamarin.Forms.FontAttributes.Bold));
				groupName.Margin = new global::Xamarin.Forms.Thickness(5, 0, 0, 0);
				groupName.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
				groupName.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;

				header.Children.Add(groupName);
				grid.Children.Add(header);
				viewCell.View = grid;
				return viewCell;
			}
		}

		private
		
		sealed
		
		partial class ItemTemplate
		{
			internal
			
			object[] parentValues;
			
			internal AdminUserGroupPage root;
		}
	}
}
