/*
 * Builds one list row for the keyword relation page: a ViewCell whose grid shows a rounded
 * thumbnail, a bold name and a framed count. LoadDataTemplate first creates every element and
 * records its position in the page's XAML for visual diagnostics. It then sets properties,
 * bindings and dynamic styles, and nests the elements from the inside out before returning the
 * cell. CreateServiceProvider supplies the context that the style lookups and the font size
 * converter read. That context is a chain of the target element, its enclosing layouts and the
 * cell, followed by the shared parentValues.
 */
using System.Linq;
using System.Reflection;

namespace ChatPointX.Views
{
public partial class KeywordsMatrixRelationPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
{
	private sealed partial class RelationCountCellTemplate
	{
		/// <summary>
		/// Objects appended after each element's own ancestors whenever a service provider is
		/// built. It must be non-null before LoadDataTemplate runs, because Enumerable.Concat
		/// throws ArgumentNullException on a null source.
		/// </summary>
		internal object[] parentValues;
		internal KeywordsMatrixRelationPage root;

		/// <summary>
		/// Builds the context for one markup extension or converter call. values[0] is the element
		/// being set and the rest are its ancestors, nearest first. targetProperty, scope, line and
		/// position let the callee find the property, resolve names in this cell and report errors
		/// at the matching XAML position.
		/// </summary>
		static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider (object[] values, object targetProperty, global::Xamarin.Forms.Internals.INameScope scope, int line, int position)
		{
			var provider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
			// One SimpleValueTargetProvider answers both IProvideValueTarget and
			// IReferenceProvider, so target lookups and name references see the same object chain
			// and name scope.
			var target = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider (values, targetProperty, scope);
			provider.Add (typeof (global::Xamarin.Forms.Xaml.IProvideValueTarget), target);
			provider.Add (typeof (global::Xamarin.Forms.Xaml.IReferenceProvider), target);
			// Maps each XAML prefix to its CLR or XML namespace, so that type names resolve the
			// same way they would in the page markup. The "i18n" and "helper" prefixes both point
			// at the same helpers namespace.
			var resolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
			resolver.Add ("", "http://xamarin.com/schemas/2014/forms");
			resolver.Add ("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			resolver.Add ("mvvm", "clr-namespace:Prism.Mvvm;assembly=Prism.Forms");
			resolver.Add ("b", "clr-namespace:Prism.Behaviors;assembly=Prism.Forms");
			resolver.Add ("i18n", "clr-namespace:ChatPointX.Helpers");
			resolver.Add ("helper", "clr-namespace:ChatPointX.Helpers");
			resolver.Add ("ffimageloading", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
			resolver.Add ("fftransformations", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
			resolver.Add ("microcharts", "clr-namespace:Microcharts.Forms;assembly=Microcharts.Forms");
			// Types are resolved against the assembly that contains this template class, which is
			// where the clr-namespace entries without an assembly part are looked up.
			provider.Add (typeof (global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver (resolver, typeof (RelationCountCellTemplate).GetTypeInfo ().Assembly));
			// Ties any error raised while providing a value to the XAML line and column passed in
			// by the caller.
			provider.Add (typeof (global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider (new global::Xamarin.Forms.Xaml.XmlLineInfo (line, position)));
			return provider;
		}

		/// <summary>
		/// Each call builds a new, independent tree and name scope, so cells never share elements.
		/// It returns the ViewCell as object, with its View set to the outer grid.
		/// </summary>
		internal object LoadDataTemplate () {
			global::Xamarin.Forms.ColumnDefinition thumbnailColumn;
			// Every element is created here before any property is set. Each creation also
			// registers the element's position in the page's XAML with the diagnostics service, so
			// tools can map the live object back to its markup.
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(thumbnailColumn = new global::Xamarin.Forms.ColumnDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 111, 38);
			global::Xamarin.Forms.ColumnDefinition nameColumn;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(nameColumn = new global::Xamarin.Forms.ColumnDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 112, 38);
			global::Xamarin.Forms.ColumnDefinition countColumn;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countColumn = new global::Xamarin.Forms.ColumnDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 113, 38);
			global::Xamarin.Forms.RowDefinition cellRow;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(cellRow = new global::Xamarin.Forms.RowDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 116, 38);
			global::Xamarin.Forms.Xaml.BindingExtension nameBinding;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(nameBinding = new global::Xamarin.Forms.Xaml.BindingExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 119, 44);
			global::Xamarin.Forms.Xaml.DynamicResourceExtension contentLabelStyleResource;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(contentLabelStyleResource = new global::Xamarin.Forms.Xaml.DynamicResourceExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 119, 66);
			global::Xamarin.Forms.Label label;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(label = new global::Xamarin.Forms.Label ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 119, 38);
			global::Xamarin.Forms.StackLayout cellnamestacklayout;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(cellnamestacklayout = new global::Xamarin.Forms.StackLayout ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 118, 34);
			global::Xamarin.Forms.Xaml.BindingExtension thumbnailBinding;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(thumbnailBinding = new global::Xamarin.Forms.Xaml.BindingExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 122, 14);
			global::FFImageLoading.Transformations.CornersTransformation cornerstransformation;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(cornerstransformation = new global::FFImageLoading.Transformations.CornersTransformation ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 124, 42);
			global::FFImageLoading.Forms.CachedImage cachedImage;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(cachedImage = new global::FFImageLoading.Forms.CachedImage ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 121, 34);
			global::Xamarin.Forms.ColumnDefinition countGridColumn;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countGridColumn = new global::Xamarin.Forms.ColumnDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 131, 42);
			global::Xamarin.Forms.RowDefinition countGridRow;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countGridRow = new global::Xamarin.Forms.RowDefinition ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 134, 42);
			global::Xamarin.Forms.Xaml.BindingExtension countbinding;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countbinding = new global::Xamarin.Forms.Xaml.BindingExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 137, 48);
			global::Xamarin.Forms.Xaml.DynamicResourceExtension entryStyleResource;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(entryStyleResource = new global::Xamarin.Forms.Xaml.DynamicResourceExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 137, 71);
			global::Xamarin.Forms.Xaml.BindingExtension countvisibilitybinding;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countvisibilitybinding = new global::Xamarin.Forms.Xaml.BindingExtension ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 137, 282);
			global::Xamarin.Forms.Label countLabel;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countLabel = new global::Xamarin.Forms.Label ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 137, 42);
			global::Xamarin.Forms.Frame cellgridcountframe;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(cellgridcountframe = new global::Xamarin.Forms.Frame ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 136, 38);
			global::Xamarin.Forms.Grid countGrid;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(countGrid = new global::Xamarin.Forms.Grid ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 129, 35);
			global::Xamarin.Forms.Grid grid;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(grid = new global::Xamarin.Forms.Grid ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 109, 30);
			global::Xamarin.Forms.ViewCell viewcell;
			global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (
				(global::System.Object)(viewcell = new global::Xamarin.Forms.ViewCell ())
				, new global::System.Uri("Views/KeywordsMatrixRelationPage.xaml;assembly=ChatPointX.Android", global::System.UriKind.RelativeOrAbsolute), 108, 26);
			// The name scope is attached to the cell rather than the page, so the name
			// "cachedImage" resolves separately inside each row instead of clashing across rows.
			global::Xamarin.Forms.Internals.NameScope ns = new global::Xamarin.Forms.Internals.NameScope ();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope ((global::Xamarin.Forms.BindableObject)viewcell, ns);
			((global::Xamarin.Forms.Internals.INameScope)ns).RegisterName("cachedImage", cachedImage);
			// The registered name is copied into StyleId only when StyleId is still null, so a
			// value that is already set is kept.
			if (cachedImage.StyleId == null)
				cachedImage.StyleId = "cachedImage";
			// For example, a row 360 wide loses 10 to the side margins. Two gaps of 3 and the
			// fixed 60 and 80 columns then leave 204 for the star name column.
			grid.SetValue (global::Xamarin.Forms.Grid.ColumnSpacingProperty, 3d);
			grid.SetValue (global::Xamarin.Forms.Grid.RowSpacingProperty, 0d);
			grid.SetValue (global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness (5.0, 0.0, 5.0, 0.0));
			// The width strings are parsed by GridLengthTypeConverter: "60" and "80" become
			// absolute lengths and "*" becomes a single star share of the remaining space.
			thumbnailColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("60"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(object)grid.GetValue (global::Xamarin.Forms.Grid.ColumnDefinitionsProperty)).Add (thumbnailColumn);
			nameColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(object)grid.GetValue (global::Xamarin.Forms.Grid.ColumnDefinitionsProperty)).Add (nameColumn);
			countColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("80"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(object)grid.GetValue (global::Xamarin.Forms.Grid.ColumnDefinitionsProperty)).Add (countColumn);
			// A single star row lets the row height follow the tallest child, which is normally
			// the name label or the 55-high thumbnail.
			cellRow.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(object)grid.GetValue (global::Xamarin.Forms.Grid.RowDefinitionsProperty)).Add (cellRow);
			// The horizontal stack sits in the middle column only, so the name never overlaps the
			// thumbnail or the count.
			cellnamestacklayout.SetValue (global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
			cellnamestacklayout.SetValue (global::Xamarin.Forms.Grid.RowProperty, 0);
			cellnamestacklayout.SetValue (global::Xamarin.Forms.Grid.ColumnProperty, 1);
			cellnamestacklayout.SetValue (global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			// The path resolves against the BindingContext of the cell. The cell gets that context
			// from the list item, so each item has to expose Name.
			nameBinding.Path = "Name";
			// BindingExtension needs no service provider to produce its Binding, so null is passed
			// here and for the other bindings.
			var _nameBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)nameBinding).ProvideValue (null);
			label.SetBinding (global::Xamarin.Forms.Label.TextProperty, _nameBinding);
			contentLabelStyleResource.Key = "ViewCellContentLabelStyle";
			// ProvideValue returns only a DynamicResource carrying the key. The chain runs label,
			// stack, grid, cell and then parentValues, which gives the lookup this element's real
			// ancestry.
			var _contentLabelStyleResource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.Internals.DynamicResource>)contentLabelStyleResource).ProvideValue (CreateServiceProvider (new object[] { label, cellnamestacklayout, grid, viewcell, }.Concat (parentValues).ToArray (), global::Xamarin.Forms.VisualElement.StyleProperty, ns, 119, 66));
			// Attaching by key means the label picks up a new style if the resource is replaced
			// later. The local values set below take precedence over setters from that style.
			label.SetDynamicResource (global::Xamarin.Forms.VisualElement.StyleProperty, _contentLabelStyleResource.Key);
			// FontTypeConverter turns "12" into a named-size-free Font of size 12. FontAttributes
			// Bold is applied as a separate local value.
			label.SetValue (global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter ().ConvertFromInvariantString ("12"));
			label.SetValue (global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter ().ConvertFromInvariantString ("Bold"));
			label.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
			label.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
			// With tail truncation and at most three lines, long names wrap up to three lines and
			// then end with an ellipsis instead of growing the row further.
			label.SetValue (global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
			label.SetValue (global::Xamarin.Forms.Label.MaxLinesProperty, 3);
			((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)cellnamestacklayout).Children).Add (label);
			((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)grid.Children).Add (cellnamestacklayout);
			// The thumbnail goes in the fixed 60 column on the left. Its 55 by 55 request and
			// Center alignment keep it vertically centred against taller name text.
			cachedImage.SetValue (global::Xamarin.Forms.Grid.RowProperty, 0);
			cachedImage.SetValue (global::Xamarin.Forms.Grid.ColumnProperty, 0);
			// AspectFill scales the image to cover the whole 55 by 55 box and crops any overflow,
			// so non-square thumbnails are not letterboxed.
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFill);
			cachedImage.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, 55d);
			cachedImage.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, 55d);
			cachedImage.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
			cachedImage.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
			// The image is decoded at the view's size rather than at full resolution, which keeps
			// memory per row small when many rows are loaded.
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.DownsampleToViewSizeProperty, true);
			// Thumbnail on the list item is bound to Source, so each row loads its own image
			// through the image cache.
			thumbnailBinding.Path = "Thumbnail";
			var _thumbnailBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)thumbnailBinding).ProvideValue (null);
			cachedImage.SetBinding (global::FFImageLoading.Forms.CachedImage.SourceProperty, _thumbnailBinding);
			// The same image serves as both the loading and the error placeholder, so a failed
			// load looks the same as one that is still in progress.
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new global::FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cp_loading_img.png"));
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, new global::FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cp_loading_img.png"));
			// The TimeSpan is built from 100-nanosecond ticks: 2592000000000 ticks are 259200
			// seconds, which is three days of caching.
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.CacheDurationProperty, new global::System.Nullable<global::System.TimeSpan> (new global::System.TimeSpan (2592000000000L)));
			// One retry is allowed after a failed download before the error placeholder stays.
			cachedImage.SetValue (global::FFImageLoading.Forms.CachedImage.RetryCountProperty, 1);
			cachedImage.SetValue (global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness (5.0));
			// AllRounded with a size of 10 on each corner rounds all four corners evenly.
			cornerstransformation.CornersTransformType = global::FFImageLoading.Transformations.CornerTransformType.AllRounded;
			cornerstransformation.BottomLeftCornerSize = 10d;
			cornerstransformation.BottomRightCornerSize = 10d;
			cornerstransformation.TopLeftCornerSize = 10d;
			cornerstransformation.TopRightCornerSize = 10d;
			((global::System.Collections.Generic.List<global::FFImageLoading.Work.ITransformation>)(object)cachedImage.GetValue (global::FFImageLoading.Forms.CachedImage.TransformationsProperty)).Add ((global::FFImageLoading.Work.ITransformation)cornerstransformation);
			((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)grid.Children).Add (cachedImage);
			// The count block takes the fixed 80 column. Its inner one-by-one star grid lets the
			// frame stretch over that whole cell.
			countGrid.SetValue (global::Xamarin.Forms.Grid.RowProperty, 0);
			countGrid.SetValue (global::Xamarin.Forms.Grid.ColumnProperty, 2);
			countGrid.SetValue (global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
			countGridColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(object)countGrid.GetValue (global::Xamarin.Forms.Grid.ColumnDefinitionsProperty)).Add (countGridColumn);
			countGridRow.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
			((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(object)countGrid.GetValue (global::Xamarin.Forms.Grid.RowDefinitionsProperty)).Add (countGridRow);
			// A transparent background with a gray border and no shadow draws only an outline box
			// around the count.
			cellgridcountframe.SetValue (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
			cellgridcountframe.SetValue (global::Xamarin.Forms.Frame.BorderColorProperty, global::Xamarin.Forms.Color.Gray);
			cellgridcountframe.SetValue (global::Xamarin.Forms.Frame.HasShadowProperty, false);
			// With zero padding, countLabel fills the frame's inner area, and its centred text
			// alignment puts the count in the middle of the frame.
			cellgridcountframe.SetValue (global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness (0d));
			// The 5 margin on every side leaves the framed count about 70 by the row height inside
			// the 80 column, because 80 minus 5 plus 5 is 70.
			cellgridcountframe.SetValue (global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness (5.0));
			// Count is read from the same list item as Name. The binding turns the value into the
			// label's text string.
			countbinding.Path = "Count";
			var _countbinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)countbinding).ProvideValue (null);
			countLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, _countbinding);
			// The count label takes its style from the resource keyed "EntryStyle" and not from
			// the name label's style.
			entryStyleResource.Key = "EntryStyle";
			// This uses the same parent chain as the name label, with the frame and the inner grid
			// inserted between countLabel and the outer grid, because countLabel sits two layouts deeper.
			var _entryStyleResource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.Internals.DynamicResource>)entryStyleResource).ProvideValue (CreateServiceProvider (new object[] { countLabel, cellgridcountframe, countGrid, grid, viewcell, }.Concat (parentValues).ToArray (), global::Xamarin.Forms.VisualElement.StyleProperty, ns, 137, 71));
			// Like the name label, the local values that follow override any matching setters from
			// the dynamic style.
			countLabel.SetDynamicResource (global::Xamarin.Forms.VisualElement.StyleProperty, _entryStyleResource.Key);
			countLabel.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
			countLabel.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
			// FontSizeConverter is called through IExtendedTypeConverter with a full service
			// provider because it can also resolve named sizes against the target element. The
			// string "16" parses straight to the number 16.
			countLabel.SetValue (global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter ()).ConvertFromInvariantString ("16", CreateServiceProvider (new object[] { countLabel, cellgridcountframe, countGrid, grid, viewcell, }.Concat (parentValues).ToArray (), global::Xamarin.Forms.Label.FontSizeProperty, ns, 137, 174)));
			countLabel.SetValue (global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter ().ConvertFromInvariantString ("Center"));
			countLabel.SetValue (global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter ().ConvertFromInvariantString ("Center"));
			countLabel.SetValue (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
			// The path is dotted, so it follows CurrentSearchKey on the list item and then reads
			// IsMathExpression from the result. Visibility then changes whenever either value
			// raises a change notification.
			countvisibilitybinding.Path = "CurrentSearchKey.IsMathExpression";
			var _countvisibilitybinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)countvisibilitybinding).ProvideValue (null);
			// Only countLabel's visibility follows the search key. The frame around it, with its gray
			// border and margin, stays in column 2 either way, so that column keeps its 80 width
			// whether or not the count shows.
			countLabel.SetBinding (global::Xamarin.Forms.VisualElement.IsVisibleProperty, _countvisibilitybinding);
			// The label becomes the frame's single content only after all its values and bindings
			// are set. The frame then goes into the inner grid, and the inner grid goes into the
			// outer grid.
			cellgridcountframe.SetValue (global::Xamarin.Forms.ContentView.ContentProperty, countLabel);
			((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)countGrid.Children).Add (cellgridcountframe);
			((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)grid.Children).Add (countGrid);
			// The outer grid becomes the cell's view last, after the whole tree under it is
			// complete.
			viewcell.View = grid;
			// The caller receives the fully built cell. A new cell comes from each call, and this
			// method keeps no reference to it.
			return viewcell;
		}
	}
}
}
