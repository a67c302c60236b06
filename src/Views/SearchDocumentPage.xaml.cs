/*
 * Code-behind for a search page that gives its two lists their item templates, highlights a picker
 * while it has focus, and lets the back button close open panels before leaving.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchDocumentPage : ContentPage
	{
		/// <summary>
		/// Set by Picker_Focused and read back by Picker_Unfocused, so one saved pair serves every
		/// picker.
		/// </summary>
		Color prev_picker_background_color;
		Color prev_picker_text_color;

		public SearchDocumentPage()
		{
			InitializeComponent();
			// Each template gets the list and this page through parentValues.
			lstViewFileType.ItemTemplate = new DataTemplate(() => new FileTypeItemTemplate { parentValues = new object[] { lstViewFileType, this } }.LoadDataTemplate());
			lstViewSearchHistory.ItemTemplate = new DataTemplate(() => new SearchHistoryItemTemplate { parentValues = new object[] { lstViewSearchHistory, this } }.LoadDataTemplate());
		}

		void Picker_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			Picker picker = (Picker)sender;

			prev_picker_text_color = picker.TextColor;
			prev_picker_background_color = picker.BackgroundColor;

			// Setup for focused picker color.
			picker.BackgroundColor = Color.FromHex("#ffff11");
			picker.TextColor = Color.Black;
		}

		void Picker_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			Picker picker = (Picker)sender;

			// Reset for unfocused picker color.
			picker.BackgroundColor = prev_picker_background_color;
			picker.TextColor = prev_picker_text_color;
		}

		protected override bool OnBackButtonPressed()
		{
			// Back first closes the search history, then the file content help; returning true
			// consumes the press and keeps the page.
			ViewModels.SearchDocumentPageViewModel viewModel = (ViewModels.SearchDocumentPageViewModel)BindingContext;

			if (viewModel.IsSearchHistoryVisible)
			{
				viewModel.ToggleSearchHistory();

				return true;
			}

			if (viewModel.IsFileContentHelpVisible)
			{
				viewModel.HideFileContentHelp();

				return true;
			}

			return base.OnBackButtonPressed();
		}

		~SearchDocumentPage()
		{
		}
	}
}
