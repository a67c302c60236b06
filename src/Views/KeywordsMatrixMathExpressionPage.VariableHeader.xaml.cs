/*
 * Builds the header cell for a grouped list of math variables and constants. A three-column grid
 * holds two labels that overlap in the first column and one label in the second. Each of the two
 * overlapping labels starts hidden. A DataTrigger shows it only when the row's GroupName equals
 * the string that TranslateExtension provides for its key. The second-column label shows GroupName
 * itself. All of the text is resolved once, when the cell is built.
 */
#pragma warning disable 1591

namespace ChatPointX.Views {
    using Prism.Behaviors;
    using Prism.Mvvm;
    using ZXing.Common;
    using ZXing.Net.Mobile.Forms;
    
    
    public partial class KeywordsMatrixMathExpressionPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class VariableGroupHeaderTemplate {
            
            /// <summary>
            /// Each call builds a new grid, labels, triggers and cell, so no two header rows share
            /// an element or trigger instance.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.Grid __grid1 = new global::Xamarin.Forms.Grid();
                // The style is looked up by key and follows later changes to that resource, so
                // restyling the resource restyles existing headers.
                __grid1.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderStyle");
                // Column widths: the third column is fixed at 15 units, and the rest is split 1.5
                // to 1. For example, with 265 units of width, 250 remain, giving 150 for the first
                // column and 100 for the second.
                __grid1.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1.5, global::Xamarin.Forms.GridUnitType.Star) });
                __grid1.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
                __grid1.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(15) });
                __grid1.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = global::Xamarin.Forms.GridLength.Star });
                
                global::Xamarin.Forms.Label __label1 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetRow(__label1, 0);
                global::Xamarin.Forms.Grid.SetColumn(__label1, 0);
                // ProvideValue is called here with no service provider, so the label text is fixed
                // at build time and does not follow a later change of language.
                __label1.Text = (string)((global::Xamarin.Forms.Xaml.IMarkupExtension)new global::ChatPointX.Helpers.TranslateExtension { Text = "SearchKey" }).ProvideValue(null);
                __label1.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderTextStyle");
                __label1.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                __label1.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("Bold,13"));
                __label1.Margin = new global::Xamarin.Forms.Thickness(5, 0, 0, 0);
                __label1.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __label1.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                // Starts hidden. When the trigger condition stops holding, the setter is undone
                // and the label returns to this value.
                __label1.IsVisible = false;
                global::Xamarin.Forms.DataTrigger __dataTrigger1 = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Label));
                __dataTrigger1.Binding = new global::Xamarin.Forms.Binding("GroupName");
                // The trigger compares the bound GroupName against the object returned here. The
                // label appears only for the group whose name equals that provided string.
                __dataTrigger1.Value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)new global::ChatPointX.Helpers.TranslateExtension { Text = "Math_Variables" }).ProvideValue(null);
                __dataTrigger1.Setters.Add(new global::Xamarin.Forms.Setter { Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty, Value = true });
                __label1.Triggers.Add(__dataTrigger1);
                __grid1.Children.Add(__label1);
                
                global::Xamarin.Forms.Label __label2 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetRow(__label2, 0);
                // Same cell as the first label, so the two overlap. If GroupName matches neither
                // provided string, the first column stays empty.
                global::Xamarin.Forms.Grid.SetColumn(__label2, 0);
                __label2.Text = (string)((global::Xamarin.Forms.Xaml.IMarkupExtension)new global::ChatPointX.Helpers.TranslateExtension { Text = "Name" }).ProvideValue(null);
                __label2.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderTextStyle");
                __label2.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                __label2.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("Bold,13"));
                __label2.Margin = new global::Xamarin.Forms.Thickness(5, 0, 0, 0);
                __label2.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __label2.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __label2.IsVisible = false;
                global::Xamarin.Forms.DataTrigger __dataTrigger2 = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Label));
                __dataTrigger2.Binding = new global::Xamarin.Forms.Binding("GroupName");
                // This label is shown only when GroupName equals the string provided for the key
                // Math_Constants. If both keys provide the same string, both labels show at once,
                // one on top of the other.
                __dataTrigger2.Value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)new global::ChatPointX.Helpers.TranslateExtension { Text = "Math_Constants" }).ProvideValue(null);
                __dataTrigger2.Setters.Add(new global::Xamarin.Forms.Setter { Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty, Value = true });
                __label2.Triggers.Add(__dataTrigger2);
                __grid1.Children.Add(__label2);
                
                global::Xamarin.Forms.Label __label3 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetRow(__label3, 0);
                global::Xamarin.Forms.Grid.SetColumn(__label3, 1);
                // Text comes from the GroupName of the cell's BindingContext. This label has no
                // trigger, so it is visible for every group.
                __label3.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("GroupName"));
                __label3.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderTextStyle");
                __label3.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                __label3.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("Bold,13"));
                __label3.Margin = new global::Xamarin.Forms.Thickness(5, 0, 0, 0);
                __label3.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __label3.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __grid1.Children.Add(__label3);
                
                // The grid becomes the ViewCell's content, so the template yields a cell rather
                // than a bare view.
                global::Xamarin.Forms.ViewCell __viewCell1 = new global::Xamarin.Forms.ViewCell();
                __viewCell1.View = __grid1;
                return __viewCell1;
            }
        }
    }
}

#pragma warning restore 1591
