/*
 * Code-behind for a group detail page. It builds the member list rows in code, lets the back
 * button close the view model's open overlays before leaving, and asks the view model to reload
 * the group icon when loading it fails. Each row's controls bind to the item's Data and Selected
 * values. Row commands and the admin check instead bind to the BindingContext of a page element
 * found by name, so one view model serves every row. The handlers cast BindingContext to
 * GroupDetailPageViewModel, so it must be that type.
 */
using System;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
namespace ChatPointX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupDetailPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible
	{
		public GroupDetailPage()
		{
			InitializeComponent();
			// Each cell gets its own template instance, with the list ahead of the page in
			// parentValues, so name and resource lookups search the list before the page.
			lstView.ItemTemplate = new DataTemplate(() => new GroupMemberCellTemplate { parentValues = new object[] { lstView, this } }.LoadDataTemplate());
		}

		/// <summary>
		/// Returning true consumes the press. The icon view is checked before the description
		/// editor, so if both are open, one press closes only the icon view.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			// The large icon and the description editor close first; back then leaves the page.
			var vm = (GroupDetailPageViewModel)BindingContext;
			if (vm.IsIconViewVisible)
			{
				vm.HideIconView();
				return true;
			}
			else if (vm.ShowGroupDescription)
			{
				vm.CancelUpdateGroupDescription();
				return true;
			}
			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// Runs ReloadIconCommand with a null parameter when the cached group image raises its
		/// error event.
		/// </summary>
		private void GroupIcon_Error(object sender, CachedImageEvents.ErrorEventArgs e)
		{
			((GroupDetailPageViewModel)BindingContext).ReloadIconCommand.Execute(null);
		}

		/// <summary>
		/// Prism calls this on teardown; the page holds nothing of its own to release here.
		/// </summary>
		void global::Prism.Navigation.IDestructible.Destroy()
		{
		}

		private sealed partial class GroupMemberCellTemplate
		{
			/// <summary>
			/// Search order for FindReference and FindResource; the first match wins.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds one row: a ViewCell holding a grid whose columns are 75 units for the icon,
			/// star width for the name, 60 for the member switch and 30 for the more button.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();

				var grid = new Grid
				{
					ColumnSpacing = 5,
					RowSpacing = 5,
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var userIcon = new CachedImage
				{
					Aspect = global::Xamarin.Forms.Aspect.AspectFill,
					WidthRequest = 45,
					HeightRequest = 45,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					DownsampleToViewSize = true,
				};
				Grid.SetColumn(userIcon, 0);
				userIcon.SetBinding(CachedImage.SourceProperty, "Data.UserIconImageSource");
				userIcon.ErrorPlaceholder = "cp_user_unknown.png";
				userIcon.LoadingPlaceholder = "cp_user_unknown.png";
				userIcon.CacheDuration = TimeSpan.FromDays(7);
				userIcon.RetryCount = 1;
				// The transformations are bound to the same path as the source, through the
				// "transformer" converter; if that resource is absent, the `as` cast gives null
				// and the binding runs without a converter.
				userIcon.SetBinding(CachedImage.TransformationsProperty, new Binding("Data.UserIconImageSource", converter: FindResource("transformer") as IValueConverter));
				grid.Children.Add(userIcon);

				var adminBadge = new Image
				{
					Source = "group_admin.png",
					WidthRequest = 18,
					HeightRequest = 18,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.End,
				};
				// Shares column 0 with the user icon and sits at its top-right corner, shown only
				// when Data.GroupAdmin is true.
				Grid.SetColumn(adminBadge, 0);
				adminBadge.SetBinding(VisualElement.IsVisibleProperty, "Data.GroupAdmin");
				grid.Children.Add(adminBadge);

				var nameLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				Grid.SetColumn(nameLayout, 1);

				var userNameLabel = new Label();
				userNameLabel.SetBinding(Label.TextProperty, "Data.UserName");
				userNameLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
				userNameLabel.Font = Font.SystemFontOfSize(15);
				userNameLabel.HorizontalOptions = LayoutOptions.Start;
				userNameLabel.VerticalOptions = LayoutOptions.Center;
				userNameLabel.Margin = new Thickness(10, 0, 0, 0);
				userNameLabel.FontAttributes = FontAttributes.Bold;
				nameLayout.Children.Add(userNameLabel);

				var userTypeLabel = new Label();
				userTypeLabel.SetBinding(Label.TextProperty, "Data.UserType");
				userTypeLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellContentLabelStyle");
				userTypeLabel.Font = Font.SystemFontOfSize(12);
				userTypeLabel.HorizontalOptions = LayoutOptions.Start;
				userTypeLabel.VerticalOptions = LayoutOptions.Center;
				userTypeLabel.Margin = new Thickness(10, 0, 0, 0);
				nameLayout.Children.Add(userTypeLabel);

				grid.Children.Add(nameLayout);

				// The named page element supplies the source for the bindings below that reach the
				// shared view model rather than the row item.
				var page = FindReference("group_detail_page");

				var toggleLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Fill,
					IsVisible = false,
				};
				Grid.SetColumn(toggleLayout, 2);
				toggleLayout.GestureRecognizers.Add(new TapGestureRecognizer());

				// The switch shows only when all three conditions hold: the viewer is owner or
				// admin, the row is not the current user, and the row is not a supervisor.
				var toggleTrigger = new MultiTrigger(typeof(StackLayout));
				toggleTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsOwnerOrAdmin", source: page), Value = "True" });
				toggleTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.IsCurrentUser"), Value = "False" });
				toggleTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.GroupSupervisor"), Value = "False" });
				toggleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				toggleLayout.Triggers.Add(toggleTrigger);

				var memberSwitch = new Switch();
				memberSwitch.SetBinding(Switch.IsToggledProperty, "Selected");
				memberSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
				var toggledBehavior = new EventToCommandBehavior { EventName = "Toggled" };
				// Each Toggled event also invokes the page view model's ToggleUpdateMemberCommand,
				// alongside the Selected binding above.
				toggledBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.ToggleUpdateMemberCommand", source: page));
				memberSwitch.Behaviors.Add(toggledBehavior);
				toggleLayout.Children.Add(memberSwitch);

				grid.Children.Add(toggleLayout);

				var moreButton = new ImageButton
				{
					CornerRadius = 0,
				};
				Grid.SetColumn(moreButton, 3);
				moreButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "alternate_background_color_2");
				moreButton.Source = "cp_more_w.png";
				moreButton.Padding = new Thickness(2);
				moreButton.IsVisible = false;
				moreButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ListGroupMemberMoreActionCommand", source: page));
				// "." passes the whole row item, not just Data, to the more-action command.
				moreButton.SetBinding(ImageButton.CommandParameterProperty, ".");

				// Needs all four conditions at once, so switching a member off (Selected false)
				// hides the button again. External members, the current user and supervisors never
				// see it.
				var moreTrigger = new MultiTrigger(typeof(ImageButton));
				moreTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.ExternalUser"), Value = "False" });
				moreTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "True" });
				moreTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.IsCurrentUser"), Value = "False" });
				moreTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Data.GroupSupervisor"), Value = "False" });
				moreTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				moreButton.Triggers.Add(moreTrigger);

				grid.Children.Add(moreButton);

				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// Walks parentValues in order and returns the first non-null FindByName hit from any
			/// bindable that has a name scope. Returns null if nothing matches.
			/// </summary>
			private object FindReference(string name)
			{
				foreach (var value in parentValues)
				{
					if (value is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
					{
						var found = scope.FindByName(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}

			/// <summary>
			/// Checks each visual element's own Resources in parentValues order, then falls back to
			/// the application's resources. Returns null when the key is found nowhere.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var value in parentValues)
				{
					if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
						return resource;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
					return appResource;
				return null;
			}
		}
	}
}
