/*
 * Connects flip slide-show collections to a scene view model. AssociableCollection lists the view
 * types assignable to IFWFlipSlideShowCollectionViewVM. CreateContainerVM clones a selected
 * container, or else has a lazily created ContainerFactory build one. That container gets an empty
 * static variation, a default-constructed IFWSize and white fill and black border skins, so the
 * collection's own size is never read. CreatePosition records PosX and PosY as text, and the
 * AcceptItem overloads pass only container-like items to the base.
 */
using System;
using System.Collections.Generic;
using SellaNex.Assets.Collections.CollectionViews;
using Scene.Plugin.Composer.DesignAttributes;
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Assets.Containers;
using System.Windows.Media;

namespace SellaNex.Composer.Extension.DotNet
{
    public class FlipSlideShowCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The arguments are forwarded unchanged to the base, with eRegistered defaulting to true.
        /// </summary>
        public FlipSlideShowCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base (refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is built on the first read and cached in the base field for every later
                // read.
                if(m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWFlipSlideShowCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // This overload supplies the static container variation's design infos as the default.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // Either argument being null short-circuits to a null result.
            if(refSelectedItem != null && refAssociatedCollection != null)
            {
                if(refSelectedItem is IContainerVM)
                {
                    // A selected container is cloned, so the returned object is a copy.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if(m_pVariationFactory == null)
                    {
                        // The factory is created once, for the runtime type of the first
                        // collection, and reused for all later collections.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);
                    
                    // A default-constructed IFWSize is used here, so the collection needs no
                    // particular subtype for this step.
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize());

                    // White fill and black border skins are created and passed to the factory as
                    // an array in that order.
                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));
                    
                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new [] {pContainerBrushSkinVM, pContainerBorderSkinVM}, pSize);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // PosX and PosY are kept as their ToString() text in a CollectionPositionDC; any angle
            // on the position VM is not stored.
            return new CollectionPositionDC()
            {
                PosX = refPositionVM.PosX.ToString(),
                PosY = refPositionVM.PosY.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // A null collection or an object that is not IContainerLikeVM is ignored.
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // A StateOperationException from the base is swallowed, so the call
                        // returns normally; other exceptions are left to propagate.
                        base.AcceptItem(obj, refAssociatedCollection);
                    }
                    catch(StateOperationException)
                    {

                    }
                }
            }
        }

        protected override void AcceptItem(int iIndex, object obj, ICollectionViewVM refAssociatedCollection)
        {
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // Same handling as the overload above, forwarding the insertion index.
                        base.AcceptItem(iIndex, obj, refAssociatedCollection);
                    }
                    catch(StateOperationException)
                    {

                    }
                }
            }
        }
    }
}
