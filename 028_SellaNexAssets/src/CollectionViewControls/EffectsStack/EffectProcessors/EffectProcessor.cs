using System;
using System.Windows;
using SellaNex.Assets.Containers.ContainerControls;

namespace SellaNex.Assets.CollectionViewControls.EffectsStack.EffectProcessors
{
    /// <summary>
    /// Abstract class which combines an item with the items stacked under it
    /// </summary>
    public abstract class EffectProcessor
    {
        protected IFWEffectsStackContainerControl m_refAssociatedItem;
        protected FrameworkElement m_refUnderItemsAgregate;
        protected String m_strEffectDescription;
        /// <summary>
        /// Rebuilt for every layer, so each processor owns a fresh element tree.
        /// </summary>
        public FrameworkElement EffectsCombinaison { get; protected set; }

        public EffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
        {
            m_refAssociatedItem = refAssociatedItem;
            m_refUnderItemsAgregate = refUnderItemsAgregate;
            m_strEffectDescription = strEffectDescription;

            // Virtual call from the constructor: subclass field initializers have already run, but
            // their constructor bodies have not.
            UpdateEffectsCombinaison();
        }



        /// <summary>
        /// Process the "EffectsCombinaison", wich is the result: the final effect to apply
        /// to a control / a list of controls
        /// </summary>
        protected abstract void UpdateEffectsCombinaison();

        public virtual void TimerUpdate()
        {
        }
    }
}
