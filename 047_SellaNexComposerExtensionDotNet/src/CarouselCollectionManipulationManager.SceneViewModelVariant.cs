/*
 * Connects carousel collections to a scene view model. AssociableCollection lists the view types
 * assignable to IFWCarouselCollectionViewVM. CreateContainerVM returns a clone when the selection
 * is already a container; otherwise it builds one through a ContainerFactory created on first use.
 * That container gets an empty static variation, the carousel's Size, and white fill and black
 * border skins. CreatePosition records only the carousel rank as text, and the AcceptItem
 * overloads pass only container-like items to the base.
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
    public class CarouselCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The scene, the design properties and the registration flag go straight to the base; the
        /// flag defaults to true.
        /// </summary>
        public CarouselCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base (refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is filled lazily once and kept in the base field, so repeated reads
                // return the same list.
                if(m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWCarouselCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // This overload defaults the variation to the static container variation's design
            // infos.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // A null item or collection yields null, and no factory is created.
            if(refSelectedItem != null && refAssociatedCollection != null)
            {
                if(refSelectedItem is IContainerVM)
                {
                    // Items that are already containers are cloned, so the returned object is
                    // never the selected one itself.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if(m_pVariationFactory == null)
                    {
                        // The factory is tied to the runtime type of whichever collection arrives
                        // first, and later calls keep using it.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // A static default of 400 by 600 is written to CarouselPanelViewDesignInfos on
                    // each non-clone call, so it affects every reader of that value.
                    CarouselPanelViewDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 600);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);
                    
                    // The collection must be a CarouselVM, or this cast throws
                    // InvalidCastException. Its components are narrowed from double to float for
                    // the IFWSize.
                    Vector vMapSize = ((CarouselVM)refAssociatedCollection).Size;
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize((float)vMapSize.x, (float)vMapSize.y));

                    // The two skins are a white fill and a black border, passed as an array in
                    // that order.
                    IContainerSkinVM pContainerBrushSkinVM = m_pVariationFactory.CreateBrushContainerSkinVM(new SolidColorBrush(Colors.White));
                    IContainerSkinVM pContainerBorderSkinVM = m_pVariationFactory.CreateBorderContainerSkinVM(new SolidColorBrush(Colors.Black));
                    
                    pContainerVM = m_pVariationFactory.CreateContainerVM(refSelectedItem.PresentationModel, pContainerVarVM, new [] {pContainerBrushSkinVM, pContainerBorderSkinVM}, pSize);
                }
            }

            return pContainerVM;
        }

        protected override IPosition CreatePosition(IPositionVM refPositionVM)
        {
            // The position VM must be a CarouselPanelPositionVM, or the cast throws. Only Rank is
            // kept, as text, so rank 3 is stored as "3".
            return new CarouselPositionDC()
            {
                Rank = ((CarouselPanelPositionVM)refPositionVM).Rank.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // Nothing happens for a null collection or for an object that is not IContainerLikeVM.
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // The base's StateOperationException is caught and dropped, so callers see
                        // a normal return; other exceptions are not caught.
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
                        // Mirrors the overload above, passing the insertion index through as
                        // given.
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
