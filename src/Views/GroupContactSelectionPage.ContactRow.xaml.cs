/*
 * Builds, in code, the row shown for each entry in the group contact selection list: a ViewCell
 * holding a four-column, two-row Grid. The cell's binding context supplies a Data object and a
 * Selected value. Data's group name, description, image source, IsGroupCreated and
 * Target.IsDisconnected values feed the child views, while Selected combines with Settings.Theme
 * in triggers that recolour the row. The avatar's transformations come from a "transformer"
 * converter, looked up in the page resources first and then in the application resources.
 */
using System;
using ChatPointX.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Views {
    public partial class GroupContactSelectionPage : ContentPage {
        /// <summary>
        /// Each call builds a new cell and view tree, so no state is shared between rows; all
        /// content arrives through bindings once the cell gets its binding context.
        /// </summary>
        private ViewCell CreateGroupContactCell () {
            ViewCell result = new ViewCell ();
            result.Height = 60;

            // Column widths are 75 for the avatar, a star column taking the remaining width, then
            // 100 and 30 fixed. The two star rows split the 60-unit height evenly: 60 minus the
            // 5-unit row spacing leaves 55, so each row gets 27.5.
            Grid grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(75,GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star) },
                },
            };

            // Dims the whole row, children included, to half opacity while Data.IsGroupCreated
            // matches "False"; once the condition stops holding, the setter is undone and opacity
            // returns to its default.
            var opacityTrigger = new MultiTrigger(typeof(Grid));
            opacityTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("Data.IsGroupCreated"),
                Value = "False"
            });
            opacityTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
            grid.Triggers.Add(opacityTrigger);

            // The three selection triggers differ only in the theme value they expect. Themes "0"
            // and "1" give a selected row the same #ccccff background, and theme "2" gives
            // #888822. Both conditions must hold, so any other theme value, or a Selected that is
            // not true, leaves the default background.
            var triggerItem1 = new MultiTrigger(typeof(Grid));
            triggerItem1.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(".", source: Settings.Theme),
                Value = "0"
            });
            // Selected is read from the binding context itself, not through Data like the other
            // paths.
            triggerItem1.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("Selected"),
                Value = "true"
            });
            triggerItem1.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ccccff") });
            grid.Triggers.Add(triggerItem1);

            var triggerItem2 = new MultiTrigger(typeof(Grid));
            triggerItem2.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(".", source: Settings.Theme),
                Value = "1"
            });
            triggerItem2.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("Selected"),
                Value = "true"
            });
            triggerItem2.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ccccff") });
            grid.Triggers.Add(triggerItem2);

            var triggerItem3 = new MultiTrigger(typeof(Grid));
            triggerItem3.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(".", source: Settings.Theme),
                Value = "2"
            });
            triggerItem3.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("Selected"),
                Value = "true"
            });
            triggerItem3.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#888822") });
            grid.Triggers.Add(triggerItem3);

            // Both placeholders use the same unknown-user image, shown while loading and after a
            // failure; cached images last seven days, and a failed load is retried once.
            var image = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 45,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                ErrorPlaceholder = "cp_user_unknown.png",
                LoadingPlaceholder = "cp_user_unknown.png",
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 1
            };
            Grid.SetColumn(image, 0);
            // Spanning both rows of the first column centres the avatar vertically across the
            // whole cell.
            Grid.SetRowSpan(image, 2);
            image.SetBinding(CachedImage.SourceProperty, "Data.ImageSource");

            object transformer;
            // If neither resource dictionary has the key, or Application.Current is null,
            // transformer stays null; the as cast then leaves the binding with no converter.
            if (!Resources.TryGetValue("transformer", out transformer))
                Application.Current?.Resources.TryGetValue("transformer", out transformer);
            // The same ImageSource path feeds this binding, so the converter receives the image
            // source and returns the value used as the transformation list.
            image.SetBinding(CachedImage.TransformationsProperty,
                new Binding("Data.ImageSource", converter: transformer as IValueConverter));
            grid.Children.Add(image);

            var textStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The text spans columns 1 and 2, the star column plus the 100-unit one, across both
            // rows; nothing else occupies column 2.
            Grid.SetColumn(textStack, 1);
            Grid.SetColumnSpan(textStack, 2);
            Grid.SetRowSpan(textStack, 2);

            var groupNameLabel = new Label
            {
                Font = Font.SystemFontOfSize(15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            groupNameLabel.SetBinding(Label.TextProperty, "Data.GroupName");
            // The style is resolved as a dynamic resource and reapplied if that resource is
            // replaced; values set directly above, such as the font, take precedence over its
            // setters.
            groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            textStack.Children.Add(groupNameLabel);

            var descriptionLabel = new Label
            {
                Font = Font.SystemFontOfSize(12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Data.Description");
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            textStack.Children.Add(descriptionLabel);

            grid.Children.Add(textStack);

            var disconnectedButton = new ImageButton
            {
                Source = "cp_linkbreak_g.png",
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 1
            };
            // The icon sits in row 0 of the 30-unit last column, so it appears at the top right
            // and only while Data.Target.IsDisconnected is true.
            Grid.SetRow(disconnectedButton, 0);
            Grid.SetColumn(disconnectedButton, 3);
            disconnectedButton.SetBinding(VisualElement.IsVisibleProperty, "Data.Target.IsDisconnected");
            grid.Children.Add(disconnectedButton);

            result.View = grid;

            return result;
        }
    }

}
