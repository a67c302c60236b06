/*
 * Builds the two cell templates for the search key list in code: a group header that expands and
 * collapses a group of keys, and an item cell that edits a single key. Data bindings in both read
 * the cell's own BindingContext, the group or the SearchKey. Commands are bound through lstView,
 * so they reach the page's view model. The item cell holds one input for every kind of key and
 * shows the one whose flag is true. A change in any input passes the key to
 * ToggleUpdateSearchKeyCommand. FindStaticResource and CreateGroupHeaderButton help the header.
 */
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class FileKeyPage : ContentPage, Prism.Navigation.IDestructible
    {
        // Group header cell of the search key list.
        private ViewCell LoadGroupHeaderTemplate()
        {
            // One star column and one star row let the header stretch over the whole cell.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // A dynamic resource is looked up by key and reapplied if that resource is replaced
            // later; with no such key the layout keeps its default look.
            header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
            Grid.SetColumn(header, 0);
            Grid.SetRow(header, 0);

            var tapGesture = new TapGestureRecognizer();
            // The cell's BindingContext is the group, not the view model, so the command path
            // starts from lstView's context; "." passes the group itself as the parameter. Tapping
            // anywhere on the header runs it.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExpandCollapseSearchKeyGroupCommand", source: lstView));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            header.GestureRecognizers.Add(tapGesture);

            var expandButton = CreateGroupHeaderButton("+");
            expandButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ExpandSearchKeyGroupCommand", source: lstView));
            expandButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The expand button shows while the group's IsCollapsed is true.
            expandButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCollapsed"));
            header.Children.Add(expandButton);

            var collapseButton = CreateGroupHeaderButton("-");
            collapseButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CollapseSearchKeyGroupCommand", source: lstView));
            collapseButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The converter comes from the "negator" resource; if neither dictionary has it,
            // FindStaticResource gives null and the binding passes IsCollapsed through unchanged.
            collapseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCollapsed", converter: (IValueConverter)FindStaticResource("negator")));
            header.Children.Add(collapseButton);

            var groupNameLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                Margin = new Thickness(0, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            groupNameLabel.SetBinding(Label.TextProperty, new Binding("GroupName"));
            groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
            header.Children.Add(groupNameLabel);

            grid.Children.Add(header);

            // The 40 height leaves room for the 38-high header buttons.
            return new ViewCell
            {
                Height = 40,
                View = grid
            };
        }

        /// <summary>
        /// One search key: its name, the input its kind takes (text, several lines, a date as
        /// text, a pick list, a linked document), the multiple-values and clear buttons. Each
        /// change runs ToggleUpdateSearchKeyCommand with the key, which marks the page for saving.
        /// </summary>
        private ViewCell CreateItemContent()
        {
            // The row's BindingContext is a SearchKey, so page-level properties and commands are
            // reached through the list view's BindingContext instead.
            Binding PageBinding(string path) => new Binding("BindingContext." + path, source: lstView);
            // The key reaches the page's ToggleUpdateSearchKeyCommand only once the row has its key.
            void Toggle(object sender)
            {
                if (((BindableObject)sender).BindingContext is Models.SearchKey key)
                {
                    (lstView.BindingContext as ViewModels.FileKeyPageViewModel)?.ToggleUpdateSearchKeyCommand.Execute(key);
                }
            }
            // Enables the input only while the page's IsEditable is true, and returns the same
            // view so it can wrap a constructor inline.
            T Changed<T>(T view) where T : View
            {
                view.SetBinding(IsEnabledProperty, PageBinding("IsEditable"));
                return view;
            }

            var layout = new StackLayout { Padding = new Thickness(10, 2), Spacing = 2 };
            var keyLabel = new Label();
            keyLabel.SetBinding(Label.TextProperty, new Binding("Key"));
            keyLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            layout.Children.Add(keyLabel);

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Plain text input for keys whose IsBasic is true; its placeholder is the value of
            // DataTypeKeyValueItem.
            var entry = Changed(new Entry { HorizontalOptions = LayoutOptions.FillAndExpand });
            entry.TextChanged += (sender, e) => Toggle(sender);
            // The entry, the numeric entry and the editor all bind TwoWay to the same Value. Only
            // the visible one is edited, but all three hold the same text.
            entry.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding("DataTypeKeyValueItem.Value"));
            entry.SetBinding(IsVisibleProperty, new Binding("IsBasic"));
            row.Children.Add(entry);

            // Keyboard.Numeric only changes the on-screen keyboard; the text still goes into Value
            // as a string with no check here.
            var numberEntry = Changed(new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, Keyboard = Keyboard.Numeric });
            numberEntry.TextChanged += (sender, e) => Toggle(sender);
            numberEntry.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay));
            numberEntry.SetBinding(Entry.PlaceholderProperty, new Binding("DataTypeKeyValueItem.Value"));
            numberEntry.SetBinding(IsVisibleProperty, new Binding("IsNumeric"));
            row.Children.Add(numberEntry);

            var editor = Changed(new Editor { HorizontalOptions = LayoutOptions.FillAndExpand, AutoSize = EditorAutoSizeOption.TextChanges });
            editor.TextChanged += (sender, e) => Toggle(sender);
            editor.SetBinding(Editor.TextProperty, new Binding("Value", BindingMode.TwoWay));
            editor.SetBinding(IsVisibleProperty, new Binding("IsMultiline"));
            row.Children.Add(editor);

            // Dates are typed as text into DateValue rather than Value; the fixed placeholder
            // shows the expected form, for example 2024-03-01.
            var dateEntry = Changed(new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, Placeholder = "yyyy-MM-dd" });
            dateEntry.TextChanged += (sender, e) => Toggle(sender);
            dateEntry.SetBinding(Entry.TextProperty, new Binding("DateValue", BindingMode.TwoWay));
            dateEntry.SetBinding(IsVisibleProperty, new Binding("IsDateType"));
            row.Children.Add(dateEntry);

            // ItemDisplayBinding shows each ValueList item by its own Value property, while
            // SelectedItem carries the whole item back to the key.
            var picker = Changed(new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, ItemDisplayBinding = new Binding("Value") });
            // A picker has no typed text, so a change of selected index is what passes the key to
            // Toggle.
            picker.SelectedIndexChanged += (sender, e) => Toggle(sender);
            picker.SetBinding(Picker.TitleProperty, new Binding("Key"));
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("ValueList"));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            picker.SetBinding(IsVisibleProperty, new Binding("IsComboType"));
            picker.Focused += Picker_Focused;
            picker.Unfocused += Picker_Unfocused;
            row.Children.Add(picker);

            var relationLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            relationLabel.SetBinding(Label.TextProperty, new Binding("RelationValue", stringFormat: "🔗  {0}"));
            relationLabel.SetBinding(IsVisibleProperty, new Binding("IsRelationType"));
            row.Children.Add(relationLabel);
            // The linked document comes back from the selector, not from typing, so the key's
            // value changing is what marks it for saving.
            var relationValue = new Label { IsVisible = false };
            relationValue.SetBinding(Label.TextProperty, new Binding("Value"));
            relationValue.PropertyChanged += (sender, e) =>
            {
                // The key is passed on only for relation keys, because the other kinds already
                // call Toggle from their own inputs when Value changes.
                if (e.PropertyName == Label.TextProperty.PropertyName && ((BindableObject)sender).BindingContext is Models.SearchKey { IsRelationType: true }) Toggle(sender);
            };
            row.Children.Add(relationValue);

            // Not wrapped in Changed, so this button, like the multiple-values button, stays
            // enabled whatever IsEditable is.
            var relationButton = new Button { Text = "…" };
            relationButton.SetBinding(Button.CommandProperty, PageBinding("ShowDocumentSelectorCommand"));
            relationButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            relationButton.SetBinding(IsVisibleProperty, new Binding("IsRelationType"));
            row.Children.Add(relationButton);

            // The label text is translated once, when the cell is built; it is a plain string and
            // does not follow a later change of language.
            var multipleButton = new Button { Text = (string)((IMarkupExtension)new TranslateExtension { Text = "MultipleValues" }).ProvideValue(null) };
            multipleButton.SetBinding(Button.CommandProperty, PageBinding("AlterMultipleKeyValuesCommand"));
            multipleButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            multipleButton.SetBinding(IsVisibleProperty, new Binding("ContainMultipleKeyValues"));
            row.Children.Add(multipleButton);

            var clearButton = new Button { Text = "✕" };
            clearButton.SetBinding(Button.CommandProperty, PageBinding("ClearSearchKeyValueCommand"));
            clearButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The clear button is hidden, rather than disabled, while the page is not editable.
            clearButton.SetBinding(IsVisibleProperty, PageBinding("IsEditable"));
            row.Children.Add(clearButton);

            layout.Children.Add(row);
            return new ViewCell { View = layout };
        }

        /// <summary>
        /// Shared by the expand and collapse buttons so both have the same fixed gray look and
        /// size.
        /// </summary>
        private static Button CreateGroupHeaderButton(string text)
        {
            return new Button
            {
                Text = text,
                BackgroundColor = Color.FromHex("#888888"),
                TextColor = Color.Black,
                CornerRadius = 0,
                FontSize = 15,
                WidthRequest = 22,
                HeightRequest = 38,
                Padding = new Thickness(2),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        private object FindStaticResource(string key)
        {
            // The page's own resources come first, so a key defined both there and in the
            // application gives the page's value.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // No match in either dictionary, or no current application, gives null, which callers
            // cast and use as is.
            return null;
        }
    }
}
