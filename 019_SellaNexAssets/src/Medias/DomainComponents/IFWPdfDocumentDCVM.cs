/*
 * Loads a PDF document on a background thread and exposes its pages as page view models, once a
 * Source is set, the file exists and at least one data client has registered. Changes to Source,
 * DPI, vectorial mode, file existence or client count go through TryToLoadDocument, which stops
 * any previous worker and rasterization run before starting a new load. The worker reads the page
 * count and size, builds one page per number, then starts an asynchronous rasterization whose
 * token marks the run as in progress. IsContentLoaded, IsErrorWhileLoading and ErrorMessage drive
 * the loading and error states chosen in ComputeDesiredState, and changes to Pages happen mostly
 * under m_refPagesLocker, which is also exposed as PagesLock. Separately, reading Thumbnail
 * renders the first page on demand and retries on failure through a dispatcher timer.
 */
namespace SellaNex.Assets.Medias.DomainComponents
{
    using System;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.ExternalAssets.Export;
    using SellaNex.Assets.Features.Contracts;
    using SellaNex.Assets.Medias.Common;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Assets.States;
    using SellaNex.Attributes;
    using SellaNex.Common;
    using SellaNex.Helpers;
    using SellaNex.Helpers.MediaInfos;
    using SellaNex.IO;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.SystemCore;
    using Path = System.IO.Path;

