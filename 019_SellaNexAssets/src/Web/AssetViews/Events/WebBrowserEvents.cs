using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Assets.Web.AssetViews.Events
{
    /// <summary>
    /// Fournit des données pour l'événement IFWInteractionModeChangedTreeEvent.
    /// </summary>
    public class IFWInteractionModeChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region FIELDS
        /// <summary>
        /// ITreeEvent d'un changement de mode d'interaction.
        /// </summary>
        public static IFWTreeEvent INTERACTION_MODE_CHANGED = new IFWTreeEvent("InteractionModeChanged", IFWRoutingMode.Direct);
        #endregion // FIELDS

        #region PROPERTIES
        /// <summary>
        /// Interaction mode to leave.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the old interaction mode.", DisplayedName = "OldInteractionMode", Category = " ", IsBrowsable = true)]
        public InteractionMode OldInteractionMode { get; protected set; }

        /// <summary>
        /// Interaction mode to enter.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description="Indicates the new interaction mode.", DisplayedName="NewInteractionMode", Category=" ", IsBrowsable=true)]
        public InteractionMode NewInteractionMode { get; protected set; }
        #endregion // PROPERTIES

        #region CONSTRUCTEURS
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="refSource">Source de l'événement.</param>
        /// <param name="refOldInteractionMode">The interaction mode to leave.</param>
        /// <param name="refNewInteractionMode">The interaction mode to enter.</param>
        public IFWInteractionModeChangedTreeEventArgs(IFWTreeViewModel refSource, InteractionMode refOldInteractionMode, InteractionMode refNewInteractionMode)
            : base(INTERACTION_MODE_CHANGED, refSource)
        {
            // Both modes are stored as given, with no check that they differ.
            this.OldInteractionMode = refOldInteractionMode;
            this.NewInteractionMode = refNewInteractionMode;
        }
        #endregion // CONSTRUCTEURS
    }

    /// <summary>
    /// Fournit des données pour l'événement IFWLinkClickedTreeEvent.
    /// </summary>
    public class IFWLinkClickedTreeEventArgs : IFWTreeEventArgs
    {
        #region FIELDS
        /// <summary>
        /// ITreeEvent d'un clic sur un lien.
        /// </summary>
        public static IFWTreeEvent LINK_CLICKED = new IFWTreeEvent("LinkClicked", IFWRoutingMode.Direct);
        #endregion // FIELDS

        #region PROPERTIES
        /// <summary>
        /// URL.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the URL.", DisplayedName = "URL", Category = " ", IsBrowsable = true)]
        public Uri Url { get; protected set; }
        #endregion // PROPERTIES

        #region CONSTRUCTEURS
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="refSource">Source de l'événement.</param>
        /// <param name="refUrl">URL.</param>
        public IFWLinkClickedTreeEventArgs(IFWTreeViewModel refSource, Uri refUrl)
            : base(LINK_CLICKED, refSource)
        {
            // Stored as given; nothing here rejects a null URL.
            this.Url = refUrl;
        }
        #endregion // CONSTRUCTEURS
    }

    /// <summary>
    /// Fournit des données pour l'événement IFWUrlChangedTreeEvent.
    /// </summary>
    public class IFWUrlChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region FIELDS
        /// <summary>
        /// ITreeEvent d'une navigation.
        /// </summary>
        public static IFWTreeEvent URL_CHANGED = new IFWTreeEvent("UrlChanged", IFWRoutingMode.Direct);
        #endregion // FIELDS

        #region PROPERTIES
        /// <summary>
        /// URL.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the URL.", DisplayedName = "URL", Category = " ", IsBrowsable = true)]
        public Uri Url { get; protected set; }
        #endregion // PROPERTIES

        #region CONSTRUCTEURS
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="refSource">Source de l'événement.</param>
        /// <param name="refUrl">URL.</param>
        public IFWUrlChangedTreeEventArgs(IFWTreeViewModel refSource, Uri refUrl)
            : base(URL_CHANGED, refSource)
        {
            // Stored as given; nothing here rejects a null URL.
            this.Url = refUrl;
        }
        #endregion // CONSTRUCTEURS
    }
}
