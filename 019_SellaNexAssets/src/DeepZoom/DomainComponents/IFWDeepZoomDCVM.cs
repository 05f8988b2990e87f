/*
 * Wraps a Deep Zoom image as a media view model whose Title follows the file name of its Source
 * until some other assignment sets it. When Source changes, HandleSourceChanged clears
 * m_bTitleUpdatedByUser, assigns Title from GetTitle and then sets the flag back. This lets
 * ValidateTitleChange tell a source-driven title from any other assignment. After the first other
 * assignment is accepted, m_bUserHasSetTitle stays true and later source-driven titles are
 * rejected.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DeepZoom.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows;
using SellaNex.Common;
using System.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Common;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.DomainComponents.Medias;
using SellaNex.Helpers;
using SellaNex.Assets.Medias.Contracts;


namespace SellaNex.Assets.DeepZoom.DomainComponents
{
    [IFWDomainComponentDefinition(
     Name = "DeepZoomImage",
     DefaultContractType = typeof(IIFWDeepZoomContract))]
     [IFWComposerAttribute(
       IsBrowsable = true,
       DisplayedName = "Deep Zoom image"
   )]
    public class IFWDeepZoomDCVM : IFWMediaVM, IIFWDeepZoomContract
    {



        /// <summary>
        /// Latches to true at the first accepted Title assignment made outside HandleSourceChanged;
        /// no code here sets it back.
        /// </summary>
        private bool m_bUserHasSetTitle;
        /// <summary>
        /// Gets the icon of the Deep Zoom component.
        /// </summary>
        public IFWIcon Icon
        {
            get
            {
                return IFWDeepZoomIcons.DeepZoom;
            }
        }



        public string Title
        {
            get { return m_refTitle; }
            // A rejected value raises nothing. An accepted value is stored, then goes to the
            // HandleTitleChanged hook, then PropertyChanged, then TitleChanged with the old and
            // new values.
            set
            {
                var refOldValue = m_refTitle;
                if (ValidateTitleChange(refOldValue, value))
                {
                    m_refTitle = value;
                    HandleTitleChanged(refOldValue, m_refTitle);
                    NotifyPropertyChanged("Title");
                    RaiseTitleChanged(refOldValue, m_refTitle);
                }
            }
        }

        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue) { }


        /// <summary>
        /// Example: Source becomes "scans/harbour.dzi" with no earlier non-source assignment, so
        /// "harbour" is accepted if it differs from the old title. If "Harbour view" had already
        /// been assigned, the same request returns false and the title is kept. A non-source
        /// assignment is accepted even when it equals the current title.
        /// </summary>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            if (m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                    return true;
                else
                {
                    return false;
                }
            }
            else
            {
                if (m_bTitleUpdatedByUser)
                {
                    m_bUserHasSetTitle = true;
                    return true;
                }
                else
                    return refOldValue != refRequestedValue;
            }
        }


        public event IFWPropertyChangedEventHandler<string> TitleChanged;
        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        private bool m_bTitleUpdatedByUser = true; // HandleSourceChanged in changing Title changing value ... but it should be updated only if user chose title text-box

        /// <summary>
        /// The title until a source change or another assignment replaces it.
        /// </summary>
        protected string m_refTitle = "FileName";

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public IFWDeepZoomDCVM()
        {
            this.AllowExport = false;
        }
        #endregion


        #region Methods
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleSourceChanged(refOldValue, refNewValue);
            // The flag must be false during this one assignment so ValidateTitleChange treats it
            // as source-driven, and true again afterwards so later assignments count as user
            // edits.
            m_bTitleUpdatedByUser = false;
            Title = GetTitle();
            m_bTitleUpdatedByUser = true;
            IsLoading = true;
        }

        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name for the file to be export")]
        public string GetDefaultFileName()
        {
            if (Source != null)
            {
                try
                {
                    // OriginalString keeps the text as given, so "scans/harbour.dzi" yields
                    // "harbour.dzi". An exception from Path gives "", as a null Source does.
                    return Path.GetFileName(Source.OriginalString);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            return "";
        }

        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            if (Source != null)
            {
                try
                {
                    // Same rule without the extension: "scans/harbour.dzi" yields "harbour", and
                    // this is the value HandleSourceChanged assigns to Title.
                    return Path.GetFileNameWithoutExtension(Source.OriginalString);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            return "";
        }
        #endregion

        [IFWViewModelInterfaceMethod(Description = "Change content.")]
        [IFWComposer(
            Category = "Deep Zoom Image",
            SubCategory = "Content",
            Family = " ",
            DisplayedName = "Change content",
            Description = "Replace current Deep Zoom Image with new content located at a specified URI.",
            IsBrowsable = true
                        )]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Source" })]
        public override void ChangeContent([IFWComposer(DisplayedName = "URI")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "URI")]Uri refContent)
        {
            // Only delegates to the base; the attributes expose it to the composer and mark Source
            // as the property it animates.
            base.ChangeContent(refContent);
        }



    }




}
