/*
 * Connects timeline collections to a scene view model. AssociableCollection lists the view types
 * assignable to IFWTimelineCollectionViewVM. CreateContainerVM clones a selected container;
 * otherwise a ContainerFactory created on first use builds one with an empty static variation, a
 * default IFWSize, and white fill and black border skins. CreatePosition keeps PosX and PosY as
 * text, and the AcceptItem overloads pass only container-like items to the base.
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
    public class TimeLineCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The arguments go to the base constructor unchanged, and eRegistered is true by default.
        /// </summary>
        public TimeLineCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base (refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }
        
        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is computed once on the first read and then returned from the base
                // field.
                if(m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWTimelineCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // The static container variation's infos are the default variation.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // A null item or collection returns null before any factory is created.
            if(refSelectedItem != null && refAssociatedCollection != null)
            {
                if(refSelectedItem is IContainerVM)
                {
                    // A selected container is cloned, so the result is a copy.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if(m_pVariationFactory == null)
                    {
                        // The factory is made for the first collection's runtime type and reused
                        // for all later calls.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // On every non-clone call this writes a 400 by 600 default to the static
                    // PinboardPanelViewDesignInfos, which changes that value for every reader.
                    PinboardPanelViewDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 600);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);
                    
                    // A default-constructed IFWSize is used, so nothing is read from the
                    // collection.
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize());

                    // The container gets a white fill skin and a black border skin, in that order.
                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));
                    
                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new [] {pContainerBrushSkinVM, pContainerBorderSkinVM}, pSize);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // PosX and PosY are stored as their ToString() text.
            return new CollectionPositionDC()
            {
                PosX = refPositionVM.PosX.ToString(),
                PosY = refPositionVM.PosY.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // Null collections and objects that are not IContainerLikeVM are ignored.
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // A StateOperationException from the base is caught and dropped, so the
                        // call returns normally; other exceptions propagate.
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
                        // Same guards as the overload above, forwarding the index.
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
