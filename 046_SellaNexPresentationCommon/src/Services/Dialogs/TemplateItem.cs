using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using System.Xml.Serialization;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Basic view model for a template download item
    /// </summary>
    public class TemplateItem : IFWViewModel
    {
        #region fields
        /// <summary>
        /// Fields start as empty strings rather than null so bindings and XML output see text even
        /// before a value is set.
        /// </summary>
        protected string m_refTitle = "";

        /// <summary>
        /// Name of template item to display
        /// </summary>
        [XmlElement("title")]
        public string Title
        {
            get { return m_refTitle; }
            set
            {
                // Strings are compared by value, so assigning an equal title raises no change
                // notification. The same guard pattern is used by every property below.
                if (m_refTitle != value)
                {
                    m_refTitle = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        protected string m_refSummary = "";

        /// <summary>
        /// Summary if template item
        /// </summary>
        [XmlElement("summary")]
        public string Summary
        {
            get { return m_refSummary; }
            set
            {
                if (m_refSummary != value)
                {
                    m_refSummary = value;
                    NotifyPropertyChanged("Summary");
                }
            }
        }

        protected string m_refLink = "";

        /// <summary>
        /// Download link e.g. to zip archive containing the template
        /// </summary>
        [XmlElement("link")]
        public string Link
        {
            get { return m_refLink; }
            set
            {
                if (m_refLink != value)
                {
                    m_refLink = value;
                    NotifyPropertyChanged("Link");
                }
            }
        }

        protected string m_refImage = "";

        /// <summary>
        /// Download url of image
        /// </summary>
        [XmlElement("image")]
        public string Image
        {
            get { return m_refImage; }
            set
            {
                if (m_refImage != value)
                {
                    m_refImage = value;
                    NotifyPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// Items start enabled and not loading; the dialog is expected to switch these while a
        /// download runs.
        /// </summary>
        protected bool m_refIsEnabled = true;

        /// <summary>
        /// Is the template item enabled
        /// </summary>
        public bool IsEnabled
        {
            get { return m_refIsEnabled; }
            set
            {
                if (m_refIsEnabled != value)
                {
                    m_refIsEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        protected bool m_refIsLoading = false;

        /// <summary>
        /// Is the item downloading template from server
        /// </summary>
        public bool IsLoading
        {
            get { return m_refIsLoading; }
            set
            {
                if (m_refIsLoading != value)
                {
                    m_refIsLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        protected int m_refProgress = 0;
        /// <summary>
        /// Progress percentage of downloading
        /// </summary>
        public int Progress
        {
            get { return m_refProgress; }
            set
            {
                // The old value is captured before the field changes so the label update sees
                // both; the label is refreshed before Progress itself is announced, so listeners
                // of Progress already read the matching text.
                var oldValue = m_refProgress;
                if (oldValue != value)
                {
                    m_refProgress = value;

                    // Custom event
                    HandleProgressChanged(oldValue, m_refProgress);

                    // MVVM notification
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Builds the display text from the raw number with no clamping, e.g. 42 gives "42%", 150
        /// gives "150%" and -1 gives "-1%". The old value is passed but not used here.
        /// </summary>
        protected void HandleProgressChanged(int oldValue, int newValue)
        {
            ProgressPercentage = (newValue).ToString() + "%";
        }

        /// <summary>
        /// Starts as "0%" to match the initial Progress of 0, so the label is correct before any
        /// progress arrives.
        /// </summary>
        public string m_refProgressPercentage = "0%";
        /// <summary>
        /// Displays progress percentage of downloading
        /// </summary>
        public string ProgressPercentage
        {
            get { return m_refProgressPercentage; }
            set
            {
                var oldValue = m_refProgressPercentage;
                // Setting the same text again raises no notification; since Progress only calls
                // this when the number changes, each distinct percent notifies once.
                if (oldValue != value)
                {
                    m_refProgressPercentage = value;

                    // MVVM notification
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        protected string m_refErrorMessage = "";
        public string ErrorMessage
        {
            get { return m_refErrorMessage; }
            set
            {
                if (m_refErrorMessage != value)
                {
                    m_refErrorMessage = value;
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Width and Height start at 0 and use exact double comparison, so only a genuinely
        /// different value notifies.
        /// </summary>
        protected double m_refWidth;
        public double Width
        {
            get { return m_refWidth; }
            set
            {
                if (m_refWidth != value)
                {
                    m_refWidth = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        protected double m_refHeight;
        public double Height
        {
            get { return m_refHeight; }
            set
            {
                if (m_refHeight != value)
                {
                    m_refHeight = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }
        #endregion fields

        #region constructor
        public TemplateItem()
        {
            // Both commands are created once here and the properties only return these instances,
            // so bindings never see a new command object.
            m_cmdCancelCommand = new IFWDelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
            m_cmdDownloadCommand = new IFWDelegateCommand(ExecuteDownloadCommand, CanExecuteDownloadCommand);
        }
        #endregion constructor

        #region events
        /// <summary>
        /// This event informs the experiences listening to that they should close.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<string>> CancelExperienceEvent;
        /// <summary>
        /// Raise event
        /// </summary>
        /// <param name="objUnused"></param>
        protected void RaiseCancelExperience(string objUnused)
        {
            // Notify host that it should close
            if (CancelExperienceEvent != null)
            {
                // Cancel always passes null as the argument, so handlers must not rely on the
                // event data.
                CancelExperienceEvent(this, new IFWGenericEventArgs<string>(objUnused));
            }
        }

        /// <summary>
        /// This event informs the listeners that the template item should be downloaded.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<TemplateItem>> DownloadTemplateItemEvent;

        /// <summary>
        /// Raise event
        /// </summary>
        /// <param name="objUnused"></param>
        protected void RaiseDownloadTemplateItem(TemplateItem objUnused)
        {
            // Notify host that the item should be downloaded
            if (DownloadTemplateItemEvent != null)
            {
                // The item itself is sent both as sender and as argument, letting a handler start
                // the download from either.
                DownloadTemplateItemEvent(this, new IFWGenericEventArgs<TemplateItem>(objUnused));
            }
        }
        #endregion events

        #region Cancel Command
        protected IFWDelegateCommand m_cmdCancelCommand;
        /// <summary>
        /// Command to execute when user wants to cancel
        /// </summary>
        public virtual IFWDelegateCommand CancelCommand
        {
            get { return m_cmdCancelCommand; }
        }

        /// <summary>
        /// Cancel only raises the event; it does not reset IsLoading, Progress or ErrorMessage, so
        /// the listener has to do that.
        /// </summary>
        protected void ExecuteCancelCommand(object objArguments)
        {
            // We've been asked to close
            // raise Cancel event
            RaiseCancelExperience(null);
        }

        /// <summary>
        /// Always executable here; derived items can override to block cancel, for example when
        /// nothing is loading.
        /// </summary>
        protected virtual bool CanExecuteCancelCommand(object objArguments)
        {
            return true;
        }
        #endregion Cancel Command

        #region Download Command
        protected IFWDelegateCommand m_cmdDownloadCommand;
        /// <summary>
        /// Command to execute when user wants to download the template of this item
        /// </summary>
        public virtual IFWDelegateCommand DownloadCommand
        {
            get { return m_cmdDownloadCommand; }
        }

        protected void ExecuteDownloadCommand(object objArguments)
        {
            // We've been asked to download
            RaiseDownloadTemplateItem(this);
        }

        /// <summary>
        /// Always executable, so repeated clicks raise the download event again unless a derived
        /// item or the listener guards against it.
        /// </summary>
        protected virtual bool CanExecuteDownloadCommand(object objArguments)
        {
            return true;
        }
        #endregion Download Command
    }
}
