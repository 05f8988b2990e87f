using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.IO;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;

namespace SellaNex.Assets.DomainComponents.Medias
{
    /// <summary>
    /// Unlike the XAML storyboard block, this one is browsable in the composer.
    /// </summary>
    [IFWComposer(DisplayedName = "YouTube", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "YouTube", DefaultContractType = typeof(IIFWYoutubeContract))]
    public class IFWYoutubeDCVM : IFWMediaVM, IIFWYoutubeContract
    {
        # region Variables

        /// <summary>
        /// Same title rules as the XAML storyboard block. Once a user assignment has been accepted,
        /// only user assignments are taken.
        /// </summary>
        private bool m_bUserHasSetTitle = false;
        /// <summary>
        /// Starts as true, and nothing in this class clears it, so every Title assignment here is
        /// treated as a user change.
        /// </summary>
        private bool m_bTitleUpdatedByUser = true;

        #endregion

        #region Properties

        # region Title

        public event IFWPropertyChangedEventHandler<string> TitleChanged;

        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Placeholder until the first accepted Title assignment.
        /// </summary>
        protected string m_refTitle = "FileName";
        /// <summary>
        /// Sets and gets the Title. 
        /// Changes property's value only if the change is validated.
        /// </summary>
        public string Title
        {
            get
            {
                return m_refTitle;
            }
            set
            {
                string refOldValue = m_refTitle;

                // A rejected change leaves the title unchanged and raises nothing.
                if (ValidateTitleChange(refOldValue, value))
                {
                    m_refTitle = value;
                    // The hook runs before the notifications, so overrides see the new value
                    // first.
                    HandleTitleChanged(refOldValue, m_refTitle);
                    NotifyPropertyChanged("Title");
                    RaiseTitleChanged(refOldValue, m_refTitle);
                }
            }
        }

        /// <summary>
        /// Handle IFWModel's property Title change
        /// </summary>
        /// <param name="refOldValue">Value before the change</param>
        /// <param name="refNewValue">Actual value</param>
        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Check if Title string is valid to modify the value. If it's the first file load, allow the title to be updated automaticly.
        /// </summary>
        /// <param name="refOldValue">Title's old value</param>
        /// <param name="refRequestedValue">Title's requested value</param>
        /// <returns>True if the Title may be changed
        /// else false</returns>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            // The automatic branch below applies only if m_bTitleUpdatedByUser is false when Title
            // is set.
            if (!m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                {
                    // The first accepted assignment locks the title to user changes, even when the
                    // text is the same.
                    m_bUserHasSetTitle = true;
                    return true;
                }
                if (refOldValue != refRequestedValue)
                {
                    return true;
                }
                return false;
            }
            if (m_bTitleUpdatedByUser)
            { 
                return true; 
            }

            return false;
        }

        /// <summary>
        /// Retrieve the default file name without extension
        /// </summary> 
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            // A YouTube block may have no file source, and then the title is empty.
            if (this.Source != null)
            {
                try
                {
                    // Returns the last path segment without its extension. For example,
                    // ".../clip.mp4" gives "clip".
                    return Path.GetFileNameWithoutExtension(this.Source.OriginalString);
                }
                catch (Exception)
                {
                    // Invalid path characters make Path throw, so the title falls back to empty.
                    return "";
                }
            }
            else
                return "";
        }
        #endregion

        #region YoutubeURLOrID

        /// <summary>
        /// Protected field corresponding to the YoutubeURLOrID property
        /// </summary>
        protected string m_refYoutubeURLOrID = "https://www.youtube.com/watch?v=woL_u1uMgcU";

        /// <summary>
        /// Youtube URL or ID value
        /// </summary>
        [IFWComposer(DisplayedName = "YouTube URL", IsBrowsable = true, Description = "YouTube URL or ID")]
        [IFWViewModelInterfaceProperty]
        public string YoutubeURLOrID
        {
            get { return m_refYoutubeURLOrID; }
            set
            {
                string refOldValue = m_refYoutubeURLOrID;
                // Only a different string is accepted, so assigning the same value raises no
                // events.
                if (ValidateYoutubeURLOrIDChange(refOldValue, value))
                {
                    m_refYoutubeURLOrID = value;
                    // The hook runs before the notifications, so overrides see the new value
                    // first.
                    HandleYoutubeURLOrIDChanged(refOldValue, m_refYoutubeURLOrID);
                    NotifyPropertyChanged("YoutubeURLOrID");
                    RaiseYoutubeURLOrIDChanged(refOldValue, m_refYoutubeURLOrID);
                }
            }
        }

        /// <summary>
        /// Occurs when an youtube URL or ID changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> YoutubeURLOrIDChanged;

        /// <summary>
        /// Raise the YoutubeURLOrIDChanged event
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseYoutubeURLOrIDChanged(string refOldValue, string refNewValue)
        {
            if (YoutubeURLOrIDChanged != null)
            {
                YoutubeURLOrIDChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Vlaidates a change of YoutubeURLOrID property
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns>True if the change is validated</returns>
        protected virtual bool ValidateYoutubeURLOrIDChange(string refOldValue, string refRequestedValue)
        {
            // Ordinal string inequality. Null versus a non-null string counts as a change, and the
            // same text with different casing is also a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Processing for youtube URL or ID change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleYoutubeURLOrIDChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #endregion

        /// <summary>
        /// Default costructor
        /// Create a IFWYoutube.
        /// </summary>
        public IFWYoutubeDCVM()
            : base()
        {
            // Instances of this block are created with export turned off.
            base.AllowExport = false;
        }
    }
}
