#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
	public partial class PhotoAnalysisPage : global::ChatPointX.Helpers.KeyboardInputContentPage, global::Prism.Navigation.IDestructible {

		/// <summary>
		/// Builds one category row: colour swatch, category name, and its percentage share.
		/// </summary>
		private static ViewCell CreateClassRateCell()
		{
			var _cell = new ViewCell();
			var _root = new Grid {ColumnSpacing = 5, RowSpacing = 1, Margin = new Thickness (5,5,5,5), HorizontalOptions = LayoutOptions.FillAndExpand};
			var _BoxView0 = new BoxView();
			_BoxView0.SetValue(Grid.ColumnProperty, 0);
			_BoxView0.SetBinding(BoxView.ColorProperty, new Binding("color"));
			_BoxView0.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			_BoxView0.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_BoxView0.SetValue(VisualElement.WidthRequestProperty, 36.0);
			_BoxView0.SetValue(VisualElement.HeightRequestProperty, 36.0);
			// A radius of 18 is half the 36 by 36 size, so the swatch draws as a circle; change
			// the size and the radius together.
			_BoxView0.SetValue(BoxView.CornerRadiusProperty, new Xamarin.Forms.CornerRadiusTypeConverter().ConvertFromInvariantString("18"));
			_root.Children.Add(_BoxView0);
			var _Label0 = new Label();
			_Label0.SetValue(Grid.ColumnProperty, 1);
			_Label0.SetBinding(Label.TextProperty, new Binding("class_name"));
			_Label0.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			// A locally set font takes precedence over the font from the dynamic LabelStyle.
			_Label0.SetValue(Label.FontProperty, new Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("15"));
			_Label0.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
			_Label0.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_Label0.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
			_Label0.SetValue(View.MarginProperty, new Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("15,0,0,0"));
			_root.Children.Add(_Label0);
			var _Label1 = new Label();
			_Label1.SetValue(Grid.ColumnProperty, 2);
			// Appends a space and percent sign to the raw value, so a rate of 42 shows as "42 %";
			// any rounding has to happen in the item.
			_Label1.SetBinding(Label.TextProperty, new Binding("rate", stringFormat: "{0} %"));
			_Label1.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			_Label1.SetValue(Label.FontProperty, new Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("15"));
			_Label1.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
			_Label1.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_Label1.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
			_Label1.SetValue(View.MarginProperty, new Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,30,0"));
			_root.Children.Add(_Label1);
			_cell.View = _root;
			return _cell;
		}

		/// <summary>
		/// Face rows use their own cell type rather than the category row layout.
		/// </summary>
		private static PhotoFaceViewCell CreateFaceCell()
		{
			var _root = new PhotoFaceViewCell();
			return _root;
		}
	}
}
