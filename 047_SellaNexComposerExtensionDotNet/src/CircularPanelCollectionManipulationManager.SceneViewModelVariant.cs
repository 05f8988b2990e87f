/*
 * Connects circular-panel collections to a scene view model. AssociableCollection lists the view
 * types assignable to IFWCircularPanelCollectionViewVM. CreateContainerVM clones a selected
 * container, or else wraps the item with a ContainerFactory created on first use. The wrapper gets
 * an empty static variation, the panel's Size, and white fill and black border skins.
 * CreatePosition keeps only the rank as text, and the AcceptItem overloads let only container-like
 * items reach the base.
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
    public class CircularPanelCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// The constructor only forwards its arguments to the base; eRegistered is true by default.
        /// </summary>
        public CircularPanelCollectionManipulationManager(ISceneViewModel refOwnerScene, IScenePlugInDesignProperties refScenePlugInDesignProperties, bool eRegistered = true)
            : base (refOwnerScene, refScenePlugInDesignProperties, eRegistered)
        { }

        public override IList<Type> AssociableCollection
        {
            get
            {
                // The list is computed on the first read and then served from the cached base
                // field.
                if(m_AssociableCollection == null)
                {
                    m_AssociableCollection = IFWCollectionViewInfos.AssignableFrom(typeof(IFWCircularPanelCollectionViewVM));
                }

                return m_AssociableCollection;
            }
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection)
        {
            // The static container variation's infos are the default variation for every container
            // created here.
            return CreateContainerVM(refSelectedItem, refAssociatedCollection, IFWContainerVariationInfos.GetInfosForType(typeof(IIFWStaticContainerVariation)));
        }

        protected override IContainerVM CreateContainerVM(IContainerLikeVM refSelectedItem, ICollectionViewVM refAssociatedCollection, DefaultContainerVariationDesignInfos refContainerVarDefaultInfos)
        {
            IContainerVM pContainerVM = null;

            // The method returns null when either argument is null, before any factory work.
            if(refSelectedItem != null && refAssociatedCollection != null)
            {
                if(refSelectedItem is IContainerVM)
                {
                    // Containers are copied with Clone, so the original selection is never the
                    // result.
                    pContainerVM = ((IContainerVM)refSelectedItem).Clone();
                }
                else
                {
                    if(m_pVariationFactory == null)
                    {
                        // The one factory instance is made for the type of the first collection
                        // seen and is reused afterwards.
                        m_pVariationFactory = new ContainerFactory(this.OwnerScene, refAssociatedCollection.GetType(), CollectionScenePlugInDesignProperties);
                    }
                    // On every non-clone call this sets the static CircularPanelPanelDesignInfos
                    // default size to 400 by 600, visible to all its readers.
                    CircularPanelPanelDesignInfos.PanelDefaultSize = new System.Windows.Size(400, 600);

                    IContainerVariationVM pContainerVarVM = m_pVariationFactory.CreateEmptyVariationVM(refContainerVarDefaultInfos);
                    
                    // The collection must be a CircularPanelVM, or this cast throws
                    // InvalidCastException. The size is narrowed from double to float.
                    Vector vMapSize = ((CircularPanelVM)refAssociatedCollection).Size;
                    IContainerSizeVM pSize = m_pVariationFactory.CreateContainerSize(new IFWSize((float)vMapSize.x, (float)vMapSize.y));

                    // The fill skin is white and the border skin black; both go into the array in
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
            // The position VM must be a CircularPanelPositionVM, or the cast throws. Its Rank is
            // saved as ToString() text.
            return new CircularPanelPositionDC()
            {
                Rank = ((CircularPanelPositionVM)refPositionVM).Rank.ToString()
            };
        }

        protected override void AcceptItem(object obj, ICollectionViewVM refAssociatedCollection)
        {
            // Null collections and objects that are not IContainerLikeVM are skipped silently.
            if(refAssociatedCollection != null)
            {
                if(obj is IContainerLikeVM)
                {
                    try
                    {
                        // A StateOperationException from the base is absorbed here; the method
                        // returns as if it had succeeded, and other exceptions still propagate.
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
                        // Same behaviour as the overload above, with the index forwarded
                        // untouched.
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
