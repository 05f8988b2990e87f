using System;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using System.Windows.Input;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// CustomCrashWindowVM class represents the view model for the window explaining the crash
    /// </summary>
    public class CustomCrashWindowVM : IFWViewModel
    {
        #region Events

        /// <summary>
        /// Close window
        /// </summary>
        public event EventHandler CloseRequested;

        #endregion

        #region Attributes

        /// <summary>
        /// The application.
        /// </summary>
        protected IFWApplication Application { get; set; }

        /// <summary>
        /// Path where crash report are archived when sending fails.
        /// </summary>
        private readonly string m_refArchivedCrashPath;

        /// <summary>
        /// The I IF w services locator.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// The i crash informations.
        /// </summary>
        protected IFWCrashInformations m_refCrashInformations;
        
        /// <summary>
        /// The b send report.
        /// </summary>
        protected bool m_refSendReport;

        /// <summary>
        /// The s window title.
        /// </summary>
        protected string m_refWindowTitle = "";

        /// <summary>
        /// The s window caption.
        /// </summary>
        protected string m_refWindowCaption = "";

        /// <summary>
        /// The s button caption.
        /// </summary>
        protected string m_refButtonCaption = "";

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the IIFWServicesLocator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    // Each setter runs the overridable handler first, then the binding
                    // notification, then the typed event carrying the old and new values.
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// Occurs when the ServicesLocator property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        /// <summary>
        /// Raises the ServicesLocator changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the ServicesLocator.</param>
        /// <param name="refNewValue">The new Value of the ServicesLocator.</param>
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (this.ServicesLocatorChanged != null)
            {
                this.ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Gets or sets the IFWCrashInformations.
        /// </summary>
        public IFWCrashInformations CrashInformations
        {
            get
            {
                return m_refCrashInformations;
            }
            set
            {
                IFWCrashInformations refOldValue = m_refCrashInformations;
                if (m_refCrashInformations != value)
                {
                    m_refCrashInformations = value;
                    HandleCrashInformationsChanged(refOldValue, m_refCrashInformations);
                    NotifyPropertyChanged("CrashInformations");
                    RaiseCrashInformationsChanged(refOldValue, m_refCrashInformations);
                }
            }
        }

        /// <summary>
        /// Occurs when the CrashInformations property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWCrashInformations> CrashInformationsChanged;

        /// <summary>
        /// Raises the CrashInformations changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the CrashInformations.</param>
        /// <param name="refNewValue">The new Value of the CrashInformations.</param>
        protected void RaiseCrashInformationsChanged(IFWCrashInformations refOldValue, IFWCrashInformations refNewValue)
        {
            if (this.CrashInformationsChanged != null)
            {
                this.CrashInformationsChanged(this, new IFWPropertyChangedEventArgs<IFWCrashInformations>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the SendReport.
        /// </summary>
        public bool SendReport
        {
            get
            {
                return m_refSendReport;
            }
            // The setter is protected so only this class or subclasses change the flag after
            // construction.
            protected set
            {
                bool refOldValue = m_refSendReport;
                if (m_refSendReport != value)
                {
                    m_refSendReport = value;
                    HandleSendReportChanged(refOldValue, m_refSendReport);
                    NotifyPropertyChanged("SendReport");
                    RaiseSendReportChanged(refOldValue, m_refSendReport);
                }
            }
        }

        /// <summary>
        /// Occurs when the SendReport property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> SendReportChanged;

        /// <summary>
        /// Raises the SendReport changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the SendReport.</param>
        /// <param name="refNewValue">The new Value of the SendReport.</param>
        protected void RaiseSendReportChanged(bool refOldValue, bool refNewValue)
        {
            if (this.SendReportChanged != null)
            {
                this.SendReportChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Gets or sets the WindowTitle.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return m_refWindowTitle;
            }
            protected set
            {
                string refOldValue = m_refWindowTitle;
                if (m_refWindowTitle != value)
                {
                    m_refWindowTitle = value;
                    HandleWindowTitleChanged(refOldValue, m_refWindowTitle);
                    NotifyPropertyChanged("WindowTitle");
                    RaiseWindowTitleChanged(refOldValue, m_refWindowTitle);
                }
            }
        }

        /// <summary>
        /// Occurs when the WindowTitle property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> WindowTitleChanged;

        /// <summary>
        /// Raises the WindowTitle changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the WindowTitle.</param>
        /// <param name="refNewValue">The new Value of the WindowTitle.</param>
        protected void RaiseWindowTitleChanged(string refOldValue, string refNewValue)
        {
            if (this.WindowTitleChanged != null)
            {
                this.WindowTitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Gets or sets the WindowCaption.
        /// </summary>
        public string WindowCaption
        {
            get
            {
                return m_refWindowCaption;
            }
            protected set
            {
                string refOldValue = m_refWindowCaption;
                if (m_refWindowCaption != value)
                {
                    m_refWindowCaption = value;
                    HandleWindowCaptionChanged(refOldValue, m_refWindowCaption);
                    NotifyPropertyChanged("WindowCaption");
                    RaiseWindowCaptionChanged(refOldValue, m_refWindowCaption);
                }
            }
        }

        /// <summary>
        /// Occurs when the WindowCaption property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> WindowCaptionChanged;

        /// <summary>
        /// Raises the WindowCaption changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the WindowCaption.</param>
        /// <param name="refNewValue">The new Value of the WindowCaption.</param>
        protected void RaiseWindowCaptionChanged(string refOldValue, string refNewValue)
        {
            if (this.WindowCaptionChanged != null)
            {
                this.WindowCaptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the ButtonCaption.
        /// </summary>
        public string ButtonCaption
        {
            get
            {
                return m_refButtonCaption;
            }
            protected set
            {
                string refOldValue = m_refButtonCaption;
                if (m_refButtonCaption != value)
                {
                    m_refButtonCaption = value;
                    HandleButtonCaptionChanged(refOldValue, m_refButtonCaption);
                    NotifyPropertyChanged("ButtonCaption");
                    RaiseButtonCaptionChanged(refOldValue, m_refButtonCaption);
                }
            }
        }

        /// <summary>
        /// Occurs when the ButtonCaption property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ButtonCaptionChanged;

        /// <summary>
        /// Raises the ButtonCaption changed event.
        /// </summary>
        /// <param name="refOldValue">The old Value of the ButtonCaption.</param>
        /// <param name="refNewValue">The new Value of the ButtonCaption.</param>
        protected void RaiseButtonCaptionChanged(string refOldValue, string refNewValue)
        {
            if (this.ButtonCaptionChanged != null)
            {
                this.ButtonCaptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Raises the close requested event
        /// </summary>
        private void RaiseCloseRequestedEvent()
        {
            if (CloseRequested != null)
            {
                // Listeners receive null event arguments, not EventArgs.Empty.
                CloseRequested(this, null);
            }
        }

        /// <summary>
        /// Request close command
        /// </summary>
        private ICommand m_RequestCloseCommand;
        #endregion

        #region Constructors

        /// <summary>
        /// The c custom crash window vm.
        /// </summary>
        /// <param name="refApplication">
        /// The ref application.
        /// </param>
        /// <param name="refCrashInformations">
        /// The ref crash informations.
        /// </param>
        /// <param name="bSendReport">
        /// The b send report.
        /// </param>
        /// <param name="strTitle">
        /// The str title.
        /// </param>
        /// <param name="strWindowCaption">
        /// The str window caption.
        /// </param>
        /// <param name="strButtonCaption">
        /// The str button caption.
        /// </param>
        /// <param name="archivedCrashPath">
        /// The archived crash path.
        /// </param>
        public CustomCrashWindowVM(IFWApplication refApplication, IFWCrashInformations refCrashInformations, bool bSendReport, string strTitle, string strWindowCaption, string strButtonCaption, string archivedCrashPath)
        {
            this.Application = refApplication;
            // The services locator is taken from the application, so a null application throws
            // before any other field is set.
            this.ServicesLocator = refApplication.ServicesLocator;
            this.CrashInformations = refCrashInformations;
            this.SendReport = bSendReport;
            this.WindowTitle = strTitle;
            this.WindowCaption = strWindowCaption;
            this.ButtonCaption = strButtonCaption;
            // The archive path is readonly and set last; it is only used when sending the report
            // fails.
            this.m_refArchivedCrashPath = archivedCrashPath;
        }
        #endregion

        #region Command methods
        /// <summary>
        /// Executes the request close command.
        /// </summary>
        /// <param name="o">The o.</param>
        private void ExecuteRequestClose(object o)
        {
            // Send crash report if needed
            try
            {
                // When sending is off nothing is tried, and the log file is still removed below.
                if (SendReport)
                {
                    // Any exception from sending, of any type, leads to archiving instead of
                    // reaching the caller.
                    Application.SendCrashReport(CrashInformations, false, string.Empty);
                }
            }
            catch (Exception)
            {
                // Archive log crash
                IFWCrashLogHelper.ArchiveLog(m_refArchivedCrashPath, CrashInformations);

                // The message box blocks until dismissed, so the close event is raised only after
                // the user acknowledges it.
                System.Windows.MessageBox.Show("An error happened when sending the crash report. The crash report has been archived.", "Unable to send the crash report");

                IFWLoggerHelper.WriteGeneralEntry(
                    ServicesLocator,
                    "INFO : Exception while trying to send crash report.",
                    SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            // Removed log file
            IFWCrashLogHelper.RemoveLog(CrashInformations.LogFile);
            // Raise close requested event
            RaiseCloseRequestedEvent();
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ServicesLocator property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the ServicesLocator.</param>
        /// <param name="refNewValue">The new Value of the ServicesLocator.</param>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }
        
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the CrashInformations property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the CrashInformations.</param>
        /// <param name="refNewValue">The new Value of the CrashInformations.</param>
        protected virtual void HandleCrashInformationsChanged(IFWCrashInformations refOldValue, IFWCrashInformations refNewValue)
        {
        }
        
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the SendReport property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the SendReport.</param>
        /// <param name="refNewValue">The new Value of the SendReport.</param>
        protected virtual void HandleSendReportChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the WindowTitle property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the WindowTitle.</param>
        /// <param name="refNewValue">The new Value of the WindowTitle.</param>
        protected virtual void HandleWindowTitleChanged(string refOldValue, string refNewValue)
        {
        }
        
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the WindowCaption property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the WindowCaption.</param>
        /// <param name="refNewValue">The new Value of the WindowCaption.</param>
        protected virtual void HandleWindowCaptionChanged(string refOldValue, string refNewValue)
        {
        }
        
        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ButtonCaption property.
        /// </summary>
        /// <param name="refOldValue">The old Value of the ButtonCaption.</param>
        /// <param name="refNewValue">The new Value of the ButtonCaption.</param>
        protected virtual void HandleButtonCaptionChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the request close command.
        /// </summary>
        public ICommand RequestCloseCommand
        {
            get
            {
                if (m_RequestCloseCommand == null)
                {
                    // Created lazily on first binding, with no can-execute check, so the command
                    // is always enabled.
                    m_RequestCloseCommand = new IFWDelegateCommand(ExecuteRequestClose);
                }

                return m_RequestCloseCommand;
            }
        }

        #endregion
    }
}
