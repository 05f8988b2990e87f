namespace SellaNex.Assets.DomainComponents
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using SellaNex.Common;
    using Contracts;
    using ExternalAssets.Export;
    using Helpers;
    using SellaNex.Attributes;
    using SellaNex.IO;
    using MVVM.ViewModel;
    using MVVM.ViewModel.Attributes;
    using MVVM.ViewModel.TreeViewModel;
    using ServicesLocator.Interfaces.Logger;
    using States;

    // quick fix for obsolete ctor
#pragma warning disable 612

    /// <summary>
    /// Represents a base media file View Model
    /// </summary>
    public abstract class IFWMediaVM : IFWDataVM, IIFWMediaContract
    {
        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        protected IFWMediaVM()
        {
        }

        #endregion

        #region protected fields

        /// <summary>
        /// Size of the media file
        /// </summary>
        protected IFWFileSize m_refFileSize = (IFWFileSize)0L;

        /// <summary>
        /// Evaluated status of the file located by the URI, may be undefined
        /// </summary>
        protected IFWFileExistingStatus m_refFileExistingStatus = IFWFileExistingStatus.Indeterminate;

        /// <summary>
        /// The number of tries for getting size
        /// </summary>
        public const int MAX_TRIES_FOR_GETTING_SIZE = 10;

        /// <summary>
        /// Boolean indicating whether file size is already computed
        /// </summary>
        protected bool m_bFileSizeAlreadyComputed;

        /// <summary>
        /// Boolean indicating whether a file is being computed for this control
        /// </summary>
        protected bool m_bFileSizeComputing;

        /// <summary>
        /// The locker object for the computing of file
        /// </summary>
        protected object m_refFileSizeComputingLocker = new object();

        /// <summary>
        /// Cancellation token for the asynchronous file size computing
        /// </summary>
        protected CancellationTokenSource m_refFileSizeComputingCancellationToken;

        /// <summary>
        /// The number of tries for getting file size
        /// </summary>
        protected int m_nNumberOfTriesForGettingSize;

        #endregion

        #region file existence related members

        /// <summary>
        /// Obsolete property. Use <see cref="FileExistingStatus"/> property instead.
        /// </summary>
        [Obsolete("The property is obsolete, you must use 'FileExistingStatus' property instead")]
        public virtual bool FileExists 
        {
            // Undefined counts as existing here; only DoesNotExist gives false. The setter ignores
            // its value.
            get { return FileExistingStatus != IFWFileExistingStatus.NonExistent; }
            set { /* Nothing */ }
        }

        /// <summary>
        /// Property that relays the file existing status
        /// </summary>
        public IFWFileExistingStatus FileExistingStatus
        {
            get { return m_refFileExistingStatus; }
            set
            {
                IFWFileExistingStatus refOldValue = m_refFileExistingStatus;
                // The default check rejects equal values, so setting the same status again raises
                // no handler, notification or event.
                if (ValidateFileExistingStatusChange(refOldValue, value))
                {
                    m_refFileExistingStatus = value;
                    // The handler runs before the notification, so UpdateState sees the new status
                    // before listeners are told.
                    HandleFileExistingStatusChanged(refOldValue, m_refFileExistingStatus);
                    NotifyPropertyChanged("FileExistingStatus");
                    RaiseFileExistingStatusChanged(refOldValue, m_refFileExistingStatus);
                }
            }
        }
        /// <summary>
        /// Event raised when <see cref="FileExistingStatus"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFileExistingStatus> FileExistingStatusChanged;
        /// <summary>
        /// Method used to raise <see cref="FileExistingStatusChanged"/> event
        /// </summary>
        protected void RaiseFileExistingStatusChanged(IFWFileExistingStatus refOldValue, IFWFileExistingStatus refNewValue)
        {
            // Each event is raised after NotifyPropertyChanged, with both old and new values.
            if (FileExistingStatusChanged != null)
                FileExistingStatusChanged(this, new IFWPropertyChangedEventArgs<IFWFileExistingStatus>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Method called before <see cref="FileExistingStatus"/> property value change
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested property value</param>
        /// <returns>
        /// <b>true</b> if requested value is valid; otherwise <b>false</b>
        /// </returns>
        protected virtual bool ValidateFileExistingStatusChange(IFWFileExistingStatus refOldValue, IFWFileExistingStatus refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method called after <see cref="FileExistingStatus"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleFileExistingStatusChanged(IFWFileExistingStatus refOldValue, IFWFileExistingStatus refNewValue)
        {
            // The desired state depends on this status (error, loading or nominal), so it is
            // evaluated again on every change.
            UpdateState();
        }
        
        #endregion

        #region file in use stuff

        protected bool m_refIsDisplayed;
        /// <summary>
        /// Boolean indicating whether the file is displayed
        /// </summary>
        public bool IsDisplayed
        {
            get { return m_refIsDisplayed; }
            set
            {
                bool bOldValue = m_refIsDisplayed;
                if (ValidateIsDisplayedChange(bOldValue, value))
                {
                    m_refIsDisplayed = value;
                    HandleIsDisplayedChanged(bOldValue, m_refIsDisplayed);
                    NotifyPropertyChanged("IsDisplayed");
                    RaiseIsDisplayedChanged(bOldValue, m_refIsDisplayed);
                }
            }
        }
        /// <summary>
        /// Event raised when <see cref="IsDisplayed"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsDisplayedChanged;
        /// <summary>
        /// Method used to raise <see cref="IsDisplayedChanged"/> event
        /// </summary>
        protected void RaiseIsDisplayedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDisplayedChanged != null)
                IsDisplayedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Method called before <see cref="IsDisplayed"/> property value change
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested property value</param>
        /// <returns>
        /// <b>true</b> if requested value is valid; otherwise <b>false</b>
        /// </returns>
        protected virtual bool ValidateIsDisplayedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method called after <see cref="IsDisplayed"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleIsDisplayedChanged(bool refOldValue, bool refNewValue)
        {
            // nothing
        }
        
		#endregion
		
        #region IsFileSizeComputing

        protected bool m_refIsFileSizeComputing;
        /// <summary>
        /// Boolean indicating whether the size of a file is being computed
        /// </summary>
        public bool IsFileSizeComputing
        {
            get { return m_refIsFileSizeComputing; }
            protected set
            {
                bool bOldValue = m_refIsFileSizeComputing;
                // The setter is protected, so only this class and derived classes can change the
                // computing flag.
                if (ValidateIsFileSizeComputingChange(bOldValue, value))
                {
                    m_refIsFileSizeComputing = value;
                    HandleIsFileSizeComputingChanged(bOldValue, m_refIsFileSizeComputing);
                    NotifyPropertyChanged("IsFileSizeComputing");
                    RaiseIsFileSizeComputingChanged(bOldValue, m_refIsFileSizeComputing);
                }
            }
        }
        /// <summary>
        /// Event raised when <see cref="IsFileSizeComputing"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsFileSizeComputingChanged;
        /// <summary>
        /// Method used to raise <see cref="IsFileSizeComputingChanged"/> event
        /// </summary>
        protected void RaiseIsFileSizeComputingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsFileSizeComputingChanged != null)
                IsFileSizeComputingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Method called before <see cref="IsFileSizeComputing"/> property value change
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested property value</param>
        /// <returns>
        /// <b>true</b> if requested value is valid; otherwise <b>false</b>
        /// </returns>
        protected virtual bool ValidateIsFileSizeComputingChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method called after <see cref="IsFileSizeComputing"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleIsFileSizeComputingChanged(bool refOldValue, bool refNewValue)
        {
            // nothing
        }

        #endregion
		
        #region AllowExport

        /// <summary>
        /// Boolean indicating whether export is allowed
        /// </summary>
        [IFWComposer(
            Description = "Indicates if export is allwed",
            DisplayedName = "Allow export",
            Category = "Export",
            IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool AllowExport
        {
            get { return m_refAllowExport; }
            set
            {
                bool bOldValue = m_refAllowExport;
                if (ValidateAllowExportChange(bOldValue, value))
                {
                    m_refAllowExport = value;
                    HandleAllowExportChanged(bOldValue, m_refAllowExport);
                    NotifyPropertyChanged("AllowExport");
                    RaiseAllowExportChanged(bOldValue, m_refAllowExport);
                }
            }
        }
        /// <summary>
        /// Event raised when <see cref="AllowExport"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowExportChanged;
        /// <summary>
        /// Method used to raise <see cref="AllowExportChanged"/> event
        /// </summary>
        protected void RaiseAllowExportChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowExportChanged != null)
                AllowExportChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Method called before <see cref="AllowExport"/> property value change
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested property value</param>
        /// <returns>
        /// <b>true</b> if requested value is valid; otherwise <b>false</b>
        /// </returns>
        protected virtual bool ValidateAllowExportChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method called after <see cref="AllowExport"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleAllowExportChanged(bool refOldValue, bool refNewValue)
        {
            // nothing
        }

        #endregion

        #region IsSelectedForExport

        /// <summary>
        /// Boolean indicating whether the ressource is selected for export
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
            Description = "Indicates if this asset is selected for export",
            DisplayedName = "Selected for export",
            Category = "Export",
            IsBrowsable = false)]
        public bool IsSelectedForExport
        {
            get { return m_refIsSelectedForExport; }
            // The setter is protected; the public way to change selection is the reference counter
            // below.
            protected set
            {
                bool bOldValue = m_refIsSelectedForExport;
                if (ValidateIsSelectedForExportChange(bOldValue, value))
                {
                    m_refIsSelectedForExport = value;
                    HandleIsSelectedForExportChanged(bOldValue, m_refIsSelectedForExport);
                    NotifyPropertyChanged("IsSelectedForExport");
                    RaiseIsSelectedForExportChanged(bOldValue, m_refIsSelectedForExport);
                }
            }
        }
        /// <summary>
        /// Event raised when <see cref="IsSelectedForExport"/> property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedForExportChanged;
        /// <summary>
        /// Method used to raise <see cref="IsSelectedForExportChanged"/> event
        /// </summary>
        protected void RaiseIsSelectedForExportChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedForExportChanged != null)
                IsSelectedForExportChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Method called before <see cref="IsSelectedForExport"/> property value change
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested property value</param>
        /// <returns>
        /// <b>true</b> if requested value is valid; otherwise <b>false</b>
        /// </returns>
        protected virtual bool ValidateIsSelectedForExportChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Method called after <see cref="IsSelectedForExport"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleIsSelectedForExportChanged(bool refOldValue, bool refNewValue)
        {
            // The tree events fire only when IsExportTriggersEnabled is true; the property change
            // and its event fire either way.
            if(refNewValue)
                RaiseHasBeenSelectedForExport();
            else
                RaiseHasBeenUnselectedForExport();
        }

        #endregion

        #region IsExportTriggersEnabled

        /// <summary>
        /// Boolean indicating whether the export triggers (selection of file for export) are enabled
        /// </summary>
        public bool IsExportTriggersEnabled
        {
            get { return m_refIsExportTriggersEnabled; }
            // No change notification is raised for this flag.
            set { m_refIsExportTriggersEnabled = value; }
        }

        #endregion

        #region IIFWMediaContract

        /// <summary>
        /// The size of the file
        /// </summary>
        public IFWFileSize FileSize
        {
            get
            {
                // The null-source branch of ComputeFileExistingStatus sets this flag with a size
                // of 0; after a completed remote check the field holds the size read there.
                if (m_bFileSizeAlreadyComputed)
                    return m_refFileSize;

                // While an existence check is running, the size reads as zero and is not cached,
                // so a later read tries again.
                if (m_bFileSizeComputing)
                    return (IFWFileSize)0L;

                // The size is read once and then cached until the source changes. GetSize resets
                // IsRemoteFile to false first and sets it again from the URI only on success.
                m_refFileSize = (IFWFileSize)GetSize(Source, this);
                m_bFileSizeAlreadyComputed = true;
                return m_refFileSize;
            }
        }

        /// <summary>
        /// Behaviour on the file size computation
        /// </summary>
        public bool IsRemoteFile { get; set; }

        /// <summary>
        /// Boolean indicating whether the file is in the application cache
        /// </summary>
        public virtual bool IsInCache { get { return false; } }

        /// <summary>
        /// The path of the file in the (if IsInCache is true) application cache
        /// </summary>
        public virtual string LocalFilePath { get { return null; } }

        /// <summary>
        /// Gets the number of tries for getting file size
        /// </summary>
        public int NumberOfTriesForGettingSize
        {
            get { return m_nNumberOfTriesForGettingSize; }

            protected set { m_nNumberOfTriesForGettingSize = value; }
        }

        #endregion

        #region IIFWExportableVM

        /// <summary>
        /// Event raised when this object has been selected for export
        /// </summary>
        public event IFWTreeEventHandler HasBeenSelectedForExport
        {
            add { AddTreeEventHandler(IFWExportableEvents.HasBeenSelectedForExportTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWExportableEvents.HasBeenSelectedForExportTreeEvent, value); }
        }
        
        /// <summary>
        /// Helper method raising the event <see cref="HasBeenSelectedForExport"/>
        /// </summary>
        protected void RaiseHasBeenSelectedForExport()
        {
            // Turning triggers off stops only the tree events, not the IsSelectedForExport change
            // itself.
            if (false == IsExportTriggersEnabled)
                return;

            RaiseEvent(new IFWTreeEventArgs(IFWExportableEvents.HasBeenSelectedForExportTreeEvent, this));
        }
        /// <summary>
        /// Event raised when this object has been unselected for export
        /// </summary>
        public event IFWTreeEventHandler HasBeenUnselectedForExport
        {
            add { AddTreeEventHandler(IFWExportableEvents.HasBeenUnselectedForExportTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWExportableEvents.HasBeenUnselectedForExportTreeEvent, value); }
        }
        /// <summary>
        /// Helper method raising the event <see cref="HasBeenUnselectedForExport"/>
        /// </summary>
        protected void RaiseHasBeenUnselectedForExport()
        {
            if (false == IsExportTriggersEnabled)
                return;

            RaiseEvent(new IFWTreeEventArgs(IFWExportableEvents.HasBeenUnselectedForExportTreeEvent, this));
        }

        #endregion

        #region source stuff

        /// <summary>
        /// Method called after <see cref="Source"/> property changed
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            //update filesize-related variables so the filesize will be computed at some point
            m_refFileSize = (IFWFileSize)0L;
            // Setting these back lets the next FileSize read compute the size again for the new
            // source.
            m_bFileSizeAlreadyComputed = false;
            // The backing field is written directly, so no IsFileSizeComputing change is notified
            // here.
            m_refIsFileSizeComputing = false;

            //update existing status
            FileExistingStatus = IFWFileExistingStatus.Indeterminate;
            // Undefined is set first, so the state shows Loading until the new check ends. The
            // order matters: in the local case this call replaces Undefined at once, and in the
            // remote case later.
            ComputeFileExistingStatus();

            // The base handler runs after the status is reset and the check has started.
            base.HandleSourceChanged(refOldValue, refNewValue);
        }

        #endregion

        #region object model

        /// <summary>
        /// Method called on state evaluation, in order to evaluate desired state
        /// </summary>
        /// <returns>Abstract state view model</returns>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            // call mother class state evaluation
            IFWAbstractStateVM refState = base.ComputeDesiredState();

            // if media source is not null
            if (refState is IFWNominalStateVM && null != Source)
            {

                // and if media does not exist
                if (FileExistingStatus == IFWFileExistingStatus.NonExistent)

                    // set state view model as Error state -> indicating "file does not exist"
                    refState = new IFWErrorStateVM("File '" + Source.OriginalString + "' does not exist (" + Infos.Name + ")");

                else if(FileExistingStatus == IFWFileExistingStatus.Indeterminate)
                    refState = new IFWLoadingStateVM(); 
            }

            // return computed state
            return refState;
        }

        /// <summary>
        /// Method called after <see cref="Source"/> property changed. This method asynchronously recompute the <see cref="FileExistingStatus"/> <see cref="Task"/> continuation.
        /// </summary>
        protected virtual void ComputeFileExistingStatus()
        {
            // case of several calls
            lock (m_refFileSizeComputingLocker)
            {
                // cancel a previous 'file size computing Task'
                if (m_refFileSizeComputingCancellationToken != null)
                    m_refFileSizeComputingCancellationToken.Cancel();

                // create a new token
                m_refFileSizeComputingCancellationToken = new CancellationTokenSource();
            }

            // capture media source
            Uri refCurrentSource = Source;
            // case of null uri
            if (refCurrentSource == null)
            {
                // A null source is final: zero size, marked computed and DoesNotExist, with no
                // task started.
                m_refFileSize = (IFWFileSize)0L;
                m_bFileSizeComputing = false;
                m_bFileSizeAlreadyComputed = true;
                FileExistingStatus = IFWFileExistingStatus.NonExistent;
                return;
            }
            // compute existing status synchronously if local file
            if (!IsRemoteFile)
            {
                // A local file is checked on the calling thread, so the status is known before
                // this method returns.
                FileExistingStatus = DoComputeFileExistingStatus(refCurrentSource);
                // The check is over, so the next FileSize read calls GetSize and caches the size.
                m_bFileSizeComputing = false;
                return;
            }

            // launch a 'Task' for asynchronous file size computing
            Task<IFWFileExistingStatus> refFileSizeStatusTask = Task.Factory.StartNew(() => DoComputeFileExistingStatus(refCurrentSource));
            // The continuation gets the token created above, so a later call to this method
            // cancels it and only the newest source writes its status back. The first task itself
            // still runs to completion.
            Task.Factory
            // add a continuation in case of task completed, without attached child task
            .ContinueWhenAll(new[] { refFileSizeStatusTask }, OnAsynchComputeFileSizeStatusCompleted, m_refFileSizeComputingCancellationToken.Token, TaskContinuationOptions.None, TaskScheduler.Default)
            // add an exception handling continuation
            .ContinueWith(OnFileSizeStatusException, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Helper method that compute the <see cref="IFWMediaVM.FileExistingStatus"/>.
        /// </summary>
        /// <param name="currentSource">The source from which the size will be computed (at the moment the method is called).</param>
        /// <returns>A <see cref="IFWFileExistingStatus"/> corresponding to the <see cref="currentSource"/> file size computed.</returns>
        private IFWFileExistingStatus DoComputeFileExistingStatus(Uri currentSource)
        {
            // These flags are also written from a pool thread in the remote case, outside the
            // lock.
            m_bFileSizeComputing = true;
            m_bFileSizeAlreadyComputed = false;

            // start computing
            IFWFileExistingStatus refNewFileExistingStatus = IFWFileExistingStatus.NonExistent;
            try
            {
                bool? bExistenceTest = Exist(currentSource, this);
                // A null result means the URI is remote and its existence is not checked here, so
                // it counts as existing; only an explicit false, or an exception caught below,
                // yields DoesNotExist.
                if (bExistenceTest == null || bExistenceTest == true)
                    refNewFileExistingStatus = IFWFileExistingStatus.Existing;
                else if (bExistenceTest == false)
                    refNewFileExistingStatus = IFWFileExistingStatus.NonExistent;
            }
            // handle error
            catch (Exception e)
            {
                // log error
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error computing file status for " + currentSource, e, IFWLogPriority.High);
                // return does not exist
                refNewFileExistingStatus = IFWFileExistingStatus.NonExistent;
            }
            return refNewFileExistingStatus;
        }

        /// <summary>
        /// Method called when the antecedent <see cref="Task"/> of a continuation with OnlyOnFaulted throws Exception
        /// </summary>
        protected void OnFileSizeStatusException(Task task)
        {
            if (task == null)
                return;
            // The size is marked as not computed, so the next FileSize read computes it again.
            m_bFileSizeAlreadyComputed = false;
            if (task.IsFaulted)
                IFWLoggerHelper.WriteWarningEntry(null, "Error while computing FileExistingStatus. Exception:" + task.Exception, IFWLogPriority.Medium);
        }

        /// <summary>
        /// Method called when the antecedent <see cref="Task"/> of the continuation is completed.
        /// This method will set the task result to the <see cref="IFWMediaVM.FileExistingStatus"/>.
        /// </summary>
        protected virtual void OnAsynchComputeFileSizeStatusCompleted(Task<IFWFileExistingStatus>[] tasks)
        {
            // Clearing the token under the lock means the next ComputeFileExistingStatus call
            // finds nothing left to cancel for this finished run.
            lock (m_refFileSizeComputingLocker)
            {
                m_bFileSizeComputing = false;
                m_refFileSizeComputingCancellationToken = null;
            }

            if (tasks == null || tasks.Length == 0)
                return;
            m_bFileSizeComputing = false;
            // Only a task that ran to completion sets the status and reads and caches the size;
            // otherwise the status stays Undefined and the state stays Loading.
            if (tasks[0].Status == TaskStatus.RanToCompletion)
            {
                m_refFileSize = (IFWFileSize)GetSize(Source, this);
                m_bFileSizeAlreadyComputed = true;
                FileExistingStatus = tasks[0].Result;
            }
        }

        /// <summary>
        /// Static helper method used to compute the size of the file located by uri
        /// </summary>
        /// <param name="refUri">Uri of the file whose size must be retrieved</param>
        /// <param name="refMediaVM">Optional Media View Model</param>
        /// <returns>Size in bytes</returns>
        public static long GetSize(Uri refUri, IFWMediaVM refMediaVM = null)
        {
            Uri refEffectiveUri = refUri;
            // The remote flag is cleared first, so if the call throws, IsRemoteFile stays false.
            if (refMediaVM != null) refMediaVM.IsRemoteFile = false;
            try
            {
                // A null URI or one with an empty original string has size 0 and leaves the count
                // of tries untouched.
                if (refEffectiveUri == null || string.IsNullOrEmpty(refEffectiveUri.OriginalString)) return 0L;

                // check cached file
                if (null != refMediaVM && refMediaVM.IsInCache)
                {
                    refEffectiveUri = new Uri(refMediaVM.LocalFilePath);
                }

                //return file size
                long lReturn = IFWFileHelper.GetFileSize(refEffectiveUri);
                if (refMediaVM != null)
                    refMediaVM.IsRemoteFile = refEffectiveUri.IsAbsoluteUri && !refEffectiveUri.IsFile;
                if (refMediaVM != null)
                    refMediaVM.NumberOfTriesForGettingSize = 0; // Reset search flag for getting size
                return lReturn;
            }
            catch (Exception)
            {
                // Any failure reads as a zero size, so a zero result does not tell a missing file
                // from an empty one.
                return 0L; // even it may be an exception, we can return zero-length size
            }
        }

        /// <summary>
        /// Static helper method used to check file existence
        /// </summary>
        /// <param name="refUri">Uri of the file whose size must be retrieved</param>
        /// <param name="refMediaVM">Optional Media View Model</param>
        /// <returns>True if file exists; otherwise false</returns>
        public static bool? Exist(Uri refUri, IFWMediaVM refMediaVM = null)
        {
            Uri refEffectiveUri = refUri;
            // Cleared before any check so that only the remote branch below leaves it set to true.
            if(refMediaVM != null) refMediaVM.IsRemoteFile = false;
            try
            {
                if (refEffectiveUri == null || string.IsNullOrEmpty(refEffectiveUri.OriginalString))
                {
                    return false;
                }

                // check if uri is a file cache
                if (null != refMediaVM && refMediaVM.IsInCache)
                {
                    // When cached, the local copy is checked instead of the source.
                    refEffectiveUri = new Uri(refMediaVM.LocalFilePath);
                }

                // check if uri is relative
                if (!refEffectiveUri.IsAbsoluteUri)
                {
                    // A relative URI is resolved by FileInfo against the process's current
                    // directory.
                    var refFileInfo = new System.IO.FileInfo(refEffectiveUri.OriginalString);
                    return refFileInfo.Exists;
                }

                // An absolute file URI is checked through its LocalPath, the decoded path on disk.
                if (refEffectiveUri.IsFile)
                    return new System.IO.FileInfo(refEffectiveUri.LocalPath).Exists;

                if (refMediaVM != null)
                    refMediaVM.IsRemoteFile = true;

                // we don't know if remote
                return null;
            }
            catch (Exception e)
            {
                // A failing check logs at high priority and reports the file as missing rather
                // than unknown.
                IFWLoggerHelper.WriteErrorEntry(null, "Unable to check file existence " + refUri, e, IFWLogPriority.High);
                return false;
            }
        }
            
        #endregion
        #region externalassets

        /// <summary>
        /// Places this media for export
        /// </summary>
        public void RequestExport(IIFWExportSelectionList refList)
        {
            // When export is not allowed the request is ignored silently, but CancelExport below
            // has no such check, so removal always goes through.
            if (!AllowExport) return;

            if (null != refList)
            {
                refList.AddToSelection(this);
            }
            else
            {
                // use the export service if no selection list is provided
                if (ServicesLocator == null) return;

                if (!ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>()) return;

                ServicesLocator.Resolve<IIFWExportInterfaceService>().AddToSelection(this);
            }
        }
        /// <summary>
        /// Cancels export
        /// </summary>
        public void CancelExport(IIFWExportSelectionList refList)
        {
            if (null != refList)
            {
                refList.RemoveFromSelection(this);
            }
            else
            {
                if (ServicesLocator == null)
                    return;

                if (!ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                    return;

                ServicesLocator.Resolve<IIFWExportInterfaceService>().RemoveFromSelection(this);
            }
        }

        /// <summary>
        /// internal selection reference counter
        /// </summary>
        protected int m_nSelectionCounter;

        /// <summary>
        /// Adds a selection reference def
        /// </summary>
        public void AddSelectionReference()
        {
            m_nSelectionCounter++;
            // Selection is reference-counted: it stays on while at least one reference is held.
            // For example, two adds then one remove leave the counter at 1 and keep it selected.
            IsSelectedForExport = m_nSelectionCounter > 0;
        }

        /// <summary>
        /// Removes a selection reference def
        /// </summary>
        public void RemoveSelectionReference()
        {
            // A remove without a matching add leaves the counter at zero or below, so selection
            // stays off until enough adds bring it above zero.
            m_nSelectionCounter--;
            IsSelectedForExport = m_nSelectionCounter > 0;
        }
        #endregion


        #region IIFWExportableVM

        /// <summary>
        /// Boolean indicating if it is possible to export the file
        /// </summary>
        protected bool m_refAllowExport = true;

        /// <summary>
        /// Boolean indicating whether the ressource is selected for export
        /// </summary>
        protected bool m_refIsSelectedForExport;

        /// <summary>
        /// Boolean indicating whether the export triggers (selection of file for export) are enabled
        /// </summary>
        protected bool m_refIsExportTriggersEnabled = true;

        /// <summary>
        /// Helper method allowing to retrieve the data in the specified format
        /// </summary>
        /// <param name="format">Data format</param>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the stream for the file to be export")]
        public virtual object GetData(IFWExportFormat format)
        {
            // Disallowed export returns null for every format. Only the Uri format is served, as
            // the Source itself; any other format returns null.
            if (!AllowExport) return null;

            switch (format)
            {
                case IFWExportFormat.Uri:
                    return Source;
                default:
                    break;
            }
            return null;
        }

        #endregion

        public override void Dispose()
        {
            // The export service's listener is removed before the base disposes, while the locator
            // can still be used.
            if (ServicesLocator != null &&
                ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                ServicesLocator.Resolve<IIFWExportInterfaceService>().UnregisterExportableListener(this);
            base.Dispose();
        }

    }
}