    /// <summary>
    /// Displayable view model describing a document which pages will be extracted.
    /// </summary>
    [IFWDomainComponentDefinition(
        Name = "PDF Document",
        DefaultContractType = typeof(IIFWPdfDocumentContract))]
    [IFWComposer(
        DisplayedName = "Document",
        IsBrowsable = true)]
    public class IFWPdfDocumentDCVM
        : IFWMediaVM,
          IIFWPdfDocumentContract
    {
        #region Fields

        /// <summary>
        /// When true, the loader thread is switched to a single-threaded apartment before it
        /// starts; nothing in this class sets it, so it stays false unless a derived type changes
        /// it.
        /// </summary>
        protected bool m_bUseSTAThread;
        /// <summary>
        /// Reset to zero at the start of each rasterized load.
        /// </summary>
        protected int m_nPageLoadedCount;
        /// <summary>
        /// Filled by UpdateDocumentInfos and used as the upper bound of the page-building loop; if
        /// reading the document infos fails, it keeps its previous value.
        /// </summary>
        protected int m_nPageTotalNumber;
        /// <summary>
        /// Background thread running LoadDocumentOnWorkerThread; KillWorkerThread aborts it, waits
        /// for it to end and clears the reference.
        /// </summary>
        protected Thread m_thdLoadPagesThread;
        /// <summary>
        /// Set by CreateWorkerThread and cleared only by KillWorkerThread;
        /// InitializeAndLoadDocument starts a worker only while this is false, so at most one
        /// worker is created between kills.
        /// </summary>
        protected bool bIsThreadCreated;
        /// <summary>
        /// True once the worker has finished, failed or been killed; Dispose reads it to choose
        /// between immediate cleanup and deferring cleanup to the worker.
        /// </summary>
        protected bool bIsThreadWorkEnded;
        /// <summary>
        /// Set by Dispose while the worker is still running; the worker checks it as its last step
        /// and then releases the pages and the rasterization run itself.
        /// </summary>
        protected bool m_bMustDisposeAfterLoading;
        protected Stream m_refStream;
        /// <summary>
        /// Guard that lets TryToLoadDocument start only one load per configuration; Source, DPI and
        /// vectorial changes clear it to force a reload, while client count and file status changes
        /// leave it set.
        /// </summary>
        protected bool m_bHasDocumentAlreadyBeenLoaded;
        /// <summary>
        /// Token of the current rasterization run; non-null means a run is in progress, which
        /// WaitForPagesGeneration and GetPagesStatus poll, and the completion callback clears it
        /// only for the run it belongs to.
        /// </summary>
        protected IFWProcessCancellationToken m_refRasterizeCancellationToken;
        /// <summary>
        /// Set by KillWorkerThread and cleared when a worker starts; the page loop checks it on
        /// every iteration to stop building pages and skip rasterization.
        /// </summary>
        protected bool m_bLoadThreadCancelled;
        protected string m_strBitmapStoreAbsolutePath;
        protected bool m_refIsVectorial;
        /// <summary>
        /// Selects ThumbnailCreationPath through HandleThumbnailCreationPolicyChanged whenever the
        /// policy changes.
        /// </summary>
        protected IFWThumbCreationPolicy m_refThumbnailCreationPolicy;
        /// <summary>
        /// Number of registered document data clients; TryToLoadDocument returns early while it is
        /// zero.
        /// </summary>
        protected long m_refDocumentDataClientsCount;
        protected IFWObservableCollection<IIFWDocumentPageContract> m_refPages;
        protected bool m_refIsContentLoaded;
        protected bool m_refIsErrorWhileLoading;
        /// <summary>
        /// Retry timer for the first-page thumbnail, created on the first failure and discarded on
        /// each tick so every retry wait builds a new one.
        /// </summary>
        protected DispatcherTimer m_refDispatcherTimer;
        /// <summary>
        /// Counts failed thumbnail attempts; with s_nTRIES_MAX_COUNT at 5, failures one to four
        /// schedule a retry and the fifth does not, so at most five attempts run.
        /// </summary>
        protected int m_nCreateThumbTriesCount;
        /// <summary>
        /// Prevents a second retry wait from starting while one is already pending.
        /// </summary>
        protected bool m_bIsTimerRunning;
        private Thread m_thdCreateThumbThread;

        #endregion Fields

        #region Readonly & static fields

        protected readonly string m_strXpsGUID = Guid.NewGuid().ToString();

        /// <summary>
        /// True by default so any external Title assignment counts as a user edit;
        /// HandleSourceChanged lowers it around its own assignment so ValidateTitleChange can tell
        /// automatic updates apart.
        /// </summary>
        protected bool m_bTitleUpdatedByUser = true;

        /// <summary>
        /// Guards Pages between the loader thread and callers on other threads; the same object is
        /// returned by PagesLock.
        /// </summary>
        protected object m_refPagesLocker = new object();

        /// <summary>
        /// Starts as the relative default, matching the InSameDirectory policy, and is combined
        /// with the runtime local and data paths when the output folder is built.
        /// </summary>
        protected string m_refThumbnailCreationPath = s_strDEFAULT_THUMB_CREATION_PATH;

        /// <summary>
        /// Default rendering resolution; the DPI also goes into every page file name, so changing
        /// it changes where pages are looked for.
        /// </summary>
        protected int m_refDPIToUse = 96;
        protected string m_refErrorMessage = string.Empty;
        /// <summary>
        /// Stays Size.Empty until UpdateDocumentInfos reads the document's size.
        /// </summary>
        protected Size m_refOriginalSizeOfDocument = Size.Empty;
        /// <summary>
        /// Initial title, replaced by the file name when a Source is set unless the user has
        /// already set a title.
        /// </summary>
        protected string m_refTitle = "FileName";

        /// <summary>
        /// Per-instance thumbnail dimensions, 250 by 250 by default, exposed through ThumbnailWidth
        /// and ThumbnailHeight.
        /// </summary>
        protected int s_strTHUMBNAIL_WIDTH = 250;
        protected int s_strTHUMBNAIL_HEIGHT = 250;

        #endregion Readonly & static fields
        /// <summary>
        /// Nothing loads on construction; a load needs a Source, an existing file and at least one
        /// registered data client.
        /// </summary>
        public IFWPdfDocumentDCVM()
        {
        }

        #region Propriétés
        /// <summary>
        /// Sets/gets whether the displayed document should be vectorized or not.
        /// </summary>
        public bool IsVectorial
        {
            get
            {
                return m_refIsVectorial;
            }

            set
            {
                // The old value is captured first so the handler, the notification and the event
                // all receive both values.
                var refOldValue = m_refIsVectorial;
                if (m_refIsVectorial != value)
                {
                    m_refIsVectorial = value;
                    // The handler runs before listeners are notified, so when a load can start,
                    // the previous worker and rasterization have already been stopped by the time
                    // they see the new value.
                    this.HandleIsVectorialChanged(
                        refOldValue,
                        this.m_refIsVectorial);

                    this.NotifyPropertyChanged("IsVectorial");
                    this.RaiseIsVectorialChanged(refOldValue, m_refIsVectorial);
                }
            }
        } // !IsVectorial

        /// <summary>
        /// Occurs when IsVectorial changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsVectorialChanged;

        /// <summary>
        /// Raises the IsVectorialChanged event.
        /// </summary>
        protected void RaiseIsVectorialChanged(bool refOldValue, bool refNewValue)
        {
            // Reading the event once avoids raising it when no handler is attached.
            if (this.IsVectorialChanged != null)
            {
                this.IsVectorialChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        } // !RaiseIsVectorialChanged()

        /// <summary>
        /// Occurs when ThumbnailCreationPolicy changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWThumbCreationPolicy> ThumbnailCreationPolicyChanged;

        /// <summary>
        /// Setting the policy rewrites ThumbnailCreationPath, so the next load or thumbnail writes
        /// its images to the folder that policy selects.
        /// </summary>
        public IFWThumbCreationPolicy ThumbnailCreationPolicy
        {
            get
            {
                return this.m_refThumbnailCreationPolicy;
            }

            set
            {
                var refOldValue = this.m_refThumbnailCreationPolicy;
                if (this.m_refThumbnailCreationPolicy != value)
                {
                    this.m_refThumbnailCreationPolicy = value;
                    this.HandleThumbnailCreationPolicyChanged(
                        refOldValue,
                        this.m_refThumbnailCreationPolicy);

                    this.NotifyPropertyChanged("ThumbnailCreationPolicy");

                    this.RaiseThumbnailCreationPolicyChanged(refOldValue, this.m_refThumbnailCreationPolicy);
                }
            }
        } // !ThumbnailCreationPolicy

        /// <summary>
        /// Raises the ThumbnailCreationPolicyChanged event.
        /// </summary>
        protected void RaiseThumbnailCreationPolicyChanged(IFWThumbCreationPolicy refOldValue, IFWThumbCreationPolicy refNewValue)
        {
            if (this.ThumbnailCreationPolicyChanged != null)
            {
                this.ThumbnailCreationPolicyChanged(this, new IFWPropertyChangedEventArgs<IFWThumbCreationPolicy>(refOldValue, refNewValue));
            }
        } // !RaiseThumbnailCreationPolicyChanged()

        protected virtual void HandleThumbnailCreationPolicyChanged(IFWThumbCreationPolicy refOldValue, IFWThumbCreationPolicy refNewValue)
        {
            // Any policy value other than the two handled leaves ThumbnailCreationPath unchanged.
            switch (refNewValue)
            {
                case IFWThumbCreationPolicy.InSameDirectory:
                    {
                        this.ThumbnailCreationPath = s_strDEFAULT_THUMB_CREATION_PATH;
                        break;
                    }

                case IFWThumbCreationPolicy.InTemporaryUserDirectory:
                    {
                        // The temporary path is a per-session temp directory with a trailing
                        // backslash.
                        this.ThumbnailCreationPath = s_strTEMPORARY_THUMBNAIL_CREATION_PATH;
                        break;
                    }
            }
        }

        /// <summary>
        /// Used as the last argument of Path.Combine with the runtime local and data paths; when
        /// this value is rooted, Path.Combine discards the earlier parts and the folder is this
        /// path alone.
        /// </summary>
        public string ThumbnailCreationPath
        {
            get
            {
                return this.m_refThumbnailCreationPath;
            }

            set
            {
                if (this.m_refThumbnailCreationPath != value)
                {
                    this.m_refThumbnailCreationPath = value;
                    this.NotifyPropertyChanged("ThumbnailCreationPath");
                }
            }
        }

        public event IFWPropertyChangedEventHandler<long> DocumentDataClientsCountChanged;
        /// <summary>
        /// Changed through RegisterDocumentDataClient and UnregisterDocumentDataClient; going from
        /// 0 to 1 can start the first load, 1 to 2 does nothing because the document is already
        /// loaded, and going back to 0 does not unload anything.
        /// </summary>
        public long DocumentDataClientsCount
        {
            get
            {
                return this.m_refDocumentDataClientsCount;
            }

            set
            {
                long refOldCount = this.m_refDocumentDataClientsCount;
                if (this.m_refDocumentDataClientsCount != value)
                {
                    this.m_refDocumentDataClientsCount = value;
                    this.HandleDocumentDataClientsCountChanged(refOldCount, this.m_refDocumentDataClientsCount);

                    this.NotifyPropertyChanged("DocumentDataClientsCount");

                    this.RaiseDocumentDataClientsCountChanged(refOldCount, this.m_refDocumentDataClientsCount);
                }
            }
        }

        /// <summary>
        /// Raises the DocumentDataClientsCountChanged event.
        /// </summary>
        protected void RaiseDocumentDataClientsCountChanged(long refOldValue, long refNewValue)
        {
            if (this.DocumentDataClientsCountChanged != null)
            {
                this.DocumentDataClientsCountChanged(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
            }
        } // !RaiseDocumentDataClientsCountChanged()

        /// <summary>
        /// Occurs when DPITouse changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> DPIToUseChanged;

        /// <summary>
        /// The range attribute constrains the composer to 72 to 300; the setter itself accepts
        /// whatever ValidateDPIToUseChange allows.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
            DisplayedName = "DPI",
            IsBrowsable = true,
            Category = "Document")]
        [IFWComposerRangeConstraint(Min = 72, Max = 300)]
        public int DPIToUse
        {
            get
            {
                return this.m_refDPIToUse;
            }

            set
            {
                var refOldValue = this.m_refDPIToUse;
                // ValidateDPIToUseChange returns true even for an unchanged value, so assigning 96
                // while the value is already 96 still clears the loaded flag and reloads the
                // document.
                if (this.ValidateDPIToUseChange(refOldValue, value))
                {
                    this.m_refDPIToUse = value;
                    this.HandleDPIToUseChanged(
                        refOldValue,
                        this.m_refDPIToUse);

                    this.NotifyPropertyChanged("DPIToUse");

                    this.RaiseDPIToUseChanged(refOldValue, this.m_refDPIToUse);
                }
            }
        } // !DPIToUse

        /// <summary>
        /// Raises the DPITouseChanged event.
        /// </summary>
        protected void RaiseDPIToUseChanged(int refOldValue, int refNewValue)
        {
            if (this.DPIToUseChanged != null)
            {
                this.DPIToUseChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        } // !RaiseDPIToUseChanged()

        /// <summary>
        /// Clears the loaded flag so TryToLoadDocument rebuilds the pages; the new DPI yields new
        /// page file names, for example "_Page3_150" instead of "_Page3_96".
        /// </summary>
        protected virtual void HandleDPIToUseChanged(int refOldValue, int refNewValue)
        {
            this.m_bHasDocumentAlreadyBeenLoaded = false;
            this.TryToLoadDocument();
        } // !HandleDPIToUseChanged()

        /// <summary>
        /// Virtual hook letting a derived type refuse a DPI change; returning false skips the
        /// assignment, the reload and the notifications.
        /// </summary>
        protected virtual bool ValidateDPIToUseChange(int refOldValue, int refRequestedValue)
        {
            return true;
        } // !ValidateDPIToUseChange()

        /// <summary>
        /// la collection des pages du document
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWDocumentPageContract>> PagesChanged;
        /// <summary>
        /// The whole collection is replaced when a fresh load needs one and set to null on source
        /// change or disposal; pages are added to it later by the worker under m_refPagesLocker.
        /// </summary>
        public IFWObservableCollection<IIFWDocumentPageContract> Pages
        {
            get
            {
                return this.m_refPages;
            }

            set
            {
                var refOldValue = this.m_refPages;
                if (this.m_refPages != value)
                {
                    this.m_refPages = value;
                    this.HandlePagesChanged(
                        refOldValue,
                        this.m_refPages);

                    this.NotifyPropertyChanged("Pages");

                    this.RaisePagesChanged(refOldValue, this.m_refPages);
                }
            }
        } // !Pages

        /// <summary>
        /// Raises the PagesChanged event.
        /// </summary>
        protected void RaisePagesChanged(IFWObservableCollection<IIFWDocumentPageContract> refOldValue, IFWObservableCollection<IIFWDocumentPageContract> refNewValue)
        {
            if (this.PagesChanged != null)
            {
                this.PagesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWDocumentPageContract>>(refOldValue, refNewValue));
            }
        } // !RaisePagesChanged()

        /// <summary>
        /// Empty hook called before listeners are notified of a new Pages collection.
        /// </summary>
        protected virtual void HandlePagesChanged(IFWObservableCollection<IIFWDocumentPageContract> refOldValue, IFWObservableCollection<IIFWDocumentPageContract> refNewValue)
        {
        } // !HandlePagesChanged()

        /// <summary>
        /// Callers reading Pages from another thread can lock this object, since the worker adds
        /// pages under the same lock.
        /// </summary>
        public object PagesLock
        {
            get
            {
                return this.m_refPagesLocker;
            }
        }

        /// <summary>
        /// Represents whether the content is fully loaded or not.
        /// </summary>
        //! Doc-link: C#-API-Prop-IsContentLoaded-Start
        /// <seealso cref="IsContentLoadedChanged" />
        public event IFWPropertyChangedEventHandler<bool> IsContentLoadedChanged;
        /// <summary>
        /// False while the worker builds pages; it becomes true once rasterization has been started
        /// rather than finished, and GetPagesStatus uses the token to tell the two apart.
        /// </summary>
        public bool IsContentLoaded
        {
            get
            {
                return this.m_refIsContentLoaded;
            }
            protected set
            {
                bool refOldValue = this.m_refIsContentLoaded;
                if (this.m_refIsContentLoaded != value)
                {
                    this.m_refIsContentLoaded = value;
                    this.HandleIsContentLoadedChanged(refOldValue, this.m_refIsContentLoaded);

                    this.NotifyPropertyChanged("IsContentLoaded");

                    this.RaiseIsContentLoadedChanged(refOldValue, this.m_refIsContentLoaded);
                }
            }
        } // !IsContentLoaded
        //! Doc-link: C#-API-Prop-IsContentLoaded-End

        /// <summary>
        /// Raises the <see cref="IsContentLoadedChanged" /> event.
        /// </summary>
        protected void RaiseIsContentLoadedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsContentLoadedChanged != null)
            {
                this.IsContentLoadedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        } // !RaiseIsContentLoadedChanged()

