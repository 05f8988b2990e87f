/*
 * Provides the manual-mode window with two actions, both using properties that IxreLioApp sets
 * before Show. Export converts every pending .bin and .tmp record file into an .ifl file in a
 * chosen folder, oldest first, then deletes the sources. Send uploads chosen .ifl files one by one
 * with gzip, deleting each file after its upload and showing progress through
 * WaitingDialogHandler. It stops at the first failure and shuts the application down after a full
 * success.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace IxreLio
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public string AnalyticsServerUrl {get; set;}
		public string AnalyticsRecordsFolder { get; set; }

		public MainWindow()
		{
			InitializeComponent();
		}

		void OnExportToIFL( object sender, RoutedEventArgs e )
		{
			CommonOpenFileDialog dialog = new CommonOpenFileDialog();
			dialog.IsFolderPicker = true;
			dialog.Title = "Select directory containing IFL files";
			dialog.RestoreDirectory = true;

			if ( dialog.ShowDialog() == CommonFileDialogResult.Ok )
			{
				// Each file name without its extension must parse as a Windows file-time long,
				// which gives the record's creation time. A non-numeric name makes long.Parse
				// throw.
				var lsFilesKv = Directory.GetFiles( AnalyticsRecordsFolder, @"*.bin" ).Select( item => new
				{
					CreationDateTime = DateTime.FromFileTime( long.Parse( Path.GetFileNameWithoutExtension( item ) ) ),
					Path = item
				} ).ToList();
				lsFilesKv.AddRange( Directory.GetFiles( AnalyticsRecordsFolder, @"*.tmp" ).Select( item => new
				{
					CreationDateTime = DateTime.FromFileTime( long.Parse( Path.GetFileNameWithoutExtension( item ) ) ),
					Path = item
				} ).ToList() );

				// The list is sorted by the time taken from the file name, so .bin and .tmp files
				// are interleaved in chronological order.
				var lsFiles = lsFilesKv.OrderBy( item => item.CreationDateTime ).Select( item => item.Path ).ToList();

				if ( lsFiles.Count() > 0 )
				{
					foreach ( var strIFLFilePath in lsFiles )
					{
						var lsBytes = File.ReadAllBytes( strIFLFilePath );
						var refRecordsStore = new RecordsStore();
						refRecordsStore.InitializeFromBuffer( lsBytes, false );

						// The output keeps the numeric base name and changes the extension to
						// .ifl, placed in the chosen folder.
						var strOuputIFLPath = Path.Combine( dialog.FileName, Path.GetFileNameWithoutExtension( strIFLFilePath ) + @".ifl" );

						refRecordsStore.SaveToIFL( strOuputIFLPath );
					}

					// Delete all records
					foreach ( var strFilePath in lsFiles )
					{
						// Sources are deleted only after every conversion has finished. An
						// exception during conversion leaves all source files in place.
						File.Delete( strFilePath );
					}

					System.Windows.MessageBox.Show( @"IFL files created!" );
				}
				else
				{
					System.Windows.MessageBox.Show( @"Warning: No data points found." );
				}
			}
		}

		void OnSendToServer( object sender, RoutedEventArgs e )
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.DefaultExt = @"ifl";
			dialog.Title = @"Select IFL files for transfer";
			dialog.Multiselect = true;
			var showDialogResult = dialog.ShowDialog();

			// Continues only when the user confirmed the dialog with at least one file.
			if ( showDialogResult.GetValueOrDefault() && showDialogResult.HasValue )
			{
				int nTotalCount = dialog.FileNames.Count();
				int nCurrentIndex = 1;

				var waitingDlg = new WaitingDialogHandler();
				waitingDlg.Show();

				foreach ( var filePath in dialog.FileNames )
				{
					// The whole file is read as text and sent as the request body.
					string strFlatbufferPayload = File.ReadAllText( filePath );

					try
					{
						using(var refWebClient = new ExtendedWebClient())
						{
							// Required to successfully send accented characters, could also use Unicode
							refWebClient.Encoding = System.Text.Encoding.UTF8;

							// Required to be understood by analytics agent
							refWebClient.Headers[HttpRequestHeader.ContentType] = "application/json";

							refWebClient.UploadGZipString( AnalyticsServerUrl, "POST", strFlatbufferPayload );
						}

						// A file is deleted only after its upload succeeds. The first failure
						// returns, so that file and all later ones stay on disk for another try.
						File.Delete( filePath );
					}
					catch ( Exception ex )
					{
						waitingDlg.Close();
						System.Windows.MessageBox.Show( @"Error: Some or all IFL files may not have transferred successfully." + '\n'
							+ @"It could be a problem with the network or our cloud-hosted database. Try again later." );
						return;
					}

					// With 3 files, the progress values are 1/3, 2/3, then 1.0.
					waitingDlg.SetProgress(nCurrentIndex / (double) nTotalCount);
					nCurrentIndex++;
				} // eo for each file

				waitingDlg.Close();

				System.Windows.MessageBox.Show( @"Data transfer completed !" + '\n' + @"The application will now close." );
				Application.Current.Shutdown();
			}
		}
	}
}
