/*
 * Tracks one raster document page whose Source is a file path that may not exist yet or may not be
 * readable yet. Setting Source probes the file by opening it for reading. On success it publishes
 * LoadedSource and IsLoaded at once; otherwise it starts a 200 ms repeating timer, and
 * OnTimerElapsed repeats the probe. The first non-empty Source is also kept in OriginalSource.
 * Each Source change and Dispose tear down the current timer, so at most one timer is held in
 * m_refTimer.
 */
using System;
using System.IO;
using System.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Medias.Contracts;
using System.Timers;
namespace SellaNex.Assets.Medias.DomainComponents
{
    [IFWDomainComponentDefinition(
    Name = "RasterDocumentPage",
        DefaultContractType = typeof(IIFWDocumentPageContract))]
    [IFWComposerAttribute(
    DisplayedName = "RasterDocumentPage",
        IsBrowsable = false
    )]
    public class IFWDocumentPageDCVM : IFWDomainComponentVM, IIFWDocumentPageContract
    {
        #region Fields
        /// <summary>
        /// The retry timer for the current Source, or null when none was started. It stays assigned
        /// after OnTimerElapsed stops it, until the next Source change or Dispose disposes it.
        /// </summary>
        private System.Timers.Timer m_refTimer;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path of the IFWDocumentPageDCVM or sets the path of the IFWDocumentPageDCVM.
        /// </summary>
        /// <value>The path of the IFWDocumentPageDCVM.</value>
        public string Source
        {
            get { return m_refSource; }
            set
            {
                var refOldValue = m_refSource;
                // Plain string comparison, so reassigning the same path does nothing and starts no
                // new probe.
                if (m_refSource != value)
                {
                    m_refSource = value;
                    // Runs after m_refSource is stored, so reads of Source in HandleSourceChanged
                    // and OnTimerElapsed see the new path.
                    HandleSourceChanged(refOldValue, m_refSource);
                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refOldValue, m_refSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> SourceChanged;
        protected void RaiseSourceChanged(string refOldValue, string refNewValue)
        {
            if (SourceChanged != null)
            {
                SourceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected void HandleSourceChanged(string refOldValue, string refNewValue)
        {
            // Detaching, stopping and disposing the old timer ends retries for the previous path
            // before the new path is probed.
            if (m_refTimer != null)
            {
                m_refTimer.Elapsed -= OnTimerElapsed;
                m_refTimer.Stop();
                m_refTimer.Dispose();
                m_refTimer = null;
            }
            // Only an assignment that follows an empty or null value is recorded. For example, ""
            // then "a.png" then "b.png" leaves OriginalSource at "a.png", while a later ""
            // followed by "c.png" replaces it with "c.png".
            if (string.IsNullOrEmpty(refOldValue))
                OriginalSource = refNewValue;

            // A missing file goes straight to the timer. File.Exists also returns false for a null
            // or empty path, so that case starts the timer too.
            if (File.Exists(refNewValue))
            {
                try
                {
                    // Opening and closing at once only checks that the file can be opened for
                    // reading now; nothing is read. The constructor throws while the file cannot
                    // be opened that way, which sends control to the retry timer.
                    FileStream stream = new FileStream(refNewValue, FileMode.Open, FileAccess.Read);
                    stream.Close();
                    // RelativeOrAbsolute accepts both relative and rooted paths. LoadedSource is
                    // set before IsLoaded, so IsLoaded listeners find the Uri already in place.
                    LoadedSource = new Uri(Source, UriKind.RelativeOrAbsolute);
                    IsLoaded = true;
                }

                catch
                {
                    // Retry every 200 ms until the file can be read. AutoReset keeps it repeating,
                    // and OnTimerElapsed stops it. A timer from an earlier source is stopped and
                    // disposed before a new one is created.
                    m_refTimer = new System.Timers.Timer(200); //milliseconds
                    m_refTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
                    m_refTimer.AutoReset = true; //false==> OneShot
                    m_refTimer.Start();
                }
            }
            else
            {
                // Same 200 ms repeating timer as the catch branch, started here because the file
                // does not exist yet.
                m_refTimer = new System.Timers.Timer(200); //milliseconds
                m_refTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
                m_refTimer.AutoReset = true; //false==> OneShot
                m_refTimer.Start();
            }
        }
        protected string m_refSource = string.Empty;

        /// <summary>
        /// Gets the first path assigned to the page or sets it.
        /// </summary>
        /// <value>The original path of the page.</value>
        public string OriginalSource
        {
            get { return m_refOriginalSource; }
            set
            {
                var refOldValue = m_refOriginalSource;
                // The setter is public, so callers can also replace the value outside the
                // first-Source rule in HandleSourceChanged.
                if (m_refOriginalSource != value)
                {
                    m_refOriginalSource = value;
                    HandleOriginalSourceChanged(refOldValue, m_refOriginalSource);
                    NotifyPropertyChanged("OriginalSource");
                    RaiseOriginalSourceChanged(refOldValue, m_refOriginalSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> OriginalSourceChanged;
        protected void RaiseOriginalSourceChanged(string refOldValue, string refNewValue)
        {
            if (OriginalSourceChanged != null)
            {
                OriginalSourceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected void HandleOriginalSourceChanged(string refOldValue, string refNewValue)
        { /*do Nothing*/ }

        protected string m_refOriginalSource = string.Empty;
        #region Overriden properties
        /// <summary>
        /// Gets the image source or sets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public Uri LoadedSource
        {
            get { return m_refLoadedSource; }
            set
            {
                var refOldValue = m_refLoadedSource;
                // Uri's equality operator compares values, so assigning an equal Uri is ignored
                // and raises nothing.
                if (ValidateLoadedSourceChange(refOldValue, value))
                {
                    m_refLoadedSource = value;
                    HandleLoadedSourceChanged(refOldValue, m_refLoadedSource);
                    NotifyPropertyChanged("LoadedSource");
                    RaiseLoadedSourceChanged(refOldValue, m_refLoadedSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> LoadedSourceChanged;
        protected void RaiseLoadedSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            if (LoadedSourceChanged != null)
            {
                LoadedSourceChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Overridable; the default accepts any value that differs from the current one, null
        /// included.
        /// </summary>
        protected virtual bool ValidateLoadedSourceChange(Uri refOldValue, Uri refRequestedValue)
        {
            /*Do Nothing*/
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleLoadedSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            /*do Nothing*/
        }
        protected Uri m_refLoadedSource;


        /// <summary>
        /// Gets a value indicating whether the image has been loaded or not.
        /// </summary>
        /// <value><c>true</c> if the image has been loaded; otherwise, <c>false</c>.</value>
        public bool IsLoaded
        {
            get { return m_refIsLoaded; }
            // The setter is internal; in this class it is set only after a successful probe, and
            // no code here sets it back to false.
            internal set
            {
                var refOldValue = m_refIsLoaded;
                if (m_refIsLoaded != value)
                {
                    m_refIsLoaded = value;

                    NotifyPropertyChanged("IsLoaded");
                    RaiseIsLoadedChanged(refOldValue, m_refIsLoaded);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsLoadedChanged;
        protected void RaiseIsLoadedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsLoadedChanged != null)
            {
                IsLoadedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected bool m_refIsLoaded;

        /// <summary>
        /// Gets a value indicating whether the image has been failed or not.
        /// </summary>
        /// <value><c>true</c> if the image has been failed; otherwise, <c>false</c>.</value>
        public bool IsFailed
        {
            get { return m_refIsFailed; }
            internal set
            {
                // IsFailed raises only PropertyChanged; there is no typed event for it.
                if (m_refIsFailed != value)
                {
                    m_refIsFailed = value;

                    NotifyPropertyChanged("IsFailed");
                }
            }
        }
        protected bool m_refIsFailed;
        #endregion

        /// <summary>
        /// Gets a value indicating whether the image is visible or not.
        /// </summary>
        /// <value><c>true</c> if the image is visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get { return m_refIsVisible; }
            set
            {
                var refOldValue = m_refIsVisible;
                // Same store, hook, PropertyChanged, typed-event order as Title and LoadedSource,
                // gated by ValidateIsVisibleChange.
                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            /*Do nothing*/
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            /*do Nothing*/
        }
        protected bool m_refIsVisible;


        /// <summary>
        /// Gets the Pagenumber
        /// </summary>
        /// <value>The page number.</value>
        public int PageNumber
        {
            get { return m_refPageNumber; }
            internal set
            {
                // PageNumber starts at -1 and can be set only from inside the assembly; like
                // IsFailed, it raises only PropertyChanged.
                if (m_refPageNumber != value)
                {
                    m_refPageNumber = value;

                    NotifyPropertyChanged("PageNumber");

                }
            }
        }

        protected int m_refPageNumber = -1;
        #endregion

        #region Constructor

        public IFWDocumentPageDCVM()
        {

        }


        #endregion
        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread and its property
        /// notifications arrive off the thread that set Source. It reads the current Source, which
        /// belongs to this timer because every Source change replaces the timer.
        /// </summary>
        private void OnTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // While the file is still missing, a tick does nothing and the timer keeps firing
            // every 200 ms.
            if (File.Exists(Source))
            {
                try
                {
                    FileStream stream = new FileStream(Source, FileMode.Open, FileAccess.Read);
                    stream.Close();
                    // The sender is the timer that raised this tick. It is detached and stopped
                    // before the properties change, so it raises no further ticks after the first
                    // success.
                    System.Timers.Timer timer = sender as System.Timers.Timer;
                    timer.Elapsed -= OnTimerElapsed;
                    timer.Stop();
                    LoadedSource = new Uri(Source, UriKind.RelativeOrAbsolute);
                    // Clears a failure flag left by an earlier tick before IsLoaded turns true.
                    IsFailed = false;
                    IsLoaded = true;
                }
                catch
                {
                    // A failed open marks the page as failed but leaves the timer running, so a
                    // later tick can still succeed and clear the flag.
                    IsFailed = true;

                }
            }
        }

        /// <summary>
        /// Tears the timer down the same way HandleSourceChanged does before base cleanup, so no
        /// further ticks are raised for this view model.
        /// </summary>
        public override void Dispose()
        {
            if (m_refTimer != null)
            {
                m_refTimer.Elapsed -= OnTimerElapsed;
                m_refTimer.Stop();
                m_refTimer.Dispose();
                m_refTimer = null;
            }
            base.Dispose();
        }
    }

}