        /// <summary>
        /// Called when IsContentLoaded changes, before bindings and listeners are told.
        /// </summary>
        protected virtual void HandleIsContentLoadedChanged(bool refOldValue, bool refNewValue)
        {
        }


        /// <summary>
        /// Indicates whether an error occured while trying to load content (status Error).
        /// </summary>
        //! Doc-link: C#-API-Prop-IsErrorWhileLoading-Start
        public event IFWPropertyChangedEventHandler<bool> IsErrorWhileLoadingChanged;
        /// <summary>
        /// Written only by this class and derived types; every change triggers a state refresh
        /// through HandleIsErrorWhileLoadingChanged.
        /// </summary>
        public bool IsErrorWhileLoading
        {
            get
            {
                return this.m_refIsErrorWhileLoading;
            }

            protected set
            {
                var refOldValue = this.m_refIsErrorWhileLoading;
                if (this.m_refIsErrorWhileLoading != value)
                {
                    this.m_refIsErrorWhileLoading = value;
                    this.HandleIsErrorWhileLoadingChanged(
                        refOldValue,
                        this.m_refIsErrorWhileLoading);

                    this.NotifyPropertyChanged("IsErrorWhileLoading");

                    this.RaiseIsErrorWhileLoadingChanged(refOldValue, this.m_refIsErrorWhileLoading);
                }
            }
        } // !IsErrorWhileLoading

