/*
 * Builds the row cells for the photo analysis page's lists in code. One cell shows a round colour
 * swatch, a class name and a percentage in a three-column grid, with each bound to a property of
 * the row's item. The other returns a new PhotoFaceViewCell as is. Both methods are static and
 * share no state, so each call gives a fresh cell that can be used as a row template.
 */
#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views {
	public partial class PhotoAnalysisPage : global::ChatPointX.Helpers.KeyboardInputContentPage, global::Prism.Navigation.IDestructible {

		private static ViewCell CreateClassRateCell()
		{
			var _cell = new ViewCell();
			var _root = new Grid {ColumnSpacing = 5, RowSpacing = 1, Margin = new Thickness (5,5,5,5), HorizontalOptions = LayoutOptions.FillAndExpand};
			var _colorSwatch = new BoxView();
			_colorSwatch.SetValue(Grid.ColumnProperty, 0);
			// The binding paths resolve against the cell's BindingContext, so the item must expose
			// properties named exactly color, class_name and rate.
			_colorSwatch.SetBinding(BoxView.ColorProperty, new Binding("color"));
			_colorSwatch.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			_colorSwatch.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_colorSwatch.SetValue(VisualElement.WidthRequestProperty, 36.0);
			_colorSwatch.SetValue(VisualElement.HeightRequestProperty, 36.0);
			// A radius of 18 is half the 36-unit width and height, which turns the square box into
			// a circle.
			_colorSwatch.SetValue(BoxView.CornerRadiusProperty, new Xamarin.Forms.CornerRadiusTypeConverter().ConvertFromInvariantString("18"));
			_root.Children.Add(_colorSwatch);
			var _classNameLabel = new Label();
			_classNameLabel.SetValue(Grid.ColumnProperty, 1);
			_classNameLabel.SetBinding(Label.TextProperty, new Binding("class_name"));
			_classNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			// Values set directly here take precedence over the same properties in the dynamic
			// LabelStyle.
			_classNameLabel.SetValue(Label.FontProperty, new Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("15"));
			_classNameLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
			_classNameLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_classNameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
			_classNameLabel.SetValue(View.MarginProperty, new Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("15,0,0,0"));
			_root.Children.Add(_classNameLabel);
			var _rateLabel = new Label();
			_rateLabel.SetValue(Grid.ColumnProperty, 2);
			// The string format appends a spaced percent sign, so a rate of 42.5 shows as "42.5
			// %".
			_rateLabel.SetBinding(Label.TextProperty, new Binding("rate", stringFormat: "{0} %"));
			_rateLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");
			_rateLabel.SetValue(Label.FontProperty, new Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("15"));
			_rateLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
			_rateLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			_rateLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
			_rateLabel.SetValue(View.MarginProperty, new Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,30,0"));
			_root.Children.Add(_rateLabel);
			_cell.View = _root;
			return _cell;
		}

		/// <summary>
		/// No bindings or layout are set here, so the cell type sets up its own view.
		/// </summary>
		private static PhotoFaceViewCell CreateFaceCell()
		{
			var _root = new PhotoFaceViewCell();
			return _root;
		}
	}
}
