/*
 * Shows the expected client lifecycle. It subscribes to a progress event, opens the client in
 * write mode for an upload or read mode for a download, runs the transfer inside try, and closes
 * the client in finally. Errors from the transfer are printed, not rethrown.
 */
using System;


namespace LandeRa
{
	public class Sample
	{
		private void Upload()
		{
			string xpId = "f2b80a5a-377a-4143-8368-2c455613919b";
			string storageId = "...";
			string apiKey = "...";
			string password = "...";
			string ie = "...";
			string userName = "...";
			string url = "";
			long freeSpace = 0;
			string xpPath = @"C:\Users\Jane Doe\Documents\TelveFen\Test2\Test2.ifx";



			using (ExperienceClient client = new ExperienceClient(5000))
			{
				// The handler is attached before the transfer starts, so progress from Upload
				// reaches it.
				client.OnProgressUpload += OnProgressUpload;

				client.Open(xpId, apiKey, userName, password, ie, storageId, url, freeSpace, ExperienceClient.Mode.Write);
				try
				{
					client.Upload(xpPath);

				}
				catch (Exception ex)
				{
					Console.WriteLine("ERROR:" + ex.ToString());
				}
				finally
				{
					// Close runs even when Upload throws, before the using block disposes the
					// client.
					client.Close();
				}
			}
		}


		private void Download()
		{
			string xpId = "f2b80a5a-377a-4143-8368-2c455613919b";
			string storageId = "...";
			string apiKey = "...";
			string password = "...";
			string ie = "...";
			string userName = "...";
			string url = "..";
			long freeSpace = 0;

			using (ExperienceClient client = new ExperienceClient(5000))
			{
				client.OnProgressDownload += OnProgressDownload;

				client.Open(xpId, apiKey, userName, password, ie, storageId, url, freeSpace, ExperienceClient.Mode.Read);

                try
				{
					client.Download("http://www.files.example/xp/1-a3c85e83-d88e-4ead-84a3-3c9bf54fa0bd/test2.ifx", @"c:\xp", true, true);
				}
				catch (Exception ex)
				{
					Console.WriteLine("ERROR:" + ex.ToString());
				}
				finally
				{
					client.Close();
				}
			}
		}

		private void OnProgressUpload(object sender, ProgressUploadEventArgs e)
		{
			try
			{
				// Using >= rather than == still reports completion if the uploaded count passes
				// the total.
				if (e.TotalBytesUploaded >= e.TotalBytesToUpload)
				{
					Console.WriteLine("Upload completed");
				}
			}
			catch
			{
			}
		}

		private void OnProgressDownload(object sender, ProgressDownloadEventArgs e)
		{
			try
			{
				if (e.TotalBytesDownloaded >= e.TotalBytesToDownload)
				{
					Console.WriteLine("Download completed");
				}
			}
			catch
			{
			}
		}
	}
}
