using System;
using CyleRex;
using System.Windows.Input;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Licensing;
using SellaNex.Network.Services;
using SellaNex.Helpers;
using System.Windows.Controls;

namespace SellaNex.Presentation.View.AutoUpdate
{
    /// <summary>
    /// Update view model
    /// </summary>
    public class NetUpdateVM : IFWViewModel
    {
        #region Events

        /// <summary>
        /// Update refused event
        /// </summary>
        public event EventHandler UpdateRefused;

        #endregion

        #region Attributes

        /// <summary>
        /// The update model
        /// </summary>
        protected NetUpdateApplication m_refModel;

        /// <summary>
        /// Model version displayed
        /// </summary>
        protected string m_refDisplayedVersion = "";

        /// <summary>
        /// Indicates if it is the last update
        /// </summary>
        protected bool m_refIsLastUpdate = false;

        /// <summary>
        /// Indicates if there are several updates
        /// </summary>
        protected bool m_refAreSeveralUpdates = false;

        /// <summary>
        /// Download update command
        /// </summary>
        private ICommand m_refDownloadUpdateCommand;

        /// <summary>
        /// Refuse update command
        /// </summary>
        private ICommand m_refRefuseUpdateCommand;

        /// <summary>
        /// The more details command.
        /// </summary>
        private ICommand m_refMoreDetailsCommand;

        /// <summary>
        /// The services locator.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// The auto update service.
        /// </summary>
        private IIFWAutoUpdateService m_refAutoUpdateService;

        #endregion

        #region Properties

