/*
 * Downloads an experience descriptor from a URI, compares it with any copy already stored locally,
 * and fetches the listed resource files into a temporary sibling folder. When every file has
 * arrived, that folder is merged into the experience folder, and files the previous copy lists for
 * removal are deleted. A timer raises OnProgress at a fixed interval from a shared progress record
 * that the per-file download callback updates. Cancel sets a flag that the loop checks after each
 * file. A failure or cancellation deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Security;
using System.Threading;

namespace LandeRa
{
    public class Downloader : IDisposable
    {
        /// <summary>
        /// Interval in milliseconds between progress events; zero or less turns reporting off,
        /// because Notify returns before arming the timer.
        /// </summary>
        private int _progressNotificationTimeout;
        /// <summary>
        /// Running totals written by the download callback and copied into each event by Notify.
        /// </summary>
        private ProgressDownloadEventArgs _progressDownloadEventArgs;
        private Timer _timer;

        public event EventHandler<ProgressDownloadEventArgs> OnProgress;
        /// <summary>
        /// Volatile so that a value set by Cancel on another thread is seen by the download loop.
        /// </summary>
        private volatile bool _canceled = false;

        public Downloader(int progressNotificationTimeout)
        {
            _progressDownloadEventArgs = new ProgressDownloadEventArgs();
            _progressDownloadEventArgs.StartDate = DateTime.UtcNow;
            _progressDownloadEventArgs.TimeStampDate = _progressDownloadEventArgs.StartDate;            
            _progressNotificationTimeout = progressNotificationTimeout;            
            // A due time and period of -1 create the timer stopped; the direct call to Notify in
            // Download arms it.
            _timer = new Timer(Notify, null, -1, -1);
        }

        /// <summary>
        /// Runs as the timer callback and also once directly when a download with differences
        /// starts; after raising the event it re-arms the timer with the interval as both due time
        /// and period.
        /// </summary>
        private void Notify(object state)
        {
            if(_progressNotificationTimeout <= 0)
                return;

            //We make a copy tio not lose the data
            if (OnProgress != null)
            {
                ProgressDownloadEventArgs pdea = new ProgressDownloadEventArgs();
                pdea.StartDate = _progressDownloadEventArgs.StartDate;
                pdea.TimeStampDate = _progressDownloadEventArgs.TimeStampDate;
                pdea.TotalBytesDownloaded = _progressDownloadEventArgs.TotalBytesDownloaded;
                pdea.TotalBytesToDownload = _progressDownloadEventArgs.TotalBytesToDownload;
                OnProgress(this, pdea);
            }

            _timer.Change(_progressNotificationTimeout, _progressNotificationTimeout);
        }

        public bool Canceled
        {
            get
            {
                return _canceled;
            }
        }

        public void Cancel()
        {
            _canceled = true;
        }

        /// <summary>
        /// Returns the descriptor, or null when cancelled. It throws when the descriptor is
        /// missing, its ApiNumber is below 6, a resource path resolves outside the temporary
        /// folder, or a file fails to download.
        /// </summary>
        public Experience Download(string ifsUri, string localFolder)
        {            
            string expDir = null;
            string tempDir = null;

            try
            {
                // Cleared on every call, so a Cancel from an earlier download does not stop this
                // one.
                _canceled = false;

                string baseUri = ifsUri.Remove(ifsUri.LastIndexOf('/') + 1);
                Experience Exp = ExperienceHelper.LoadFromUri(ifsUri);
                if(Exp == null)
                    throw new Exception("Experience not found :" + ifsUri); 
                if (Exp.ApiNumber < 6)
                    throw new Exception("Your experience has been created with a composer before 4.1");

                expDir = string.Format("{0}/{1}", localFolder, IfxHelper.GetShortId(Exp.Id));
                tempDir = string.Format("{0}/{1}{2}", localFolder, Constants.TEMP_PREFIX, IfxHelper.GetShortId(Exp.Id));

                //Load the current experience (if experience was already downloaded )
                Experience previous = null;
                if (Directory.Exists(expDir))
                {
                    string[] xpsFiles = Directory.GetFiles(expDir, "*" + Constants.EXPERIENCE_EXTENTION);
                    // A previous copy is used only when exactly one descriptor file is present.
                    // With none or several, previous stays null.
                    if (xpsFiles.Length == 1)
                        previous = ExperienceHelper.LoadFromFile(xpsFiles[0]);
                }

                int compare = Exp.CompareTo(previous);

                //Download the diffs                            
                _progressDownloadEventArgs.StartDate = DateTime.UtcNow;
                _progressDownloadEventArgs.TimeStampDate = _progressDownloadEventArgs.StartDate;
                _progressDownloadEventArgs.TotalBytesToDownload = 0;

                // A result of 0 skips all file work, and the new descriptor is returned as is.
                if (compare != 0)
                {
                    _progressDownloadEventArgs.TotalBytesToDownload = Exp.FilesToAdd.Sum(x => x.Length);
                    Notify(null);

                    using (WebDownloaderClient client = new WebDownloaderClient(null))
                    {
                        foreach (ExperienceResourceFile xrf in Exp.FilesToAdd)
                        {
                            string fileUri = string.Format("{0}/{1}/{2}", baseUri, xrf.Path, xrf.FileName);

                            string targetDir = string.Format("{0}/{1}", tempDir, xrf.Path);
                            string destFile = string.Format("{0}/{1}", targetDir, xrf.FileName);
                            // Checks both the folder and the file, so a Path or FileName holding
                            // ".." or a rooted path cannot write outside tempDir.
                            if (!IsInsideFolder(tempDir, targetDir) || !IsInsideFolder(tempDir, destFile))
                                throw new Exception("Invalid resource path: " + xrf.Path + "/" + xrf.FileName);

                            if (!Directory.Exists(targetDir))
                                Directory.CreateDirectory(targetDir);

                            //Occurs when a file is missing in server experience
                            try
                            {
                                // A failed file aborts the download, so the descriptor is never
                                // moved in with a file it lists missing.
                                client.DownloadFile(fileUri, destFile, (totalBytesToReceive, bytesReceived, lastbytesReceived) => FileProgressNotify(totalBytesToReceive, bytesReceived, lastbytesReceived));
                            }
                            catch (Exception e)
                            {
                                //in this case, an experience xml file has been removed in the backoffice
                                if(xrf.FileName.EndsWith(Constants.EXPERIENCE_EXTENTION))
                                    throw new Exception("ifx file not found:" + e.ToString());
                                // Either exception leaves the loop and reaches the outer catch,
                                // which removes tempDir.
                                throw new Exception("file not downloaded:" + xrf.Path + "/" + xrf.FileName + " " + e.ToString());
                            }

                            // Cancellation is seen only between files, so the file in progress
                            // finishes first.
                            if (Canceled)
                                break;
                        }                        
                    }

                    // MoveFolder copies files over those already in expDir and keeps files that
                    // tempDir lacks, so unchanged resources from the previous copy stay in place.
                    string dest = string.Format("{0}", expDir);
                    string src = string.Format("{0}", tempDir);
                    //clean files if user cancel operation
                    if (Canceled)
                    {
                        if (Directory.Exists(src))
                            Directory.Delete(src, true);
                        return null;
                    }

                    //Atomic move folder (only available locally)
                    if (Directory.Exists(src))
                        FolderHelper.MoveFolder(src, dest);
                    
                    //Cleanup
                    if (previous != null)
                    {
                        // Paths outside expDir are skipped, and each failure is swallowed so that
                        // one file cannot stop the rest.
                        foreach (ExperienceResourceFile xrf in previous.FilesToRemove)
                        {
                            try
                            {
                                string dir = string.Format("{0}/{1}", expDir, xrf.Path);
                                string file = string.Format("{0}/{1}", dir, xrf.FileName);
                                if (!IsInsideFolder(expDir, dir) || !IsInsideFolder(expDir, file))
                                    continue;
                                File.Delete(file);

                                // A non-recursive Directory.Delete fails on a folder that still
                                // holds subfolders; the empty catch leaves that folder in place.
                                if (Directory.GetFiles(dir).Length == 0)
                                    Directory.Delete(dir); //cleanup folder if empty
                            }
                            catch
                            {
                            }
                        }
                    }                    
                }

                return Exp;
            }
            catch (Exception e)
            {
                try
                {
                    // Removes partly downloaded files. Errors here are ignored so that the
                    // original exception is the one rethrown.
                    if (Directory.Exists(tempDir))                        
                        Directory.Delete(tempDir, true);
                }
                catch
                {}

                throw e;
            }
            finally
            {
                try
                {
                    // The timer is stopped after every call and disposed only in Dispose, so a
                    // Downloader can run several downloads that report progress.
                    _timer.Change(-1, -1);
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Resolves both paths to full form, trims trailing separators and compares them ignoring
        /// case. With base "/data/x", the path "/data/x/a/b" passes, while "/data/x2/f" and
        /// "/data/x/../y" fail because the base must be followed by a separator.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(baseFolder).TrimEnd(separators);
            string full = Path.GetFullPath(path).TrimEnd(separators);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private void FileProgressNotify(long totalBytesToReceive, long bytesReceived, long lastbytesReceived)
        {
            // lastbytesReceived is added as a delta, so the total keeps growing across all files
            // instead of restarting for each file.
            _progressDownloadEventArgs.TotalBytesDownloaded += lastbytesReceived;
            _progressDownloadEventArgs.TimeStampDate = DateTime.UtcNow;
        }

        public void Dispose()
        {
            // Stops the timer before disposing it, so no further callback is scheduled.
            _timer.Change(-1, -1);
            _timer.Dispose();
        }
    }
}
