/*
 * Presents a single root visual inside a parent visual, registered as a view for any IIFWContract
 * with Priority Int32.MinValue. It links the two in both directions: changes to the root's desired
 * container variation or style are copied up to the parent along with its priority, and the
 * parent's container interface and renderer context are pushed down to the root.
 * HandleParentVisualChanged and HandleRootVisualChanged each unhook the old side and hook up the
 * new one, including the parent asset's ChildVisual link and the root's reference. Size and
 * container-content relation come from the root's view, and Dispose releases the root by clearing
 * RootVisual.
 */
using System;

using SellaNex.Assets.Assets;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Attributes;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Contracts;

namespace SellaNex.Presentation.ViewModel.Master
{
    [IFWAssetViewDefinition(Name = "MasterView", ContractType = typeof(IIFWContract), Priority = Int32.MinValue)]
    public class MasterViewVM : IFWAssetViewVM<IIFWContract>, IIFWContainableVisualHost
    {
        /// <summary>
        /// Backing field for RootVisual; set it only through the property so that the hook-up in
        /// HandleRootVisualChanged runs.
        /// </summary>
        protected IFWVisualVM m_refRootVisual;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the root visual of the master", DisplayedName = "RootVisual", Category = "Master", IsBrowsable = false)]
        public IFWVisualVM RootVisual
        {
            get { return m_refRootVisual; }
            // Order matters: the field is assigned before HandleRootVisualChanged so that the
            // helpers it calls, which read RootVisual, already see the new value, and listeners
            // are notified only after the hook-up is done. Assigning the same instance again does
            // nothing, because ValidateRootVisualChange rejects it.
            set
            {
                IFWVisualVM refOldValue = RootVisual;
                if (ValidateRootVisualChange(refOldValue, value))
                {
                    m_refRootVisual = value;
                    HandleRootVisualChanged(refOldValue, m_refRootVisual);
                    NotifyPropertyChanged("RootVisual");
                    RaiseRootVisualChanged(refOldValue, m_refRootVisual);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWVisualVM> RootVisualChanged;
        protected void RaiseRootVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            if (RootVisualChanged != null)
            {
                RootVisualChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Default rule: accept any change to a different instance, including to or from null; an
        /// override can refuse changes.
        /// </summary>
        protected virtual bool ValidateRootVisualChange(IFWVisualVM refOldValue, IFWVisualVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Taken from the root visual's view; 0 while there is no root or the root has no view.
        /// </summary>
        public override double ActualWidth
        {
            get
            {
                IFWAbstractViewVM refView = GetNestedView();
                return refView != null ? refView.ActualWidth : 0;
            }
        }

        public override double ActualHeight
        {
            get
            {
                IFWAbstractViewVM refView = GetNestedView();
                return refView != null ? refView.ActualHeight : 0;
            }
        }

        /// <summary>
        /// Changes on the root side are copied up to the parent.
        /// </summary>
        protected void OnRootVisualDesiredContainerVariationChanged(object sender, IFWPropertyChangedEventArgs<Type> args)
        {
            UpdateParentVisualContainerProperties();
        }

        protected void OnRootVisualDesiredContainerStyleNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateParentVisualContainerProperties();
        }

        /// <summary>
        /// Changes on the parent side are copied down to the root.
        /// </summary>
        protected void OnParentVisualContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            UpdateRootVisualContainerInterface();
        }

        protected void OnParentVisualCurrentRendererContextChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            if (RootVisual != null)
            {
                RootVisual.CurrentRendererContext = args.NewValue;
            }
        }

        /// <summary>
        /// Parents must implement IFWContainableVisualVM; any other non-null old or new parent
        /// throws. The old parent's handlers are removed and the root loses its renderer context,
        /// binding context and container interface. The new parent is then wired up the same way in
        /// reverse.
        /// </summary>
        protected override void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            base.HandleParentVisualChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                if (!(refOldValue is IFWContainableVisualVM))
                {
                    throw new Exception("Invalid parent visual");
                }

                (refOldValue as IFWContainableVisualVM).ContainerInterfaceChanged -= OnParentVisualContainerInterfaceChanged;
                (refOldValue as IFWContainableVisualVM).CurrentRendererContextChanged -= OnParentVisualCurrentRendererContextChanged;
                if (refOldValue is IFWAssetVM)
                {
                    (refOldValue as IFWAssetVM).ChildVisual = null;
                }

                if (RootVisual != null)
                {
                    RootVisual.CurrentRendererContext = null;
                    RootVisual.SetLocalBindingContext(null);
                    (RootVisual as IFWContainableVisualVM).ContainerInterface = null;
                }
            }

            if (refNewValue != null)
            {
                if (!(refNewValue is IFWContainableVisualVM))
                {
                    throw new Exception("Invalid parent visual");
                }

                // Runs before the subscriptions: the parent takes the root's variation, style and
                // priority, and nothing happens while there is no root.
                UpdateParentVisualContainerProperties();
                (refNewValue as IFWContainableVisualVM).ContainerInterfaceChanged += OnParentVisualContainerInterfaceChanged;
                (refNewValue as IFWContainableVisualVM).CurrentRendererContextChanged += OnParentVisualCurrentRendererContextChanged;
                if (RootVisual != null)
                {
                    if (refNewValue is IFWAssetVM)
                    {
                        (refNewValue as IFWAssetVM).ChildVisual = RootVisual;
                    }
                    RootVisual.CurrentRendererContext = ParentVisual.CurrentRendererContext;
                    RootVisual.SetLocalBindingContext(refNewValue);
                    UpdateRootVisualContainerInterface();
                }
            }
        }

