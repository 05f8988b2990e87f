#region Using

using System;
using System.IO;
using System.Security.Policy;
using System.Windows.Media.Imaging;

using SellaNex.Assets.Medias.Contracts; // IIFWVectorialContract
using SellaNex.Attributes; // ComposerAttribute
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Attributes; // IFWDomainComponentDefinitionAttribute
using SellaNex.Assets.DomainComponents; // IFWMediaVM
using SellaNex.Assets.Medias.Common;
using SellaNex.Common; // IFWIcon
using SellaNex.MVVM.ViewModel;
using SellaNex.Maths;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Path = System.IO.Path;

#endregion // Using

namespace SellaNex.Assets.Medias.DomainComponents
{

    /// <summary>
    /// Class to encapsulate image to the IFW MVVM.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "VectorialImage", DefaultContractType = typeof(IIFWVectorialImageContract))]
    [IFWComposer(DisplayedName = "VectorialImage", IsBrowsable = false)]
    public class IFWVectorialImageDCVM : IFWMediaVM, IIFWVectorialImageContract
    {
        #region Members

        protected Stream m_refStream;

        /// <summary>
        /// Flag to know if the user has set a title
        /// </summary>
        private bool m_bUserHasSetTitle;

//<editor-fold defaultstate="collapsed" desc="Title">
        /// <summary>
        /// Flag to know if the current title update comes from the user
        /// </summary>
        bool m_bTitleUpdatedByUser = true;

        /// <summary>
        /// Title of the image
        /// </summary>
        protected string m_refTitle = "FileName";

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the Title of the image
        /// </summary>
        public string Title
        {
            get { return m_refTitle; }
            set
            {
                string refOldValue = m_refTitle;
                if (ValidateTitleChange(refOldValue, value))
                {
                    m_refTitle = value;
                    HandleTitleChanged(refOldValue, m_refTitle);
                    NotifyPropertyChanged("Title");
                    RaiseTitleChanged(refOldValue, m_refTitle);
                }
            }
        }

        /// <summary>
        /// Method called after the change of the Title
        /// </summary>
        /// <param name="refOldValue"> Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Indicates if the image has to accept a change of title
        /// </summary>
        /// <param name="refOldValue"> Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns> True if the title can be changed</returns>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            // There are three cases. A user set before any user title is always accepted and locks
            // the title to the user. An automatic set before that is accepted only if the value
            // differs. After the lock, automatic sets are refused and user sets are always
            // accepted, even with the same value.
            if (!m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                {
                    // The default title is "FileName", so the first user set, even to that same
                    // text, still takes ownership of the title.
                    m_bUserHasSetTitle = true;
                    return true;
                }
                return refOldValue != refRequestedValue;
            }

            return m_bTitleUpdatedByUser ? true : false;
        }

//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="Icon">
        /// <summary>
        /// Returns the icon of the current IFWImage.
        /// </summary>
        public virtual IFWIcon Icon
        {
            get { return IFWMediaIcons.Image; }
        }
//</editor-fold>

        #endregion // Properties

        #region Events

//<editor-fold defaultstate="collapsed" desc="TitleChanged">
        public event IFWPropertyChangedEventHandler<string> TitleChanged;

        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (TitleChanged != null)
                TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

//</editor-fold>

        #endregion // Events

        #region Methods

//<editor-fold defaultstate="collapsed" desc="CreateBitmap">

        /// <summary>
        /// Create a bitmap of the source of the image
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Create a bitmap of the source of this image")]
        public void CreateBitmap(IFWBitmapGenerationInfos refBitmapGenerationInfos,
                                 IFWBitmapCreatedHandler refBitmapCreatedHandler)
        {
            // No bitmap is created and the handler is not called when the file is known to be
            // missing; callers must not wait for a callback in that case.
            if (FileExistingStatus == IFWFileExistingStatus.NonExistent)
                return;

            try
            {
                BitmapImage bitmap = new BitmapImage();

                bitmap.BeginInit();
                bitmap.UriSource = Source;
                // With CacheOption None, decoding may wait until the bitmap is first used, so
                // errors with the source may show up after this method and outside its catch.
                bitmap.CacheOption = BitmapCacheOption.None;

                // A null infos object is replaced with a new one, so the handler always gets an
                // object to read the image from.
                if (refBitmapGenerationInfos == null)
                    refBitmapGenerationInfos = new IFWBitmapGenerationInfos();
                // A width within 0.1 of zero means no desired size and keeps the native width.
                // Otherwise the width is cut to an int, so 199.7 decodes at 199 pixels while the
                // height keeps the aspect ratio.
                if (!IFWMathHelper.Equal(refBitmapGenerationInfos.DesiredSize.Width, 0,1))
                    bitmap.DecodePixelWidth = (int) refBitmapGenerationInfos.DesiredSize.Width;

                bitmap.EndInit();

                refBitmapGenerationInfos.ImageSource = bitmap;
                // -1 is passed as the handler's second argument, and the handler runs inside the
                // try, so an exception it throws is logged here like a decoding failure.
                refBitmapCreatedHandler(this, -1, refBitmapGenerationInfos);
            }
            catch (Exception e)
            {
                // Failures are only logged and the handler is not called.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "EXCEPTION on IFWImageDCVM -> CreateBitmap : " + e.Message, IFWLogPriority.High);
            }
        }
//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="GetTitle">
        /// <summary>
        ///  Retrieve the title (ie. the filename without the extension)
        /// </summary>
        /// <returns>The filename without extension</returns>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            if (Source == null)
                return "";
            try
            {
                // The source's original string is used as given, so relative addresses work too.
                // Characters that are not valid in a path throw here and give an empty title.
                return Path.GetFileNameWithoutExtension(Source.OriginalString);
            }
            catch (Exception)
            {
                return "";
            }
        }
//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="ChangeContent">
        /// <summary>
        /// Replace the current image with the content located at the given uri
        /// </summary>
        /// <param name="refContent">Uri of the new content</param>
        [IFWComposer(Category = "Image", SubCategory = "Content", Family = " ", DisplayedName = "Change content", Description = "Replace current image with new content located at a specified URI.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Change content.")]
        public override void ChangeContent([IFWComposer(DisplayedName = "URI")] [IFWViewModelInterfaceMethodArgument(Description = "URI")] Uri refContent)
        {
            base.ChangeContent(refContent);
        }
//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="HandleSourceChanged">
        /// <summary>
        /// Updates the title from the new source
        /// </summary>
        /// <param name="refOldValue"> Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleSourceChanged(refOldValue, refNewValue);
            // The flag is lowered only around the automatic update, so a title the user has
            // already set is kept when the source changes.
            m_bTitleUpdatedByUser = false;
            Title = GetTitle();
            // The flag is restored so that any later Title assignment counts as coming from the
            // user.
            m_bTitleUpdatedByUser = true;
        }
//</editor-fold>

        #endregion // Methods
    }
}
