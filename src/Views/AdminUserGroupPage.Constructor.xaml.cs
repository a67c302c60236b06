/*
 * Builds the cell and group-header templates for the page's two lists in code, and clears the
 * title view when the page is destroyed. Group rows come from CreateGroupItemCell, and every other
 * template comes from a template object that receives the page and the list it serves. In each
 * group row, the content bindings read through the item's Data path. The row's switch binds to the
 * item's own Selected value. Two triggers tighten the row's layout when the description is an
 * empty string.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class AdminUserGroupPage : ContentPage, IDestructible
    {
        public AdminUserGroupPage()
        {
            // This call must come first: it creates lstView and lstViewContact, which the template
            // assignments below use.
            InitializeComponent();
            // The lists' cells, built in code: the user's groups (with their owners as headers)
            // and the user's direct contacts.
            lstView.ItemTemplate = new DataTemplate(CreateGroupItemCell);
            // Each template object gets its own parentValues array naming its list, so the group
            // and contact lists never share one.
            lstView.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplate { root = this, parentValues = new object[] { lstView, this } }.LoadDataTemplate);
            lstViewContact.ItemTemplate = new DataTemplate(new GroupCellTemplate { root = this, parentValues = new object[] { lstViewContact, this } }.LoadDataTemplate);
            lstViewContact.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplate { root = this, parentValues = new object[] { lstViewContact, this } }.LoadDataTemplate);
        }

        /// <summary>
        /// Removes the title view from the navigation bar on teardown; any exception is swallowed
        /// so destruction carries on.
        /// </summary>
        void IDestructible.Destroy()
        {
            try
            {
                NavigationPage.SetTitleView(this, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The DataTemplate calls this for each cell the list creates, so every row gets its own
        /// fresh view tree.
        /// </summary>
        private ViewCell CreateGroupItemCell()
        {
            var cell = new ViewCell { Height = 72 };

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Column widths of 90, star and 70 hold the image, the text and the switch; the rows
            // of 24, 20 and 30 hold the name, the description and the role.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            // The same placeholder shows while loading and on failure; images stay cached for
            // seven days, get one retry and are decoded at view size.
            var groupImage = new CachedImage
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
            Grid.SetColumn(groupImage, 0);
            Grid.SetRowSpan(groupImage, 3);
            groupImage.SetBinding(CachedImage.SourceProperty, "Data.ImageSource");

            // Looks in the page's resources first, then the application's; if neither has the
            // entry, the cast yields null and the binding passes ImageSource through unconverted.
            object transformer;
            if (!Resources.TryGetValue("transformer", out transformer))
                Application.Current.Resources.TryGetValue("transformer", out transformer);
            groupImage.SetBinding(CachedImage.TransformationsProperty,
                new Binding("Data.ImageSource", converter: transformer as IValueConverter));
            grid.Children.Add(groupImage);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(header, 1);
            // Fires only when Description equals an empty string (a null description does not
            // match); the header then spans the name and description rows.
            var headerTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("Data.Description"),
                Value = ""
            };
            headerTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 2 });
            header.Triggers.Add(headerTrigger);

            var groupNameLabel = new Label();
            groupNameLabel.SetBinding(Label.TextProperty, "Data.GroupName");
            groupNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
            groupNameLabel.Margin = new Thickness(5, 3, 5, 0);
            groupNameLabel.HorizontalOptions = LayoutOptions.Center;
            groupNameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            header.Children.Add(groupNameLabel);

            var conferenceImage = new Image
            {
                Source = "cp_conference_g.png",
                Aspect = Aspect.Fill,
                WidthRequest = 32,
                HeightRequest = 22,
                Opacity = 0.9,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // The conference icon shows only while the item's Target reports a connected
            // conference.
            conferenceImage.SetBinding(VisualElement.IsVisibleProperty, "Data.Target.IsConnectedConference");
            header.Children.Add(conferenceImage);
            grid.Children.Add(header);

            var descriptionLabel = new Label();
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, "Data.Description");
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            descriptionLabel.Margin = new Thickness(6, 0, 0, 0);
            descriptionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            // The description is held to one small, faded line, cut off at the end.
            descriptionLabel.FontSize = 12;
            descriptionLabel.MaxLines = 1;
            descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            descriptionLabel.Opacity = 0.65;
            grid.Children.Add(descriptionLabel);

            var roleLabel = new Label();
            Grid.SetRow(roleLabel, 2);
            Grid.SetColumn(roleLabel, 1);
            roleLabel.SetBinding(Label.TextProperty, "Data.GroupRoleDescription");
            roleLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
            roleLabel.Margin = new Thickness(5, 0, 0, 0);
            roleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            // When the description is empty, the role label moves to the top of its row, so it
            // sits right under the enlarged header.
            var roleTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Data.Description"),
                Value = ""
            };
            roleTrigger.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            roleLabel.Triggers.Add(roleTrigger);
            grid.Children.Add(roleLabel);

            var selectedSwitch = new Switch();
            Grid.SetRowSpan(selectedSwitch, 3);
            Grid.SetColumn(selectedSwitch, 2);
            // IsToggled binds two-way by default, so flipping the switch writes straight back to
            // the item's Selected.
            selectedSwitch.SetBinding(Switch.IsToggledProperty, "Selected");
            selectedSwitch.HorizontalOptions = LayoutOptions.Start;
            selectedSwitch.VerticalOptions = LayoutOptions.Center;
            selectedSwitch.Margin = new Thickness(5, 5, 5, 5);
            grid.Children.Add(selectedSwitch);

            cell.View = grid;
            return cell;
        }
    }
}
