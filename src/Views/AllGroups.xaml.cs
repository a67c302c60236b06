/*
 * Shows a page listing groups whose add-group toolbar item is present only when
 * `Settings.IsExternal` is false and `Settings.AllowCreateCpGroup` is true. The constructor keeps
 * a reference to that item, so `OnAppearing` can remove it or put it back each time the page is
 * shown. The two nested loaders supply the list's templates: section headers come from the page's
 * `CreateGroupHeaderTemplate`, and rows are built in code as view cells. Those rows bind to
 * `ImageSource`, `GroupName`, `Target.IsConference` and `Description` on each item.
 */
using ChatPointX.Helpers;
using ChatPointX.ViewModels;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllGroups : ContentPage
    {
        private ToolbarItem _add_group_toolbar_item;
        private ListView lstView;
        public AllGroups()
        {
            InitializeComponent();
            // The item is taken by position, so the markup must declare at least one toolbar item,
            // with the add-group item first. The stored reference is what lets the item be
            // inserted again after removal.
            _add_group_toolbar_item = ToolbarItems[0];

            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                ToolbarItems.Remove(_add_group_toolbar_item);
            }
        }

        protected override void OnAppearing()
        {
            // The settings are read again on every appearance, so a change made while the page was
            // off screen takes effect here.
            if (Settings.IsExternal || !Settings.AllowCreateCpGroup)
            {
                // Removal happens only when the item is present, and insertion below only when it
                // is absent, so the item never appears twice.
                if (ToolbarItems.Contains(_add_group_toolbar_item))
                {
                    ToolbarItems.Remove(_add_group_toolbar_item);
                }
            }
            else if(!ToolbarItems.Contains(_add_group_toolbar_item))
            {
                // Index 0 puts the item back at the position it held in the markup.
                ToolbarItems.Insert(0, _add_group_toolbar_item);
            }
        }

        ~AllGroups()
        {
        }

        /// <summary>Makes the list's section headers from CreateGroupHeaderTemplate.</summary>
        class GroupHeaderTemplateLoader
        {
            public object[] parentValues;
            public AllGroups root;

            /// <summary>
            /// `root` must be set before this runs. Each call creates new header content.
            /// </summary>
            public object LoadDataTemplate() => root.CreateGroupHeaderTemplate().CreateContent();
        }

        /// <summary>
        /// Makes the list's rows: a group's or invitation's picture, its name with the conference
        /// mark for a conference, and its description.
        /// </summary>
        class GroupItemTemplateLoader
        {
            public object[] parentValues;
            public AllGroups root;

            public object LoadDataTemplate()
            {
                // The layout has a 90-unit picture column beside a column that takes the remaining
                // width. Its rows are a 40-unit title row above a description row that fills the
                // rest of the cell.
                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var icon = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 64,
                    HeightRequest = 64,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = "cp_loading_img.png",
                    LoadingPlaceholder = "cp_loading_img.png",
                    CacheDuration = TimeSpan.FromDays(7),
                    RetryCount = 1
                };
                icon.SetBinding(CachedImage.SourceProperty, "ImageSource");
                // `Transformations` binds to the same `ImageSource` through the page resource
                // `transformer`. Without that key, the resource lookup throws when a row is
                // created.
                icon.SetBinding(CachedImage.TransformationsProperty, new Binding("ImageSource", converter: (IValueConverter)root.Resources["transformer"]));
                // The picture sits in column 0 and spans both rows, from left 0 to right 1 and
                // from top 0 to bottom 2.
                grid.Children.Add(icon, 0, 1, 0, 2);

                var title = new StackLayout { Orientation = StackOrientation.Horizontal };
                var name = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
                name.SetBinding(Label.TextProperty, "GroupName");
                name.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                title.Children.Add(name);
                var conference = new Image
                {
                    Source = "cp_conference_g.png",
                    Aspect = Aspect.Fill,
                    WidthRequest = 32,
                    HeightRequest = 22,
                    Opacity = 0.9,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 5, 5, 0)
                };
                // The path goes through `Target`, so the conference mark shows only when the
                // item's `Target.IsConference` is true.
                conference.SetBinding(VisualElement.IsVisibleProperty, "Target.IsConference");
                title.Children.Add(conference);
                grid.Children.Add(title, 1, 0);

                // Long descriptions stop at two lines, with the end truncated.
                var description = new Label { MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
                description.SetBinding(Label.TextProperty, "Description");
                description.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
                grid.Children.Add(description, 1, 1);

                // A new cell and view tree is built on each call, so rows never share views.
                return new ViewCell { View = grid };
            }
        }
    }
}
