/*
 * Holds a Flash animation document whose title and size follow its source file. When the source
 * changes, HandleSourceChanged proposes the file name without extension as the title, then reads
 * the SWF header at the file's local path to set FlashHeight and FlashWidth. The Title setter asks
 * ValidateTitleChange before storing a value, and two flags let it tell a user edit from the name
 * proposed on a source change. Once a user edit has been accepted, later source changes no longer
 * replace the title. Each property change is raised both as NotifyPropertyChanged and as its own
 * typed old/new event.
 */
namespace SellaNex.Assets.Web.DomainComponents
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.Web.Contracts;
    using SellaNex.Attributes;
    using SellaNex.Assets.Web.Common;
    using SellaNex.Common;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.Helpers;
    using System;
    using System.IO;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a view model implementing the <see cref="IIFWFlashDocumentContract"/> interface.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "FlashAnimation",
        DefaultContractType = typeof(IIFWFlashDocumentContract))]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Flash animation")]
    public class IFWFlashDocumentDCVM : IFWDataVM, IIFWFlashDocumentContract
    {
        #region Fields

        /// <summary>
        /// Latch that turns true on the first title change accepted while m_bTitleUpdatedByUser is
        /// true, and is never reset in this class.
        /// </summary>
        private bool m_bUserHasSetTitle;

        /// <summary>
        /// Shown until a source change or a user edit replaces it; the size defaults stay until a
        /// SWF header is read.
        /// </summary>
        protected string m_refTitle = "FileName";
        protected double m_refFlashWidth = 800d;
        protected double m_refFlashHeight = 600d;

        /// <summary>
        /// Kept from the last header read that succeeded; a failed read leaves the previous value
        /// here.
        /// </summary>
        private IFWSwfHeaderInfos m_refSwfInfos;
        /// <summary>
        /// False only while HandleSourceChanged assigns the title from the file name, so
        /// ValidateTitleChange can tell that assignment from a user edit.
        /// </summary>
        private bool m_bTitleUpdatedByUser = true;

        #endregion Fields

        #region Constructors

        public IFWFlashDocumentDCVM()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the icon displayed for this document.
        /// </summary>
        public virtual IFWIcon Icon
        {
            get { return IFWWebAssetsIcons.Flash; }
        }
        
        public String Title
        {
            get { return m_refTitle; }
            set
            {
                // The old value is kept so that the handler and TitleChanged both receive the
                // pair, after the field has already been updated.
                string refOldTitle = m_refTitle;
                if (!ValidateTitleChange(refOldTitle, value))
                    return;
                m_refTitle = value;
                HandleTitleChanged(refOldTitle, m_refTitle);
                NotifyPropertyChanged("Title");
                RaiseTitleChanged(refOldTitle, m_refTitle);
            }
        }
        /// <summary>
        /// Called when title changed.
        /// </summary>
        /// <param name="refOldValue">Title old value.</param>
        /// <param name="refNewValue">Title new value.</param>
        protected virtual void HandleTitleChanged(String refOldValue, String refNewValue)
        {
            
        }
        /// <summary>
        /// Called to validate title change, overridden to accept the title change according to custom logic.
        /// </summary>
        /// <param name="refOldValue">Current title value.</param>
        /// <param name="refRequestedValue">Requested title value.</param>
        protected virtual bool ValidateTitleChange(String refOldValue, String refRequestedValue)
        {
            // After a user edit, only further user edits pass; a name proposed on a source change
            // is refused, so the user's title survives new sources.
            if (m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                    return true;
                return false;
            }
            // A user edit is accepted even if it equals the current title, and it sets the latch.
            if (m_bTitleUpdatedByUser)
            {
                m_bUserHasSetTitle = true;
                return true;
            }
            // Proposed names before any user edit pass only if they differ, e.g. "FileName" to
            // "intro" passes, but "intro" to "intro" does not re-raise notifications.
            return (refOldValue != refRequestedValue);
        }

        [IFWViewModelInterfaceProperty]
        public virtual double FlashWidth
        {
            get { return m_refFlashWidth; }
            // No equality check, so assigning the same width still notifies and raises
            // FlashWidthChanged.
            set
            {
                double fOldVal = m_refFlashWidth;
                m_refFlashWidth = value;
                NotifyPropertyChanged("FlashWidth");
                RaiseFlashWidthChanged(fOldVal, m_refFlashWidth);
            }
        }

        /// <summary>
        /// Occurs when FlashWidth has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> FlashWidthChanged;

        protected void RaiseFlashWidthChanged(double refOldValue, double refNewValue)
        {
            // Handlers are optional; without this check, invoking a null event would throw.
            if (null!=FlashWidthChanged)
            {
                FlashWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty]
        public virtual double FlashHeight
        {
            get { return m_refFlashHeight; }
            set
            {
                double fOldVal = m_refFlashHeight;
                m_refFlashHeight = value;
                NotifyPropertyChanged("FlashHeight");
                RaiseFlashHeightChanged(fOldVal, m_refFlashHeight);
            }
        }

        /// <summary>
        /// Occurs when FlashHeight has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> FlashHeightChanged;

        protected void RaiseFlashHeightChanged(double refOldValue, double refNewValue)
        {
            if (null!=FlashHeightChanged)
            {
                FlashHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<string> TitleChanged;
        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (null != TitleChanged)
            {
                TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Retrieve the default file name for the file to be export
        /// </summary>
        [IFWViewModelInterfaceMethodAttribute(Description = "Retrieve the default file name for the file to be export")]
        public String GetDefaultFileName()
        {
            // AbsolutePath throws for a relative Uri, which the catch turns into an empty string;
            // the result stays escaped, so a space appears as "%20".
            if (Source == null)
                return "";
            try
            {
                return Path.GetFileName(Source.AbsolutePath);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Retrieve the default file name without extension
        /// </summary>
        [IFWViewModelInterfaceMethodAttribute(Description = "Retrieve the default file name without extension")]
        public String GetTitle()
        {
            if (Source == null)
                return "";
            try
            {
                return Path.GetFileNameWithoutExtension(Source.OriginalString);
            }
            catch (Exception)
            {
                return "";
            }
        }
        
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleSourceChanged(refOldValue, refNewValue);
            // The flag is lowered only around this one assignment and restored at once, so every
            // other Title assignment counts as a user edit.
            m_bTitleUpdatedByUser = false;
            Title = GetTitle();
            m_bTitleUpdatedByUser = true;
            
            // Null or relative sources skip the header read and leave the current size unchanged.
            if (refNewValue != null && refNewValue.IsAbsoluteUri)
            {

                // Unescaping turns "%20" back into spaces so the file can be opened by its real
                // path.
                string sFilePath = Uri.UnescapeDataString(refNewValue.AbsolutePath);
                try
                {
                    m_refSwfInfos = new IFWSwfHeaderInfos(sFilePath);
                    
                    // Height is assigned before width, so listeners see the two notifications in
                    // that order.
                    FlashHeight = m_refSwfInfos.Height;
                    FlashWidth = m_refSwfInfos.Width;

                    
                }
                catch (InvalidDataException ex)
                {
                    // Only bad data, I/O and access errors are logged as warnings; any other
                    // exception type propagates to the caller of the source change.
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWFlashDocumentDCVM : " + ex.Message);
                }
                catch (IOException)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWFlashDocumentDCVM : Can't load file " + sFilePath);
                }
                catch (UnauthorizedAccessException)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWFlashDocumentDCVM : Not authorized to read " + sFilePath);
                }
            }

        }

        #endregion Methods
    }
}