        /// <summary>
        /// Model version displayed
        /// </summary>
        public string DisplayedVersion
        {
            get
            {
                return m_refDisplayedVersion;
            }

            set
            {
                if (m_refDisplayedVersion != value)
                {
                    m_refDisplayedVersion = value;
                    NotifyPropertyChanged("DisplayedVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Model.
        /// </summary>
        public CyleRex.NetUpdateApplication Model
        {
            get
            {
                return this.m_refModel;
            }
            set
            {
                // The old value is captured before the field is overwritten so the change handler
                // and the event can both report what was replaced.
                var refOldValue = this.m_refModel;
                if (this.m_refModel != value)
                {
                    this.m_refModel = value;
                    // The handler runs before the property change notification, so bindings on
                    // DisplayedVersion are already updated when listeners of Model are told.
                    this.HandleModelChanged(refOldValue, this.m_refModel);
                    this.NotifyPropertyChanged("Model");
                    this.RaiseModelChanged(refOldValue, this.m_refModel);
                }
            }
        }

        /// <summary>
        /// Occurs when the Model property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CyleRex.NetUpdateApplication> ModelChanged;

        /// <summary>
        /// Raises the Model changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the Model.</param>
        /// <param name="refNewValue">The new Value of the Model.</param>
        protected void RaiseModelChanged(CyleRex.NetUpdateApplication refOldValue, CyleRex.NetUpdateApplication refNewValue)
        {
            if (this.ModelChanged != null)
            {
                this.ModelChanged(this, new IFWPropertyChangedEventArgs<CyleRex.NetUpdateApplication>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Handles the Model changed.
        /// </summary>
        /// <param name="refOldValue">The old Value of the Model.</param>
        /// <param name="refNewValue">The new Value of the Model.</param>
        protected virtual void HandleModelChanged(CyleRex.NetUpdateApplication refOldValue, CyleRex.NetUpdateApplication refNewValue)
        {
            // A null model throws here, because the constructor assigns Model and a null one
            // differs from the initial null field only when non-null; assigning null later does
            // reach this line.
            this.DisplayedVersion = refNewValue.Version;
        }

        /// <summary>
        /// Indicates if it is the last update
        /// </summary>
        public bool IsLastUpdate
        {
            get
            {
                return m_refIsLastUpdate;
            }
            set
            {
                if (m_refIsLastUpdate != value)
                {
                    m_refIsLastUpdate = value;
                    NotifyPropertyChanged("IsLastUpdate");
                }
            }
        }

        /// <summary>
        /// Indicates if there are several updates
        /// </summary>
        public bool AreSeveralUpdates
        {
            get
            {
                return m_refAreSeveralUpdates;
            }
            set
            {
                if (m_refAreSeveralUpdates != value)
                {
                    m_refAreSeveralUpdates = value;
                    NotifyPropertyChanged("AreSeveralUpdates");
                }
            }
        }

        /// <summary>
        /// Indicates if current edition is FREE
        /// </summary>
        public bool IsFreeEdition
        {
            get
            {
                // Nothing to do if licensing service is no defined
                if (IFWLicenseService.Instance == null)
                {
                    // No licensing service means the edition is treated as not free.
                    return false;
                }

                // Check edition level
                if (IFWLicenseService.Instance.EditionLevel == "FREE")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the download update command
        /// </summary>
        public ICommand DownloadUpdateCommand
        {
            get
            {
                return m_refDownloadUpdateCommand;
            }
        }

        /// <summary>
        /// Gets the refuse update command
        /// </summary>
        public ICommand RefuseUpdateCommand
        {
            get
            {
                return m_refRefuseUpdateCommand;
            }
        }

        /// <summary>
        /// Gets the more details command.
        /// </summary>
        public ICommand MoreDetailsCommand
        {
            get
            {
                return this.m_refMoreDetailsCommand;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// NetUpdateVM contructor
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refNetUpdate">Update model</param>
        public NetUpdateVM(IIFWServicesLocator refServicesLocator, NetUpdateApplication refNetUpdate)
        {
            m_refServicesLocator = refServicesLocator;
            // The service may resolve to null; the download and refuse actions then do nothing at
            // all.
            m_refAutoUpdateService = refServicesLocator.Resolve<IIFWAutoUpdateService>();

            // Link to model
            Model = refNetUpdate;

            // Define commands
            m_refDownloadUpdateCommand = new IFWDelegateCommand(DownloadUpdate, CanDownloadUpdate);
            m_refRefuseUpdateCommand = new IFWDelegateCommand(RefuseUpdate, CanRefuseUpdate);
            m_refMoreDetailsCommand = new IFWDelegateCommand(MoreDetails, CanMoreDetails);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the update refused event
        /// </summary>
        protected void RaiseUpdateRefused()
        {
            if (UpdateRefused != null)
            {
                UpdateRefused(this, new EventArgs());
            }
        }

        /// <summary>
        /// DownloadUpdate method
        /// </summary>
        /// <param name="o">Command parameter (not used here)</param>
        private void DownloadUpdate(object o)
        {
            if (m_refAutoUpdateService != null)
            {
                // The service is given this model just before each call, because several update
                // view models can share the same service instance.
                m_refAutoUpdateService.NetUpdate = Model;
                m_refAutoUpdateService.DownloadUpdate();
            }
        }

        /// <summary>
        /// RefuseUpdate method
        /// </summary>
        /// <param name="o">Command parameter (not used here)</param>
        private void RefuseUpdate(object o)
        {
            if (m_refAutoUpdateService != null)
            {
                m_refAutoUpdateService.NetUpdate = Model;
                // The refused event is raised only after the service records the refusal, and
                // never when no service was resolved.
                m_refAutoUpdateService.RefuseUpdate();
                RaiseUpdateRefused();
            }
        }

        /// <summary>
        /// The more details command.
        /// </summary>
        /// <param name="o">
        /// The o.
        /// </param>
        private void MoreDetails(object o)
        {
            try
            {
                // Any failure to open the page is logged at fatal priority and swallowed, so the
                // command never throws to the view.
                System.Diagnostics.Process.Start("http://support.vendor.example/kb/getting-started/release-notes#rn");
            }
            catch (Exception e)
            {
                // Without a services locator the failure is dropped silently.
                if (m_refServicesLocator != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, e.Message, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Indicates if DownloadUpdate command can be executed
        /// </summary>
        /// <param name="o">Command parameter (not used here)</param>
        /// <returns>True if so</returns>
        private bool CanDownloadUpdate(object o)
        {
            return true;
        }

        /// <summary>
        /// Indicates if RefuseUpdate command can be executed
        /// </summary>
        /// <param name="o">Command parameter (not used here)</param>
        /// <returns>True if so</returns>
        private bool CanRefuseUpdate(object o)
        {
            return true;
        }

        /// <summary>
        /// The can more details.
        /// </summary>
        /// <param name="o">
        /// The o.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CanMoreDetails(object o)
        {
            return true;
        }
        #endregion
    }
}
