using System;
using System.IO;

using SellaNex.Events;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
namespace SellaNex.Presentation.Common.Services
{
    /// <summary>
    /// Defines a service which stores the runtime status/configuration 
    /// of the FCC application in the runtime / normal mode
    /// </summary>
    public class PlayerRuntimeStatusService : IPlayerRuntimeStatusService
    {
        #region Protected Class Member Variables
        /// <summary>
        /// The mode flags start false and their setters only store the value; unlike the language
        /// and path properties they raise no change event, so observers must read them again.
        /// </summary>
        protected bool m_refIsInDesignMode = false;

        protected bool m_refIsInHTML5PlayMode = false;
        
        protected bool m_refIsRunningUnitTests = false;

        protected string m_strRuntimeLanguage = "";
        protected SellaNex.Common.IFWKeyboardLanguage m_strRuntimeKeyboardLanguage = SellaNex.Common.IFWKeyboardLanguage.USInternational;

        protected string m_strRuntimeLocalPath = null;

        protected string m_refRuntimeFilePath = null;

        protected string m_strRuntimeDataPath = null;

        protected string m_refCurrentSpaceNameInDesignMode = null;

        
        protected bool m_bShowLoadingIndicator = true;

        protected string m_refLoadingIndicatorStyle = "DefaultLoading";
        #endregion /Protected Class Member Variables ---

        #region Services Locator Definition
        /// <summary>
        /// Service locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion /Services Locator Definition ---

        #region Constructor and Initialization

        /// <summary>
        /// Initializes a new instance of <see cref="PlayerRuntimeStatusService"/> class
        /// </summary>
        public PlayerRuntimeStatusService(bool bIsInDesignMode = false, bool bIsRunningUnitTests = false)
        {
            // Set through the properties, so a subclass and the setters see the same values;
            // passing false leaves the flags as they were and no event is raised.
            IsInDesignMode = bIsInDesignMode;
            IsRunningUnitTests = bIsRunningUnitTests;
        }


        #endregion /Constructor and Initialization ---

        #region Public Class Properties Definition

        #region IsInDesignMode property

        /// <summary>
        /// Gets whether the FCC application is running in the Design mode
        /// </summary>
        public bool IsInDesignMode
        {
            get
            {
                return m_refIsInDesignMode;
            }

            // No change notification here, so anything that cached the design-mode flag earlier
            // will not see a later change.
            set
            {
                if (m_refIsInDesignMode != value)
                {
                    m_refIsInDesignMode = value;
                }
            }
        }
        #endregion /IsInDesignMode property ---

        #region IsInHTML5PlayMode property

        /// <summary>
        /// Gets whether the FCC application is running in the HTML5 mode
        /// </summary>
        public bool IsInHTML5PlayMode
        {
            get
            {
                return m_refIsInHTML5PlayMode;
            }

            set
            {
                if (m_refIsInHTML5PlayMode != value)
                {
                    m_refIsInHTML5PlayMode = value;
                }
            }
        }
        #endregion /IsInHTML5PlayMode property ---

        #region IsRunningUnitTests property

        /// <summary>
        /// Gets whether the FCC application is running unit tests
        /// </summary>
        public bool IsRunningUnitTests
        {
            get
            {
                return m_refIsRunningUnitTests;
            }

            set
            {
                if (m_refIsRunningUnitTests != value)
                {
                    m_refIsRunningUnitTests = value;
                }
            }
        }        
        #endregion /IsRunningUnitTests property ---

        #region RuntimeLanguage property

        /// <summary>
        /// Gets / Sets the language of the Runtime
        /// </summary>
        public string RuntimeLanguage
        {
            get
            {
                return m_strRuntimeLanguage;
            }

            // The comparison is by string value, so assigning the same text raises nothing. Null
            // and "" count as different values, and the field starts as "".
            set
            {
                if (m_strRuntimeLanguage != value)
                {
                    m_strRuntimeLanguage = value;
                    RaiseRuntimeLanguageChanged();
                }
            }
        }

        private void RaiseRuntimeLanguageChanged()
        {
            if (RuntimeLanguageChanged != null)
            {
                RuntimeLanguageChanged(this, new IFWGenericEventArgs<string>(RuntimeLanguage));
            }
        }

        /// <summary>
        /// Event raised when the value of the RuntimeLanguage property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> RuntimeLanguageChanged;
        #endregion /RuntimeLanguage property ---

