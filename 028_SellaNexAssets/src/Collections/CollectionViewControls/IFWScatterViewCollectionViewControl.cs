/*
 * Hosts a scatterview collection of container controls and keeps those controls in step with the
 * collection view model. When the typed view model is set, the control subscribes to its
 * soft-move, shadow, clipping and content-relation events and pushes those values onto the items.
 * Each created item is subscribed for its own opening and initial-view-state events, and those
 * handlers are detached again on removal. The maximized container is held in
 * m_refMaximizedScatterViewContainerInterface and flagged by IsItemMaximized, whose change
 * callback dims or restores the other items. The content relation sets IsInteractionEnabled, which
 * picks the visual state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Effects;

using SellaNex.MVVM.ViewModel;
using SellaNex.Controls.ItemsCollections.Behaviors;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Enums;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
 /// <summary>
 /// <see cref="Assets.Collections.CollectionViewControls.IFWScatterViewCollectionViewControl"/> is a scatterview control allowing to
 /// represent views of <see cref="IFWScatterViewCollectionViewVM"/> when MVVM pattern is used.
 /// </summary>
 [IFWViewControlDefinition(InterfaceType = typeof(IFWScatterViewCollectionViewVM))]
    public class IFWScatterViewCollectionViewControl : IFWDeferredCollectionViewControl<IFWScatterViewCollectionViewVM>
    {

 /// <summary>
 /// The container view model that is currently maximized, or null. The initial-view-state handler
 /// sets it, and it is cleared when the maximized state ends or that item is removed. The dimming
 /// loop compares each item's ContainerInterface to it by reference.
 /// </summary>
 protected IIFWScatterViewContainerFamily m_refMaximizedScatterViewContainerInterface;
        /// <summary>
        /// A read-only dependency property that defaults to false: other code can read it, but only
        /// this class and its subclasses can set it, through SetIsItemMaximized. WPF runs
        /// OnIsItemMaximizedChanged only on a real change, so setting true twice in a row does not
        /// run the dimming again.
        /// </summary>
        private static readonly DependencyPropertyKey IsItemMaximizedPropertyKey = DependencyProperty.RegisterReadOnly("IsItemMaximized", typeof(bool), typeof(IFWScatterViewCollectionViewControl), new FrameworkPropertyMetadata(false,OnIsItemMaximizedChanged));
        public static readonly DependencyProperty IsItemMaximizedProperty = IsItemMaximizedPropertyKey.DependencyProperty;
        public bool IsItemMaximized
        {
            get { return (bool)GetValue(IsItemMaximizedProperty); }
        }


        protected void SetIsItemMaximized(bool value)
        {
            SetValue(IsItemMaximizedPropertyKey, value);
        }

        /// <summary>
        /// A static callback that forwards to the virtual instance overload, so subclasses can
        /// change the reaction; it reads the new value back from the property.
        /// </summary>
        private static void OnIsItemMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refTypedControl = (IFWScatterViewCollectionViewControl)d;
            var bOldIsItemMaximized = (bool)e.OldValue;
            bool bNewIsItemMaximized = refTypedControl.IsItemMaximized;

            refTypedControl.OnIsItemMaximizedChanged(bOldIsItemMaximized, bNewIsItemMaximized);
        }
        /// <summary>
        /// When an item becomes maximized, each container control is visited: the maximized one
        /// stays enabled, and every other one is disabled and faded according to
        /// BackgroundFilterOnMaximize. Otherwise the tracked container is forgotten and each
        /// container is re-enabled, unblurred and given back its opacity. Opacity is always scaled
        /// from the container view model's value, not the control's, so dimming never compounds an
        /// already reduced value.
        /// </summary>
        protected virtual void OnIsItemMaximizedChanged(bool oldIsItemMaximized, bool newIsItemMaximized)
        {
            if (newIsItemMaximized && CollectionControls != null && TypedInterface != null)
            {
                    foreach (var _item in CollectionControls)
                    {
                        // Object as a UI elem
                        Control uiItem = _item;

                        if (uiItem is IIFWContainerControl)
                            if ((uiItem as IIFWContainerControl).ContainerInterface != null)
                            {
                                double opa = (uiItem as IIFWContainerControl).ContainerInterface.Opacity;

                                if ((uiItem as IIFWContainerControl).ContainerInterface == m_refMaximizedScatterViewContainerInterface)
                                {
                                    uiItem.IsEnabled = true;
                                }
                                else
                                {
                                    uiItem.IsEnabled = false;

                                    if (TypedInterface.BackgroundFilterOnMaximize == BackgroundItemsAppareances.BlurItems)
                                    {
                                        // In blur mode the item gets a blur of radius 4 and 70% of
                                        // its base opacity, so a container with Opacity 0.8 ends
                                        // at 0.56.
                                        BlurEffect blur = new BlurEffect();
                                        blur.Radius = 4;
                                        uiItem.Effect = blur;
                                        uiItem.Opacity = 0.7 * opa;                               
                                    }
                                    else if (TypedInterface.BackgroundFilterOnMaximize == BackgroundItemsAppareances.None)
                                    {
                                        // In this mode the item is only faded, to 30% of its base
                                        // opacity, so 0.8 becomes 0.24.
                                        uiItem.Opacity = 0.3 * opa;
                                    }
                                    else if (TypedInterface.BackgroundFilterOnMaximize == BackgroundItemsAppareances.None)
                                    {
                                        uiItem.Opacity = 0;
                                    }
                                }
                            }
                    }
            }
            else
            {
                // This is cleared before the restore loop, so no container still counts as
                // maximized once the flag is false.
                m_refMaximizedScatterViewContainerInterface = null;
                if (CollectionControls != null)
                    foreach (var _item in CollectionControls)
                    {
                        // Object as a UI elem
                        Control uiItem = _item;

                        if (uiItem is IIFWContainerControl)
                            if ((uiItem as IIFWContainerControl).ContainerInterface != null)
                            {
                                // This undoes each change the maximize branch made; 1.0 * opa
                                // restores the plain view-model opacity, so 0.56 goes back to 0.8.
                                uiItem.IsEnabled = true;
                                uiItem.Effect = null; //Remove blur
                                double opa = (uiItem as IIFWContainerControl).ContainerInterface.Opacity;
                                uiItem.Opacity = 1.0 * opa;
                            }
                    }
            }

        }

        /// <summary>
        /// A read-only flag that only UpdateManipulation sets, from the view model's
        /// ContainerContentRelation. Its change callback switches between the Manipulable and
        /// NotManipulable visual states.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractionEnabledPropertyKey = DependencyProperty.RegisterReadOnly("IsInteractionEnabled", typeof(bool), typeof(IFWScatterViewCollectionViewControl), new FrameworkPropertyMetadata(false, OnIsInteractionEnabledChanged));
        public static readonly DependencyProperty IsInteractionEnabledProperty = IsInteractionEnabledPropertyKey.DependencyProperty;
        public bool IsInteractionEnabled
        {
            get { return (bool)GetValue(IsInteractionEnabledProperty); }
        }


        protected void SetIsInteractionEnabled(bool value)
        {
            SetValue(IsInteractionEnabledPropertyKey, value);
        }

        private static void OnIsInteractionEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refTypedControl = (IFWScatterViewCollectionViewControl)d;
            var bOldIsInteractionEnabled = (bool)e.OldValue;
            bool bNewIsInteractionEnabled = refTypedControl.IsInteractionEnabled;
            
            refTypedControl.OnIsInteractionEnabledChanged(bOldIsInteractionEnabled, bNewIsInteractionEnabled);
        }
        /// <summary>
        /// A transition is used here because this runs on live changes; the first setup in
        /// InitializeTemplatePartsFromAssetViewVM jumps to the state without one.
        /// </summary>
        protected virtual void OnIsInteractionEnabledChanged(bool oldIsInteractionEnabled, bool newIsInteractionEnabled)
        {
            // Update des conditions de l'interaction sur le content
            UpdateVisualStates(true);
        }


        /// <summary>
        /// The base runs first, then the handlers move from the old view model to the new one, so
        /// events from a replaced view model no longer reach this control. Detaching also turns
        /// inertia off on the current items. Attaching copies ClipItems into ClipToBounds, turns
        /// inertia on or off from AllowSoftMove, and sets the interaction flag and visual state.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWScatterViewCollectionViewVM refOldValue, IFWScatterViewCollectionViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                refOldValue.AllowSoftMoveChanged -= OnAllowSoftMoveChanged;
                refOldValue.SoftMoveLinearSpeedChanged -= OnSoftMoveLinearSpeedChanged;
                refOldValue.SoftMoveAngularSpeedChanged -= OnSoftMoveAngularSpeedChanged;
                refOldValue.ItemShadowChanged -= OnItemShadowChanged;
                refOldValue.ContainerContentRelationChanged -= OnAssetViewVMContainerContentRelationChanged;
                refOldValue.ClipItemsChanged -= OnClipItemsChanged;
                DisableInertiaOnItems();
            }
            if (refNewValue != null)
            {
                ClipToBounds = refNewValue.ClipItems;
                refNewValue.AllowSoftMoveChanged += OnAllowSoftMoveChanged;
                refNewValue.SoftMoveLinearSpeedChanged += OnSoftMoveLinearSpeedChanged;
                refNewValue.SoftMoveAngularSpeedChanged += OnSoftMoveAngularSpeedChanged;
                refNewValue.ItemShadowChanged += OnItemShadowChanged;
                refNewValue.ContainerContentRelationChanged += OnAssetViewVMContainerContentRelationChanged;
                refNewValue.ClipItemsChanged += OnClipItemsChanged;
                if (refNewValue.AllowSoftMove)
                {
                    EnableInertiaOnItems();
                }
                else
                {
                    DisableInertiaOnItems();
                }
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// This extends base item creation. A manipulable container's view model is subscribed for
        /// opening and initial-view-state changes, which FinalizeRemoveControl detaches later. The
        /// current ItemShadow is copied onto a manipulable container control, and an inertia
        /// behavior is attached or refreshed. Items that are not scatterview containers fall
        /// through the null checks unchanged.
        /// </summary>
        protected override System.Windows.Controls.Control CreateControlForCollectionItem(IFWCollectionRealizedItemVM refSource)
        {
            var _item = base.CreateControlForCollectionItem(refSource);

            IIFWContainerControl _containerControl = _item as IIFWContainerControl;

            if (_containerControl != null)
            {
                var _manipulableScatterViewContainerFamily = _containerControl.ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (_manipulableScatterViewContainerFamily != null)
                {
                    _manipulableScatterViewContainerFamily.ResultingOpeningStateChanged += new IFWPropertyChangedEventHandler<IFWClosableState>(OnScatterViewContainerResultingOpeningStateChanged);
                    _manipulableScatterViewContainerFamily.InitialViewStateChanged += new IFWPropertyChangedEventHandler<ScatterViewInitialViewStates>(OnScatterViewContainerInitialViewStateChanged);
                }
            }

            if (_containerControl is IFWAbstractManipulableScatterViewContainerControl)
                if (TypedInterface != null) (_containerControl as IFWAbstractManipulableScatterViewContainerControl).ItemShadow = TypedInterface.ItemShadow;
            SynchronizeInertiaBehaviorWithVMProperties(_containerControl as IFWAbstractScatterViewContainerControl);

            return _item;    
        }

        /// <summary>
        /// Before the base removal, this undoes what CreateControlForCollectionItem set up: the
        /// per-container handlers are detached, so a removed container's view model no longer
        /// drives this control, and its inertia behavior is taken off the control.
        /// </summary>
        protected override void FinalizeRemoveControl(System.Windows.Controls.Control refElement)
        {
            IIFWContainerControl _containerControl = refElement as IIFWContainerControl;

            if (_containerControl != null)
            {
                var _manipulableScatterViewContainerFamily = _containerControl.ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

                if (_manipulableScatterViewContainerFamily != null)
                {
                    _manipulableScatterViewContainerFamily.ResultingOpeningStateChanged -= OnScatterViewContainerResultingOpeningStateChanged;
                    _manipulableScatterViewContainerFamily.InitialViewStateChanged -= OnScatterViewContainerInitialViewStateChanged;
                }

                // Removing the maximized item ends the maximized state; SetIsItemMaximized(false)
                // runs the restore pass, which re-enables and unfades the remaining items.
                if (m_refMaximizedScatterViewContainerInterface != null && _containerControl.ContainerInterface == m_refMaximizedScatterViewContainerInterface)
                {
                    SetIsItemMaximized(false);
                    m_refMaximizedScatterViewContainerInterface = null;
                }
            }

            var _refInertiaBehavior = TryToGetInertiaBehavior(_containerControl as System.Windows.Controls.Control);

            if (_refInertiaBehavior != null)
            {
                var _refItemBehaviorCollection = Interaction.GetBehaviors(_containerControl as System.Windows.Controls.Control);

                if (_refItemBehaviorCollection.Contains(_refInertiaBehavior))
                {
                    _refItemBehaviorCollection.Remove(_refInertiaBehavior);
                }
            }

            base.FinalizeRemoveControl(refElement);
        }

        /// <summary>
        /// When any subscribed container reaches Closed, IsItemMaximized is cleared, whichever
        /// container it is; other states leave it as it is.
        /// </summary>
        protected void OnScatterViewContainerResultingOpeningStateChanged(object sender, IFWPropertyChangedEventArgs<IFWClosableState> args)
        {
            if (args.NewValue == IFWClosableState.Closed)
            {
               SetIsItemMaximized(false);
            }  
        }
        /// <summary>
        /// At most one container stays maximized. A container that leaves Maximized clears the
        /// state only if it is the tracked one. A container that enters Maximized first sends any
        /// tracked one back to normal and clears the flag, then becomes the tracked one and sets
        /// the flag. For example, with A maximized, B maximizing sends A to normal, restores all
        /// items, then dims every item except B.
        /// </summary>
        protected void OnScatterViewContainerInitialViewStateChanged(object sender, IFWPropertyChangedEventArgs<ScatterViewInitialViewStates> args)
        {
            if (args.OldValue == ScatterViewInitialViewStates.Maximized)
            {
                if (sender == m_refMaximizedScatterViewContainerInterface)
                    SetIsItemMaximized(false);
            }
            else if (args.NewValue == ScatterViewInitialViewStates.Maximized)
            {
                
                if (m_refMaximizedScatterViewContainerInterface != null)
                {
                    (m_refMaximizedScatterViewContainerInterface as IFWAbstractManipulableScatterViewContainerVM).GoToNormal(0.2, SellaNex.Animations.Tweening.IFWTweeningTypes.eLinear, 1, SellaNex.Animations.IFWAnimationRepeatBehaviors.eSetStartValue, 0, false);
                    // Resetting to false here matters because the change callback fires only on a
                    // real change; without it, the following true would not run the dimming for
                    // the new container.
                    SetIsItemMaximized(false);
                }

                m_refMaximizedScatterViewContainerInterface = sender as IIFWScatterViewContainerFamily;
                SetIsItemMaximized(true);
            }
        }

        /// <summary>
        /// This mirrors AllowSoftMove at runtime. True attaches or refreshes inertia behaviors with
        /// the current view-model values; false only switches AutoActiveInertia off on the existing
        /// behaviors.
        /// </summary>
        protected void OnAllowSoftMoveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                EnableInertiaOnItems();
            }
            else
            {
                DisableInertiaOnItems();
            }
        }
        /// <summary>
        /// The new linear deceleration goes onto the inertia behavior of each item that already has
        /// one; items without a behavior are left alone.
        /// </summary>
        protected void OnSoftMoveLinearSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            foreach (IFWAbstractScatterViewContainerControl controlItem in CollectionControls)
            {
                var _refInertiaBehavior = TryToGetInertiaBehavior(controlItem);

                if (_refInertiaBehavior != null)
                {
                    _refInertiaBehavior.SpeedDeceleration = args.NewValue;
                }  
            }
        }
        /// <summary>
        /// Same as the linear case, applied to RotationDeceleration.
        /// </summary>
        protected void OnSoftMoveAngularSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            foreach (IFWAbstractScatterViewContainerControl controlItem in CollectionControls)
            {
                var _refInertiaBehavior = TryToGetInertiaBehavior(controlItem);

                if (_refInertiaBehavior != null)
                {
                    _refInertiaBehavior.RotationDeceleration = args.NewValue;
                }
            }
        }
        /// <summary>
        /// Only manipulable container controls carry an ItemShadow, so other item controls are
        /// skipped.
        /// </summary>
        protected void OnItemShadowChanged(object sender, IFWPropertyChangedEventArgs<IFWItemsShadow> args)
        {
            foreach (var controlItem in CollectionControls)
            {
                IFWAbstractManipulableScatterViewContainerControl manipulableSVItem = controlItem as IFWAbstractManipulableScatterViewContainerControl;
                if (manipulableSVItem != null)
                    manipulableSVItem.ItemShadow = args.NewValue;
            }            
        }
        /// <summary>
        /// IsInteractionEnabled is recomputed from the new relation. The explicit
        /// UpdateVisualStates call also covers the case where the flag stays the same and its
        /// change callback does not run.
        /// </summary>
        protected virtual void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {          
            UpdateManipulation(this.TypedInterface);
            UpdateVisualStates(true);
        }

        /// <summary>
        /// ClipToBounds follows ClipItems here only when the services locator offers an
        /// IIFWRuntimeService that reports design mode; otherwise this handler leaves ClipToBounds
        /// unchanged.
        /// </summary>
        protected void OnClipItemsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWRuntimeService>() && this.ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
                ClipToBounds = args.NewValue;
        }

        /// <summary>
        /// Each item gets an inertia behavior attached or refreshed, with AutoActiveInertia and
        /// both deceleration values copied from TypedInterface.
        /// </summary>
        protected void EnableInertiaOnItems()
        {
            if (CollectionControls != null)
            {
                foreach (IFWAbstractScatterViewContainerControl controlItem in CollectionControls)
                {
                    SynchronizeInertiaBehaviorWithVMProperties(controlItem);
                }
            }
        }
        /// <summary>
        /// The behaviors stay attached and keep their deceleration values; only automatic inertia
        /// is switched off, so a later sync reuses the same behavior objects.
        /// </summary>
        protected void DisableInertiaOnItems()
        {
            if (CollectionControls == null)
                return;
            foreach (IFWAbstractScatterViewContainerControl controlItem in CollectionControls)
            {
                var behavior = TryToGetInertiaBehavior(controlItem);
                if (behavior != null)
                    behavior.AutoActiveInertia = false;
            }                
        }

        /// <summary>
        /// The item's existing inertia behavior is reused, or a new one is created. View-model
        /// settings are copied when a view model is set, and the behavior is added only if absent,
        /// so repeated calls never stack duplicates. With no view model, a new behavior keeps its
        /// own defaults.
        /// </summary>
        protected void SynchronizeInertiaBehaviorWithVMProperties(IFWAbstractScatterViewContainerControl refSVIContainerControl)
        {
            if (refSVIContainerControl == null) 
                return;

            var behavior = TryToGetInertiaBehavior(refSVIContainerControl) ?? new IFWScatterViewItemInertiaBehavior();

            if (TypedInterface != null)
            {
                behavior.AutoActiveInertia = TypedInterface.AllowSoftMove;
                behavior.SpeedDeceleration = TypedInterface.SoftMoveLinearSpeed;
                behavior.RotationDeceleration = TypedInterface.SoftMoveAngularSpeed;
            }

            var _refBehaviorCollection = Interaction.GetBehaviors(refSVIContainerControl);

            if (!_refBehaviorCollection.Contains(behavior))
            {
                _refBehaviorCollection.Add(behavior);
            }

        }
        /// <summary>
        /// Returns the first IFWScatterViewItemInertiaBehavior attached to the control, or null
        /// when none is attached.
        /// </summary>
        protected IFWScatterViewItemInertiaBehavior TryToGetInertiaBehavior(Control refSVIContainerControl)
        {
            var _refBehaviorCollection = Interaction.GetBehaviors(refSVIContainerControl);

            return (from refBehavior in _refBehaviorCollection.OfType<IFWScatterViewItemInertiaBehavior>()
                    select refBehavior).FirstOrDefault();
        }

        /// <summary>
        /// Items are realized from index 0 with no count limit, and the collection is marked as set
        /// up by this view, so the collection is not windowed for this control.
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
            if (Collection != null)
            {
                Collection.FirstRealizedItemIndex = 0;
                Collection.MaxRealizedItemsCount = -1; //No virtualization
                Collection.HasBeenInitializedByView = true;
            }
        }

        /// <summary>
        /// These template-part hooks do nothing; the control works through visual states and
        /// per-item settings instead.
        /// </summary>
        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void ClearTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
        }

        /// <summary>
        /// Runs when a new view model is attached: it sets IsInteractionEnabled from the model's
        /// content relation and jumps to the matching visual state without a transition.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWScatterViewCollectionViewVM refCollectionViewVM)
        {
            UpdateManipulation(refCollectionViewVM);
            UpdateVisualStates(false);
        }

        /// <summary>
        /// The loading placeholder is a simple scatterview container that stays collapsed, so it
        /// sits in the collection without being shown.
        /// </summary>
        public override Control CreateControlForLoadingItem()
        {
            var _loadingItem = new IFWSimpleScatterViewContainerControl();
            _loadingItem.Visibility = Visibility.Collapsed;

            return _loadingItem;
        }

        /// <summary>
        /// These state names must match visual states in the control template; otherwise GoToState
        /// changes nothing.
        /// </summary>
        protected virtual void UpdateVisualStates(bool bUseTransition)
        {
            VisualStateManager.GoToState(this, this.IsInteractionEnabled ? "Manipulable" : "NotManipulable", bUseTransition);
        }

        /// <summary>
        /// Interaction is enabled only for ContainerItemsAndIternal and ContainerItems, and any
        /// other relation disables it. A null view model leaves the flag unchanged.
        /// </summary>
        protected virtual void UpdateManipulation(IFWScatterViewCollectionViewVM refCollectionViewVM)
        {
            if (refCollectionViewVM != null)
            {
                if (refCollectionViewVM.ContainerContentRelation == ContainerContentRelations.ContainerItemsAndIternal || refCollectionViewVM.ContainerContentRelation == ContainerContentRelations.ContainerItems)
                {
                    SetIsInteractionEnabled(true);
                }
                else
                {
                    SetIsInteractionEnabled(false);
                }
            }
        }
    }
}
