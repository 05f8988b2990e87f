/*
 * Pairs the path a folder-browse dialog returned with the DialogResult describing how that dialog
 * closed.
 */
using SellaNex.Presentation.Common.Services.Dialogs;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
	public class FolderBrowserResult : SellaNex.Presentation.Common.Interfaces.Dialogs.IFolderBrowserResult
	{
		#region IFolderBrowserResult Members
		
		public string SelectedPath { get; set; }

		public DialogResult Result { get; set; }
		
		#endregion
	}
}
