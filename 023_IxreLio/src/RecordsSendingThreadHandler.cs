/*
 * Uploads promoted record files to a server in a background loop. Run sleeps a second, picks the
 * oldest .bin file by the file time in its name, and decodes it into a RecordsStore. It then posts
 * the store as gzipped JSON through ExtendedWebClient and deletes the file.
 * TryToSendPendingRecordFiles makes a single pass over both .bin and .tmp files in age order. Both
 * methods take PromotedFilesLock before TemporaryFileLock, and Stop ends Run through a flag read
 * under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

namespace IxreLio
{
    public class RecordsSendingThreadHandler
    {
        #region Fields
        protected RecordsManager m_refRecordsManager;
        protected string m_strServerUrl;
        protected int m_nTimeBetweenSending = 1000;
        protected bool m_bIsRunning = true;
        /// <summary>
        /// Guards m_bIsRunning between Stop and the Run loop.
        /// </summary>
        protected object m_lckIsRunning = new object();
        #endregion


        public RecordsSendingThreadHandler(RecordsManager refRecordsManager, string strServerUrl)
        {
            m_nTimeBetweenSending = 1000;
            m_refRecordsManager = refRecordsManager;
            m_strServerUrl = strServerUrl;
        }

        /// <summary>
        /// Blocks until Stop is called. The flag is checked only at the top of each pass, so
        /// stopping can wait for a sleep, an upload and a 10-second back-off.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                lock (m_lckIsRunning)
                {
                    if (!m_bIsRunning)
                        break;
                }

                System.Threading.Thread.Sleep(m_nTimeBetweenSending);

                // PromotedFilesLock is held for the whole pass, including the upload, so only one
                // sender pass at a time handles promoted files.
                lock (m_refRecordsManager.PromotedFilesLock)
                {
                    string strNextFile = "";

                    // TemporaryFileLock is held only while listing, so RecordsManager can keep
                    // appending and promoting during the upload.
                    lock (m_refRecordsManager.TemporaryFileLock)
                    {
                        // Looking for the oldest .BIN file
                        strNextFile = System.IO.Directory.GetFiles(m_refRecordsManager.AnalyticsRecordsFolder, "*.bin").Select(item =>
                        {
                            // Every .bin name must be a file-time number. This parse sits outside
                            // the try, so a non-numeric name throws out of Run.
                            var fileTime = long.Parse(System.IO.Path.GetFileNameWithoutExtension(item));
                            return new KeyValuePair<DateTime, string>(DateTime.FromFileTime(fileTime), item);
                        }).OrderBy(item => item.Key).Select(item => item.Value).FirstOrDefault();
                    }

                    if (strNextFile != null)
                    {
                        try
                        {
                            RecordsStore refRecordsStore = new RecordsStore();
                            var arrBuffer = System.IO.File.ReadAllBytes(strNextFile);
                            try
                            {
                                refRecordsStore.InitializeFromBuffer(arrBuffer, true);
                            }
                            catch (Exception)
                            {
                                // A file that cannot be decoded will never upload; remove it so
                                // later files are not held back.
                                System.IO.File.Delete(strNextFile);
                                // continue leaves both locks and starts the next pass.
                                continue;
                            }

                            // The store serializes as an object holding a Records array of the
                            // decoded dictionaries.
                            string strContentAsJson = JsonConvert.SerializeObject(refRecordsStore);

                            using (var client = new ExtendedWebClient())
                            {
                                client.Encoding = System.Text.Encoding.UTF8;
                                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                                client.UploadGZipString(m_strServerUrl, "POST", strContentAsJson);
                            }

                            // A decodable file is deleted only after the upload returns without an
                            // exception. Otherwise it stays and, being oldest, is tried again
                            // first.
                            System.IO.File.Delete(strNextFile);
                        }
                        catch (Exception ex)
                        {
                            // After a failure the pass waits 10 seconds before the next one, still
                            // holding PromotedFilesLock.
                            System.Threading.Thread.Sleep(10000);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Sends every .bin and .tmp file, oldest first, and stops at the first failed upload,
        /// leaving that file and all later ones in place. Both locks are held for the whole pass,
        /// so RecordsManager cannot append to or promote the temporary file meanwhile.
        /// </summary>
        public void TryToSendPendingRecordFiles()
        {
            lock (m_refRecordsManager.PromotedFilesLock)
            {
                List<string> lFilesToSendInOrder;
                lock (m_refRecordsManager.TemporaryFileLock)
                {
                    // Looking for pending Record files
                    List<KeyValuePair<DateTime, string>> lPendingFiles = System.IO.Directory.GetFiles(m_refRecordsManager.AnalyticsRecordsFolder, "*.bin").
                        Select(item =>
                        {
                            var fileTime = long.Parse(System.IO.Path.GetFileNameWithoutExtension(item));
                            return new KeyValuePair<DateTime, string>(DateTime.FromFileTime(fileTime), item);
                        }).ToList();
                    lPendingFiles.AddRange(System.IO.Directory.GetFiles(m_refRecordsManager.AnalyticsRecordsFolder, "*.tmp").
                        Select(item =>
                        {
                            var fileTime = long.Parse(System.IO.Path.GetFileNameWithoutExtension(item));
                            return new KeyValuePair<DateTime, string>(DateTime.FromFileTime(fileTime), item);
                        }));

                    // Example: files 100.bin, 50.tmp and 200.bin go out in the order 50.tmp,
                    // 100.bin, 200.bin.
                    lFilesToSendInOrder = lPendingFiles.OrderBy(item => item.Key).Select(item => item.Value).ToList();

                    if (lFilesToSendInOrder.Count() > 0)
                    {
                        foreach (var strCurrentFile in lFilesToSendInOrder)
                        {
                            var arrBuffer = System.IO.File.ReadAllBytes(strCurrentFile);

                            RecordsStore recordsStore = new RecordsStore();
                            // Decoding is outside the try, so a file that cannot be decoded throws
                            // out of this method and is not deleted.
                            recordsStore.InitializeFromBuffer(arrBuffer, false);

                            try
                            {
                                string strContentAsJson = JsonConvert.SerializeObject(recordsStore);

                                using (var client = new ExtendedWebClient())
                                {
                                    client.Encoding = System.Text.Encoding.UTF8;
                                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                                    client.UploadGZipString(m_strServerUrl, "POST", strContentAsJson);
                                }

                                System.IO.File.Delete(strCurrentFile);
                            }
                            catch (Exception ex)
                            {
                                return;            // Network seems disconnected, so back into the waiting loop
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes effect at Run's next check and does not interrupt a sleep or an upload in
        /// progress.
        /// </summary>
        public void Stop() { lock (m_lckIsRunning) { m_bIsRunning = false; } }
    }
}
