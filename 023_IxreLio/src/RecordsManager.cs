/*
 * Collects incoming records in memory. On a dispatcher timer it appends them to a .tmp file in
 * AnalyticsRecordsFolder, and later renames that file to .bin once it is large or old enough. File
 * names are a creation time written as a Windows file time, so age and order can be recovered from
 * the name alone, even after a restart. TemporaryFileLock and PromotedFilesLock are public so
 * RecordsSendingThreadHandler can coordinate with the appends and renames. The application is shut
 * down when no records arrive, no client has been connected for over a minute, and no .bin or .tmp
 * file remains.
 */
using System;
using System.Linq;

namespace IxreLio
{
    public class RecordsManager
    {
        #region Fields
        readonly protected TimeSpan c_timDefaultFlushToTemporaryFileTime = TimeSpan.FromSeconds(2);
        readonly protected int c_nDefaultTemporaryFileLimitSize = 1000000;
        readonly protected TimeSpan c_timDefaultMaxTemporaryFileLifeTime = TimeSpan.FromSeconds(60);

        public object TemporaryFileLock;
        public object PromotedFilesLock;

        protected RecordsStore m_refPendingRecords;
        protected System.Windows.Threading.DispatcherTimer m_refTimer;
        protected PipeServerThreadHandler m_refServerThreadHandler;
        
        protected const string c_strTemporaryFileName = "Temp.tmp";
        protected const int m_nNoClientConnectedTimeOutInMinutes = 1;
        protected DateTime m_timLastClientConnectionTime = DateTime.Now;
        #endregion


        #region Properties       
        /// <summary>
        /// FlushToTemporaryFileTime is read only in Start, so changing it after Start does not
        /// alter the running timer's interval.
        /// </summary>
        public TimeSpan FlushToTemporaryFileTime { get; set; }
        public int TemporaryFileLimitSize { get; set; }
        public TimeSpan MaxTemporaryFileLifeTime { get; set; }
        public string AnalyticsRecordsFolder { get; set; }        
        #endregion

        public RecordsManager(string strRecordFolder, PipeServerThreadHandler refServerThreadHandler)
        {
            m_refServerThreadHandler = refServerThreadHandler;
            m_refPendingRecords = new RecordsStore();

            FlushToTemporaryFileTime = c_timDefaultFlushToTemporaryFileTime;
            TemporaryFileLimitSize = c_nDefaultTemporaryFileLimitSize;
            MaxTemporaryFileLifeTime = c_timDefaultMaxTemporaryFileLifeTime;
            AnalyticsRecordsFolder = strRecordFolder;

            TemporaryFileLock = new object();
            PromotedFilesLock = new object();
        }
        protected void OnTimerTick(object sender, EventArgs e) { ManageRecordsAndFiles(); }
        /// <summary>
        /// Nothing is flushed until this is called. The timer is tied to the calling thread's
        /// dispatcher, so ticks only run while that dispatcher is processing.
        /// </summary>
        public void Start()
        {
            m_refTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            m_refTimer.Interval = FlushToTemporaryFileTime;
            m_refTimer.Tick += new EventHandler(OnTimerTick);
            m_refTimer.Start();
        }
        public void RegisterRecord(AnalyticsRecord refRecord)
        {
            m_refPendingRecords.Records.Add(refRecord);
        }
        public void ManageRecordsAndFiles()
        {
            DateTime refCreationTime = DateTime.Now;            
            // Only the first .tmp file found is used. If there is none, a name is made from the
            // current time, but no file exists until records are written to it.
            string strActiveOrEmptyTemporaryFile = System.IO.Directory.EnumerateFiles(AnalyticsRecordsFolder, "*.tmp").FirstOrDefault();

            if (strActiveOrEmptyTemporaryFile == null)
            {                
                var nFileName = refCreationTime.ToFileTime();
                strActiveOrEmptyTemporaryFile = System.IO.Path.Combine(AnalyticsRecordsFolder, nFileName.ToString() + ".tmp");
            }
            else
            {
                // The name is parsed back into the creation time used for the age check below. A
                // .tmp name that is not a number makes long.Parse throw out of this method.
                var nFileName = long.Parse(System.IO.Path.GetFileNameWithoutExtension(strActiveOrEmptyTemporaryFile));
                refCreationTime = DateTime.FromFileTime(nFileName);
            }
                
            if (m_refPendingRecords.Records.Count > 0)
            {
                try
                {
                    // The lock is held while appending, so the rename below and the sending code
                    // cannot act on the file mid-write.
                    lock (TemporaryFileLock)
                    {
                        var refTemporaryFile = System.IO.File.Open(strActiveOrEmptyTemporaryFile, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                        var arrBuffer = m_refPendingRecords.CreateBuffer();
                        refTemporaryFile.Write(arrBuffer, 0, arrBuffer.Length);
                        refTemporaryFile.Flush();
                        refTemporaryFile.Close();

                        // The list is cleared only after the write. If opening the file or
                        // building the buffer throws, the exception is swallowed and the same
                        // records are retried on the next tick.
                        m_refPendingRecords.Records.Clear();
                    }
                }
                catch (Exception)
                {
                }

                // Receiving records counts as client activity and restarts the idle timeout.
                m_timLastClientConnectionTime = DateTime.Now;
            }
            else
            {
                bool bIsClientConnected = m_refServerThreadHandler.GetIsClientConnected();

                if (!bIsClientConnected)
                {
                    // Checking time
                    if ((DateTime.Now - m_timLastClientConnectionTime).TotalMinutes > m_nNoClientConnectedTimeOutInMinutes)
                    {
                        // Checking if records are still pending or more records have come during that time
                        int nPendingRecordsFileCount = System.IO.Directory.GetFiles(AnalyticsRecordsFolder, "*.bin").Count() +
                                                       System.IO.Directory.GetFiles(AnalyticsRecordsFolder, "*.tmp").Count();

                        if (nPendingRecordsFileCount == 0)
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                }
                else
                {
                    m_timLastClientConnectionTime = DateTime.Now;
                }
            }

            // Promote Temporary File
            if (System.IO.File.Exists(strActiveOrEmptyTemporaryFile))
            {
                var refTemporaryFile = new System.IO.FileInfo(strActiveOrEmptyTemporaryFile);

                // Example with the defaults: a file of 1000001 bytes, or one created 61 seconds
                // ago, is promoted, while a 500000-byte file aged 30 seconds stays.
                bool bPromoteTemporaryFileToFinal = (refTemporaryFile.Length > TemporaryFileLimitSize) ||
                                                    (DateTime.Now - refCreationTime) > MaxTemporaryFileLifeTime;

                if (bPromoteTemporaryFileToFinal)
                {
                    // The .bin name uses the rename time, not the creation time, so .bin files
                    // sort in promotion order.
                    lock (TemporaryFileLock)
                    {
                        // Promote it to .BIN file name
                        string strDestFile = DateTime.Now.ToFileTime().ToString() + ".bin";
                        strDestFile = System.IO.Path.Combine(AnalyticsRecordsFolder, strDestFile);

                        System.IO.File.Move(strActiveOrEmptyTemporaryFile, strDestFile);
                    }
                }
            }
        }
    }
}