        /// <summary>
        /// Detaches the parent asset's child link first, then releases the old root: its events are
        /// unhooked, its binding context and container interface are cleared, and the reference
        /// taken when it was attached is dropped. The new root is then attached and must implement
        /// IMasterCompliantVisual, or an exception is thrown. A null new value leaves the parent
        /// asset without a child visual.
        /// </summary>
        protected virtual void HandleRootVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {

            // It is important to nullify the child visual in parent asset
            // in order to avoid recursive disposal (since child visual will be disposed fist)
            // Also, it is necessary to allow the dispose of the root visual.
            IFWAssetVM refParentAsset = ParentVisual as IFWAssetVM;
            if (refParentAsset != null)
            {
                refParentAsset.ChildVisual = null;
            }

            if (refOldValue != null)
            {
                (refOldValue as IFWContainableVisualVM).DesiredContainerStyleNameChanged -= OnRootVisualDesiredContainerStyleNameChanged;
                (refOldValue as IFWContainableVisualVM).DesiredContainerVariationChanged -= OnRootVisualDesiredContainerVariationChanged;

                refOldValue.SetLocalBindingContext(null);
                (refOldValue as IFWContainableVisualVM).ContainerInterface = null;
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                if (!(refNewValue is IMasterCompliantVisual))
                {
                    throw new Exception("Invalid master root node !");
                }

                // Balanced by RemoveReference(null) when this root is later replaced or cleared,
                // including from Dispose.
                refNewValue.AddReference(null);
                (refNewValue as IMasterCompliantVisual).IsMasterRoot = true;
                (refNewValue as IFWContainableVisualVM).DesiredContainerStyleNameChanged += OnRootVisualDesiredContainerStyleNameChanged;
                (refNewValue as IFWContainableVisualVM).DesiredContainerVariationChanged += OnRootVisualDesiredContainerVariationChanged;
                if (ParentVisual is IFWAssetVM)
                {
                    (ParentVisual as IFWAssetVM).ChildVisual = refNewValue;
                }

                // The binding context is set even when ParentVisual is null, which clears it; the
                // renderer context and container interface are copied only when a parent exists.
                refNewValue.SetLocalBindingContext(ParentVisual);
                if (ParentVisual != null)
                {
                    refNewValue.CurrentRendererContext = ParentVisual.CurrentRendererContext;
                    (refNewValue as IFWContainableVisualVM).ContainerInterface = (ParentVisual as IFWContainableVisualVM).ContainerInterface;
                }

                if (refNewValue is IFWCollectionVM)
                {
                    (refNewValue as IFWCollectionVM).ForceRealizingItems = true;
                }
            }

            // Pushes the new root's container settings to the parent; with a null root nothing is
            // copied, and the parent keeps its previous values.
            UpdateParentVisualContainerProperties();
        }

        /// <summary>
        /// Copies variation, style and priority from root to parent. Both must be present, and both
        /// are used as IFWContainableVisualVM.
        /// </summary>
        protected void UpdateParentVisualContainerProperties()
        {
            if (RootVisual != null && ParentVisual != null)
            {
                (ParentVisual as IFWContainableVisualVM).DesiredContainerVariation = (RootVisual as IFWContainableVisualVM).DesiredContainerVariation;
                (ParentVisual as IFWContainableVisualVM).DesiredContainerStyle = (RootVisual as IFWContainableVisualVM).DesiredContainerStyle;
                (ParentVisual as IFWContainableVisualVM).Priority = (RootVisual as IFWContainableVisualVM).Priority;
            }
        }

        /// <summary>
        /// Here priority flows from parent to root, the opposite direction of
        /// UpdateParentVisualContainerProperties. Without a parent, the root's container interface
        /// is cleared but its priority is left as it is.
        /// </summary>
        protected void UpdateRootVisualContainerInterface()
        {
            if (RootVisual != null)
            {
                if (ParentVisual != null)
                {
                    (RootVisual as IFWContainableVisualVM).ContainerInterface = (ParentVisual as IFWContainableVisualVM).ContainerInterface;
                    (RootVisual as IFWContainableVisualVM).Priority = (ParentVisual as IFWContainableVisualVM).Priority;
                }
                else
                {
                    (RootVisual as IFWContainableVisualVM).ContainerInterface = null;
                }
            }
        }

        /// <summary>
        /// The new relation is forwarded only when the root's view is an
        /// IFWAbstractContainableViewVM; otherwise only the base handling applies.
        /// </summary>
        protected override void HandleContainerContentRelationChanged(ContainerContentRelations refOldValue, ContainerContentRelations refNewValue)
        {
            base.HandleContainerContentRelationChanged(refOldValue, refNewValue);
            if (RootVisual == null)
                return;
            IFWAbstractContainableViewVM refNestedView = RootVisual.View as IFWAbstractContainableViewVM;
            if (refNestedView == null)
                return;
            refNestedView.ContainerContentRelation = refNewValue;
        }

        protected IFWAbstractViewVM GetNestedView()
        {
            return RootVisual != null ? RootVisual.View : null;
        }

        /// <summary>
        /// Clearing RootVisual first runs HandleRootVisualChanged, which unhooks the events and
        /// releases the root's reference before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            RootVisual = null;

            base.Dispose();
        }
    }
}
