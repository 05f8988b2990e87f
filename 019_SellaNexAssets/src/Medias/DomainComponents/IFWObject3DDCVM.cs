using System;
using System.IO;
using SellaNex.SystemCore;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.DomainComponents;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{
    /// <summary>
    /// Object3D domain component
    /// </summary>
    [IFWComposer(DisplayedName = "3D Model", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "3DModel", DefaultContractType = typeof(IIFWObject3DContract))]
    public class IFWObject3DDCVM : IFWMediaVM, IIFWObject3DContract, IIFWNamedContract
    {
        #region Attributes

        /// <summary>
        /// Title of media.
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

                    // Notify others object of change.
                    NotifyPropertyChanged("Title");
                    RaiseTitleChanged(refOldValue, m_refTitle);
                }
            }
        }
        /// <summary>
        /// Called when Title change.
        /// </summary>
        /// <param name="refOldValue">Old Title.</param>
        /// <param name="refNewValue">New Title.</param>
        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {

        }
        /// <summary>
        /// Validation of Title change.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested value.</param>
        /// <returns>Return true if value has changed otherwise returns false.</returns>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            // Two flags drive this. m_bTitleUpdatedByUser is false only while HandleSourceChanged
            // assigns the automatic title. m_bUserHasSetTitle latches once any other assignment is
            // accepted.
            if (m_bUserHasSetTitle == false)
            {
                // A title assignment from outside the source-change path is accepted even when
                // equal to the current title, and it latches the user flag. From then on automatic
                // file-name titles are refused.
                if (m_bTitleUpdatedByUser)
                {
                    m_bUserHasSetTitle = true;
                    return true;
                }
                else
                {
                    // Before any user assignment, an automatic title is applied only when it
                    // differs from the current one.
                    return (refOldValue != refRequestedValue);
                }
            }
            else
            {
                // After a user assignment, only further user assignments are accepted; source
                // changes no longer overwrite the title.
                if (m_bTitleUpdatedByUser)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Event being raised when the Title has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TitleChanged;
        /// <summary>
        /// Raise Title change.
        /// </summary>
        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (this.TitleChanged != null)
                this.TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicate if the Title property has been updated by user.
        /// </summary>
        private bool m_bTitleUpdatedByUser = true;
        /// <summary>
        /// Indicate if the user have set Title.
        /// </summary>
        private bool m_bUserHasSetTitle = false;
        /// <summary>
        /// Title.
        /// </summary>
        protected string m_refTitle = "FileName";

        #endregion Attributes


        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public IFWObject3DDCVM()
        {
            // Export is switched off for 3D models from construction on.
            AllowExport = false;
        }

        #endregion Constructors


        public SellaNex.Common.IFWIcon Icon
        {
            get
            {
                return IFWMediaIcons.Object3D;
            }
        }


        #region Methods

        #region Event handling methods

        /// <summary>
        /// Called when Source change.
        /// Update State to desired state.
        /// </summary>
        /// <param name="refOldValue">Old source.</param>
        /// <param name="refNewValue">New source.</param>
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            // The base handler runs first, so GetTitle reads the Source already in place.
            base.HandleSourceChanged(refOldValue, refNewValue);

            // The flag is cleared around the assignment so ValidateTitleChange treats it as
            // automatic. It is restored right after so every other Title assignment counts as a
            // user one.
            m_bTitleUpdatedByUser = false;
            Title = GetTitle();
            m_bTitleUpdatedByUser = true;
        }

        #endregion Event handling methods

        /// <summary>
        /// Retrieve the file name of the source without its extension.
        /// </summary>
        /// <returns>File name, or an empty string if it cannot be computed.</returns>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            // A null source yields an empty title rather than an exception, so clearing the source
            // also clears an automatic title.
            if (this.Source == null)
                return "";

            try
            {
                // For example, a source of "models/engine.obj" gives the title "engine". Path can
                // throw on characters it rejects, in which case the title falls back to an empty
                // string.
                return Path.GetFileNameWithoutExtension(this.Source.OriginalString);
            }
            catch (Exception)
            {
                return "";
            }
        }

        #region Actions

        /// <summary>
        /// Change content.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Change content.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Source" })]
        [IFWComposer(Category = "3D Model", SubCategory = "Content", Family = " ", DisplayedName = "Change content", Description = "Replace current 3D Model with new content located at a specified URI.", IsBrowsable = true)]
        public override void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "URI")] [IFWComposer(DisplayedName = "URI")] Uri refContent)
        {
            base.ChangeContent(refContent);
        }

        #endregion Actions


        #region Events

        /// <summary>
        /// Raised when AllowAnnotations property changes.
        /// </summary>
        public static IFWTreeEvent AllowAnnotationsChangedTreeEvent = new IFWTreeEvent( "AllowAnnotationsChanged", IFWRoutingMode.Direct );
        /// <summary>
        /// Raised when AllowAnnotations property changes.
        /// </summary>
        public event IFWTreeEventHandler AllowAnnotationsChanged
        {
            add { AddTreeEventHandler( AllowAnnotationsChangedTreeEvent, value ); }
            remove { RemoveTreeEventHandler(AllowAnnotationsChangedTreeEvent, value ); }
        }
        /// <summary>
        /// Raise AllowAnnotations change.
        /// </summary>
        public void RaiseAllowAnnotationsChanged()
        {
            RaiseEvent( new IFWTreeEventArgs( AllowAnnotationsChangedTreeEvent, this ) );
        }

        #endregion Events

        #endregion Methods
    }
}
