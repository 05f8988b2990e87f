/*
 * Copies queued streams as files into a folder of a drive on a background thread, and polls
 * removable drives once a second. Callers queue streams with AddToStreamQueue, start with
 * CopyStreamQueue and may stop with CancelCopy; Reset empties the queue only when no copy runs.
 * State goes from None to InProgress, possibly through Cancelling, to Cancelled, Done or
 * DoneWithError, and every change raises ProgressChanged with StateChanged set. Events go through
 * Raise, which posts to the captured context or calls handlers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.IO
{
    /// <summary>
    /// Copies a queue of streams into a folder of a drive (a USB key) on a worker thread, reporting
    /// progress, state and errors, and tells when removable drives are plugged in or removed.
    /// Events are raised on the synchronization context of the thread that created the helper,
    /// when it has one.
    /// </summary>
    public class IFWCopyHelper : IDisposable
    {
        /// <summary>
        /// The declared Size feeds TotalSize and the progress of skipped files; the copy itself
        /// reads the stream to its end.
        /// </summary>
        protected class QueuedStream
        {
            public Stream Stream;
            public string FileName;
            public long Size;
        }

        protected readonly object m_objLock = new object();
        /// <summary>
        /// Null when the creating thread has no synchronization context; events then run on the
        /// copy or timer thread.
        /// </summary>
        protected readonly SynchronizationContext m_refContext;
        protected readonly List<QueuedStream> m_lstQueue = new List<QueuedStream>();
        protected Timer m_refDrivesTimer;
        protected List<string> m_lstKnownDrives;
        protected Thread m_thdCopy;
        /// <summary>
        /// Volatile because the copy thread reads it between blocks while other threads set it; the
        /// copy thread also sets it after a key error.
        /// </summary>
        protected volatile bool m_bCancelRequested;
        protected DateTime m_dtCopyStart;

        public IFWCopyHelper(string strDirectoryPath, DriveInfo refDrive, IIFWServicesLocator refServicesLocator)
        {
            DirectoryPath = strDirectoryPath;
            Drive = refDrive;
            ServicesLocator = refServicesLocator;
            State = IFWCopyState.None;
            Errors = new List<KeyValuePair<string, IFWSystemErrors>>();
            m_refContext = SynchronizationContext.Current;
            // Seeded with the drives present now, so the first poll reports only later changes.
            m_lstKnownDrives = GetDrives(DriveType.Removable).Select(item => item.Name).ToList();
            m_refDrivesTimer = new Timer(OnDrivesTimer, null, 1000, 1000);
        }

        public static IEnumerable<DriveInfo> GetDrives(DriveType eDriveType)
        {
            return DriveInfo.GetDrives().Where(item => item.DriveType == eDriveType && item.IsReady).ToList();
        }

        public event EventHandler<IFWUsbEventArgs> UsbChanged;
        public event EventHandler<IFWProgressEventArgs> ProgressChanged;

        public IIFWServicesLocator ServicesLocator { get; set; }
        public bool Overwrite { get; set; }
        public bool IsSpeedCalculated { get; set; }
        public DriveInfo Drive { get; set; }
        /// <summary>Folder of the drive that receives the files, relative to its root.</summary>
        public string DirectoryPath { get; set; }
        public IFWCopyState State { get; protected set; }
        public List<KeyValuePair<string, IFWSystemErrors>> Errors { get; protected set; }
        public long TotalSize { get; protected set; }
        public long CompletedTransferredSize { get; protected set; }
        public long CurrentFileSizeTransferred { get; protected set; }
        /// <summary>Bytes per second since the copy started, when IsSpeedCalculated.</summary>
        public double Speed { get; protected set; }
        public int TotalFileCount { get; protected set; }
        /// <summary>Files copied completely.</summary>
        public int TransferredFileCount { get; protected set; }

        public long FreeSpace
        {
            get
            {
                try
                {
                    return Drive != null && Drive.IsReady ? Drive.AvailableFreeSpace : 0;
                }
                catch (IOException)
                {
                    return 0;
                }
            }
        }

        public void AddToStreamQueue(Stream refStream, string strFileName, long nSize)
        {
            lock (m_objLock)
            {
                // Once queued, the stream belongs to the helper, which disposes it after the copy
                // or on Reset.
                m_lstQueue.Add(new QueuedStream { Stream = refStream, FileName = strFileName, Size = nSize });
                TotalSize += nSize;
                TotalFileCount = m_lstQueue.Count;
            }
        }

        /// <summary>Starts copying the queue; does nothing while a copy runs.</summary>
        public void CopyStreamQueue()
        {
            lock (m_objLock)
            {
                // Cancelling counts as running too, since the copy thread has not finished yet.
                if (State == IFWCopyState.InProgress || State == IFWCopyState.Cancelling)
                {
                    return;
                }
                m_bCancelRequested = false;
                SetState(IFWCopyState.InProgress);
                m_thdCopy = new Thread(CopyQueue) { IsBackground = true };
                m_thdCopy.Start();
            }
        }

        public void CancelCopy()
        {
            lock (m_objLock)
            {
                // Only a running copy can be cancelled; the copy thread sets Cancelled once it
                // sees the flag.
                if (State == IFWCopyState.InProgress)
                {
                    m_bCancelRequested = true;
                    SetState(IFWCopyState.Cancelling);
                }
            }
        }

        /// <summary>
        /// Empties the queue and clears counters and errors. False, and nothing changed, while a
        /// copy runs.
        /// </summary>
        public bool Reset()
        {
            lock (m_objLock)
            {
                if (State == IFWCopyState.InProgress || State == IFWCopyState.Cancelling)
                {
                    return false;
                }
                foreach (QueuedStream refQueued in m_lstQueue)
                {
                    refQueued.Stream.Dispose();
                }
                m_lstQueue.Clear();
                Errors.Clear();
                TotalSize = CompletedTransferredSize = CurrentFileSizeTransferred = 0;
                TotalFileCount = TransferredFileCount = 0;
                Speed = 0;
                SetState(IFWCopyState.None);
                return true;
            }
        }

        protected void CopyQueue()
        {
            m_dtCopyStart = DateTime.Now;
            List<QueuedStream> lstQueue;
            lock (m_objLock)
            {
                // A snapshot, so streams queued during the copy are not part of it.
                lstQueue = new List<QueuedStream>(m_lstQueue);
            }
            string strFolder = null;
            foreach (QueuedStream refQueued in lstQueue)
            {
                if (m_bCancelRequested)
                {
                    break;
                }
                string strTarget = null;
                try
                {
                    // Rebuilt for each file from the current Drive and DirectoryPath; a null
                    // DirectoryPath means the drive root.
                    strFolder = Path.Combine(Drive.RootDirectory.FullName, DirectoryPath ?? string.Empty);
                    Directory.CreateDirectory(strFolder);
                    strTarget = Path.Combine(strFolder, refQueued.FileName);
                    // An existing file is kept when Overwrite is off and counted as done with its
                    // declared size, so progress still reaches the total.
                    if (File.Exists(strTarget) && !Overwrite)
                    {
                        CompletedTransferredSize += refQueued.Size;
                        TransferredFileCount++;
                        RaiseProgressChanged(false);
                        continue;
                    }
                    using (FileStream refTarget = new FileStream(strTarget, FileMode.Create, FileAccess.Write))
                    {
                        byte[] arrBuffer = new byte[65536];
                        int nRead;
                        CurrentFileSizeTransferred = 0;
                        while (!m_bCancelRequested && (nRead = refQueued.Stream.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                        {
                            refTarget.Write(arrBuffer, 0, nRead);
                            CurrentFileSizeTransferred += nRead;
                            UpdateSpeed();
                            RaiseProgressChanged(false);
                        }
                    }
                    // A cancel during the write leaves a partial file, which is deleted before
                    // stopping.
                    if (m_bCancelRequested)
                    {
                        File.Delete(strTarget);
                        break;
                    }
                    CompletedTransferredSize += CurrentFileSizeTransferred;
                    CurrentFileSizeTransferred = 0;
                    TransferredFileCount++;
                    RaiseProgressChanged(false);
                }
                catch (Exception e)
                {
                    // The failure is recorded against the file name and logged; other files are
                    // still tried unless the error ends the copy below.
                    IFWSystemErrors eError = ToSystemError(e);
                    lock (m_objLock)
                    {
                        Errors.Add(new KeyValuePair<string, IFWSystemErrors>(refQueued.FileName, eError));
                    }
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Copy of '" + refQueued.FileName + "' failed", e);
                    // Setting the cancel flag here makes the final state Cancelled, not
                    // DoneWithError, even though Errors holds the entry.
                    if (eError == IFWSystemErrors.KEY_REMOVED || eError == IFWSystemErrors.ACCESS_DENIED)
                    {
                        // Nothing more can be written on this key.
                        m_bCancelRequested = true;
                        break;
                    }
                }
            }
            // Every stream of the snapshot is disposed, whether it was copied, skipped or never
            // reached.
            lock (m_objLock)
            {
                foreach (QueuedStream refQueued in lstQueue)
                {
                    refQueued.Stream.Dispose();
                }
                if (m_bCancelRequested)
                {
                    SetState(IFWCopyState.Cancelled);
                }
                else
                {
                    SetState(Errors.Count == 0 ? IFWCopyState.Done : IFWCopyState.DoneWithError);
                }
            }
        }

        /// <summary>
        /// Any exception not listed here is reported as KEY_REMOVED, which also ends the copy.
        /// </summary>
        protected IFWSystemErrors ToSystemError(Exception e)
        {
            if (e is UnauthorizedAccessException)
            {
                return IFWSystemErrors.ACCESS_DENIED;
            }
            if (e is DirectoryNotFoundException)
            {
                // A missing folder counts as a removed key when the drive is gone or not ready,
                // otherwise as a missing path.
                return Drive == null || !Drive.IsReady ? IFWSystemErrors.KEY_REMOVED : IFWSystemErrors.PATH_NOT_FOUND;
            }
            if (e is FileNotFoundException)
            {
                return IFWSystemErrors.FILE_NOT_FOUND;
            }
            return IFWSystemErrors.KEY_REMOVED;
        }

        protected void UpdateSpeed()
        {
            if (IsSpeedCalculated)
            {
                double dSeconds = (DateTime.Now - m_dtCopyStart).TotalSeconds;
                // Average over the whole copy: 30 MB written 10 seconds after the start gives 3 MB
                // per second.
                Speed = dSeconds > 0 ? (CompletedTransferredSize + CurrentFileSizeTransferred) / dSeconds : 0;
            }
        }

        protected void SetState(IFWCopyState eState)
        {
            State = eState;
            RaiseProgressChanged(true);
        }

        protected void RaiseProgressChanged(bool bStateChanged)
        {
            // NewState is read when raising, so a posted handler sees the state of that moment
            // even if State has changed since.
            IFWProgressEventArgs refArgs = new IFWProgressEventArgs { StateChanged = bStateChanged, NewState = State };
            Raise(() =>
            {
                EventHandler<IFWProgressEventArgs> refHandler = ProgressChanged;
                if (refHandler != null)
                {
                    refHandler(this, refArgs);
                }
            });
        }

        /// <summary>
        /// Compares the removable drives with the last ones seen: new drives are reported as
        /// plugged, and a removal reports the drives still present.
        /// </summary>
        protected void OnDrivesTimer(object objState)
        {
            List<DriveInfo> lstDrives;
            try
            {
                lstDrives = GetDrives(DriveType.Removable).ToList();
            }
            catch (IOException)
            {
                return;
            }
            List<string> lstNames = lstDrives.Select(item => item.Name).ToList();
            List<DriveInfo> lstAdded = lstDrives.Where(item => !m_lstKnownDrives.Contains(item.Name)).ToList();
            bool bRemoved = m_lstKnownDrives.Any(item => !lstNames.Contains(item));
            // Stored before raising, so the next poll compares against this list.
            m_lstKnownDrives = lstNames;
            if (lstAdded.Count > 0)
            {
                RaiseUsbChanged(new IFWUsbEventArgs { IsPlugged = true, NewDrives = lstAdded });
            }
            if (bRemoved)
            {
                // A removal does not name the drive that left; NewDrives holds every removable
                // drive still present.
                RaiseUsbChanged(new IFWUsbEventArgs { IsPlugged = false, NewDrives = lstDrives });
            }
        }

        protected void RaiseUsbChanged(IFWUsbEventArgs refArgs)
        {
            Raise(() =>
            {
                EventHandler<IFWUsbEventArgs> refHandler = UsbChanged;
                if (refHandler != null)
                {
                    refHandler(this, refArgs);
                }
            });
        }

        protected void Raise(Action actRaise)
        {
            if (m_refContext != null)
            {
                // Post returns at once: the copy and timer threads do not wait for handlers.
                m_refContext.Post(item => actRaise(), null);
            }
            else
            {
                actRaise();
            }
        }

        public void Dispose()
        {
            if (m_refDrivesTimer != null)
            {
                m_refDrivesTimer.Dispose();
                m_refDrivesTimer = null;
            }
            // A running copy stops at its next check, and its thread still sets the final state.
            m_bCancelRequested = true;
        }
    }
}
