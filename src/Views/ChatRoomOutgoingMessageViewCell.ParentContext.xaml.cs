/*
 * Adds a bindable ParentContext property, typed as object, to the outgoing chat message cell.
 */
using ChatPointX.Models;
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
	public partial class ChatRoomOutgoingMessageViewCell : ViewCell {
		/// <summary>
		/// It defaults to null, binds one way without validation, and calls
		/// OnParentContextPropertyChanged when the value changes.
		/// </summary>
		public static readonly BindableProperty ParentContextProperty =
			BindableProperty.Create (
				"ParentContext",
				typeof (object),
				typeof (ChatRoomOutgoingMessageViewCell),
				null,
				BindingMode.OneWay,
				null, OnParentContextPropertyChanged);
		}
}
