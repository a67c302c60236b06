/*
 * Declares two sealed nested template classes inside the page, each holding an object array of
 * parent values and a reference to the enclosing page instance.
 */
namespace ChatPointX.Views {
	
	
	public partial class AdminUserGroupPage : global::Xamarin.Forms.ContentPage, global::Prism.Navigation.IDestructible {
		
		private
		
		sealed
		
		partial class GroupHeaderTemplate
		{
			internal
			
			object[] parentValues;
			
			internal AdminUserGroupPage root;
		}

		private
		
		sealed
		
		partial class GroupCellTemplate
		{
			internal
			
			object[] parentValues;
			
			internal AdminUserGroupPage root;
		}
	}
}
