/*
 * Builds a forward payload from either a stored document or a chat message, recording the sender's
 * host, token, account key and source folder with the attached file's details. Both constructors
 * take the master file's id and host when its master id is positive, otherwise the item's own id
 * and the company host.
 */
namespace ChatPointX.Models
{
	public class ForwardMessage : Prism.Mvvm.BindableBase
	{
	    public long FromFolderID;
	    public long ID;
	    public long FileID;
	    public double FileSize;
	    public bool FromLocal;
	    
	    public string FromHost = string.Empty;
	    public string FromToken = string.Empty;
	    public string FromAccount = string.Empty;
	    public string Text = string.Empty;
	    public string FileName = string.Empty;
	    public string FileType = string.Empty;
	    public string FileImageSource = string.Empty;
	    public string FileLocalPath = string.Empty;

	    public ForwardMessage(Document d, long from_folder_id)
	    {
	        FromHost = d.MasterID > 0 ? d.MasterHost : Helpers.Settings.CompanyHost;
	        FromToken = Helpers.Settings.Token;
	        FromAccount = Helpers.Common.GetAccountKey();
	        FromFolderID = from_folder_id;

	        // A document carries no message, so the message id is zero and the text stays empty.
	        ID = 0;
	        Text = string.Empty;

	        FileID = d.MasterID > 0 ? d.MasterID : d.ID;
	        FileName = d.Name;
	        FileType = d.FileType;
	        FileSize = d.FileSize;
	        FileImageSource = d.ImageSourceL;
	    }

	    public ForwardMessage(ChatRoomMessage cm)
	    {
	        FromHost = cm.CommentFileMasterID > 0 ? cm.CommentFileHost : Helpers.Settings.CompanyHost;
	        FromToken = Helpers.Settings.Token;
	        FromAccount = Helpers.Common.GetAccountKey();
	        FromFolderID = cm.CommentFileFolderID;

	        ID = cm.ID;
	        Text = cm.Message;

	        // A permanently removed file yields FileID 0, size 0 and empty name, type and image,
	        // so only the message text is forwarded.
	        FileID = cm.CommentFilePermanentlyRemoved ? 0 : cm.CommentFileMasterID > 0 ? cm.CommentFileMasterID : cm.CommentFileID;
	        FileName = cm.CommentFilePermanentlyRemoved ? string.Empty : cm.CommentFileName;
	        FileType = cm.CommentFilePermanentlyRemoved ? string.Empty : cm.CommentFileType;
            FileSize = cm.CommentFilePermanentlyRemoved ? 0 : cm.CommentFileSize;
	        // Falls back to IconSource when ImageSource is null, empty or whitespace.
	        FileImageSource = cm.CommentFilePermanentlyRemoved ? string.Empty : !string.IsNullOrWhiteSpace(cm.ImageSource) ? cm.ImageSource : 
	            cm.IconSource;
	    }
	}
}
