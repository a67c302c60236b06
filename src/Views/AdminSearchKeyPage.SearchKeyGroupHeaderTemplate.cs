/*
 * Builds the header row for each search-key group in the page's grouped list: a fixed-height
 * ViewCell wrapping a four-column Grid with expand/collapse buttons, the group name, up/down
 * arrows and a "more" image button. Every control's command is read from the BindingContext of the
 * element named "lstView", and its parameter is the group item itself, so the page's view model
 * does the work and learns which group was touched. FindByName and FindResource resolve that
 * element and the "negator" converter by walking parentValues while the cell is being built.
 */
namespace ChatPointX.Views {
public partial class AdminSearchKeyPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
    
    private sealed partial class SearchKeyGroupHeaderTemplate {

        /// <summary>
        /// Creates a new cell tree on every call and returns it as object. No controls are shared
        /// between headers. The "lstView" and "negator" lookups run during each build, so they see
        /// whatever parentValues holds at that moment.
        /// </summary>
        internal object LoadDataTemplate() {
            var headerCell = new global::Xamarin.Forms.ViewCell() {
                Height = 40
            };
            // A fresh name scope on each cell keeps any names registered inside one header apart
            // from those of other headers and of the page.
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(headerCell, new global::Xamarin.Forms.Internals.NameScope());
            var view = new global::Xamarin.Forms.Grid() {
                ColumnSpacing = 0
            };
            // A dynamic resource looks the style up by key and reapplies it if the resource under
            // "GroupHeaderStyle" is replaced later.
            view.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderStyle");
            view.Padding = new global::Xamarin.Forms.Thickness(0);
            // Columns are star, 30, 60 and 40 wide. On a 360-wide row the star column gets 360 −
            // 130 = 230.
            view.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition {Width=new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star)});
            view.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition {Width=new global::Xamarin.Forms.GridLength(30)});
            view.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition {Width=new global::Xamarin.Forms.GridLength(60)});
            view.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition {Width=new global::Xamarin.Forms.GridLength(40)});
            view.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition {Height=new global::Xamarin.Forms.GridLength(40)});
            view.GestureRecognizers.Add(new global::Xamarin.Forms.TapGestureRecognizer());
            {
                var toggleAndNameStack = new global::Xamarin.Forms.StackLayout() {
                    Orientation = global::Xamarin.Forms.StackOrientation.Horizontal
                };
                // The toggle-and-name stack spans columns 0 and 1. In the 360-wide example the
                // name area gets 230 + 30 = 260.
                global::Xamarin.Forms.Grid.SetColumn(toggleAndNameStack, 0);
                global::Xamarin.Forms.Grid.SetColumnSpan(toggleAndNameStack, 2);
                {
                    var expandButton = new global::Xamarin.Forms.Button {
                        Text = "+"
                        , BackgroundColor = global::Xamarin.Forms.Color.FromRgba(136, 136, 136, 255)
                        , TextColor = global::Xamarin.Forms.Color.FromRgba(0, 0, 0, 255)
                        , CornerRadius = 0
                        , FontSize = 15
                        , WidthRequest = 22
                        , HeightRequest = 38
                        , Padding = new global::Xamarin.Forms.Thickness(2)
                        , HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start
                        , VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                    };
                    // The binding source is the list element, not the cell. The path therefore
                    // reaches the command on the list's BindingContext, while the cell's own
                    // context is the group item, which has no such command.
                    expandButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.ExpandSearchKeyGroupCommand", source: FindByName("lstView")));
                    // The "." path passes the whole group item as the command parameter, so the
                    // command knows which group to expand.
                    expandButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                    // The "+" button shows only while the group's IsCollapsed value is true.
                    expandButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("IsCollapsed"));
                    toggleAndNameStack.Children.Add(expandButton);
                    var collapseButton = new global::Xamarin.Forms.Button {
                        Text = "-"
                        , BackgroundColor = global::Xamarin.Forms.Color.FromRgba(136, 136, 136, 255)
                        , TextColor = global::Xamarin.Forms.Color.FromRgba(0, 0, 0, 255)
                        , CornerRadius = 0
                        , FontSize = 15
                        , WidthRequest = 22
                        , HeightRequest = 38
                        , Padding = new global::Xamarin.Forms.Thickness(2)
                        , HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start
                        , VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                    };
                    collapseButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.CollapseSearchKeyGroupCommand", source: FindByName("lstView")));
                    collapseButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                    // The "-" button binds the same IsCollapsed value but runs it through the
                    // "negator" converter. If FindResource does not find that key, it returns null
                    // and the cast leaves the binding with no converter.
                    collapseButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("IsCollapsed", converter: (global::Xamarin.Forms.IValueConverter)FindResource("negator")));
                    toggleAndNameStack.Children.Add(collapseButton);
                    var groupNameLabel = new global::Xamarin.Forms.Label();
                    groupNameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("GroupName"));
                    groupNameLabel.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                    // The style key is resolved dynamically, like the grid's style. The font is
                    // then assigned directly on the label.
                    groupNameLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "GroupHeaderTextStyle");
                    #pragma warning disable CS0618
                    // FontTypeConverter parses the string "Bold,13" into a bold font of size 13.
                    groupNameLabel.Font = (global::Xamarin.Forms.Font)new global::Xamarin.Forms.FontTypeConverter().ConvertFromInvariantString("Bold,13");
                    #pragma warning restore CS0618
                    groupNameLabel.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
                    // Tail truncation keeps a long group name on one line, so the row stays at its
                    // 40 height.
                    groupNameLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation;
                    groupNameLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                    groupNameLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                    groupNameLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
                    var tapGesture = new global::Xamarin.Forms.TapGestureRecognizer();
                    // Tapping the name runs a single toggle command, separate from the "+" and "-"
                    // buttons. It gets the same group item as its parameter.
                    tapGesture.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.ExpandCollapseSearchKeyGroupCommand", source: FindByName("lstView")));
                    tapGesture.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                    groupNameLabel.GestureRecognizers.Add(tapGesture);
                    toggleAndNameStack.Children.Add(groupNameLabel);
                    view.Children.Add(toggleAndNameStack);
                    var moveButtonsStack = new global::Xamarin.Forms.StackLayout() {
                        Orientation = global::Xamarin.Forms.StackOrientation.Horizontal
                    };
                    // Both arrows sit in the 60-wide column 2. Each requests width 20 and is drawn
                    // at 1.3 scale, so each looks about 26 wide.
                    global::Xamarin.Forms.Grid.SetColumn(moveButtonsStack, 2);
                    {
                        var moveUpButton = new global::Xamarin.Forms.Button {
                            Text = "▲"
                            , BackgroundColor = global::Xamarin.Forms.Color.Transparent
                            , TextColor = global::Xamarin.Forms.Color.FromRgba(255, 255, 255, 255)
                            , HeightRequest = 38
                            , WidthRequest = 20
                            , Padding = new global::Xamarin.Forms.Thickness(2)
                            , Scale = 1.3
                            , Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0)
                            , HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand
                            , VerticalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand
                        };
                        // Move-up and move-down pass the group item to separate view-model
                        // commands. The commands do any reordering, not this template.
                        moveUpButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.MoveUpSearchKeyGroupCommand", source: FindByName("lstView")));
                        moveUpButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                        moveButtonsStack.Children.Add(moveUpButton);
                        var moveDownButton = new global::Xamarin.Forms.Button {
                            Text = "▼"
                            , BackgroundColor = global::Xamarin.Forms.Color.Transparent
                            , TextColor = global::Xamarin.Forms.Color.FromRgba(255, 255, 255, 255)
                            , HeightRequest = 38
                            , WidthRequest = 20
                            , Padding = new global::Xamarin.Forms.Thickness(2)
                            , Scale = 1.3
                            , Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0)
                            , HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand
                            , VerticalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand
                        };
                        moveDownButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.MoveDownSearchKeyGroupCommand", source: FindByName("lstView")));
                        moveDownButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                        moveButtonsStack.Children.Add(moveDownButton);
                        view.Children.Add(moveButtonsStack);
                        // The "more" image button requests 25×25 and is centred in the 40-wide
                        // column 3. AspectFit keeps the image's proportions inside that box.
                        var moreButton = new global::Xamarin.Forms.ImageButton {
                            Source = "cp_more_w.png"
                            , BackgroundColor = global::Xamarin.Forms.Color.Transparent
                            , HeightRequest = 25
                            , WidthRequest = 25
                            , Aspect = global::Xamarin.Forms.Aspect.AspectFit
                            , HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                            , VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                        };
                        global::Xamarin.Forms.Grid.SetColumn(moreButton, 3);
                        // Like the other controls, this button reads its command from the list's
                        // BindingContext and passes the group item as the parameter.
                        moreButton.SetBinding(global::Xamarin.Forms.ImageButton.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.ShowSearchKeyGroupMoreActionsCommand", source: FindByName("lstView")));
                        moreButton.SetBinding(global::Xamarin.Forms.ImageButton.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                        view.Children.Add(moreButton);
                    }
                }
            }
            // The grid becomes the cell's only view. The cell's Height of 40 matches the grid's
            // single 40-high row.
            headerCell.View = view;
            return headerCell;
        }

        /// <summary>
        /// Walks parentValues in order and returns the first match. Entries that are not
        /// BindableObject, or that have no name scope, are skipped. Returns null when no scope
        /// knows the name.
        /// </summary>
        private object FindByName(string name) {
            foreach (var parent in parentValues) {
                if (parent is global::Xamarin.Forms.BindableObject bindable) {
                    var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                    // The null-conditional call covers objects with no name scope attached, so
                    // they are passed over instead of throwing.
                    var found = scope?.FindByName(name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks each VisualElement in parentValues in order, then the current application's
        /// resources. The first dictionary holding the key wins. If none has it, the result is
        /// null.
        /// </summary>
        private object FindResource(string key) {
            foreach (var parent in parentValues) {
                // Only each element's own Resources dictionary is queried. Entries that are not
                // VisualElement, or whose Resources is null, are skipped.
                if (parent is global::Xamarin.Forms.VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    return value;
            }
            // The application-level lookup runs only after every entry in parentValues has missed.
            // Application.Current may be null, which the null-conditional check below handles.
            var application = global::Xamarin.Forms.Application.Current;
            if (application?.Resources != null && application.Resources.TryGetValue(key, out var appValue))
                return appValue;
            return null;
        }
    }
}
}
