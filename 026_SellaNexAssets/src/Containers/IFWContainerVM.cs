using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// <para>
    /// Base type for visualization container view models.
    /// </para>
    /// </summary>
    public class IFWContainerVM : IFWAbstractViewVM
    {
        #region Static events

        /// <summary>
        /// <para>
        /// Static instance for the static <see cref="ItemDropped" /> event.
        /// </para>
        /// </summary>
        public static IFWTreeEvent ItemDroppedTreeEvent = new IFWTreeEvent(
            "ItemDropped",
            IFWRoutingMode.Bubbling);

        /// <summary>
        /// <para>
        /// Static instance for the static <see cref="Shown" /> event.
        /// </para>
        /// </summary>
        public static IFWTreeEvent ShownTreeEvent = new IFWDispatchableTreeEvent(
            "Shown",
            IFWRoutingMode.Bubbling,
            IFWDispatchingModes.eDispatchedOnce);

        /// <summary>
        /// <para>
        /// Static instance for the static <see cref="Hidden" /> event.
        /// </para>
        /// </summary>
        public static IFWTreeEvent HiddenTreeEvent = new IFWDispatchableTreeEvent(
            "Hidden",
            IFWRoutingMode.Bubbling,
            IFWDispatchingModes.eDispatchedOnce);

        #endregion

        #region Internal fields

        /// <summary>
        /// <para>
        /// Determines if an internal change has made on the <see cref="IsVisible"/>.
        /// </para>
        /// <para>
        /// If yes, it's the internal change of the <see cref="IsVisible"/> for the
        /// <see cref="OpeningState"/> update, and we don't won't the <see cref="Shown"/> and
        /// <see cref="Hidden"/> events be raised.
        /// </para>
        /// </summary>
        protected bool m_bIsVisibleInternalChange = false;

        /// <summary>
        /// <para>
        /// Determines if this container asset is draggable from its parent collection
        /// </para>
        /// </summary>
        protected bool m_bDraggableFromParentCollection = false;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="OpeningState"/> property.
        /// </para>
        /// </summary>
        protected IFWClosableState m_eOpeningState;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="InheritedOpeningState"/> property.
        /// </para>
        /// </summary>
        protected IFWClosableState m_eInheritedOpeningState;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="ResultingOpeningState"/> property.
        /// </para>
        /// </summary>
        protected IFWClosableState m_eResultingOpeningState;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="Visual"/> property.
        /// </para>
        /// </summary>
        protected IFWContainableVisualVM m_refVisual;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="NestedDomainComponent"/> property.
        /// </para>
        /// </summary>
        protected IFWDomainComponentVM m_refNestedDomainComponent;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="NestedView"/> property.
        /// </para>
        /// </summary>
        protected IFWAbstractContainableViewVM m_refNestedView;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="ContainerContentRelation"/> property.
        /// </para>
        /// </summary>
        protected ContainerContentRelations m_refContainerContentRelation;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="IsDragDropEnabled"/> property.
        /// </para>
        /// </summary>
        protected bool m_refIsDragDropEnabled;

        /// <summary>
        /// <para>
        /// Backing field for the <see cref="IsTapEnabled"/> property.
        /// </para>
        /// </summary>
        protected bool m_refIsTapEnabled;

        #endregion

        #region Public properties

        /// <summary>
        /// <para>
        /// State requested for container opening (open or close) .
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceProperty(), IstarSync(skip = true)]
        public virtual IFWClosableState OpeningState
        {
            get { return m_eOpeningState; }
            set
            {
                IFWClosableState eOldValue =
                   m_eOpeningState;
                if (eOldValue != value)
                {
                    // The field is stored before the handler runs, because
                    // UpdateResultingOpeningState reads it through the property.
                    m_eOpeningState = value;
                    HandleOpeningStateChanged(eOldValue, m_eOpeningState);
                    NotifyPropertyChanged("OpeningState");
                    RaiseOpeningStateChanged(eOldValue, m_eOpeningState);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="OpeningState"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWClosableState>
            OpeningStateChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="OpeningStateChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old property value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New property value.
        /// </para>
        /// </param>
        protected void RaiseOpeningStateChanged(
            IFWClosableState refOldValue,
            IFWClosableState refNewValue)
        {
            if (OpeningStateChanged != null)
            {
                OpeningStateChanged(
                    this, new IFWPropertyChangedEventArgs<IFWClosableState>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Inherited requested state for container opening (open or close).
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceProperty(), IstarSync(skip = true)]
        public virtual IFWClosableState InheritedOpeningState
        {
            get { return m_eInheritedOpeningState; }
            set
            {
                IFWClosableState eOldValue =
                   m_eInheritedOpeningState;
                if (eOldValue != value)
                {
                    // As with OpeningState, the field is stored first so that the resulting state
                    // is recomputed from the new value.
                    m_eInheritedOpeningState = value;
                    HandleInheritedOpeningStateChanged(eOldValue, m_eInheritedOpeningState);
                    NotifyPropertyChanged("InheritedOpeningState");
                    RaiseInheritedOpeningStateChanged(eOldValue, m_eInheritedOpeningState);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="InheritedOpeningState"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWClosableState>
            InheritedOpeningStateChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="InheritedOpeningStateChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old property value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New property value.
        /// </para>
        /// </param>
        protected void RaiseInheritedOpeningStateChanged(
            IFWClosableState refOldValue,
            IFWClosableState refNewValue)
        {
            if (InheritedOpeningStateChanged != null)
            {
                InheritedOpeningStateChanged(
                    this, new IFWPropertyChangedEventArgs<IFWClosableState>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Resulting state for container opening (open, or close).
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceProperty(), IstarSync(skip = true)]
        public virtual IFWClosableState ResultingOpeningState
        {
            get { return m_eResultingOpeningState; }
            set
            {
                IFWClosableState eOldValue =
                   m_eResultingOpeningState;
                if (eOldValue != value)
                {
                    m_eResultingOpeningState = value;
                    HandleResultingOpeningStateChanged(eOldValue, m_eResultingOpeningState);
                    NotifyPropertyChanged("ResultingOpeningState");
                    RaiseResultingOpeningStateChanged(eOldValue, m_eResultingOpeningState);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="ResultingOpeningState"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWClosableState>
            ResultingOpeningStateChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="ResultingOpeningStateChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old property value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New property value.
        /// </para>
        /// </param>
        protected void RaiseResultingOpeningStateChanged(
            IFWClosableState refOldValue,
            IFWClosableState refNewValue)
        {
            if (ResultingOpeningStateChanged != null)
            {
                ResultingOpeningStateChanged(
                    this, new IFWPropertyChangedEventArgs<IFWClosableState>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Visualization container visual.
        /// </para>
        /// </summary>
        [Browsable(false)]
        public IFWContainableVisualVM Visual
        {
            get { return m_refVisual; }
            set
            {
                IFWContainableVisualVM oldVisual = m_refVisual;
                if (m_refVisual != value)
                {
                    m_refVisual = value;
                    NotifyPropertyChanged("Visual");
                    HandleVisualChanged(oldVisual, m_refVisual);
                    RaiseVisualChanged(oldVisual, m_refVisual);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="Visual"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWContainableVisualVM>
            VisualChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="VisualChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old property value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New property value.
        /// </para>
        /// </param>
        protected void RaiseVisualChanged(
            IFWContainableVisualVM refOldValue,
            IFWContainableVisualVM refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(
                    this, new IFWPropertyChangedEventArgs<IFWContainableVisualVM>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Visual nested domain component (if any).
        /// </para>
        /// </summary>
        public IFWDomainComponentVM NestedDomainComponent
        {
            get { return m_refNestedDomainComponent; }
            set
            {
                IFWDomainComponentVM oldNestedDomainComponent = m_refNestedDomainComponent;
                if (m_refNestedDomainComponent != value)
                {
                    m_refNestedDomainComponent = value;
                    NotifyPropertyChanged("NestedDomainComponent");
                    RaiseNestedDomainComponentChanged(oldNestedDomainComponent,
                        m_refNestedDomainComponent);
                    HandleNestedDomainComponentChanged(oldNestedDomainComponent,
                        m_refNestedDomainComponent);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="NestedDomainComponent"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDomainComponentVM>
            NestedDomainComponentChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="NestedDomainComponentChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>Old property value. </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>New property value.</para>
        /// </param>
        protected void RaiseNestedDomainComponentChanged(
            IFWDomainComponentVM refOldValue,
            IFWDomainComponentVM refNewValue)
        {
            if (NestedDomainComponentChanged != null)
            {
                NestedDomainComponentChanged(
                    this, new IFWPropertyChangedEventArgs<IFWDomainComponentVM>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Visual nested view (if any).
        /// </para>
        /// </summary>
        public IFWAbstractContainableViewVM NestedView
        {
            get { return m_refNestedView; }
            set
            {
                IFWAbstractContainableViewVM oldNestedView = m_refNestedView;
                if (m_refNestedView != value)
                {
                    m_refNestedView = value;
                    NotifyPropertyChanged("NestedView");
                    RaiseNestedViewChanged(oldNestedView, m_refNestedView);
                    HandleNestedViewChanged(oldNestedView, m_refNestedView);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="NestedView"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAbstractContainableViewVM>
            NestedViewChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="NestedViewChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>Old property value. </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>New property value.</para>
        /// </param>
        protected void RaiseNestedViewChanged(
            IFWAbstractContainableViewVM refOldValue,
            IFWAbstractContainableViewVM refNewValue)
        {
            if (NestedViewChanged != null)
            {
                NestedViewChanged(
                    this, new IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// The way content behave according to desired position.
        /// </para>
        /// </summary>
        public ContainerContentRelations ContainerContentRelation
        {
            get { return m_refContainerContentRelation; }
            set
            {
                ContainerContentRelations oldContainerContentRelation = m_refContainerContentRelation;
                ContainerContentRelations newContainerContentRelation = CoerceContainerContentRelationValue(value);
                // The comparison is made against the coerced value, so in design mode any
                // requested relation other than ContentFocused is a no-op once ContentFocused is
                // stored.
                if (m_refContainerContentRelation != newContainerContentRelation)
                {
                    m_refContainerContentRelation = newContainerContentRelation;
                    HandleContainerContentRelationChanged(oldContainerContentRelation, m_refContainerContentRelation);
                    NotifyPropertyChanged("ContainerContentRelation");
                    RaiseContainerContentRelationChanged(oldContainerContentRelation, m_refContainerContentRelation);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="ContainerContentRelation"/> property is changed.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<ContainerContentRelations>
            ContainerContentRelationChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="ContainerContentRelationChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>Old property value. </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>New property value.</para>
        /// </param>
        protected void RaiseContainerContentRelationChanged(
            ContainerContentRelations refOldValue,
            ContainerContentRelations refNewValue)
        {
            if (ContainerContentRelationChanged != null)
            {
                ContainerContentRelationChanged(
                    this, new IFWPropertyChangedEventArgs<ContainerContentRelations>(
                        refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// This method allows to coerce the value of the <see cref="ContainerContentRelation"/> property.
        /// </para>
        /// </summary>
        /// <param name="refCandidateValue">
        /// <para>
        /// The value to coerce.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The coerced value.
        /// </para>
        /// </returns>
        protected virtual ContainerContentRelations CoerceContainerContentRelationValue(
            ContainerContentRelations refCandidateValue)
        {
            ContainerContentRelations refCoercedValue = refCandidateValue;

            // The design-mode check resolves the runtime service only when a locator exists and
            // registers it. Otherwise the candidate value is kept.
            if (ServicesLocator != null &&
                ServicesLocator.HasServiceForInterface<IIFWRuntimeService>() &&
                ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                // In design mode, the focused content relation is forced.
                refCoercedValue = ContainerContentRelations.ContentFocused;
            }

            return refCoercedValue;
        }

        /// <summary>
        /// <para>
        /// Indicates if the drag and drop is enabled for this container.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(
            Description = "Indicates if the drag and drop is enabled for this container",
            DisplayedName = "Enable drag & drop",
            Category = " ",
            IsBrowsable = false)]
        public bool IsDragDropEnabled
        {
            get { return m_refIsDragDropEnabled; }
            private set
            {
                bool refOldValue = m_refIsDragDropEnabled;
                // The private setter can be changed only through UpdateIsDragDropEnabled. The
                // default validation rejects writes that do not change the value.
                if (ValidateIsDragDropEnabledChange(refOldValue, value))
                {
                    m_refIsDragDropEnabled = value;
                    HandleIsDragDropEnabledChanged(refOldValue, m_refIsDragDropEnabled);
                    NotifyPropertyChanged("IsDragDropEnabled");
                    RaiseIsDragDropEnabledChanged(refOldValue, m_refIsDragDropEnabled);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="IsDragDropEnabled"/> property changes.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool>
            IsDragDropEnabledChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="IsDragDropEnabledChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New value.
        /// </para>
        /// </param>
        protected void RaiseIsDragDropEnabledChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (IsDragDropEnabledChanged != null)
            {
                IsDragDropEnabledChanged(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Validates changes for the <see cref="IsDragDropEnabled"/> property.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refRequestedValue">
        /// <para>
        /// Requested value.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// true if the change is valid, false otherwise.
        /// </para>
        /// </returns>
        protected virtual bool ValidateIsDragDropEnabledChange(
            bool refOldValue,
            bool refRequestedValue)
        {
            return refOldValue != refRequestedValue ? true : false;
        }

        /// <summary>
        /// <para>
        /// Handle <see cref="IsDragDropEnabled"/>.
        /// </para>
        /// <para>
        /// This method is called just when <see cref="IsDragDropEnabled"/>
        /// changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleIsDragDropEnabledChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }

        /// <summary>
        /// <para>
        /// Indicates if taps and gestures are detected by this container.
        /// </para>
        /// </summary>
        public bool IsTapEnabled
        {
            get { return m_refIsTapEnabled; }
            set
            {
                bool refOldValue = m_refIsTapEnabled;
                if (m_refIsTapEnabled != value)
                {
                    m_refIsTapEnabled = value;
                    HandleIsTapEnabledChanged(refOldValue, m_refIsTapEnabled);
                    NotifyPropertyChanged("IsTapEnabled");
                    RaiseIsTapEnabledChanged(refOldValue, m_refIsTapEnabled);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="IsTapEnabled"/> property changes.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool>
            IsTapEnabledChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="IsTapEnabledChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New value.
        /// </para>
        /// </param>
        protected void RaiseIsTapEnabledChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (IsTapEnabledChanged != null)
            {
                IsTapEnabledChanged(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Handle <see cref="IsTapEnabled"/>.
        /// </para>
        /// <para>
        /// This method is called just when <see cref="IsTapEnabled"/>
        /// changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleIsTapEnabledChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }

        /// <summary>
        /// <para>
        /// Toggle this asset's visibility
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(
            Description = "Toggle this asset's visibility",
            DisplayedName = "Visible",
            Category = "Initial view state",
            IsBrowsable = true)]
        public virtual bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                bool refOldValue = m_refIsVisible;
                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="IsVisible"/> property changes.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool>
            IsVisibleChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="IsVisibleChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New value.
        /// </para>
        /// </param>
        protected void RaiseIsVisibleChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(
                    this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Validates changes for the <see cref="IsVisible"/> property.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refRequestedValue">
        /// <para>
        /// Requested value.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// true if the change is valid, false otherwise.
        /// </para>
        /// </returns>
        protected virtual bool ValidateIsVisibleChange(
            bool refOldValue,
            bool refRequestedValue)
        {
            return refOldValue != refRequestedValue ? true : false;
        }

        /// <summary>
        /// <para>
        /// Handle <see cref="IsVisible"/>.
        /// </para>
        /// <para>
        /// This method is called just when <see cref="IsVisible"/>
        /// changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleIsVisibleChanged(
            bool refOldValue,
            bool refNewValue)
        {
            // Only external writes to IsVisible, such as from the property grid or bindings, are
            // turned into Show or Hide calls. With a duration of 0, no animation is requested and
            // the change takes effect at once.
            if (!m_bIsVisibleInternalChange)
            {
                if (refNewValue)
                {
                    Show(IFWVisibilityAnimationType.FadeAndZoom, 0, IFWTweeningTypes.eEaseInOut, 0, IFWAnimationRepeatBehaviors.eSetStartValue, 0, false);
                }
                else
                {
                    Hide(IFWVisibilityAnimationType.FadeAndZoom, 0, IFWTweeningTypes.eEaseInOut, 0, IFWAnimationRepeatBehaviors.eSetStartValue, 0, false);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Opacity for the view corresponding to this container.
        /// </para>
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
        [IFWComposer(Description = "Indicates opacity of the asset",
            DisplayedName = "Opacity",
            Category = "Appearance",
            IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public virtual double Opacity
        {
            // An opacity within 0.001 of zero reads as 0.001 while the visual is a drop target.
            // The stored value stays at zero.
            get
            {
                // if the opacity of the asset is 0, then its control is collapsed and not rendered.
                // put the opacity to a small value so that the asset can be detected when dragging.
                if (IFWMathHelper.Equal(m_refOpacity, 0, 0.001) && this.Visual != null && Visual.IsDropTarget)
                {
                    // This keeps a fully transparent drop target rendered so it can still be hit
                    // while dragging.
                    return 0.001;
                }
                return m_refOpacity;
            }
            set
            {
                double oldValue = m_refOpacity;
                // The value is clamped before the comparison, so writing 1.5 when the opacity is
                // already 1 changes nothing.
                double newValue = CoerceOpacity(value);
                if (ValidateOpacityChange(oldValue, newValue))
                {
                    m_refOpacity = newValue;
                    HandleOpacityChanged(oldValue, m_refOpacity);
                    NotifyPropertyChanged("Opacity");
                    RaiseOpacityChanged(oldValue, m_refOpacity);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Raised when the <see cref="Opacity"/> property changes.
        /// </para>
        /// </summary>
        public event IFWPropertyChangedEventHandler<double>
            OpacityChanged;

        /// <summary>
        /// <para>
        /// Raises the <see cref="OpacityChanged"/> event.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// New value.
        /// </para>
        /// </param>
        protected void RaiseOpacityChanged(
            double refOldValue,
            double refNewValue)
        {
            if (OpacityChanged != null)
            {
                OpacityChanged(
                    this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// <para>
        /// Validates changes for the <see cref="Opacity"/> property.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Old value.
        /// </para>
        /// </param>
        /// <param name="refRequestedValue">
        /// <para>
        /// Requested value.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// true if the change is valid, false otherwise.
        /// </para>
        /// </returns>
        protected virtual bool ValidateOpacityChange(
            double refOldValue,
            double refRequestedValue)
        {
            // Changes smaller than 0.001 are ignored. For example, 0.5004 after 0.5 is dropped,
            // and the stored value stays 0.5.
            bool refResult = !IFWMathHelper.Equal(
                refOldValue, refRequestedValue, 0.001);

            return refResult;
        }

        /// <summary>
        /// <para>
        /// This method allows to coerce the value of the <see cref="Opacity"/> property.
        /// </para>
        /// </summary>
        /// <param name="refCandidateValue">
        /// <para>
        /// The value to coerce.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The coerced value.
        /// </para>
        /// </returns>
        protected virtual double CoerceOpacity(double refCandidateValue)
        {
            double refCoercedValue = refCandidateValue;
            // The value is clamped to [0, 1], so -0.2 becomes 0 and 1.3 becomes 1. NaN is not
            // caught by Math.Max and Math.Min and passes through unchanged.
            refCoercedValue = Math.Max(refCoercedValue, 0);
            refCoercedValue = Math.Min(refCoercedValue, 1);
            return refCoercedValue;
        }

        /// <summary>
        /// <para>
        /// Handle <see cref="Opacity"/>.
        /// </para>
        /// <para>
        /// This method is called just when <see cref="Opacity"/> changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleOpacityChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// <para>
        /// Raises the <see cref="IFWAbstractLibraryItem.ActivityNotified"/>
        /// event.
        /// </para>
        /// </summary>
        public override void RaiseActivityNotified()
        {
            this.RaiseEvent(new IFWActivityNotifiedEventArgs(ActivityNotifiedTreeEvent, this, IFWCompositePartTypes.Container));
        }

        #endregion

        #region Public events

        /// <summary>
        /// <para>
        /// Raised when a dragged item is dropped on this asset.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(
            Category = "",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "ItemDropped",
            Description = "",
            IsBrowsable = false)]
        public event IFWTreeEventHandler ItemDropped
        {
            add { AddTreeEventHandler(ItemDroppedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ItemDroppedTreeEvent, value); }
        }

        /// <summary>
        /// <para>
        /// Raises the <see cref="ItemDropped"/> event.
        /// </para>
        /// </summary>
        /// <param name="dX">
        /// <para>
        /// X coordinate of the dragged item.
        /// </para>
        /// </param>
        /// <param name="dY">
        /// <para>
        /// Y coordinate of the dragged item.
        /// </para>
        /// </param>
        /// <param name="dOrientation">
        /// <para>
        /// Orientation of the dragged item.
        /// </para>
        /// </param>
        /// <param name="dWidth">
        /// <para>
        /// Width of the dragged item.
        /// </para>
        /// </param>
        /// <param name="dHeight">
        /// <para>
        /// Height of the dragged item.
        /// </para>
        /// </param>
        /// <param name="bForceDrop">
        /// <para>
        /// The <see cref="ItemDropped"/> event is raised only if the <see cref="IsDragDropEnabled"/> is true. However this parameter is false when
        /// we don't want to consider the value of <see cref="IsDragDropEnabled"/>.
        /// </para>
        /// </param>
        /// <param name="bLocalPosition">
        /// <para>
        /// Indicates if X and Y were designated into the local coordinate space of this container.
        /// </para>
        /// </param>
        protected void RaiseItemDropped(
            double dX,
            double dY,
            double dOrientation,
            double dWidth,
            double dHeight,
            bool bForceDrop = false,
            bool bLocalPosition = false)
        {
            // Drops are published only when drag and drop is enabled, unless bForceDrop bypasses
            // the check.
            if (IsDragDropEnabled || bForceDrop)
            {
                this.RaiseEvent(new IFWItemDroppedEventArgs(this, dX, dY, dOrientation, dWidth, dHeight, bLocalPosition));
            }
        }

        #region Visibility

        /// <summary>
        /// <para>
        /// Raised when this asset has been shown.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been shown.")]
        [IFWComposer(
            Category = "Container",
            SubCategory = "Visibility",
            Family = " ",
            DisplayedName = "Is shown",
            Description = "Raised when this asset has been shown.",
            IsBrowsable = false)]
        public virtual event IFWTreeEventHandler Shown
        {
            add { AddTreeEventHandler(ShownTreeEvent, value); }
            remove { RemoveTreeEventHandler(ShownTreeEvent, value); }
        }

        /// <summary>
        /// <para>
        /// Raises the <see cref="Shown"/> event.
        /// </para>
        /// </summary>
        public void RaiseShown()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ShownTreeEvent, this));
        }

        /// <summary>
        /// <para>
        /// Occurs when the view becomes hidden.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset has been hidden.")]
        [IFWComposer(
            Category = "Container",
            SubCategory = "Visibility",
            Family = " ",
            DisplayedName = "Is hidden",
            Description = "Raised when this asset has been hidden.",
            IsBrowsable = false)]
        public virtual event IFWTreeEventHandler Hidden
        {
            add { AddTreeEventHandler(HiddenTreeEvent, value); }
            remove { RemoveTreeEventHandler(HiddenTreeEvent, value); }
        }

        /// <summary>
        /// <para>
        /// Raises the <see cref="Hidden"/> event.
        /// </para>
        /// </summary>
        public void RaiseHidden()
        {
            this.RaiseEvent(new IFWTreeEventArgs(HiddenTreeEvent, this));
        }
        #endregion

        #region Touch and Gestures

        /// <summary>
        /// <para>
        /// Raised when tapped.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is tapped")]
        [IFWComposer(
            Category = "Touch and Gestures",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Is tapped",
            Description = "Raised when item is tapped",
            IsBrowsable = false)]
        public override event IFWTappedTreeEventHandler Tapped
        {
            add { AddTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractViewVM.TappedTreeEvent, value); }
        }

        /// <summary>
        /// <para>
        /// Raised when double tapped.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is double-tapped")]
        [IFWComposer(
            Category = "Touch and Gestures",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Is double tapped",
            Description = "Raised when item is double tapped",
            IsBrowsable = false)]
        public override event IFWTappedTreeEventHandler DoubleTapped
        {
            add { AddTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value); }
            remove { RemoveTreeEventHandler(IFWAbstractViewVM.DoubleTappedTreeEvent, value); }
        }

        #endregion

        #region CustomTurntable

        #region Animations granting

        /// <summary>
        /// <para>
        /// Raised when a show animation is requested on this item.
        /// </para>
        /// </summary>
        public event IFWAnimationRequestedEventHandler ShowAnimationRequested;

        /// <summary>
        /// <para>
        /// Raises the <see cref="ShowAnimationRequested"/> event.
        /// </para>
        /// </summary>
        /// <param name="animationType">
        /// <para>
        /// Animation type.
        /// </para>
        /// </param>
        /// <param name="nDuration">
        /// <para>
        /// Requested duration, in ticks.
        /// </para>
        /// </param>
        /// <param name="nRunningCount">
        /// <para>
        /// Number of times the animation is run.
        /// </para>
        /// </param>
        /// <param name="nTimeBeforeRepeat">
        /// <para>
        /// Time before repeat, in ticks.
        /// </para>
        /// </param>
        /// <param name="eTweeningTypes">
        /// <para>
        /// Requested tweening type.
        /// </para>
        /// </param>
        /// <param name="bResetAtEnd">
        /// <para>
        /// Require reset of initial value at the end of the animation.
        /// </para>
        /// </param>
        /// <param name="eRepeatBehavior">
        /// <para>
        /// Repeat behavior.
        /// </para>
        /// </param>
        /// <param name="endAnimationDelegate">
        /// <para>
        /// Delegate that will be executed at the end of the animation.
        /// </para>
        /// </param>
        protected void RaiseShowAnimationRequested(
            IFWVisibilityAnimationType animationType,
            long nDuration,
            long nRunningCount,
            long nTimeBeforeRepeat,
            IFWTweeningTypes eTweeningTypes,
            bool bResetAtEnd,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            Action endAnimationDelegate)
        {
            if (ShowAnimationRequested != null)
            {
                ShowAnimationRequested(this, new IFWAnimationRequestedEventArgs
                {
                    VisibilityAnimationType = animationType,
                    Duration = nDuration,
                    RepeatCount = nRunningCount,
                    Easing = eTweeningTypes,
                    RepeatBehavior = eRepeatBehavior,
                    DelayBeforeRepeat = nTimeBeforeRepeat,
                    ResetAtEnd = bResetAtEnd,
                    EndAnimationDelegate = endAnimationDelegate
                });
            }
        }

        /// <summary>
        /// <para>
        /// Raised when hide animation is requested on this item.
        /// </para>
        /// </summary>
        public event IFWAnimationRequestedEventHandler HideAnimationRequested;

        /// <summary>
        /// <para>
        /// Raises the <see cref="HideAnimationRequested"/> event.
        /// </para>
        /// </summary>
        /// <param name="animationType">
        /// <para>
        /// Animation type.
        /// </para>
        /// </param>
        /// <param name="nDuration">
        /// <para>
        /// Requested duration, in ticks.
        /// </para>
        /// </param>
        /// <param name="nRunningCount">
        /// <para>
        /// Number of times the animation is run.
        /// </para>
        /// </param>
        /// <param name="nTimeBeforeRepeat">
        /// <para>
        /// Time before repeat, in ticks.
        /// </para>
        /// </param>
        /// <param name="eTweeningTypes">
        /// <para>
        /// Requested tweening type.
        /// </para>
        /// </param>
        /// <param name="bResetAtEnd">
        /// <para>
        /// Require reset of initial value at the end of the animation.
        /// </para>
        /// </param>
        /// <param name="eRepeatBehavior">
        /// <para>
        /// Repeat behavior.
        /// </para>
        /// </param>
        /// <param name="endAnimationDelegate">
        /// <para>
        /// Delegate that will be executed at the end of the animation.
        /// </para>
        /// </param>
        protected void RaiseHideAnimationRequested(
            IFWVisibilityAnimationType animationType,
            long nDuration,
            long nRunningCount,
            long nTimeBeforeRepeat,
            IFWTweeningTypes eTweeningTypes,
            bool bResetAtEnd,
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            Action endAnimationDelegate)
        {
            if (HideAnimationRequested != null)
            {
                HideAnimationRequested(this, new IFWAnimationRequestedEventArgs
                {
                    VisibilityAnimationType = animationType,
                    Duration = nDuration,
                    RepeatCount = nRunningCount,
                    Easing = eTweeningTypes,
                    RepeatBehavior = eRepeatBehavior,
                    DelayBeforeRepeat = nTimeBeforeRepeat,
                    ResetAtEnd = bResetAtEnd,
                    EndAnimationDelegate = endAnimationDelegate
                });
            }
        }

        #endregion

        #endregion

        #region Snapshot

        /// <summary>
        /// <para>
        /// Occurs when a snapshot is taken
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        [IFWComposer(
            Category = "Snapshot",
            DisplayedName = "Snapshot is taken",
            Description = "Raised when a snapshot is taken",
            IsBrowsable = false)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            add { this.AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
            remove { this.RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
        }

        #endregion

        #endregion

        #region Library item implementation

        /// <summary>
        /// <para>
        /// Asset's information for Composer.
        /// </para>
        /// </summary>
        [Browsable(false)]
        public override IFWLibraryItemInfos Infos
        {
            get { return IFWContainerInterfaceInfos.GetInfosForType(this.GetType()); }
        }

        #endregion

        #region IFWCompositePart Members

        /// <summary>
        /// <para>
        /// Gets the part type for the current instance.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// Composite part may be container, visual, data source view or any
        /// other piece of composite.
        /// </para>
        /// </remarks>
        public override IFWCompositePartTypes PartType
        {
            get { return IFWCompositePartTypes.Container; }
        }
        #endregion

        #region Private properties

        /// <summary>
        /// <para>
        /// Indicates if the underlying content is visible.
        /// </para>
        /// </summary>
        protected bool m_refIsVisible = true;

        /// <summary>
        /// <para>
        /// Opacity for the view corresponding to this container.
        /// </para>
        /// </summary>
        protected double m_refOpacity = 1;

        #endregion

        #region Initialization

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="IFWContainerVM"/> class.
        /// </para>
        /// </summary>
        public IFWContainerVM()
        {
            // Snapshots are disabled by default for containers.
            IsSnapshotEnabled = false;  
        }


        #endregion

        #region Event handlers

        /// <summary>
        /// <para>
        /// Occurs when the visual desired style change.
        /// </para>
        /// </summary>
        /// <param name="refSender">
        /// <para>Event sender, ie the visual. </para>
        /// </param>
        /// <param name="refArgs">
        /// <para>Event args. </para>
        /// </param>
        protected void OnDesiredContainerStyleNameChanged(object refSender,
                                                  IFWPropertyChangedEventArgs<string> refArgs)
        {
            UpdateContainerStyle();
        }


        /// <summary>
        /// <para>
        /// Occurs when the the draggability of the visual changes.
        /// </para>
        /// </summary>
        /// <param name="refSender">
        /// <para>Event sender, ie the visual. </para>
        /// </param>
        /// <param name="refArgs">
        /// <para>Event args. </para>
        /// </param>
        protected void OnIsDraggableVisualChanged(object refSender,
                                          IFWPropertyChangedEventArgs<bool> refArgs)
        {
            UpdateIsDragDropEnabled();
        }

        /// <summary>
        /// <para>
        /// Callback to handle <see cref="IFWContainableVisualVM.IsDropTarget"/> changes.
        /// </para>
        /// </summary>
        /// <param name="refSender">
        /// <para>Event sender, ie the visual. </para>
        /// </param>
        /// <param name="refArgs">
        /// <para>Event args. </para>
        /// </param>
        protected void OnIsDropTargetVisualChanged(object refSender,
                                          IFWPropertyChangedEventArgs<bool> refArgs)
        {
            // The value read from Opacity depends on Visual.IsDropTarget, so a drop-target change
            // re-publishes it. The event passes the same value as old and new because the stored
            // opacity did not change.
            NotifyPropertyChanged("Opacity");
            RaiseOpacityChanged(this.Opacity, this.Opacity);

        }


        /// <summary>
        /// <para>
        /// Occurs when the nested <see cref="IFWDomainComponentVM"/> changes.
        /// </para>
        /// </summary>
        /// <param name="refSender">
        /// <para>Event sender, ie the visual. </para>
        /// </param>
        /// <param name="refArgs">
        /// <para>Event args. </para>
        /// </param>
        protected void OnNestedDomainComponentChanged(object refSender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> refArgs)
        {
            // The visual's new domain component is mirrored into NestedDomainComponent, which
            // notifies in turn.
            this.NestedDomainComponent = refArgs.NewValue;
        }

        /// <summary>
        /// <para>
        /// Occurs when the underlying <see cref="IFWAbstractViewVM"/> changes.
        /// </para>
        /// </summary>
        /// <param name="refSender">
        /// <para>Event sender, ie the visual. </para>
        /// </param>
        /// <param name="refArgs">
        /// <para>Event args. </para>
        /// </param>
        protected void OnNestedViewChanged(object refSender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> refArgs)
        {
            // A new view that is not an IFWAbstractContainableViewVM becomes null.
            this.NestedView = refArgs.NewValue as IFWAbstractContainableViewVM;
        }

        /// <summary>
        /// <para>
        /// Occurs when the opening state has changed.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para> The previous state </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para> The new state </para>
        /// </param>
        protected virtual void HandleOpeningStateChanged(IFWClosableState refOldValue, IFWClosableState refNewValue)
        {
            UpdateResultingOpeningState();
        }

        /// <summary>
        /// <para>
        /// Occurs when the inherited opening state has changed.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para> The old inherited opening state </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para> The new inherited opening state </para>
        /// </param>
        protected virtual void HandleInheritedOpeningStateChanged(IFWClosableState refOldValue, IFWClosableState refNewValue)
        {
            UpdateResultingOpeningState();
        }

        /// <summary>
        /// <para>
        /// Occures when the resulting opening state changed.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>The old resulting State</para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>The new resulting State</para>
        /// </param>
        protected virtual void HandleResultingOpeningStateChanged(IFWClosableState refOldValue, IFWClosableState refNewValue)
        {
            IFWClosableState refResultingOpeningState = refNewValue;

            // Inherit and Not_Dispatched match no case and leave IsVisible unchanged, so only an
            // explicit Opened or Closed result shows or hides the content.
            switch (refResultingOpeningState)
            {
                case IFWClosableState.Opened:
                    {
                        // The flag tells HandleIsVisibleChanged that this IsVisible write comes
                        // from the opening-state update. Without it, the write would call Show or
                        // Hide, which set OpeningState again and re-enter this handler.
                        m_bIsVisibleInternalChange = true;
                        this.IsVisible = true;
                        m_bIsVisibleInternalChange = false;
                        break;
                    }
                case IFWClosableState.Closed:
                    {
                        // The flag is reset right after the write. If the setter throws, the flag
                        // stays true and later user changes to IsVisible stop triggering Show or
                        // Hide.
                        m_bIsVisibleInternalChange = true;
                        this.IsVisible = false;
                        m_bIsVisibleInternalChange = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// <para>
        /// Called when the <see cref="Visual"/> property changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected void HandleVisualChanged(
            IFWContainableVisualVM refOldValue,
            IFWContainableVisualVM refNewValue)
        {
            // The nested component and view are cleared before the handlers are rewired, so
            // subscribers see a null value for each of them before the new visual's values arrive.
            NestedDomainComponent = null;
            NestedView = null;

            // Removes handlers for old view.
            if (refOldValue != null)
            {
                if (refOldValue is IIFWDomainComponentComposite)
                {
                    ((IIFWDomainComponentComposite)refOldValue).DomainComponentChanged -= OnNestedDomainComponentChanged;
                }

                ((IIFWViewComposite)refOldValue).ViewChanged -= OnNestedViewChanged;
                refOldValue.DesiredContainerStyleNameChanged -= OnDesiredContainerStyleNameChanged;
                refOldValue.IsDraggableVisualChanged -= OnIsDraggableVisualChanged;
                refOldValue.IsDropTargetChanged -= OnIsDropTargetVisualChanged;
                // The old visual's style no longer applies once it is detached.
                // UpdateContainerStyle sets the new one below.
                Style = null;
            }

            // Register for new view.
            if (refNewValue != null)
            {
                if (refNewValue is IIFWDomainComponentComposite)
                {
                    NestedDomainComponent =
                        ((IIFWDomainComponentComposite)refNewValue).DomainComponent;
                    ((IIFWDomainComponentComposite)refNewValue).DomainComponentChanged += OnNestedDomainComponentChanged;
                }
                // A view that is not an IFWAbstractContainableViewVM gives a null NestedView, the
                // same conversion OnNestedViewChanged uses.
                NestedView = ((IIFWViewComposite)refNewValue).View as IFWAbstractContainableViewVM;
                ((IIFWViewComposite)refNewValue).ViewChanged += OnNestedViewChanged;
                // Subscribing before the two updates below means later changes on the visual keep
                // draggability and style in sync.
                refNewValue.DesiredContainerStyleNameChanged += OnDesiredContainerStyleNameChanged;
                refNewValue.IsDraggableVisualChanged += OnIsDraggableVisualChanged;
                refNewValue.IsDropTargetChanged += OnIsDropTargetVisualChanged;

                //Initialize draggability
                UpdateIsDragDropEnabled();

                //Initialize Style (it may be different from the current one).
                UpdateContainerStyle();
            }
        }

        /// <summary>
        /// <para>
        /// Called when the <see cref="NestedDomainComponent"/> property changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleNestedDomainComponentChanged(
            IFWDomainComponentVM refOldValue,
            IFWDomainComponentVM refNewValue)
        {
        }

        /// <summary>
        /// <para>
        /// Called when the <see cref="NestedView"/> property changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleNestedViewChanged(
            IFWAbstractContainableViewVM refOldValue,
            IFWAbstractContainableViewVM refNewValue)
        {
            if (NestedView != null)
            {
                // A newly nested view takes on this container's content relation so the two stay
                // in step.
                NestedView.ContainerContentRelation = this.ContainerContentRelation;
            }
        }

        /// <summary>
        /// <para>
        /// Called when the <see cref="ContainerContentRelation"/> property changes.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">
        /// <para>
        /// Previous value.
        /// </para>
        /// </param>
        /// <param name="refNewValue">
        /// <para>
        /// Current value.
        /// </para>
        /// </param>
        protected virtual void HandleContainerContentRelationChanged(
            ContainerContentRelations refOldValue,
            ContainerContentRelations refNewValue)
        {
            if (NestedView != null)
            {
                // The container's relation is pushed down to the nested view whenever it changes.
                NestedView.ContainerContentRelation = this.ContainerContentRelation;
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// <para>
        /// Determines the <see cref="ResultingOpeningState"/> from the <see cref="OpeningState"/> and from the <see cref="InheritedOpeningState"/>.
        /// </para>
        /// </summary>
        private void UpdateResultingOpeningState()
        {
            IFWClosableState refNewOpening = this.OpeningState;
            // The explicit OpeningState acts as an override only when it is Closed or
            // Not_Dispatched; with Inherit or Opened, an inherited Inherit, Closed or
            // Not_Dispatched wins, so a closed parent keeps this container closed even when it
            // asks to be Opened.
            if (OpeningState == IFWClosableState.Inherit || OpeningState == IFWClosableState.Opened)
            {
                if (InheritedOpeningState == IFWClosableState.Inherit ||
                    InheritedOpeningState == IFWClosableState.Closed ||
                    InheritedOpeningState == IFWClosableState.Not_Dispatched)
                {
                    refNewOpening = InheritedOpeningState;
                }
            }

            // The result collapses into two groups, Opened/Inherit and Closed/Not_Dispatched. When
            // the result is already Opened, a new Inherit is not written, and when it is already
            // Closed, a new Not_Dispatched is not written, so moving within a group raises no
            // change and does not toggle IsVisible.
            if (refNewOpening == IFWClosableState.Opened || refNewOpening == IFWClosableState.Inherit)
            {
                if (ResultingOpeningState != IFWClosableState.Opened)
                {
                    ResultingOpeningState = refNewOpening;
                }
            }
            // This test runs after the previous block on purpose. At most one of the two blocks
            // matches, because the four states are split between them.
            if (refNewOpening == IFWClosableState.Closed || refNewOpening == IFWClosableState.Not_Dispatched)
            {
                if (ResultingOpeningState != IFWClosableState.Closed)
                {
                    ResultingOpeningState = refNewOpening;
                }
            }
        }

        /// <summary>
        /// <para>
        /// Update the style of the container.
        /// </para>
        /// </summary>
        protected void UpdateContainerStyle()
        {
            // The style is cleared first, so an empty style name leaves the container with no
            // style. This method dereferences Visual without a null check, so callers must ensure
            // a visual is set.
            this.Style = null;
            string sStyleName = this.Visual.DesiredContainerStyle;
            if (!string.IsNullOrEmpty(sStyleName))
            {
                IFWStyleInfos style = this.ServicesLocator.Resolve<IIFWStylesLibrary>().GetStyleByName(this.GetType(), sStyleName);

                // A name that cannot be found leaves Style null. The warning below is logged but
                // nothing throws.
                this.Style = style;

                if (style == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, string.Format("IFWContainerVM.UpdateContainerStyle : The style '{0}' wasn't found for container '{1}' !", sStyleName, Infos.Name), IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Update the draggability of the container.
        /// </para>
        /// </summary>
        protected void UpdateIsDragDropEnabled()
        {
            bool isInsideDraggable = false;
            if (this.Visual != null)
            {
                isInsideDraggable = this.Visual.IsDraggableVisual;
            }
            // Draggability from the parent collection takes precedence, and the visual's own flag
            // counts only when the parent collection is not draggable.
            this.IsDragDropEnabled = m_bDraggableFromParentCollection ? true : isInsideDraggable;
        }
        #endregion

        /// <summary>
        /// <para>
        /// Shows this asset with or without animation.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Show this asset with or without animation.")]
        [IFWComposer(
            Category = "Container",
            SubCategory = "Visibility",
            Family = " ",
            DisplayedName = "Show",
            Description = "Show this asset with or without animation.",
            IsBrowsable = false)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        public virtual void Show(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.Fade)]
            [IFWComposer(DisplayedName = "Animation type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            IFWVisibilityAnimationType animationType,

            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,

            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,

            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,

            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,

            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Show does nothing when the container is already visible and explicitly Opened. A
            // visible container whose OpeningState is still Inherit goes through and becomes
            // Opened.
            if (IsVisible && OpeningState == IFWClosableState.Opened) return;
            
            // Batching groups the delegate task with any task that animation handlers may register
            // in response to ShowAnimationRequested. Every Resolve call here assumes
            // ServicesLocator is set and provides the scheduler.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations(null);
            // This runs when the animation ends, and it is handed only to ShowAnimationRequested.
            // With bResetAtEnd the container closes again after the show animation and Shown is
            // never raised; otherwise Shown waits for the animation to finish.
            Action endAnimationDelegate = () =>
                                              {
                                                  if (bResetAtEnd)
                                                  {
                                                      // The end-of-show reset closes the container, and
                                                      // the explicit call keeps the resulting state
                                                      // consistent even when OpeningState was already
                                                      // Closed and its setter did nothing.
                                                      OpeningState = IFWClosableState.Closed;
                                                      UpdateResultingOpeningState();
                                                      m_bIsVisibleInternalChange = true;
                                                      this.IsVisible = false;
                                                      m_bIsVisibleInternalChange = false;
                                                  }
                                                  else
                                                  {
                                                      RaiseShown();
                                                  }
                                              };

           
            // A zero or negative duration skips the animation request. If no handler is attached
            // to ShowAnimationRequested, the end delegate never runs, so Shown is not raised for a
            // positive duration.
            if(dDuration > 0)
            {
                RaiseShowAnimationRequested(
                   animationType,
                   TimeSpan.FromSeconds(dDuration).Ticks,
                   nRunningCount,
                   TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                   eTweeningTypes,
                   bResetAtEnd,
                   eRepeatBehavior,
                   endAnimationDelegate);
                
            }
            // The state change is always scheduled as a task, with or without animation, so the
            // content becomes visible through the scheduler rather than at once.
            IFWDelegateTask delegateTask = new IFWDelegateTask(0, () =>
                                    {
                                        OpeningState = IFWClosableState.Opened;
                                        UpdateResultingOpeningState();
                                        m_bIsVisibleInternalChange = true;
                                        this.IsVisible = true;
                                        m_bIsVisibleInternalChange = false;
                                        // Shown is raised here only for an exact duration of 0. A
                                        // negative duration requests no animation and also raises
                                        // no Shown.
                                        if (dDuration==0)
                                        {
                                            RaiseShown();
                                        }
                                    });

            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(delegateTask);
            
           
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        /// <summary>
        /// <para>
        /// Hides this asset with or without animation.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Hide this asset with or without animation.")]
        [IFWComposer(
            Category = "Container",
            SubCategory = "Visibility",
            Family = " ",
            DisplayedName = "Hide",
            Description = "Hide this asset with or without animation.",
            IsBrowsable = false)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        public virtual void Hide(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.Fade)]
            [IFWComposer(DisplayedName = "Animation type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            IFWVisibilityAnimationType animationType,

            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,

            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,

            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,

            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,

            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Hide does nothing when the container is already invisible and explicitly Closed.
            if (!IsVisible && OpeningState == IFWClosableState.Closed) return;

            // With bResetAtEnd the hide animation plays but the container stays open and visible,
            // and Hidden is not raised. This mirrors Show, where the close happens only with
            // bResetAtEnd.
            Action endAnimationDelegate = () =>
                                              {
                                                  if (!bResetAtEnd)
                                                  {
                                                      OpeningState = IFWClosableState.Closed;
                                                      UpdateResultingOpeningState();
                                                      m_bIsVisibleInternalChange = true;
                                                      this.IsVisible = false;
                                                      m_bIsVisibleInternalChange = false;
                                                      RaiseHidden();
                                                  }
                                              };
            // With a positive duration, hiding is left to the end of the animation. If no handler
            // is attached to HideAnimationRequested, the container never closes.
            if(dDuration > 0)
            {
                RaiseHideAnimationRequested(
            animationType,
            TimeSpan.FromSeconds(dDuration).Ticks,
            nRunningCount,
            TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
            eTweeningTypes,
            bResetAtEnd,
            eRepeatBehavior,
            endAnimationDelegate);    
                return;
            }
            
            // With no animation, the close runs at once on the calling thread, unlike Show, which
            // always goes through the task scheduler.
            endAnimationDelegate();
        }

        /// <summary>
        /// <para>
        /// Set the asset visibility to opposed of it.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Show this item if hidden, hide it if shown.")]
        [IFWComposer(
            Category = "Container",
            SubCategory = "Visibility",
            Family = " ",
            DisplayedName = "ToggleVisibility",
            Description = "Show this item if hidden, hide it if shown.",
            IsBrowsable = false)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        public virtual void ToggleVisibility(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.Fade)]
            [IFWComposer(DisplayedName = "Animation type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            IFWVisibilityAnimationType animationType,

            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,

            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,

            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,

            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,

            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            if (!IsVisible)
            {
                Show(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
            }
            else
            {
                Hide(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
            }
        }

        #region Snapshot

        /// <summary>
        /// <para>
        /// Gets a snapshot of the asset.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>
        /// The snapshot.
        /// </para>
        /// </returns>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposer(
            Category = "Snapshot",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Take Snapshot",
            Description = "Save a snapshot of the asset for export.",
            IsBrowsable = false)]
        public override void TakeSnapshot()
        {
            base.TakeSnapshot();
        }

        #endregion

        #region Visibility

        /// <summary>
        /// <para>
        /// Set opacity of this asset.
        /// </para>
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Sets the opacity")]
        [IFWComposer(
            Category = "Visibility & Effects",
            SubCategory = "Effects",
            Family = " ",
            DisplayedName = "Set opacity",
            Description = "Set opacity of this asset.",
            IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Opacity" })]
        public virtual void SetOpacity(
            [IFWViewModelInterfaceMethodArgument(Description = "Opacity")]
            [IFWComposer(DisplayedName = "Opacity")]
            [IFWComposerRangeConstraint(Min = 0, Max = 1, Precision = 0.01)]
            double dOpacity,

            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = .5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,

            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,

            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,

            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eAutoReverse)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,

            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,

            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Animate
            IFWDoubleAnimationTask task = new IFWDoubleAnimationTask(
                0,
                this,
                "Opacity",
                dOpacity,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);
            // Go !
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(task);
        }

        #endregion

        /// <summary>
        /// <para>
        /// Manages tap recognition.
        /// </para>
        /// </summary>
        /// <param name="x">
        /// <para>
        /// X position of the tap.
        /// </para>
        /// </param>
        /// <param name="y">
        /// <para>
        /// Y position of the tap.
        /// </para>
        /// </param>
        public override void ManageTapRecognition(double x, double y)
        {
        }

        /// <summary>
        /// <para>
        /// Manages double tap recognition.
        /// </para>
        /// </summary>
        /// <param name="x">
        /// <para>
        /// X position of the tap.
        /// </para>
        /// </param>
        /// <param name="y">
        /// <para>
        /// Y position of the tap.
        /// </para>
        /// </param>
        public override void ManageDoubleTapRecognition(double x, double y)
        {
        }

        /// <summary>
        /// <para>
        /// Allows containers to evaluate the priority for its control creation and initialization according to it content containers.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>An integer number to express the priority. 0 means minimum.</para>
        /// </returns>
        public override int EvaluateControlCreationPriority()
        {
            int priority = 0;
            // A hidden container reports the minimum priority 0, whatever its nested view would
            // report.
            if (IsVisible == false)
            {
                return priority;
            }

            if (this.NestedView != null)
            {
                // A visible container takes the nested view's priority, and stays at 0 when there
                // is no nested view.
                priority = this.NestedView.EvaluateControlCreationPriority();
            }

            return priority;
        }

        /// <summary>
        /// <para>
        /// Used to save the parent collection's draggability informations.
        /// </para>
        /// </summary>
        /// 
        /// <param name="isDraggableFromParentCollection">
        /// <para>True if the parent collection is draggable, false otherwise.</para>
        /// </param>
        /// 
        public void SetDraggableFromParentCollection(bool isDraggableFromParentCollection)
        {
            m_bDraggableFromParentCollection = isDraggableFromParentCollection;
            // Draggability is recomputed at once, since the parent's flag overrides the visual's.
            UpdateIsDragDropEnabled();
        }

        #region IFWAbstractLibraryItem

        /// <summary>
        /// <para>
        /// Releases this instance.
        /// </para>
        /// </summary>
        public override void Dispose()
        {
            // Setting Visual to null runs HandleVisualChanged, which unsubscribes from the old
            // visual before the base class releases the rest.
            Visual = null;
            base.Dispose();
        }

        #endregion
    }
}
