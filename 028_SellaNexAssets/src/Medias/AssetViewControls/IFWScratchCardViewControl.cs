/*
 * Presents a scratch card asset and relays data between the view model, the domain component and
 * the PART_ScratchCard template element. Brush hardness and size flow from the view model to the
 * card, both at initialization and on each change event. Scratch progress flows from the card to
 * the domain component through UpdateScratchedRatio, and a reset request raised by the domain
 * component clears the card. The view model's container-content relation decides whether the card
 * can be manipulated. That decision is stored in the read-only IsInteractivityEnabled property,
 * applied as hit-test visibility, and shown through the Manipulable or NotManipulable visual
 * state. Handlers move from the old object to the new one whenever the view model or domain
 * component changes.
 */
using System;
using System.Linq;
using System.Windows;

using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Attributes;
using System.ComponentModel;
using SellaNex.Events;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    #region Template parts
    [TemplatePart(Name = "PART_ScratchCard", Type = typeof(IFWScratchCard))]
    #endregion Template parts

    #region Template visual states
    [TemplateVisualState(Name = "Manipulable", GroupName = "ManipulationStates")]
    [TemplateVisualState(Name = "NotManipulable", GroupName = "ManipulationStates")]
    #endregion Template visual states

    [IFWViewControlDefinition(InterfaceType = typeof(IFWScratchCardViewVM))]
    public class IFWScratchCardViewControl : IFWAbstractAssetViewControl<IFWScratchCardViewVM, IIFWScratchCardContract>
    {
        /// <summary>
        /// Null until GetTemplateParts finds the part. Every use below checks for null, so settings
        /// made before the template exists are simply skipped.
        /// </summary>
        protected IFWScratchCard m_refPART_ScratchCard;

        #region IsInteractivityEnabled

        /// <summary>
        /// The key is private, so only this class can write the value. The public property field
        /// below allows reading and binding from outside.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey;
        public static readonly DependencyProperty IsInteractivityEnabledProperty;

        /// <summary>
        /// Gets the IsInteractivityEnabled property.  This dependency property 
        /// indicates that the user can scratch the card.
        /// </summary>
        [Category("ScratchCardViewControl Properties"),
        Description("Gets the IsInteractivityEnabled property. This dependency property indicates that the user can scratch the card.")]
        public bool IsInteractivityEnabled
        {
            get { return (bool)GetValue(IsInteractivityEnabledProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the IsInteractivityEnabled property.  
        /// This dependency property indicates that the user can scratch the card.
        /// </summary>
        /// <param name="value">new IsInteractivityEnabled value</param>
        protected void SetIsInteractivityEnabled(bool value)
        {
            // A read-only dependency property can only be written through its key, not through the
            // public DependencyProperty.
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback registered in the metadata. It forwards to the virtual instance
            // method so derived classes can react.
            IFWScratchCardViewControl refTypedObject = (IFWScratchCardViewControl)d;
            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            bool newIsInteractivityEnabled = refTypedObject.IsInteractivityEnabled;
            refTypedObject.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// Keeps the card's hit testing in step with the property whenever the property changes,
        /// not only when UpdateManipulation runs.
        /// </summary>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            if (m_refPART_ScratchCard != null)
                m_refPART_ScratchCard.IsHitTestVisible = newIsInteractivityEnabled;
        }
        #endregion IsInteractivityEnabled

        #region Constructors

        static IFWScratchCardViewControl()
        {
            // The default is true, so the property reports the card as scratchable until
            // UpdateManipulation first writes it.
            IsInteractivityEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
                "IsInteractivityEnabled", typeof(bool), typeof(IFWScratchCardViewControl),
                new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsInteractivityEnabledChanged)));
            IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWScratchCardViewControl), new FrameworkPropertyMetadata(typeof(IFWScratchCardViewControl)));
        }

        public IFWScratchCardViewControl()
        {
        }

        #endregion Constructors

        #region Event handler

        /// <summary>
        /// Raised by the domain component to ask for the card to be cleared. If the template has no
        /// card yet, the request is ignored.
        /// </summary>
        private void OnResetScratchedRatioAsked_DomainComponent(SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel refSource, SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventArgs refArgs)
        {
            // Reset Scratch Card asked by domain component
            if (m_refPART_ScratchCard != null)
                m_refPART_ScratchCard.ResetScratchedCard();
        }

        private void OnBrushHarshnessChanged_ViewVM(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ManageBrushHarshness(args.NewValue);
        }

        private void OnBrushSizeChanged_ViewVM(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            ManageBrushSize(args.NewValue);
        }

        /// <summary>
        /// Recomputes manipulability and then moves to the matching visual state with a transition,
        /// unlike initialization, which jumps there without one.
        /// </summary>
        private void OnContainerContentRelationChanged_ViewVM(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateManipulation(TypedInterface);

            UpdateVisualStates(true);
        }

        /// <summary>
        /// Only the event's second parameter is forwarded to the domain component as the scratched
        /// ratio.
        /// </summary>
        private void OnScratchedRatioChanged_PART_ScratchCard(object sender, IFWGenericRoutedEventArgs<int, int> args)
        {
            // Update scratch ratio
            if (DomainComponent != null)
                DomainComponent.UpdateScratchedRatio(args.SecondParam);
        }

        #endregion Event handler

        #region Initialization

        protected override void OnDomainComponentChanged(IIFWScratchCardContract refOldValue, IIFWScratchCardContract refNewValue)
        {
            // Moving the reset handler from the old domain component to the new one ensures that
            // only the current one can clear the card.
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            // Remove eventual callback on old DomainComponent
            if (refOldValue != null)
                refOldValue.ResetScratchedRatioAsked -= OnResetScratchedRatioAsked_DomainComponent;

            // Add eventual callback on new DomainComponent
            if (refNewValue != null)
                refNewValue.ResetScratchedRatioAsked += OnResetScratchedRatioAsked_DomainComponent;
        }

        protected override void OnTypedInterfaceChanged(IFWScratchCardViewVM refOldValue, IFWScratchCardViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            // Remove eventual callback on old TypedInterface
            if (refOldValue != null)
            {
                refOldValue.BrushHarshnessChanged -= OnBrushHarshnessChanged_ViewVM;
                refOldValue.BrushSizeChanged -= OnBrushSizeChanged_ViewVM;

                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged_ViewVM;
            }

            // Add eventual callback on new TypedInterface
            if (refNewValue != null)
            {
                // Template parts are initialized from the new view model before subscribing, so
                // the card starts with the current brush and manipulation values rather than
                // waiting for a change event.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);

                refNewValue.BrushHarshnessChanged += OnBrushHarshnessChanged_ViewVM;
                refNewValue.BrushSizeChanged += OnBrushSizeChanged_ViewVM;

                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged_ViewVM;
            }
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWScratchCardViewVM refAssetViewVM)
        {
            // A null view model leaves the card's current brush and state untouched.
            if (refAssetViewVM == null)
                return;

            // Initialize ScratchCard TemplatePart from TypedInterface
            ManageBrushHarshness(refAssetViewVM.BrushHarshness);
            ManageBrushSize(refAssetViewVM.BrushSize);

            UpdateManipulation(refAssetViewVM);

            // No transition here, so the initial state is applied immediately.
            UpdateVisualStates(false);
        }

        /// <summary>
        /// Paired with UnbindFromTemplateParts so the card's ratio events reach the domain
        /// component only while this part is current.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPART_ScratchCard != null)
            {
                // Per TemplateParts callbacks
                m_refPART_ScratchCard.ScratchedRatioChanged += OnScratchedRatioChanged_PART_ScratchCard;
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPART_ScratchCard != null)
            {
                // Per TemplateParts callbacks
                m_refPART_ScratchCard.ScratchedRatioChanged -= OnScratchedRatioChanged_PART_ScratchCard;
            }
        }

        protected override void GetTemplateParts()
        {
            // Init TemplateParts fields
            m_refPART_ScratchCard = GetTemplateChild("PART_ScratchCard") as IFWScratchCard;
        }

        protected override void ClearTemplateParts()
        {
            // Reset TemplateParts fields
            m_refPART_ScratchCard = null;
        }

        #endregion Initialization

        #region Method

        /// <summary>
        /// Does nothing without a card. The value is reapplied the next time
        /// InitializeTemplatePartsFromAssetViewVM runs with a card present.
        /// </summary>
        private void ManageBrushHarshness(double dBrushHarshness)
        {
            if (m_refPART_ScratchCard != null)
                m_refPART_ScratchCard.BrushHarshness = dBrushHarshness;
        }

        private void ManageBrushSize(int nBrushSize)
        {
            if (m_refPART_ScratchCard != null)
                m_refPART_ScratchCard.BrushSize = nBrushSize;
        }

        /// <summary>
        /// A relation of Dragged or Scratched makes the card manipulable, and any other relation
        /// makes it not manipulable. With a null view model, IsInteractivityEnabled keeps its
        /// previous value, but the card's hit testing is still turned off.
        /// </summary>
        private void UpdateManipulation(IFWScratchCardViewVM refAssetViewVM)
        {
            bool bCanBeManipulated = false;

            if (refAssetViewVM != null)
            {
                // Update container-contained mode
                if ((refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Dragged) || (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Scratched))
                    bCanBeManipulated = true;

                SetIsInteractivityEnabled(bCanBeManipulated);
            }

            // Update interactions abilities
            if (m_refPART_ScratchCard != null)
                m_refPART_ScratchCard.IsHitTestVisible = bCanBeManipulated;
        }

        protected void UpdateVisualStates(bool bUseTransition)
        {
            // Chooses the state from the stored property rather than recomputing it, so it must
            // run after UpdateManipulation has written the property.
            VisualStateManager.GoToState(this, (IsInteractivityEnabled) ? "Manipulable" : "NotManipulable", bUseTransition);
        }
        #endregion Method

    }
}
