/*
 * Code-behind for a conference management page: the constructor gives its two list views their
 * templates, back presses ask the view model to close open panels before leaving, and a failed
 * icon load asks the view model to reload. Templates built in code take styles as dynamic
 * resources and converters by key.
 */
using System;
using ChatPointX.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace ChatPointX.Views
{
	public partial class ConferenceManagementPage : ContentPage, IDestructible
	{
		public ConferenceManagementPage()
		{
			InitializeComponent();
			lstView.ItemTemplate = CreateUserItemTemplate();
			lstViewContact.GroupHeaderTemplate = CreateGroupHeaderTemplate();
			// Each contact cell is created with the contact list view and this page in
			// parentValues.
			lstViewContact.ItemTemplate = new DataTemplate(() => new GroupCellTemplate { parentValues = new object[] { lstViewContact, this } }.LoadDataTemplate());
		}

		protected override bool OnBackButtonPressed()
		{
			// Each press closes one thing over the list; back then leaves the page.
			var vm = (ConferenceManagementPageViewModel)BindingContext;
			// The checks run in a fixed order, so if the confirm popup and the icon view are both
			// open, one press cancels only the popup and a second press hides the icon view.
			if (vm.ShowConfirmPopup)
			{
				vm.CancelConfirmPopup();
				return true;
			}
			else if (vm.IsIconViewVisible)
			{
				vm.HideIconView();
				return true;
			}
			else if (vm.ShowConferenceDescription)
			{
				vm.CancelUpdateConferenceDescription();
				return true;
			}
			else if (vm.IsShowContactList)
			{
				vm.HideContactListCommand.Execute(null);
				return true;
			}
			// The default back handling runs only when none of the four panels is showing.
			return base.OnBackButtonPressed();
		}

		private void ConferenceIcon_Error(object sender, CachedImageEvents.ErrorEventArgs e)
		{
			((ConferenceManagementPageViewModel)BindingContext).ReloadIconCommand.Execute(null);
		}

		void IDestructible.Destroy()
		{
		}

		private DataTemplate CreateCompanyHeaderTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				grid.SetDynamicResource(VisualElement.StyleProperty, "ListViewStyle");
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

				var header = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(2)
				};
				header.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderStyle");
				Grid.SetColumn(header, 0);
				Grid.SetRow(header, 0);
				// The header's visibility comes from IsInvitation passed through the converter
				// found under "negator"; if no converter is found, the binding has none.
				header.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInvitation", converter: FindConverter("negator")));

				var companyLabel = new Label();
				companyLabel.SetBinding(Label.TextProperty, "CompanyName");
				companyLabel.SetDynamicResource(VisualElement.StyleProperty, "GroupHeaderTextStyle");
				companyLabel.FontAttributes = FontAttributes.Bold;
				companyLabel.FontSize = 13;
				companyLabel.Margin = new Thickness(15, 0, 0, 0);
				companyLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
				companyLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				header.Children.Add(companyLabel);

				grid.Children.Add(header);

				return new ViewCell
				{
					Height = 40,
					View = grid
				};
			});
		}

		/// <summary>
		/// Page resources are searched before application resources, so a page entry wins; a
		/// missing key, or one that maps to something other than an IValueConverter, gives null.
		/// </summary>
		private IValueConverter FindConverter(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as IValueConverter;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as IValueConverter;
			return null;
		}
	}
}
