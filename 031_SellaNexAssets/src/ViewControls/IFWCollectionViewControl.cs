using System;
using System.Linq;
using SellaNex.Assets.Collections;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Visuals;
using System.Windows.Controls;
using SellaNex.Events;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Common;
using SellaNex.Base.Deferring;

namespace SellaNex.Assets.ViewControls
{
    /// <summary>
    /// Concrete collection view that mirrors Collection.RealizedItems into CollectionControls, one
    /// Control per realized item, swapping placeholders for real containers as items finish
    /// loading.
    /// </summary>
    public abstract class IFWCollectionViewControl<T> : IFWAbstractCollectionViewControl<T>
        where T : IFWCollectionViewVM
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the type <see cref="IFWCollectionViewControl<T>"/> with default values.
        /// </summary>
        protected IFWCollectionViewControl()
        {
        }
        #endregion

        #region Members
        /// <summary>
        /// Provides the internal controls collection as seen by this view control instance.
        /// </summary>
        protected IFWSynchronizedCollection<IFWCollectionRealizedItemVM, Control> m_refInternalControls = null;
        #endregion

        protected virtual void OnSourceRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            (sender as IFWCollectionRealizedItemVM).VisualChanged -= OnSourceRealizedItemVisualChanged;
            // The control may have been rebuilt or disposed while the item was loading; then there
            // is nothing to resynchronize.
            if (m_refInternalControls == null)
                return;
            // Resynchronizing makes the collection drop the placeholder and create the loaded
            // control through CreateControlForCollectionItem.
            m_refInternalControls.UpdateItemSynchronisation(sender as IFWCollectionRealizedItemVM);
        }

        /// <summary>
        /// Sets up the control collection semi-abstract methods related to a collection view control. This method has to be override 
        /// (called by <see cref="IFWAbstractCollectionViewControl{T}"/>), but should always be called in the end to set up the provided 
        /// semi-abstract methods.
        /// </summary>
        protected override void PrepareCollectionControls()
        {
            // If there is an implemented interface
            #region Set up a new IFWSynchronizedCollection implementation instance (Attach models and callbacks)
            if (TypedInterface != null)
            {
                // The delegates decide which realized items get a control, build it, and release
                // it on removal; "RealizedItems" names the property of Collection that is
                // mirrored.
                m_refInternalControls = new IFWSynchronizedCollection<IFWCollectionRealizedItemVM, Control>(Collection, "RealizedItems", ControlCreationEvaluationDelegate, CreateControlForCollectionItem, FinalizeRemoveControl);
                // Without TypedInterface no collection is built and CollectionControls stays null
                // from the preceding cleanup.
                SetCollectionControls(m_refInternalControls);
            }
            #endregion
            UpdateLoadingState();
        }

        /// <summary>
        /// Responds to the UpdateControlForItemRequested event raised by the IFWCollectionVM.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="args">
        /// The arguments raised with the event.
        /// </param>
        protected override void OnUpdateControlForItemRequested(object sender, IFWGenericEventArgs<IFWCollectionRealizedItemVM> args)
        {
            // Requests may arrive after cleanup disposed the synchronized collection; they are
            // ignored then.
            if (m_refInternalControls == null)
                return;
            m_refInternalControls.UpdateItemSynchronisation(args.Param);
        }

        /// <summary>
        /// Notified when a new collection item is created. This occurs when an item of the source (Collection) should be displayed by this visual information tree.
        /// Virtualization process can produce non-contiguous loaded elements, and may also ask creation for the same item multiple times, without actually computing
        /// the extra ones : this delegate will be used as a function that return wether the item passed in parameter should be handled or not.
        /// </summary>
        /// <param name="refSource">
        /// The generic source item object to initialize for the creation process starting with this one.
        /// </param>
        /// <returns>
        /// TRUE if the item could be shown, FALSE otherwise.
        /// </returns>
        protected virtual bool ControlCreationEvaluationDelegate(IFWCollectionRealizedItemVM refSource)
        {
            // Loading items are always accepted so a placeholder can show; loaded items only when
            // their renderer list contains "WPF 2D". This assumes Infos is an
            // IFWContainerInterfaceInfos.
            return refSource.IsLoading 
                || (refSource.Visual.ContainerInterface.Infos as IFWContainerInterfaceInfos).Renderer.Contains("WPF 2D"); 
        }

        /// <summary>
        /// Notified when a new collection item is created. This occurs when an item of the source (CollectionItemsSourceModel inner list) 
        /// should be displayed by this visual information tree.
        /// Virtualization process can produce non-contiguous loaded elements, and may also ask creation for the same item multiple tie, 
        /// without actually computing the extra ones : this delegate acts as a function that return wether the item passed in parameter 
        /// should be handled or not.
        /// </summary>
        /// <param name="refSource">
        /// The generic source item object to initialize for the creation process starting with this one.
        /// </param>
        /// <returns>
        /// The newly created control.
        /// </returns>
        protected virtual Control CreateControlForCollectionItem(IFWCollectionRealizedItemVM refSource)
        {
            // Priority decrease
            if (refSource.Visual != null)
                refSource.Visual.Priority 
                    = IFWDispatcherPriority.DecreasePriority(Collection.Priority);

            // Update loading image
            Control refContainer = null;
            // A loading item gets a placeholder and a one-shot VisualChanged subscription; the
            // handler unsubscribes itself before triggering the swap.
            if (!refSource.IsLoading)
            {
                refContainer = CreateControlForLoadedCollectionItem(refSource) as Control;
            }
            else
            {
                // La classe est censée réagir quand l'image arrivera
                refSource.VisualChanged += OnSourceRealizedItemVisualChanged;
                refContainer = CreateControlForLoadingItem();
            }
            // Called even when the loaded-item path returned null, so overrides must accept a null
            // control.
            HandleCollectionControlCreated(refContainer);

            return refContainer;            
        }

        /// <summary>
        /// Finalizes the process originally started by this.CreateVisualForCollectionItem for an object that should be removed.
        /// Responds to the delegate call automatically called by the internal IFWSynchronizedCollection implementation 
        /// after a source object is no longer displayed by this view control.
        /// </summary>
        /// <param name="refElement">
        /// The element being removed.
        /// </param>
        protected virtual void FinalizeRemoveControl(Control refElement)
        {
            CleanupCollectionControl(refElement);
        }

        /// <summary>
        /// Cleans up controls in CollectionControls collection.
        /// </summary>
        protected override void CleanUpCollectionControls()
        {
            if (m_refInternalControls != null)
            {
                // Disposing the synchronized collection is expected to release each control
                // through FinalizeRemoveControl before the list is detached from
                // CollectionControls.
                m_refInternalControls.Dispose();
                m_refInternalControls = null;
            }
            if (CollectionControls != null)
            {
                SetCollectionControls(null);
            }
        }
    }
}