        /// <summary>
        /// Raises the IsErrorWhileLoading event.
        /// </summary>
        //! Doc-link: C#-API-Method-RaiseIsErrorWhileLoading-Start
        protected void RaiseIsErrorWhileLoadingChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsErrorWhileLoadingChanged != null)
            {
                this.IsErrorWhileLoadingChanged(
                    this,
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        } // !RaiseIsErrorWhileLoadingChanged()
        //! Doc-link: C#-API-Method-RaiseIsErrorWhileLoading-End

        /// <summary>
        /// Method used to process logic when the 'IsErrorWhileLoading' property
        /// is changed.
        /// </summary>
        //! Doc-link: C#-API-Method-HandleIsErrorWhileLoadingChanged-Start
        protected virtual void HandleIsErrorWhileLoadingChanged(bool refOldValue, bool refNewValue)
        {
            this.UpdateState();
        } // !HandleIsErrorWhileLoadingChanged()
        //! Doc-link: C#-API-Method-HandleIsErrorWhileLoadingChanged-End

        /// <summary>
        /// Represents the error message set if an error occured while
        /// loading content (status Error).
        /// </summary>
        //! Doc-link: C#-API-Prop-ErrorMessage-Start
        /// <seealso cref="ErrorMessageChanged" />
        public event IFWPropertyChangedEventHandler<string> ErrorMessageChanged;
        public string ErrorMessage
        {
            get
            {
                return this.m_refErrorMessage;
            }

            protected set
            {
                var refOldValue = this.m_refErrorMessage;
                // ValidateErrorMessageChange rejects an identical string, so repeating the same
                // message raises no notification or event.
                if (this.ValidateErrorMessageChange(refOldValue, value))
                {
                    this.m_refErrorMessage = value;
                    this.HandleErrorMessageChanged(
                        refOldValue,
                        this.m_refErrorMessage);

                    this.NotifyPropertyChanged("ErrorMessage");

                    this.RaiseErrorMessageChanged(refOldValue, this.m_refErrorMessage);
                }
            }
        } // !ErrorMessage
        //! Doc-link: C#-API-Prop-ErrorMessage-End

        /// <summary>
        /// Raises the ErrorMessage event.
        /// </summary>
        //! Doc-link: C#-API-Method-RaiseErrorMessage-Start
        /// <param name="refOldValue">Old error message.</param>
        /// <param name="refNewValue">New error message.</param>
        protected void RaiseErrorMessageChanged(string refOldValue, string refNewValue)
        {
            if (this.ErrorMessageChanged != null)
            {
                this.ErrorMessageChanged(
                    this,
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        } // !RaiseErrorMessageChanged()
        //! Doc-link: C#-API-Method-RaiseErrorMessage-End

        protected virtual bool ValidateErrorMessageChange(string refOldValue, string refRequestedValue)
        {
            // Plain string comparison: the same text is refused, while null and empty count as
            // different values.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Method used to process logic when the 'ErrorMessage' property
        /// of the current assets is changed.
        /// </summary>
        //! Doc-link: C#-API-Method-HandleErrorMessageChanged-Start
        /// <param name="refOldValue">Previous error message.</param>
        /// <param name="refNewValue">New error message.</param>
        protected virtual void HandleErrorMessageChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Sets/gets the original size of the document (before being displayed in this
        /// library item).
        /// </summary>
        //! Doc-link: C#-API-Prop-OriginalSize-Start
        public Size OriginalSizeOfDocument
        {
            get
            {
                return this.m_refOriginalSizeOfDocument;
            }
            set
            {
                if (this.m_refOriginalSizeOfDocument != value)
                {
                    this.m_refOriginalSizeOfDocument = value;
                    this.NotifyPropertyChanged("OriginalSizeOfDocument");
                }
            }
        } // !OriginalSize
        //! Doc-link: C#-API-Prop-OriginalSize-End

        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            // libération des pages existantes
            if (refOldValue!=null)
            {
                // Old pages are disposed only when there was a previous source, and under the lock
                // so the worker cannot be adding to the collection while it is cleared.
                lock (this.m_refPagesLocker)
                {
                    if (Pages != null)
                    {
                        Pages.ClearDisposingItems();
                        Pages = null;
                    }
                }
            }
            // The base runs after the old pages are released and before the new load starts.
            base.HandleSourceChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                // Clearing the flag forces TryToLoadDocument to stop any current work and load the
                // new source.
                this.m_bHasDocumentAlreadyBeenLoaded = false;
                this.TryToLoadDocument();

                // The flag is lowered so ValidateTitleChange treats this as an automatic update:
                // it is accepted only if the user has never set a title and the name differs from
                // the current title.
                this.m_bTitleUpdatedByUser = false;
                this.Title = this.GetTitle();
                this.m_bTitleUpdatedByUser = true;
                // Tells listeners the thumbnail for the previous source no longer applies.
                this.RaiseThumbnailInvalidated();
            }
        }

        /// <summary>
        /// Clears the loaded flag so the document is reloaded in the new mode, rasterized pages
        /// when false and LoadVectorial when true.
        /// </summary>
        protected virtual void HandleIsVectorialChanged(bool refOldValue, bool refNewValue)
        {
            this.m_bHasDocumentAlreadyBeenLoaded = false;
            this.TryToLoadDocument();
        }

        /// <summary>
        /// The loaded flag is not cleared here, so a count change can only start a load that has
        /// not happened yet for the current configuration.
        /// </summary>
        protected virtual void HandleDocumentDataClientsCountChanged(long refOldValue, long refNewValue)
        {
            this.TryToLoadDocument();
        }

        /// <summary>
        /// Lets a load start once the file is reported as existing; since the loaded flag is not
        /// cleared, a file that reappears after an earlier load is not loaded again.
        /// </summary>
        protected override void HandleFileExistingStatusChanged(IFWFileExistingStatus refOldValue, IFWFileExistingStatus refNewValue)
        {
            base.HandleFileExistingStatusChanged(refOldValue, refNewValue);
            this.TryToLoadDocument();
        } // !HandleFileExistingStatusChanged()


        /// <summary>
        /// Runs on the worker thread; on success it stores the size and page count, and a null
        /// result puts the component in the error state so the worker builds no pages.
        /// </summary>
        protected void UpdateDocumentInfos()
        {
            var documentInfos = this.GetDocumentInfos(this.Source);
            if (documentInfos != null)
            {
                this.OriginalSizeOfDocument = documentInfos.Size;
                this.m_nPageTotalNumber = documentInfos.PagesCount;
            }
            else
            {
                this.GoToErrorState("Error loading '" + Source + "'.");
            }
        }

        /// <summary>
        /// Virtual hook so a derived type can read document infos another way; this one asks the
        /// PDF helper.
        /// </summary>
        protected virtual IFWDocumentInfos GetDocumentInfos(Uri source)
        {
            return IFWMediaHelper.GetPdfDocumentInfos(Source);
        }

        #endregion Propriétés

        #region Méthodes internes

        /// <summary>
        /// Returns early without a source, without clients, after a load for this configuration, or
        /// while the file does not exist.
        /// </summary>
        protected void TryToLoadDocument()
        {
            if (Source == null || DocumentDataClientsCount == 0 || m_bHasDocumentAlreadyBeenLoaded ||
                FileExistingStatus != IFWFileExistingStatus.Existing)
            {
                return;
            }

            // Set before any work so further triggers, such as another client registering, return
            // early instead of restarting the load.
            m_bHasDocumentAlreadyBeenLoaded = true;

            // The worker is stopped before the rasterization run because it is the worker that
            // starts and stores a run; killing it also resets the thread flags so
            // InitializeAndLoadDocument creates a new collection and a new worker.
            KillWorkerThread();

            KillRasterizeProcess();

            InitializeAndLoadDocument(Source);
        }

        /// <summary>
        /// Public entry that skips TryToLoadDocument's guards; it starts a worker only if none has
        /// been created since the last kill.
        /// </summary>
        public void InitializeAndLoadDocument(Uri sourceUri)
        {
            var strDocumentAbsolutePath = IFWFileHelper.GetAbsolutePath(sourceUri);

            // After KillWorkerThread the work-ended flag is true and the created flag false, so
            // every load started through TryToLoadDocument gets a fresh collection.
            if (this.Pages == null || (this.bIsThreadWorkEnded && !this.bIsThreadCreated))
            {
                this.Pages = new IFWObservableCollection<IIFWDocumentPageContract>();
            }

            // get rasterizing output directory
            var runtimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
            // Same folder computation as CreateThumb, so pages and the thumbnail land in the
            // folder chosen by ThumbnailCreationPath.
            var relativeThumbnailDirectory = Path.Combine(runtimeService.RuntimeLocalPath, runtimeService.RuntimeDataPath, this.ThumbnailCreationPath);
            var strBitmapStoreAbsolutePath = IFWFileHelper.GetAbsolutePath(relativeThumbnailDirectory);

            // If a worker exists and was not killed, the call returns without starting another
            // load.
            if (!this.bIsThreadCreated)
            {
                this.CreateWorkerThread(strDocumentAbsolutePath, strBitmapStoreAbsolutePath);
            }
        }

        private void LoadRasterizedDocument(string strDocumentAbsolutePath, string strBitmapStoreAbsolutePath)
        {
            try
            {
                // Error and loaded flags are reset on the worker thread before any page is built,
                // so listeners see a clean loading state.
                this.IsErrorWhileLoading = false;
                this.ErrorMessage = string.Empty;
                this.IsContentLoaded = false;
                this.bIsThreadWorkEnded = false;

                // get document base name
                var strBaseName = Path.GetFileNameWithoutExtension(strDocumentAbsolutePath);

                m_nPageLoadedCount = 0;
                this.IsContentLoaded = false;

                // Pages are numbered from 1 to the total; with a total of 0 no page is built, yet
                // rasterization is still started below.
                for (int nPageNumber = 1; nPageNumber <= m_nPageTotalNumber && !this.m_bLoadThreadCancelled; nPageNumber++)
                {
                    var refPage = new IFWDocumentPageDCVM();
                    refPage.PageNumber = nPageNumber;

                    // IsVectorial and the cancel flag are checked again because they can change
                    // from another thread during the loop; a page built after either changes is
                    // not added.
                    if (!this.IsVectorial &&
                        !this.m_bLoadThreadCancelled)
                    {
                        // resolve
                        lock (this.m_refPagesLocker)
                        {
                            if (this.Pages != null)
                            {
                                this.Pages.Add(refPage);
                            }
                        }
                    }

                    // get thumb file path
                    var filePathFull = IFWFileHelper.GetThumbFilePath(strBitmapStoreAbsolutePath, strBaseName, "_Page" + nPageNumber + "_" + DPIToUse, strDocumentAbsolutePath, ".png");
                    refPage.Source = filePathFull;
                }

                // A cancelled load returns without marking the work as ended, because
                // KillWorkerThread has already set that flag.
                if (this.m_bLoadThreadCancelled)
                {
                    return;
                }

                // rasterize pdf
                m_refRasterizeCancellationToken = this.RasterizeDocument(new Uri(strDocumentAbsolutePath), DPIToUse, strBitmapStoreAbsolutePath);

                this.IsContentLoaded = true;
                this.bIsThreadWorkEnded = true;
            }
            catch (Exception e)
            {
                // This also catches the ThreadAbortException raised when KillWorkerThread aborts
                // the worker, so an aborted load passes through the error state before the runtime
                // re-raises the abort at the end of this block.
                GoToErrorState("Error when loading (5) '" + strDocumentAbsolutePath + "'\n" + e.Message + "\n" + e.StackTrace);
                this.bIsThreadWorkEnded = true;
            }
        }

        /// <summary>
        /// The message is set before the error flag so the state refresh triggered by the flag
        /// already sees the message, and the message is logged with high priority in between.
        /// </summary>
        protected void GoToErrorState(string strErrorMessage)
        {
            this.ErrorMessage = strErrorMessage;
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, ErrorMessage, IFWLogPriority.High);
            this.IsErrorWhileLoading = true;
        }

        /// <summary>
        /// The base only marks the work as ended; no pages are built and IsContentLoaded stays
        /// false, so the loading state remains unless a derived type does more.
        /// </summary>
        protected virtual void LoadVectorial(string strDocumentAbsolutePath)
        {
            bIsThreadWorkEnded = true;
        }

        /// <summary>
        /// Completion callback of the current run: an aborted run sets the error state. A completed
        /// run with any exit code other than 0 or -1 sets an error that points to the PdfToBitmap log.
        /// </summary>
        protected virtual IFWProcessCancellationToken RasterizeDocument(Uri sourceUri, int dpi, string bitmapOutputFolder)
        {
            // Declared before the call so the callback can capture it; if the callback runs before
            // the assignment completes, refToken is null and the run is treated as the current
            // one.
            IFWProcessCancellationToken refToken = null;
            refToken = IFWMediaHelper.RasterizePdfAsync(sourceUri, dpi, bitmapOutputFolder, result =>
            {
                // A run that is no longer the current one leaves the token and the state alone.
                if (refToken != null && !object.ReferenceEquals(refToken, m_refRasterizeCancellationToken))
                {
                    return;
                }

                // Cleared before any error handling so WaitForPagesGeneration and GetPagesStatus
                // see the run as finished as soon as it completes.
                m_refRasterizeCancellationToken = null;

                // Statuses other than Failed and Exited only clear the token, without changing the
                // error state.
                if (result.Status == IFWProcessStatus.Failed)
                {
                    GoToErrorState("Error when loading (3) '" + result.DocumentUri + "'");
                }

                if (result.Status == IFWProcessStatus.Exited)
                {
                    // Exit codes 0 and -1 count as success; any other code, for example 2, sets an
                    // error that names the PdfToBitmap log under the permanent temp Logs folder.
                    if (result.ExitCode != 0 && result.ExitCode != -1) // no log processing exit code : ERROR
                    {
                        var ps2pdfLogFilePath = Path.GetFullPath(Path.Combine(IFWFileHelper.GetPermanentTempDirectory("Logs"), "PdfToBitmap.log"));
                        GoToErrorState("Error when loading (6) '" + result.DocumentUri + "'\n" + "PdfToBitmap process failed. Check " + ps2pdfLogFilePath + " for more information.");
                    }
                }
            }, true);
            // The token is returned to the caller, which stores it as the current run that the
            // callback compares against.
            return refToken;
        }


        #endregion Méthodes internes

        #region Threading:

        private void CreateWorkerThread(string strDocumentAbsolutePath, string strBitmapStoreAbsolutePath)
        {
            // Marked as created before the thread starts so a concurrent InitializeAndLoadDocument
            // does not start a second worker.
            this.bIsThreadCreated = true;

            // A background thread does not keep the process alive when the application exits.
            this.m_thdLoadPagesThread = new Thread(this.LoadDocumentOnWorkerThread)
                {
                    IsBackground = true
                };
            this.m_thdLoadPagesThread.Name = "Load document pages thread";


            if (this.m_bUseSTAThread)
            {
                this.m_thdLoadPagesThread.SetApartmentState(ApartmentState.STA);
            }

            // Both paths travel in one collection and are read back by index, document path first
            // and bitmap folder second.
            var pArgs = new IFWObservableCollection<string>
                    {
                        strDocumentAbsolutePath,
                        strBitmapStoreAbsolutePath
                    };

            // The loaded flag is cleared and the state refreshed before Start, so the loading
            // state is in place before the worker runs.
            this.IsContentLoaded = false;
            this.UpdateState();

            this.m_thdLoadPagesThread.Start(pArgs);
        }

        private void LoadDocumentOnWorkerThread(object arg)
        {
            // Clears the cancel flag left by the KillWorkerThread that preceded this load.
            this.m_bLoadThreadCancelled = false;

            // The argument is cast back to the collection built by CreateWorkerThread.
            var args = (IFWObservableCollection<string>)arg;
            if (args != null)
            {
                var strDocumentAbsolutePath = args[0];
                var strBitmapStoreAbsolutePath = args[1];

                if (strDocumentAbsolutePath != null &&
                    strBitmapStoreAbsolutePath != null)
                {
                    // Page count and size are read on this thread before the pages are built. If
                    // the read fails, the error state is entered and no page is built.
                    this.IsErrorWhileLoading = false;
                    this.ErrorMessage = string.Empty;
                    this.UpdateDocumentInfos();

                    // switch based on document vectorial nature
                    if (this.IsErrorWhileLoading)
                    {
                        this.bIsThreadWorkEnded = true;
                    }
                    else if (!this.IsVectorial)
                    {
                        this.LoadRasterizedDocument(strDocumentAbsolutePath, strBitmapStoreAbsolutePath);
                    }
                    else
                    {
                        this.LoadVectorial(strDocumentAbsolutePath);
                    }
                }
            }

            // A Dispose that arrived while this worker ran is completed here: pages are disposed
            // and cleared under the lock and the rasterization run is cancelled.
            if (this.m_bMustDisposeAfterLoading)
            {
                lock (this.m_refPagesLocker)
                {
                    if (this.Pages != null)
                    {
                        this.Pages.ClearDisposingItems();
                    }
                    this.Pages = null;
                }
                this.KillRasterizeProcess();
            }
        }

        /// <summary>
        /// If Cancel throws, the exception is logged and the token stays set, since it is only
        /// cleared after Cancel succeeds.
        /// </summary>
        protected void KillRasterizeProcess()
        {
            if (this.m_refRasterizeCancellationToken != null)
            {
                try
                {
                    this.m_refRasterizeCancellationToken.Cancel();
                    this.m_refRasterizeCancellationToken = null;
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, this.GetType().Name + "::KillRasterizeProcess: " + e.Message, IFWLogPriority.High);
                }
            }
        }

        protected void KillWorkerThread()
        {
            // The cancel flag is raised first so a worker between loop iterations stops on its own
            // even before the abort reaches it.
            this.m_bLoadThreadCancelled = true;

            if (this.m_thdLoadPagesThread != null)
            {
                if (this.m_thdLoadPagesThread.IsAlive)
                {
                    // The caller blocks in the following loop until the aborted thread has fully
                    // ended, including its catch block.
                    this.m_thdLoadPagesThread.Abort();

                    while (this.m_thdLoadPagesThread.IsAlive)
                    {
                    }

                    // The reference is cleared only when the thread was still alive; a finished
                    // thread keeps its reference until the next kill.
                    this.m_thdLoadPagesThread = null;
                }
            }

            // These two flags are what InitializeAndLoadDocument checks to build a new collection
            // and start a new worker.
            this.bIsThreadCreated = false;
            this.bIsThreadWorkEnded = true;
        }

        #endregion Threading:

        #region IFWAbstractDomainComponentVM Members

        /// <summary>
        /// Only a nominal base state is refined; loading is checked before error, so an error wins,
        /// for example content not loaded together with the error flag gives an error state.
        /// </summary>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
            var baseState = base.ComputeDesiredState();
            if (baseState is IFWNominalStateVM)
            {
                if (!this.IsContentLoaded)
                {
                    baseState = new IFWLoadingStateVM(false);
                }

                if (this.IsErrorWhileLoading)
                {
                    // The fallback text applies only when ErrorMessage is null; an empty message
                    // yields an error state with empty text.
                    var strErrorMessage = (this.ErrorMessage != null)
                                              ? this.ErrorMessage
                                              : "Error loading document (" + this.Source + ")";
                    baseState = new IFWErrorStateVM(strErrorMessage);
                }
            }
            return baseState;
        }

        #endregion IFWAbstractDomainComponentVM Members

        #region IIFWDocumentContract Members

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms, first until the state is no longer
        /// loading and then until the rasterization token has been cleared.
        /// </summary>
        public void WaitForPagesGeneration()
        {
            while (this.ComputeDesiredState() is IFWLoadingStateVM)
            {
                Thread.Sleep(100);
            }

            while (this.m_refRasterizeCancellationToken != null)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Not loaded while content or pages are missing, loading while a rasterization run is
        /// active, and after it ends Failed if any page reports it is not loaded, for example one
        /// bad page out of ten, otherwise Loaded.
        /// </summary>
        public IFWDocumentPagesStatus GetPagesStatus()
        {
            if (!this.IsContentLoaded)
            {
                return IFWDocumentPagesStatus.NotLoaded;
            }
            else
            {
                if (this.Pages == null)
                {
                    return IFWDocumentPagesStatus.NotLoaded;
                }
                else if (m_refRasterizeCancellationToken != null)
                {
                    return IFWDocumentPagesStatus.Loading;
                }
                else
                {
                    // A snapshot of the pages is taken before checking each page's IsLoaded flag.
                    var pages = this.Pages.ToList();
                    if (pages.Any(page => !page.IsLoaded))
                    {
                        return IFWDocumentPagesStatus.Failed;
                    }
                    else
                    {
                        return IFWDocumentPagesStatus.Loaded;
                    }
                }
            }
        }

        #endregion

        #region IIFWDataContract Members

        #region IIFWDocumentContract Members

        /// <summary>
        /// Going through the property runs HandleDocumentDataClientsCountChanged, so registering
        /// can start the first load.
        /// </summary>
        public virtual void RegisterDocumentDataClient()
        {
            DocumentDataClientsCount++;
        }

        /// <summary>
        /// Decrementing also calls TryToLoadDocument, but a load that already happened is neither
        /// repeated nor undone.
        /// </summary>
        public virtual void UnregisterDocumentDataClient()
        {
            DocumentDataClientsCount--;
        }

        #endregion IIFWDocumentContract Members

        #endregion

        #region IFWMediaVM Members

        /// <summary>
        /// Change content.
        /// </summary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Source" })]
        [IFWComposer(
            Category = "Document",
            SubCategory = "Content",
            Family = " ",
            DisplayedName = "Change content",
            Description = "Replace current document with new content located at a specified URI. WARNING : this action only works if the content is a PDF file.",
            IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Change content.")]
        public override void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "URI")][IFWComposer(DisplayedName = "URI")] Uri refContent)
        {
            // Only the base behaviour runs; the override exists to attach the composer and
            // interface metadata to the action.
            base.ChangeContent(refContent);
        }
        #endregion

        #region IIFWPdfDocumentContract Members

        /// <summary>
        /// Change page content.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Change page content.")]
        [IFWComposer(
            Category = "Document",
            SubCategory = "Content",
            Family = " ",
            DisplayedName = "Change page content",
            Description = "Replace current document's page with new image page located at a specified URI.",
            IsBrowsable = false)]
        public void ChangePageContent([IFWViewModelInterfaceMethodArgument(Description = "Page index")][IFWComposer(DisplayedName = "Page index")] int nPageIndex,
                                      [IFWViewModelInterfaceMethodArgument(Description = "Page content")][IFWComposer(DisplayedName = "Page content")] string strContent)
        {
            IIFWDocumentPageContract refPage;

            lock (this.m_refPagesLocker)
            {
                if (this.Pages == null)
                {
                    return;
                }
                // The index is 1-based, so page index 1 maps to Pages[0]; an index outside 1 to
                // the page count is ignored without error.
                nPageIndex--;
                if (nPageIndex >= 0 && nPageIndex < this.Pages.Count)
                {
                    refPage = this.Pages[nPageIndex];
                    // Only the page's Source changes; ResetPageChanges puts back each page's
                    // OriginalSource.
                    refPage.Source = strContent;
                }
            }
        } // !ChangePageContent()

        /// <summary>
        /// reset potentially changed pages
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Reset the potentially changed pages.")]
        [IFWComposer(
           Category = "Document",
           SubCategory = "Content",
           Family = " ",
           DisplayedName = "Reset page changes",
           Description = "Reset the various consequences of the ChangePage calls.",
           IsBrowsable = false)]
        public void ResetPageChanges()
        {
            lock (this.m_refPagesLocker)
            {
                if (this.Pages == null)
                {
                    return;
                }

                // Every page is reset under the lock, whether or not ChangePageContent touched it.
                foreach (var page in this.Pages)
                {
                    page.Source = page.OriginalSource;
                }
            }
        }

        #endregion IIFWPdfDocumentContract Members

        #region IIFWNamedContract Members

        #region IFWViewModel Members

        /// <summary>
        /// If the worker has not finished, only m_bMustDisposeAfterLoading is recorded and the
        /// worker releases the pages and rasterizer when it ends. Otherwise the worker is stopped, the pages
        /// are disposed under the lock and Pages is set to null before rasterization is cancelled.
        /// </summary>
        public override void Dispose()
        {
            // The base dispose runs only once, while the cleanup below runs on every call.
            if (!this.HasBeenDisposed)
            {
                base.Dispose();
            }

            if (this.bIsThreadWorkEnded)
            {
                // KillWorkerThread also raises the cancel flag and resets the thread flags before
                // the pages are released.
                this.KillWorkerThread();

                lock (this.m_refPagesLocker)
                {
                    if (this.Pages != null)
                    {
                        this.Pages.ClearDisposingItems();
                    }
                    // Setting Pages to null raises the Pages notifications while the lock is held.
                    this.Pages = null;
                }
                this.KillRasterizeProcess();
            }
            else
            {
                // The worker reads this flag when it ends and does the same cleanup itself.
                this.m_bMustDisposeAfterLoading = true;
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Waiting for thread ending", IFWLogPriority.Low);
            }
        }

        #endregion IFWViewModel Members
        #endregion

        #region IIFWIconable Members

        /// <summary>
        /// Same icon for every instance.
        /// </summary>
        public IFWIcon Icon
        {
            get
            {
                return IFWMediaIcons.Document;
            }
        }

        #endregion

        #region IIFWNamedContract Members

        /// <summary>
        /// Retrieve the default file name without extension
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            // Uses the file name without extension of the source's original string, so a source
            // ending in "Report.pdf" gives "Report"; a null source or an exception from Path gives
            // an empty title.
            string strTitle;

            if (Source != null)
            {
                try
                {
                    strTitle = Path.GetFileNameWithoutExtension(Source.OriginalString);
                }
                catch (Exception)
                {
                    strTitle = "";
                }
            }
            else
            {
                return "";
            }

            return strTitle;
        }



        /// <summary>
        /// Becomes true on the first accepted user assignment; from then on automatic title updates
        /// are refused.
        /// </summary>
        protected bool m_bUserHasSetTitle = false;

        /// <summary>
        /// Occurs when Title changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TitleChanged;

        public string Title
        {
            get
            {
                return this.m_refTitle;
            }

            set
            {
                var refOldValue = this.m_refTitle;
                if (this.ValidateTitleChange(refOldValue, value))
                {
                    this.m_refTitle = value;
                    this.HandleTitleChanged(
                        refOldValue,
                        this.m_refTitle);

                    this.NotifyPropertyChanged("Title");

                    this.RaiseTitleChanged(refOldValue, this.m_refTitle);
                }
            }
        } // !Title

        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Before any user edit, a user assignment is always accepted and recorded, while an
        /// automatic one is accepted only if it differs; after a user edit, user assignments are
        /// accepted and automatic ones refused, so a source change no longer replaces a title the
        /// user typed.
        /// </summary>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            if (!m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                {
                    m_bUserHasSetTitle = true;
                    return true;
                }
                else
                {
                    return refOldValue != refRequestedValue;
                }
            }
            else
            {
                if (m_bTitleUpdatedByUser)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Raises the TitleChanged event.
        /// </summary>
        //! Doc-link: C#-API-Method-RaiseTitle-Start
        /// <param name="refOldValue">Old title.</param>
        /// <param name="refNewValue">New title.</param>
        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (this.TitleChanged != null)
            {
                this.TitleChanged(
                    this,
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        } // !RaiseTitleChanged()
        #endregion

        #region IIFWThumbnailable Members

        /// <summary>
        /// Occurs when the thumbnail is freshly recreated.
        /// </summary>
        //! Doc-link: C#-API-Method-EventThumbnailCreated-Start
        public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailCreated;

        /// <summary>
        /// Occurs when the thumbnail generation failed.
        /// </summary>
        //! Doc-link: C#-API-Method-EventThumbnailFailed-Start
        public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailFailed;

        /// <summary>
        /// Raised when the source changes, with null event arguments.
        /// </summary>
        public event EventHandler ThumbnailInvalidated;

        /// <summary>
        /// Raises the thumbnail event.
        /// </summary>
        //! Doc-link: C#-API-Method-EventThumbnailInvalidated-Start
        protected void RaiseThumbnailInvalidated()
        {
            if (this.ThumbnailInvalidated != null)
            {
                this.ThumbnailInvalidated(this, null);
            }
        } // !RaiseThumbnailInvalidated()
        //! Doc-link: C#-API-Method-EventThumbnailInvalidated-End

        /// <summary>
        /// Thumbnail used to represent the current pdf within the data browsing part
        /// </summary>
        public Uri Thumbnail
        {
            get
            {
                // Reading the property starts creation when there is no thumbnail and none is
                // being created; it returns null until the render callback stores the image, and
                // RaiseThumbnailCreated then notifies bindings to read it again.
                if (m_refThumbnail == null && !IsThumbnailCreating)
                {
                    CreateThumb();
                }

                return m_refThumbnail;
            }

            protected set
            {
                m_refThumbnail = value;
            }
        }

        /// <summary>
        /// The setter notifies even when the value is unchanged, and also notifies Thumbnail.
        /// </summary>
        public bool IsThumbnailCreated
        {
            get
            {
                return m_bIsThumbnailCreated;
            }

            set
            {
                m_bIsThumbnailCreated = value;
                this.NotifyPropertyChanged("IsThumbnailCreated");
                this.NotifyPropertyChanged("Thumbnail");
            }
        } // !IsThumbnailCreated

        /// <summary>
        /// Set by CreateThumb and cleared first thing in the render callback, so at most one
        /// first-page render runs at a time.
        /// </summary>
        public bool IsThumbnailCreating
        {
            get
            {
                return m_bIsThumbnailCreating;
            }

            set
            {
                m_bIsThumbnailCreating = value;
                this.NotifyPropertyChanged("IsThumbnailCreating");
            }
        }

        /// <summary>
        /// The setter notifies even when the value is unchanged.
        /// </summary>
        public int ThumbnailWidth
        {
            get
            {
                return s_strTHUMBNAIL_WIDTH;
            }

            set
            {
                s_strTHUMBNAIL_WIDTH = value;
                this.NotifyPropertyChanged("ThumbnailWidth");
            }
        } // !ThumbnailWidth

        public int ThumbnailHeight
        {
            get
            {
                return s_strTHUMBNAIL_HEIGHT;
            }

            set
            {
                s_strTHUMBNAIL_HEIGHT = value;
                this.NotifyPropertyChanged("ThumbnailHeight");
            }
        } // !ThumbnailHeight

        /// <summary>
        /// Raises the thumbnail created event.
        /// </summary>

        //! Doc-link: C#-API-Method-RaiseThumbnailCreated-Start
        /// <param name="refArgument">Thumbnail generation information.</param>
        protected void RaiseThumbnailCreated(IFWThumbnailGenerationInfos refArgument)
        {
            // Thumbnail is notified before the event so bindings refresh with the newly stored
            // image.
            this.NotifyPropertyChanged("Thumbnail");

            if (this.ThumbnailCreated != null)
            {
                this.ThumbnailCreated(this, refArgument);
            }
        }
        //! Doc-link: C#-API-Method-RaiseThumbnailCreated-End

        /// <summary>
        /// Raises the thumbnail failed event.
        /// </summary>
        //! Doc-link: C#-API-Method-RaiseThumbnailFailed-Start
        /// <param name="refArgument">Thumbnail generation information.</param>
        protected void RaiseThumbnailFailed(IFWThumbnailGenerationInfos refArgument)
        {
            if (this.ThumbnailFailed != null)
            {
                this.ThumbnailFailed(this, refArgument);
            }
        } // !RaiseThumbnailFailed()
        //! Doc-link: C#-API-Method-RaiseThumbnailFailed-End

        protected virtual void RasterizeFirstPageForThumb(Uri sourceUri, string bitmapOutputFolder)
        {
            // rasterize 1st pdf page to use it as thumb
            IFWMediaHelper.GetImageFromPdf(Source, 1, bitmapOutputFolder, result =>
            {
                // The creating flag is cleared before the result is inspected so a later
                // CreateThumb, including a timer retry, can start a new render.
                IsThumbnailCreating = false;

                if (result.Succeed)
                {
                    IsThumbnailCreated = true;
                    // The image is stored in the field directly rather than through the setter.
                    m_refThumbnail = result.RenderedImage;
                    // The rendered image's size is read so the event reports the real thumbnail
                    // dimensions.
                    var size = IFWMediaHelper.GetImageSizeFromUri(result.RenderedImage);

                    RaiseThumbnailCreated(new IFWThumbnailGenerationInfos
                    {
                        ThumbnailSource = Source,
                        Target = result.RenderedImage,
                        ThumbnailHeight = size.Height,
                        ThumbnailWidth = size.Width
                    });
                }
                else
                {
                    m_nCreateThumbTriesCount++;
                    // The timer is created lazily with an interval of s_nINTERVAL_IN_SECONDS, five
                    // seconds by default, and OnDispatcherTimerTick is registered before the
                    // frame-ending handler.
                    if (m_refDispatcherTimer == null)
                    {
                        m_refDispatcherTimer = new DispatcherTimer();
                        m_refDispatcherTimer.Interval = TimeSpan.FromSeconds(s_nINTERVAL_IN_SECONDS);
                        m_refDispatcherTimer.Tick += OnDispatcherTimerTick;
                    }

                    if (m_nCreateThumbTriesCount < s_nTRIES_MAX_COUNT && !m_bIsTimerRunning)
                    {
                        Console.WriteLine("IFWDirectoryItemDocument::CreateThumb error start the timer");
                        var refFrame = new DispatcherFrame();
                        // On the next tick the frame ends and PushFrame returns, releasing this
                        // callback thread.
                        m_refDispatcherTimer.Tick += (s, args) => refFrame.Continue = false;
                        m_refDispatcherTimer.Start();
                        m_bIsTimerRunning = true;
                        // A DispatcherTimer ticks only on the dispatcher of the thread that
                        // created it. Running a dispatcher frame here until the next tick lets the
                        // retry timer fire on this callback thread.
                        Dispatcher.PushFrame(refFrame);
                    }
                }
            }, true);
        } // !RasterizeFirstPageForThumb()

        /// <summary>
        /// The timer is stopped first, so each failure leads to exactly one retry, and the running
        /// flag and timer are cleared so the next failure can start a new timer on its own thread.
        /// </summary>
        protected void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // Tick handlers run in registration order, so this runs before the handler that ends
            // the dispatcher frame.
            m_refDispatcherTimer.Stop();
            m_refDispatcherTimer = null;
            m_bIsTimerRunning = false;
            // The retry render is started while the dispatcher frame is still pushed.
            CreateThumb();
        }

        public void CreateThumb()
        {
            // Without a source nothing is rendered and the creating flag is left unchanged.
            if (this.Source == null)
            {
                return;
            }

            // Same folder computation as InitializeAndLoadDocument, so thumbnails follow
            // ThumbnailCreationPath and its policy.
            var runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
            var relativeThumbnailDirectory = Path.Combine(runtimeService.RuntimeLocalPath, runtimeService.RuntimeDataPath, ThumbnailCreationPath);
            var absoluteThumbnailDirectory = IFWFileHelper.GetAbsolutePath(relativeThumbnailDirectory);

            // Guards against a second concurrent render when CreateThumb is called directly rather
            // than through the Thumbnail getter.
            if (!IsThumbnailCreating)
            {
                IsThumbnailCreating = true;

                this.RasterizeFirstPageForThumb(this.Source, absoluteThumbnailDirectory);
            }
        }

        protected static string s_strTHUMB_SUFFIX = "_thumb";
        #endregion IIFWThumbnailable Members

        #region Static fields

        private Uri m_refThumbnail;

        private bool m_bIsThumbnailCreated;

        private bool m_bIsThumbnailCreating = false;

        /// <summary>
        /// Static and public, so a change applies to every instance and to retries already
        /// counting.
        /// </summary>
        public static int s_nTRIES_MAX_COUNT = 5;

        /// <summary>
        /// Static and public; read each time a retry timer is created.
        /// </summary>
        public static int s_nINTERVAL_IN_SECONDS = 5;

        #endregion Static fields

        #region ...

        /// <summary>
        /// Built once when the type is initialized and ends with a backslash; being a temp
        /// directory path, Path.Combine can use it in place of the runtime paths.
        /// </summary>
        public static string s_strTEMPORARY_THUMBNAIL_CREATION_PATH = IFWFileHelper.GetSessionTempDirectory("Document Thumbnails") + "\\";

        /// <summary>
        /// Relative default that the load and thumbnail code combine with the runtime local and
        /// data paths.
        /// </summary>
        public static string s_strDEFAULT_THUMB_CREATION_PATH = @"Documents\Images";

        #endregion ...
    } // !IFWPdfDocumentDCVM
}