        #region RuntimeKeyboardLanguage property

        public SellaNex.Common.IFWKeyboardLanguage RuntimeKeyboardLanguage
        {
            get
            {
                return m_strRuntimeKeyboardLanguage;
            }

            set
            {
                // The event fires only on a real change of the keyboard language, which starts as
                // EN_Default.
                if (m_strRuntimeKeyboardLanguage != value)
                {
                    m_strRuntimeKeyboardLanguage = value;
                    RaiseRuntimeKeyboardLanguageChanged();
                }
            }
        }

        private void RaiseRuntimeKeyboardLanguageChanged()
        {
            if (RuntimeKeyboardLanguageChanged != null)
            {
                RuntimeKeyboardLanguageChanged(this, new IFWGenericEventArgs<SellaNex.Common.IFWKeyboardLanguage>(RuntimeKeyboardLanguage));
            }
        }

        /// <summary>
        /// Event raised when the value of the RuntimeKeyboardLanguage property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<SellaNex.Common.IFWKeyboardLanguage>> RuntimeKeyboardLanguageChanged;
        #endregion /RuntimeKeyboardLanguage property ---


        #region RuntimeLocalPath property

        /// <summary>
        /// Gets / Sets the runtime path.
        /// </summary>
        public string RuntimeLocalPath
        {
            get
            {
                return m_strRuntimeLocalPath;
            }

            set
            {
                if (m_strRuntimeLocalPath != value)
                {
                    // The stored value can differ from the assigned one. A '/' is appended when
                    // the path does not already end in '/' or '\', so "C:\Player" is kept as
                    // "C:\Player/".
                    m_strRuntimeLocalPath = value;
                    // Because of this suffix, assigning "C:\Player" a second time still differs
                    // from the stored "C:\Player/", so the event is raised again.
                    if (m_strRuntimeLocalPath != null && m_strRuntimeLocalPath.EndsWith(@"/") == false && m_strRuntimeLocalPath.EndsWith(@"\") == false)
                    {
                        m_strRuntimeLocalPath = m_strRuntimeLocalPath + @"/";
                    }
                    // The thumbnail directory is updated only once both paths are non-empty, so
                    // whichever of the two is set second triggers it. For example, "C:\Player/"
                    // and "Data/" give "C:\Player/Data/Generated" before GetAbsolutePath is
                    // applied. Path.Combine drops the local path when the data path is rooted.
                    if (!string.IsNullOrEmpty(RuntimeLocalPath)
                        && !string.IsNullOrEmpty(RuntimeDataPath)
                        )
                    {
                        IFWMediaHelper.SetVideoThumbsDirectoryPath(
                            IFWFileHelper.GetAbsolutePath(Path.Combine(RuntimeLocalPath, RuntimeDataPath, "Generated"))
                            );
                    }

                    // This is raised after the thumbnail directory is updated, so handlers already
                    // see the new location.
                    RaiseRuntimeLocalPathChanged();
                }
            }
        }

        private void RaiseRuntimeLocalPathChanged()
        {
            if (RuntimeLocalPathChanged != null)
            {
                RuntimeLocalPathChanged(this, new IFWGenericEventArgs<string>(RuntimeLocalPath));
            }
        }

        /// <summary>
        /// Event raised when the value of the RuntimeLocalPath property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> RuntimeLocalPathChanged;

        #endregion /RuntimeLocalPath property ---


        #region RuntimeFilePath property

        /// <summary>
        /// Gets / Sets the runtime file path.
        /// </summary>
        public string RuntimeFilePath
        {
            get
            {
                return m_refRuntimeFilePath;
            }

            set
            {
                // Order matters: validate, store, then HandleRuntimeFilePathChanged, then the
                // event. Subclass handling therefore always runs before any observer is told.
                string refOldValue = m_refRuntimeFilePath;
                if (ValidateRuntimeFilePathChange(refOldValue, value))
                {
                    m_refRuntimeFilePath = value;
                    HandleRuntimeFilePathChanged(refOldValue, m_refRuntimeFilePath);
                    RaiseRuntimeFilePathChanged(refOldValue, m_refRuntimeFilePath);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the RuntimeFilePath property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> RuntimeFilePathChanged;

		/// <summary>
        /// Method called to raise the RuntimeFilePathChanged event
        /// </summary>
        protected void RaiseRuntimeFilePathChanged(string refOldValue, string refNewValue)
        {
            if (RuntimeFilePathChanged != null)
            {
				// Observers receive only the new value, even though the old one is available here.
				RuntimeFilePathChanged(this, new IFWGenericEventArgs<string>(refNewValue));
            }
        }

        /// <summary>
        /// Check the change performed on the RuntimeFilePath property
        /// The set handler calls this method to any modification to the RuntimeFilePath property
        /// In nominal settings (no constraints), this method returns always true (everything is accepted).
        /// Override this method in subclasses to add more specific conditions as required
        /// </summary>
        protected virtual bool ValidateRuntimeFilePathChange(string refOldValue, string refRequestedValue)
        {
            // By default, the change is only accepted if the value really changed
			return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Method called to handle the changed value of the RuntimeFilePath property
        /// The set handler calls this method on any modification to the RuntimeFilePath property
        /// before observers being informed about this change
        /// Override this method in subclasses to perform more specific stuff as required
        /// </summary>
        protected virtual void HandleRuntimeFilePathChanged(string refOldValue, string refNewValue)
        {
        }      

		#endregion /RuntimeFilePath property ---

        #region RuntimeDataPath property

        /// <summary>
        /// Gets / Sets the runtime data path.
        /// </summary>
        public string RuntimeDataPath
        {
            get
            {
                return m_strRuntimeDataPath;
            }

            set
            {
                if (m_strRuntimeDataPath != value)
                {
                    // Unlike the local path, a null or empty data path is stored unchanged with no
                    // '/' added, so it can be cleared.
                    m_strRuntimeDataPath = value;

                    if (!string.IsNullOrEmpty(m_strRuntimeDataPath))
                    {
                        // "Data" is stored as "Data/", and "Data\" is kept as it is.
                        if (m_strRuntimeDataPath.EndsWith(@"/") == false && m_strRuntimeDataPath.EndsWith(@"\") == false)
                        {
                            m_strRuntimeDataPath = m_strRuntimeDataPath + @"/";
                        }
                    }

                    // This is the same rule as the local-path setter: the thumbnail directory is
                    // recomputed only when both paths are non-empty.
                    if (!string.IsNullOrEmpty(RuntimeLocalPath) 
                        && !string.IsNullOrEmpty(RuntimeDataPath)
                        )
                        {
                            IFWMediaHelper.SetVideoThumbsDirectoryPath(
                            IFWFileHelper.GetAbsolutePath(Path.Combine(RuntimeLocalPath, RuntimeDataPath, "Generated"))
                            );
                        }

                    RaiseRuntimeDataPathChanged();
                }
            }
        }

        private void RaiseRuntimeDataPathChanged()
        {
            if (RuntimeDataPathChanged != null)
            {
                RuntimeDataPathChanged(this, new IFWGenericEventArgs<string>(RuntimeDataPath));
            }
        }

        /// <summary>
        /// Event raised when the value of the RuntimeDataPath property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> RuntimeDataPathChanged;
        #endregion /RuntimeDataPath property ---


        #region CurrentSpaceNameInDesignMode property

        /// <summary>
        /// Gets / Sets the curren space name in design mode (in composer it's the current opend space)
        /// </summary>
        public string CurrentSpaceNameInDesignMode
        {
            get
            {
                return m_refCurrentSpaceNameInDesignMode;
            }

            set
            {
                // The event fires only when the space name really changes, and null is a legal
                // value.
                if (m_refCurrentSpaceNameInDesignMode != value)
                {
                    m_refCurrentSpaceNameInDesignMode = value;
                    RaiseCurrentSpaceNameInDesignModeChanged();
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the CurrentSpaceNameInDesignMode property changed
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> CurrentSpaceNameInDesignModeChanged;

        /// <summary>
        /// Method called to raise the CurrentSpaceNameInDesignModeChanged event
        /// </summary>
        protected void RaiseCurrentSpaceNameInDesignModeChanged()
        {
            if (CurrentSpaceNameInDesignModeChanged != null)
            {
                CurrentSpaceNameInDesignModeChanged(this, new IFWGenericEventArgs<string>(CurrentSpaceNameInDesignMode));
            }
        }
        #endregion /CurrentSpaceNameInDesignMode property ---

        #region ShowLoadingIndicator property

        /// <summary>
        /// Gets / Sets whether the loading indicator is shown.
        /// </summary>
        public bool ShowLoadingIndicator
        {
            get
            {
                return m_bShowLoadingIndicator;
            }

            set
            {
                // This flag raises no event, so it is read when needed rather than observed.
                if (m_bShowLoadingIndicator != value)
                {
                    m_bShowLoadingIndicator = value;
                }
            }
        }

        #endregion /ShowLoadingIndicator property ---

        #region LoadingIndicatorStyle property

        /// <summary>
        /// Gets / Sets the name of the loading indicator style.
        /// </summary>
        public string LoadingIndicatorStyle
        {
            get
            {
                return m_refLoadingIndicatorStyle;
            }

            set
            {
                // Order matters: validate, store, then HandleLoadingIndicatorStyleChanged, then
                // the event, as for RuntimeFilePath.
                string refOldValue = m_refLoadingIndicatorStyle;
                if (ValidateLoadingIndicatorStyleChange(refOldValue, value))
                {
                    m_refLoadingIndicatorStyle = value;
                    HandleLoadingIndicatorStyleChanged(refOldValue, m_refLoadingIndicatorStyle);
                    RaiseLoadingIndicatorStyleChanged(refOldValue, m_refLoadingIndicatorStyle);
                }
            }
        }

        /// <summary>
        /// Event raised when the value of the LoadingIndicatorStyle property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LoadingIndicatorStyleChanged;

        /// <summary>
        /// Method called to raise the LoadingIndicatorStyleChanged event
        /// </summary>
        protected void RaiseLoadingIndicatorStyleChanged(string refOldValue, string refNewValue)
        {
            if (LoadingIndicatorStyleChanged != null)
            {
                // Unlike the other events in this class, this one carries both the old and the new
                // value.
                LoadingIndicatorStyleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Check the change performed on the LoadingIndicatorStyle property
        /// The set handler calls this method to any modification to a LoadingIndicatorStyle property
        /// In nominal settings (no constraints), this method returns always true (everything is accepted).
        /// Override this method in subclasses to add more specific conditions as required
        /// </summary>
        protected virtual bool ValidateLoadingIndicatorStyleChange(string refOldValue, string refRequestedValue)
        {
            // By default, the change is only accepted if the value really changed
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Method called to handle the changed value of the LoadingIndicatorStyle property
        /// The set handler calls this method on any modification to a LoadingIndicatorStyle property
        /// before observers being informed about this change
        /// Override this method in subclasses to perform more specific stuff as required
        /// </summary>
        protected virtual void HandleLoadingIndicatorStyleChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion /LoadingIndicatorStyle property ---

        #endregion /Public Class Properties Definition ---

        #region Public Methods Definition
        /// <summary>
        /// This method returns the Absolute Runtime Local Path / Physical File Path based on the Runtime Local path
        /// </summary>
        /// <returns>the Absolute Runtime Local Path / Physical File Path </returns>
        public string GetAbsoluteRuntimeLocalPath()
        {
            // Path.GetFullPath throws when RuntimeLocalPath is null. A relative local path is
            // resolved against the process's current directory, and the trailing '/' added by the
            // setter is kept.
            return Path.GetFullPath(this.RuntimeLocalPath);
        }

        /// <summary>
        /// This method returns the Absolute Runtime Data Path / Physical File Path 
        /// </summary>
        /// <returns>the Absolute Runtime Data Path / Physical File Path </returns>
        public string GetAbsoluteRuntimeDataPath()
        {
            // Throws when RuntimeDataPath is null, because new Uri rejects a null string. An
            // absolute data path is returned exactly as stored.
            Uri refUri = new Uri(this.RuntimeDataPath, UriKind.RelativeOrAbsolute);
            string refOriginalString = refUri.OriginalString;

            // A relative data path is resolved against the local path, so "C:\Player/" with
            // "Data/" gives "C:\Player\Data\". When the local path is null, the relative string is
            // returned unresolved.
            if (refUri.IsAbsoluteUri == false && RuntimeLocalPath != null)
            {
                refOriginalString = Path.Combine(this.RuntimeLocalPath, refUri.OriginalString);
                refOriginalString = Path.GetFullPath(refOriginalString);
            }
            return refOriginalString;
        }
        #endregion /Public Methods Definition ---
    }
}
