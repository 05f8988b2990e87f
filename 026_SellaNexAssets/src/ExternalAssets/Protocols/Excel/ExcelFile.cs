using System;
using System.IO;
using System.Timers;
using ClosedXML.Excel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.SystemCore;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
	/// <summary>
	/// One open workbook per path, with its file watcher, a reload debounce and a delayed save. It
	/// falls back to a hidden backup copy when the original cannot be opened.
	/// </summary>
	public class ExcelFile : IDisposable
	{
		#region Private Members

		/// <summary>
		/// TIME INTERVAL IN WHICH THIS FILE IS CHECKED
		/// </summary>
		private const long WATCH_INTERVAL = 2000L;
		/// <summary>
		/// TIME INTERVAL IN WHICH THIS FILE SAVING IS BUFFERED
		/// </summary>
		private const long WRITE_DELAY = 100L;

		#endregion

		#region Protected Members

		/// <summary>
		/// PATH OF THE FILE
		/// </summary>
		protected string m_sFilePath;

		/// <summary>
		/// OWNED WATCHER
		/// </summary>
		protected IFWFileWatcher m_refWatcher;

		/// <summary>
		/// IN ORDER TO BUFFER CONTENT CHANGE EVENT
		/// </summary>
		protected Timer m_refWatchTimer;

		/// <summary>
		/// IN ORDER TO BUFFER SAVING CHANGES
		/// </summary>
		protected Timer m_refWriteTimer;

		/// <summary>
		/// CORE DOCUMENT OBJECT
		/// </summary>
		protected XLWorkbook m_refWorkbook;

		/// <summary>
		/// INDICATES WHETHER THE CURRENT FILE IS THE ORIGINAL OR A BACKED UP FILE
		/// </summary>
		protected bool m_bIsBackupWorkbook;

		#endregion

		#region Public Properties

		/// <summary>
		/// Always taken from the original file's write time, even when the data came from the
		/// backup. This lets a later edit of the original still look newer.
		/// </summary>
		public DateTime LastModificationDate { get; protected set; }
		
		public XLWorkbook Workbook
		{
			get { return m_refWorkbook; }
			protected set
			{
				// The previous workbook is disposed before it is replaced, so every reload
				// releases the old document.
				if (m_refWorkbook!=null)
					m_refWorkbook.Dispose();
					m_refWorkbook = value;
			}
		}

		/// <summary>
		/// Set before a save. The next watch tick skips one reload and then clears it.
		/// </summary>
		public bool IgnoreUpdate { get; set; }

	    public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

		#region Events

		public event EventHandler ExcelFileChanged;

		protected void RaiseExcelFileChanged()
		{
			if (ExcelFileChanged != null)
				ExcelFileChanged(this, new EventArgs());
		}

		#endregion

		#region Constructor/Desctructor
		public ExcelFile(IIFWServicesLocator servicesLocator, string filePath)
		{
		    ServicesLocator = servicesLocator;
			// Build the file path URI
			m_sFilePath = filePath;

			// Open the file
			Read();

			// Watch the file
			m_refWatcher = ServicesLocator.Resolve<IIFWFileWatchersService>().GetFileWatcher(filePath);
			m_refWatcher.Changed += OnFileChanged;
			// Paired with RemoveReference in Dispose; the watcher is shared through the watcher
			// service.
			m_refWatcher.AddReference(null);
		}

		public void Dispose()
		{
			if (m_refWriteTimer != null)
			{
				// Stopping first and then running the handler synchronously writes any pending
				// change before the workbook below is disposed.
				m_refWriteTimer.Stop();
				// Need to save remaining changes
				OnWriteTimerElapsed(this, null);
			}
			if (m_refWatchTimer != null)
			{
				m_refWatchTimer.Stop();
				m_refWatchTimer = null;
			}
			if (m_refWatcher != null)
			{
				m_refWatcher.Changed -= OnFileChanged;
				m_refWatcher.RemoveReference(null);
				m_refWatcher = null;
			}
			if (Workbook != null)
			{
				Workbook.Dispose();
				Workbook = null;
			}
		}
		#endregion

		#region Operations

		/// <summary>
		/// Parses/reloads the current excel file
		/// </summary>
		public bool Read()
		{
			try
			{
				// A successful read means the original is in use, so the backup flag is reset and
				// the backup is refreshed from this file.
				Workbook = new XLWorkbook(m_sFilePath, XLEventTracking.Disabled);
				LastModificationDate = new FileInfo(m_sFilePath).LastWriteTime;

				// Recopie du libre leur base XML dans le fichier fermé pour le backup
				m_bIsBackupWorkbook = false;
				CreateBackupFile();

				return true;
			}
			catch (Exception e)
			{
                IFWLoggerHelper.WriteGeneralEntry( ServicesLocator, "Unable to read " + m_sFilePath + ". Locked ? (" + e.Message + ")" );

			    // The backup is loaded only when it is not already in use; otherwise the current
			    // backup workbook stays.
			    if (!m_bIsBackupWorkbook)
				{
					string strFileName = GetBackupFileName();
					if (System.IO.File.Exists(strFileName))
					{
						Workbook = new XLWorkbook(strFileName, XLEventTracking.Disabled);
						LastModificationDate = new FileInfo(m_sFilePath).LastWriteTime;

						m_bIsBackupWorkbook = true;

					    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot open excel file " + m_sFilePath + " : using data from backup");

                        ServicesLocator.Resolve<IIFWErrorService>().NotifyError("The original Excel file is locked !\nPlease ensure that Excel software is closed before editing this experience.");
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Saves the current excel file
		/// </summary>
		public void Save()
		{
			if (m_refWriteTimer == null)
			{
				// Debounce: each call restarts the 100 ms countdown, so a burst of saves writes to
				// disk once.
				m_refWriteTimer = new Timer(WRITE_DELAY);
				m_refWriteTimer.AutoReset = false;
				m_refWriteTimer.Elapsed += OnWriteTimerElapsed;
			}
			else
			{
				m_refWriteTimer.Stop();
			}

			m_refWriteTimer.Start();
		}

		#endregion

		#region Events Handling

		/// <summary>
		/// On write delay reached, we write changes to file
		/// </summary>
		protected void OnWriteTimerElapsed(object sender, ElapsedEventArgs e)
		{
			IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Saving excel " + m_sFilePath);

			try
			{
			    Workbook.Save();
				LastModificationDate = new FileInfo(m_sFilePath).LastWriteTime;
				IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Excel file " + m_sFilePath + " saved");

				// Cleared only on success. After a failure the same timer is kept, and the next
				// Save restarts it.
				m_refWriteTimer = null;
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to save " + m_sFilePath + ". Locked ?", ex);
			}
		}

		/// <summary>
		/// On modification of the file, beginning of the buffering
		/// </summary>
		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, m_sFilePath + " changed...");

			// start a x seconds timer to check the file after if new changes are applied
			if (m_refWatchTimer == null)
			{
				// AutoReset keeps checking every 2 s until a reload succeeds or the change is
				// ignored. Each new watcher event restarts the 2 s wait.
				m_refWatchTimer = new Timer(WATCH_INTERVAL);
				m_refWatchTimer.AutoReset = true;
				m_refWatchTimer.Elapsed += OnTimerElapsed;
			}
			else
				m_refWatchTimer.Stop();

			m_refWatchTimer.Start();
		}

		/// <summary>
		/// On reached of the period of time, checks if the file has really been changed
		/// </summary>
		protected void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			/* 
             * Check last modification date
			 * Do not reload the file if it hasn't been changed since our last save
			 */

			FileInfo file = new FileInfo(m_sFilePath);
			// A write time not newer than our own last read or save, or a flagged save of ours,
			// ends the polling without reloading.
			if (LastModificationDate >= file.LastWriteTime || IgnoreUpdate)
			{
				m_refWatchTimer.Stop();
				IgnoreUpdate = false;
				IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Excel file  : modification ignored");
				return;
			}

			// If Read fails, the timer keeps running and the read is retried on the next tick.
			if (Read())
			{
                if (m_refWatchTimer != null)
			    m_refWatchTimer.Stop();

				IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Excel file has been read again");
				// The timer fires on a thread-pool thread, so listeners are notified on the UI
				// thread.
				this.InvokeOnUIThread(RaiseExcelFileChanged);
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Sauvegarde le fichier ecxel dans un fichier tierxe avec les memes données
		/// Evite de planter quand Moteur nous reconnait comme processus lockant le fichier excel, dans le cas ou il detecte le vrai lockage d'Excel
		/// </summary>
		protected void CreateBackupFile()
		{
			string strBackupFileName = GetBackupFileName();
			try
			{
				// Problemes silloniant dans le read, en cas d'erreur, on ne plante plus
				if (System.IO.File.Exists(strBackupFileName))
					System.IO.File.Delete(strBackupFileName);

				// The copy is taken right after a successful open. Later reads can use it while an
				// outside program holds the original.
				System.IO.File.Copy(m_sFilePath, strBackupFileName);
				System.IO.File.SetAttributes(
					strBackupFileName,
					FileAttributes.Hidden);    // Pour que l'utilisateur ne soit pas perturbé/intrigué
			}
			catch (Exception)
			{
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Cannot copy XLSX file, locked ?");
			}
		}

		/// <summary>
		/// Renvoie le nom du fichier de backup
		/// </summary>
		protected string GetBackupFileName()
		{
			// Example: C:\data\prices.xlsx gives C:\data\prices_backup.xlsx. The file's own
			// extension is kept, whatever its case.
			string strExtension = Path.GetExtension(m_sFilePath);
			return m_sFilePath.Substring(0, m_sFilePath.Length - strExtension.Length) + "_backup" + strExtension;
		}

		#endregion
	}
}
