/*
 * Connects asset-flow collections to a scene view model. AssociableCollection lists the collection
 * view types assignable to IFWAssetFlowCollectionViewVM. CreateContainerVM wraps a selected item
 * in a container VM: an item that is already a container is cloned, and any other item is built by
 * a ContainerFactory created on first use. That factory gives the new container an empty default
 * static variation, the collection's Size, and white fill and black border skins. CreatePosition
 * stores the position values as text, and both AcceptItem overloads pass only container-like items
 * on to the base.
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
    public class AssetFlowCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The arguments go straight to the base constructor, and eRegistered defaults to true.
        /// </summary>
        public AssetFlowCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base(refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is computed once and cached in the base field, so later reads return
                // the same list instance.
                if (m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWAssetFlowCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // This overload picks the default static container variation, so every new container
            // starts from the IIFWStaticContainerVariation design infos.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // A null item or a null collection returns null without creating the factory.
            if (refSelectedItem != null && refAssociatedCollection != null)
            {
                if (refSelectedItem is IContainerVM)
                {
                    // The result is the clone, so the selected container object itself is never
                    // returned.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if (m_pVariationFactory == null)
                    {
                        // The factory is tied to the runtime type of the first collection seen,
                        // and later calls reuse it whatever collection they receive.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // This is a static assignment that runs on every non-clone call, so it changes
                    // the default panel size for every reader of AssetFlowPanelDesignInfos.
                    AssetFlowPanelDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 600);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);

                    // The collection must be an AssetFlowVM, or this cast throws
                    // InvalidCastException. Its x and y are then narrowed to float, so a 400.0 by
                    // 600.0 vector becomes a 400 by 600 IFWSize.
                    Vector vMapSize = ((AssetFlowVM)refAssociatedCollection).Size;
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize((float)vMapSize.x, (float)vMapSize.y));

                    // Each container gets two skins, a white fill brush and a black border brush,
                    // passed to CreateContainerVM in that order.
                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));

                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new[] { pContainerBrushSkinVM, pContainerBorderSkinVM }, pSize);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // X, Y and Angle are stored as their parameterless ToString() text, so whatever reads
            // this position has to parse them back.
            return new AssetFlowPositionDC()
            {
                X = refPositionVM.PosX.ToString(),
                Y = refPositionVM.PosY.ToString(),
                Angle = refPositionVM.Angle.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // A null collection, or an object that is not an IContainerLikeVM, is dropped without
            // error.
            if (refAssociatedCollection != null)
            {
                if (obj is IContainerLikeVM)
                {
                    try
                    {
                        // A StateOperationException from the base is caught and discarded, so the
                        // caller sees a normal return; other exceptions still propagate.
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
                        // Same filtering and exception handling as the overload above; the
                        // insertion index is passed through unchanged.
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
