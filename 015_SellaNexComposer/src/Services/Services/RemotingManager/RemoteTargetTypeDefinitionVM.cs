/*
 * Describes kinds of remote targets as view models exposing a display Label and a Category. Asset,
 * collection and space kinds each set Label once in their constructor with the same fallback. A
 * non-blank name from the design parts library wins, otherwise the style's Name is used, otherwise
 * its ViewName. The asset kind joins a domain label and an asset label, and the space kind adds a
 * final default when the result is empty.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Wrapper;
using SellaNex.Composer.Extensibility;

namespace SellaNex.Composer.Services.Services.RemotingManager
{
    public abstract class RemoteTargetTypeDefinitionVM : IFWViewModel
    {
        /// <summary>
        /// Abstract with a protected setter, so each subclass supplies its own storage and assigns
        /// it from its constructor.
        /// </summary>
        public abstract String Label { get;  protected set; }
        public abstract String Category { get; }
    }

    #region Assets

    class RemoteAssetTargetTypeDefinitionVM : RemoteTargetTypeDefinitionVM
    {
        #region Properties
        public String DomainComponent { get; protected set; }
        public String AssetView { get; protected set; }

        public override String Label { get; protected set; }
        public override String Category { get { return ("Assets"); } }

        #endregion

        #region Constructors
        public RemoteAssetTargetTypeDefinitionVM(IDesignPartsLibrary refDesignPartsLibrary, WrapperDomainComponentInfo refWrapperDomainComponentInfos, WrapperAssetVisualStyleInfo refWrapperAssetVisualStyleInfos)
        {
            this.DomainComponent = refWrapperAssetVisualStyleInfos.DomainName;
            this.AssetView = refWrapperAssetVisualStyleInfos.ViewName;

            // Both lookups may return null; each result is checked before its Name is used.
            DesignPartDomainDefinitionVM refWrapperDomainComponentDefinition = refDesignPartsLibrary.GetDomainInfos(DomainComponent);
            DesignPartAssetViewDefinitionVM refWrapperAssetViewDefinition = refDesignPartsLibrary.GetAssetViewInfos(AssetView);

            // These style-level names are used only when the matching library definition is
            // missing or its name is blank.
            String tmpDomainName = refWrapperDomainComponentInfos.Name != null ? (refWrapperDomainComponentInfos.Name) : (refWrapperDomainComponentInfos.DomainName);
            String tmpAssetName = refWrapperAssetVisualStyleInfos.Name != null ? (refWrapperAssetVisualStyleInfos.Name) : (refWrapperAssetVisualStyleInfos.ViewName);

            String tmpDomainLabel = ((refWrapperDomainComponentDefinition != null) && !String.IsNullOrWhiteSpace(refWrapperDomainComponentDefinition.Name)) ? (refWrapperDomainComponentDefinition.Name) : (tmpDomainName);
            String tmpAssetLabel = ((refWrapperAssetViewDefinition != null) && !String.IsNullOrWhiteSpace(refWrapperAssetViewDefinition.Name)) ? (refWrapperAssetViewDefinition.Name) : (tmpAssetName);

            // Example: domain definition named "Sales" and no asset view definition, with style
            // Name null and ViewName "Card", gives "Sales (Card)".
            this.Label = tmpDomainLabel + " (" + tmpAssetLabel + ")";
        }
        #endregion
    }

    class RemoteCollectionTargetTypeDefinitionVM : RemoteTargetTypeDefinitionVM
    {
        #region Properties
        public String CollectionView { get; protected set; }

        public override String Label { get; protected set; }
        public override String Category { get { return ("Collections"); } }

        #endregion

        #region Constructors
        public RemoteCollectionTargetTypeDefinitionVM(IDesignPartsLibrary refDesignPartsLibrary, WrapperCollectionVisualStyleInfo refCollectionView)
        {
            this.CollectionView = refCollectionView.ViewName;
            // The library lookup is keyed by the view name stored just above.
            DesignPartCollectionViewDefinitionVM refWrapperCollectionViewDefinition = refDesignPartsLibrary.GetCollectionViewInfos(CollectionView);

            String tmpCollectionName = refCollectionView.Name != null ? (refCollectionView.Name) : (refCollectionView.ViewName);

            // A whitespace-only library name counts as missing, so the style's Name or ViewName is
            // used instead.
            this.Label = ((refWrapperCollectionViewDefinition != null) && !String.IsNullOrWhiteSpace(refWrapperCollectionViewDefinition.Name)) ? (refWrapperCollectionViewDefinition.Name) : (tmpCollectionName);
        }
        #endregion
    }

    class RemoteSpaceTargetTypeDefinitionVM : RemoteTargetTypeDefinitionVM
    {
        #region Properties
        public String SpaceView { get; protected set; }

        public override String Label { get; protected set; }
        /// <summary>
        /// Spaces report an empty category, unlike the named categories of assets and collections.
        /// </summary>
        public override String Category { get { return (""); } }

        #endregion

        #region Constructors
        public RemoteSpaceTargetTypeDefinitionVM(IDesignPartsLibrary refDesignPartsLibrary, WrapperSpaceVisualStyleInfo refSpaceView)
        {
            // Here both SpaceView and the library lookup key come from the style's Name rather
            // than its ViewName, unlike the other two kinds.
            this.SpaceView = refSpaceView.Name;
            DesignPartScreenViewDefinitionVM refWrapperScreenViewDefinition = refDesignPartsLibrary.GetScreenViewInfos(SpaceView);

            // When Name is null, the lookup key above is null as well, and this fallback supplies
            // ViewName.
            String tmpScreenName = refSpaceView.Name != null ? (refSpaceView.Name) : (refSpaceView.ViewName);

            this.Label = ((refWrapperScreenViewDefinition != null) && !String.IsNullOrWhiteSpace(refWrapperScreenViewDefinition.Name)) ? (refWrapperScreenViewDefinition.Name) : (tmpScreenName);

            // IsNullOrEmpty lets a whitespace-only label through; only null or empty becomes
            // "Scene", for example when there is no library definition and both Name and ViewName
            // are null.
            if (String.IsNullOrEmpty(this.Label))
            {
                this.Label = "Scene";
            }
        }
        #endregion
    }

    #endregion
}
