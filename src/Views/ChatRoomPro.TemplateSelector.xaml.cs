/*
 * Builds, in code, the list row for the text-template selector: a ViewCell wrapping a two-column
 * grid, with a key label and a bold highlight label sharing the left column and a value label in
 * the right one. The key and value labels bind to the row's own item, while the tap command and
 * the highlight text bind through the named list found by FindInParents. parentValues must be
 * assigned before LoadDataTemplate runs, because FindInParents iterates it and a null array would
 * throw.
 */
namespace ChatPointX.Views
{
    public partial class ChatRoomPro : global::ChatPointX.Helpers.KeyboardInputContentPage, global::Prism.Navigation.IDestructible
    {
        private sealed partial class ChatTextTemplateSelectorRowTemplate
        {
            /// <summary>The elements the row's bindings look through for lstViewChatTextTemplateSelector, nearest first.</summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call builds a fresh grid, labels and cell, so no view instance is shared
            /// between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                global::Xamarin.Forms.Grid grid = new global::Xamarin.Forms.Grid { ColumnSpacing = 5, RowSpacing = 5 };
                // The touch effect shows orange feedback when the whole row is pressed, not just
                // one label.
                global::XamEffects.TouchEffect.SetColor(grid, global::Xamarin.Forms.Color.Orange);
                // The source is the list element rather than the row, so the path reads the
                // command from the list's BindingContext instead of the row item.
                grid.SetBinding(global::XamEffects.Commands.TapProperty, new global::Xamarin.Forms.Binding("BindingContext.ChatTextTemplateItemTappedCommand", source: FindInParents("lstViewChatTextTemplateSelector")));
                // The "." path passes the row's own item to the command as its parameter.
                grid.SetBinding(global::XamEffects.Commands.TapParameterProperty, new global::Xamarin.Forms.Binding("."));
                // Column 0 is fixed at 100 units; column 1 takes whatever width is left.
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(100) });
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
                grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = global::Xamarin.Forms.GridLength.Star });

                global::Xamarin.Forms.Label keyLabel = new global::Xamarin.Forms.Label();
                keyLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TextKey"));
                // As a dynamic resource, the style follows later changes to
                // ViewCellContentLabelStyle, while the values set directly below take precedence
                // over its setters.
                keyLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                keyLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                // The string "13" goes through the same converter XAML uses, giving a 13-unit
                // font.
                keyLabel.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("13"));
                keyLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                keyLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                // NoWrap keeps the key on one line within the single star-height row.
                keyLabel.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.NoWrap);
                keyLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(5, 0, 0, 0));
                grid.Children.Add(keyLabel);

                global::Xamarin.Forms.Label highlightLabel = new global::Xamarin.Forms.Label();
                // Every row shows the same text here, since it comes from the list's
                // BindingContext and not from the row item.
                highlightLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("BindingContext.ChatTextTemplateSelectorHighlightText", source: FindInParents("lstViewChatTextTemplateSelector")));
                highlightLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                // This label sits in the same cell as the key label and, being added later, draws
                // on top of it.
                highlightLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                highlightLabel.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("13"));
                highlightLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                highlightLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                highlightLabel.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.NoWrap);
                highlightLabel.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                highlightLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(5, 0, 0, 0));
                grid.Children.Add(highlightLabel);

                global::Xamarin.Forms.Label valueLabel = new global::Xamarin.Forms.Label();
                valueLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TextValue"));
                valueLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                valueLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                valueLabel.SetValue(global::Xamarin.Forms.Label.FontProperty, new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("13"));
                valueLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                valueLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                // TailTruncation cuts a long value at the end of the line instead of wrapping it.
                valueLabel.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                valueLabel.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(5, 0, 0, 0));
                grid.Children.Add(valueLabel);

                var cell = new global::Xamarin.Forms.ViewCell { View = grid };
                return cell;
            }

            /// <summary>
            /// Walks parentValues in array order and returns the first named match, or null when
            /// nothing matches or the array is empty.
            /// </summary>
            private object FindInParents(string name)
            {
                foreach (var parent in parentValues)
                {
                    // Entries that are not BindableObject cannot carry a name scope and are
                    // skipped.
                    if (parent is global::Xamarin.Forms.BindableObject bindable)
                    {
                        var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                        // The null-conditional call passes over elements that have no name scope
                        // of their own.
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
