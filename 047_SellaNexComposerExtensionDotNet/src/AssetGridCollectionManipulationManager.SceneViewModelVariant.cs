/*
 * Connects asset-grid collections to a scene view model. AssociableCollection lists the view types
 * assignable to IFWAssetGridCollectionViewVM. CreateContainerVM clones an item that is already a
 * container; any other item is wrapped through a lazily created ContainerFactory. The factory
 * supplies an empty default static variation, the grid's Size, and white fill and black border
 * skins. CreatePosition turns a grid position into Row and Column text, and the AcceptItem
 * overloads pass only container-like items to the base.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers;
using Scene.Plugin.Composer.DesignAttributes;
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;

namespace SellaNex.Composer.Extension.DotNet
{
    public class AssetGridCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// Every argument is forwarded to the base constructor, and eRegistered is true unless the
        /// caller says otherwise.
        /// </summary>
        public AssetGridCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base(refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is filled on the first read and cached in the base field; every later
                // read returns that same instance.
                if (m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWAssetGridCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // The static variation's design infos serve as the default, so new grid containers
            // always start from that variation.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // If either argument is null the method returns null and leaves the factory untouched.
            if (refSelectedItem != null && refAssociatedCollection != null)
            {
                if (refSelectedItem is IContainerVM)
                {
                    // An existing container is duplicated rather than wrapped again, and the copy
                    // is what gets returned.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if (m_pVariationFactory == null)
                    {
                        // The factory is built only once, for the runtime type of the first
                        // collection passed in; later calls reuse it for any collection.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // This static assignment runs on every non-clone call and sets a 400 by 400
                    // default for every reader of AssetGridPanelViewDesignInfos.
                    AssetGridPanelViewDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 400);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);

                    // The collection must be an AssetGridVM, or the cast throws
                    // InvalidCastException. Its double components are narrowed to float, so 400.0
                    // by 400.0 becomes a 400 by 400 IFWSize.
                    Vector vMapSize = ((AssetGridVM)refAssociatedCollection).Size;
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize((float)vMapSize.x, (float)vMapSize.y));

                    // A white fill brush and a black border brush become the container's two
                    // skins, in that order.
                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));

                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new[] { pContainerBrushSkinVM, pContainerBorderSkinVM }, pSize);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // The position VM must be an AssetGridPanelPositionVM, or the cast throws. Row and
            // Column are stored as ToString() text, so a row of 2 is saved as "2".
            return new AssetGridPositionDC()
            {
                Row = ((AssetGridPanelPositionVM)refPositionVM).Row.ToString(),
                Column = ((AssetGridPanelPositionVM)refPositionVM).Column.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // Null collections and objects that are not IContainerLikeVM are ignored.
            if (refAssociatedCollection != null)
            {
                if (obj is IContainerLikeVM)
                {
                    try
                    {
                        // A StateOperationException raised by the base is swallowed, so the call
                        // returns normally; any other exception still escapes.
                        base.AcceptItem(obj, refAssociatedCollection);
                    }
                    catch (StateOperationException)
                    {

                    }
                }
            }
        }

        protected override void AcceptItem(int iIndex, object obj, ICollectionViewVM refAssociatedCollection)
        {
            if (refAssociatedCollection != null)
            {
                if (obj is IContainerLikeVM)
                {
                    try
                    {
                        // Same guards and swallowing as the overload above; the index reaches the
                        // base unchanged.
                        base.AcceptItem(iIndex, obj, refAssociatedCollection);
                    }
                    catch (StateOperationException)
                    {

                    }
                }
            }
        }
    }
}
