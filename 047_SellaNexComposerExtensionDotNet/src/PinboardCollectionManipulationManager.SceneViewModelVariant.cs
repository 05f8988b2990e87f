/*
 * Connects pinboard collections to a scene view model. AssociableCollection lists the view types
 * assignable to IFWScatterViewCollectionViewVM. CreateContainerVM clones a selected container;
 * otherwise a ContainerFactory created on first use builds one. That container gets an empty
 * static variation, a default IFWSize, white fill and black border skins and a container
 * transform. CreatePosition stores PosX and PosY as text, and the AcceptItem overloads forward
 * only container-like items.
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
    public class PinboardCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The arguments are passed to the base constructor unchanged; eRegistered defaults to
        /// true.
        /// </summary>
        public PinboardCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base (refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is computed on the first read and cached in the base field for all
                // later reads.
                if(m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWScatterViewCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // The static container variation's infos become the default variation.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // A null item or collection gives a null result, and no factory is created.
            if(refSelectedItem != null && refAssociatedCollection != null)
            {
                if(refSelectedItem is IContainerVM)
                {
                    // Existing containers are cloned, so the returned object is a copy of the
                    // selection.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if(m_pVariationFactory == null)
                    {
                        // The single factory is created for the type of the first collection seen
                        // and reused for every later call.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // A static default of 400 by 600 is written to PinboardPanelViewDesignInfos on
                    // each non-clone call, affecting every reader of it.
                    PinboardPanelViewDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 600);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);
                    
                    // A default-constructed IFWSize is used, so no size is read from the
                    // collection.
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize());

                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));
                    // A transform VM is created here and handed to CreateContainerVM after the
                    // skins and the size.
                    IContainerTransformVM pContainerTransformVM = m_pVariationFactory.CreateContainerTransform(0, 0, 1, 1);
                    
                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new [] {pContainerBrushSkinVM, pContainerBorderSkinVM}, pSize, pContainerTransformVM);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // Only PosX and PosY are kept, each as its ToString() text.
            return new CollectionPositionDC()
            {
                PosX = refPositionVM.PosX.ToString(),
                PosY = refPositionVM.PosY.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // Null collections and objects that are not IContainerLikeVM never reach the base.
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // The base's StateOperationException is caught and ignored, so the call
                        // returns normally; other exceptions still propagate.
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
                        // Same guards and handling as the overload above, with the index
                        // forwarded.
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
