/*
 * Builds the view model for one named value shown as a possible binding source, and keeps its
 * selection, highlight feedback and dimming in step with the binding service client and the named
 * value. Each observable property follows the same setter pattern: compare, store, run a protected
 * Handle hook, notify by name, then raise a typed event with old and new values. The hooks connect
 * the state: replacing the named value rewires its Feedbacks collection, which recomputes
 * CurrentFeedback. Toggling AreBindingTargetsHighlighted creates or clears a highlight feedback
 * that is pushed onto the edition-side named values. CreatePropertyView is the factory that picks
 * the concrete subclass for a given editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Binding-source view of a named value, extended by the Cms, complex and collection variants
    /// that CreatePropertyView can instantiate.
    /// </summary>
    public class NamedValueViewForBindingSourceVM : NamedValueViewVM
    {

        #region Attributes

        /// <summary>
        /// Backing field for CurrentFeedback, written only through the property so the hook and
        /// both notifications run.
        /// </summary>
        protected NamedValueFeedbackTypes m_refCurrentFeedback;

        public NamedValueFeedbackTypes CurrentFeedback
        {
            get { return m_refCurrentFeedback; }
            // Setters compare first, so assigning the current value runs no hook and raises
            // nothing; on change the hook runs before the notifications, so listeners see any
            // state the hook derives.
            set
            {
                NamedValueFeedbackTypes refOldValue = m_refCurrentFeedback;
                if (m_refCurrentFeedback != value)
                {
                    m_refCurrentFeedback = value;
                    HandleCurrentFeedbackChanged(refOldValue, m_refCurrentFeedback);
                    NotifyPropertyChanged("CurrentFeedback");
                    RaiseCurrentFeedbackChanged(refOldValue, m_refCurrentFeedback);
                }
            }
        }

        /// <summary>
        /// Typed companion to the by-name property notification, carrying both the previous and the
        /// new feedback type.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueFeedbackTypes> CurrentFeedbackChanged;

        /// <summary>
        /// The null check means raising with no subscribers does nothing.
        /// </summary>
        protected void RaiseCurrentFeedbackChanged(NamedValueFeedbackTypes refOldValue, NamedValueFeedbackTypes refNewValue)
        {
            if (CurrentFeedbackChanged != null)
            {
                CurrentFeedbackChanged(this, new IFWPropertyChangedEventArgs<NamedValueFeedbackTypes>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Backing field for the feedback collection taken from the current NamedValue;
        /// HandleFeedbacksChanged keeps item-level subscriptions on whichever collection is stored
        /// here.
        /// </summary>
        protected IFWObservableCollection<NamedValueFeedback> m_refFeedbacks;

        public IFWObservableCollection<NamedValueFeedback> Feedbacks
        {
            get { return m_refFeedbacks; }
            set
            {
                IFWObservableCollection<NamedValueFeedback> refOldValue = m_refFeedbacks;
                if (m_refFeedbacks != value)
                {
                    m_refFeedbacks = value;
                    // Moves the ItemAdded/ItemRemoved handlers from the old collection to the new
                    // one and recomputes CurrentFeedback, before observers are notified.
                    HandleFeedbacksChanged(refOldValue, m_refFeedbacks);
                    NotifyPropertyChanged("Feedbacks");
                    RaiseFeedbacksChanged(refOldValue, m_refFeedbacks);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueFeedback>> FeedbacksChanged;

        protected void RaiseFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
        {
            if (FeedbacksChanged != null)
            {
                FeedbacksChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueFeedback>>(refOldValue, refNewValue));
            }
        }

        protected NamedValueViewDimmingStates m_refDimmingState;

        /// <summary>
        /// Result of UpdateDimmingState, recomputed whenever UndimmedNamedValue changes.
        /// </summary>
        public NamedValueViewDimmingStates DimmingState
        {
            get { return m_refDimmingState; }
            set
            {
                NamedValueViewDimmingStates refOldValue = m_refDimmingState;
                if (m_refDimmingState != value)
                {
                    m_refDimmingState = value;
                    HandleDimmingStateChanged(refOldValue, m_refDimmingState);
                    NotifyPropertyChanged("DimmingState");
                    RaiseDimmingStateChanged(refOldValue, m_refDimmingState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewDimmingStates> DimmingStateChanged;

        protected void RaiseDimmingStateChanged(NamedValueViewDimmingStates refOldValue, NamedValueViewDimmingStates refNewValue)
        {
            if (DimmingStateChanged != null)
            {
                DimmingStateChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewDimmingStates>(refOldValue, refNewValue));
            }
        }

        protected bool m_refIsCollectionItem;

        /// <summary>
        /// Set from outside; its change hook is empty here, so it only notifies and raises its
        /// event.
        /// </summary>
        public bool IsCollectionItem
        {
            get { return m_refIsCollectionItem; }
            set
            {
                bool refOldValue = m_refIsCollectionItem;
                if (m_refIsCollectionItem != value)
                {
                    m_refIsCollectionItem = value;
                    this.HandleIsCollectionItemChanged(refOldValue, value);
                    NotifyPropertyChanged("IsCollectionItem");
                    RaiseIsCollectionItemChanged(refOldValue, m_refIsCollectionItem);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCollectionItemChanged;

        protected void RaiseIsCollectionItemChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCollectionItemChanged != null)
            {
                IsCollectionItemChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected bool m_refIsTemplateRoot;

        /// <summary>
        /// CreatePropertyView sets this to true when the named value is among the Properties of a
        /// TemplateContextPropertiesProviderVM.
        /// </summary>
        public bool IsTemplateRoot
        {
            get { return m_refIsTemplateRoot; }
            set
            {
                bool refOldValue = m_refIsTemplateRoot;
                if (m_refIsTemplateRoot != value)
                {
                    m_refIsTemplateRoot = value;
                    this.HandleIsTemplateRootChanged(refOldValue, value);
                    NotifyPropertyChanged("IsTemplateRoot");
                    RaiseIsTemplateRootChanged(refOldValue, m_refIsTemplateRoot);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsTemplateRootChanged;

        protected void RaiseIsTemplateRootChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTemplateRootChanged != null)
            {
                IsTemplateRootChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected DesignNamedValueVM m_refUndimmedNamedValue;

        /// <summary>
        /// Reference value that decides dimming: the view whose NamedValue equals it is undimmed,
        /// every other view is dimmed, and null means default.
        /// </summary>
        public DesignNamedValueVM UndimmedNamedValue
        {
            get { return m_refUndimmedNamedValue; }
            set
            {
                DesignNamedValueVM refOldValue = m_refUndimmedNamedValue;
                if (m_refUndimmedNamedValue != value)
                {
                    m_refUndimmedNamedValue = value;
                    HandleUndimmedNamedValueChanged(refOldValue, m_refUndimmedNamedValue);
                    NotifyPropertyChanged("UndimmedNamedValue");
                    RaiseUndimmedNamedValueChanged(refOldValue, m_refUndimmedNamedValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> UndimmedNamedValueChanged;

        protected void RaiseUndimmedNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            if (UndimmedNamedValueChanged != null)
            {
                UndimmedNamedValueChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue, refNewValue));
            }
        }

        protected bool m_refAreBindingTargetsHighlighted;

        /// <summary>
        /// Toggled by the Start/Stop highlighting commands; its hook creates or clears
        /// BindingTargetsFeedback.
        /// </summary>
        public bool AreBindingTargetsHighlighted
        {
            get { return m_refAreBindingTargetsHighlighted; }
            set
            {
                bool refOldValue = m_refAreBindingTargetsHighlighted;
                if (m_refAreBindingTargetsHighlighted != value)
                {
                    m_refAreBindingTargetsHighlighted = value;
                    HandleAreBindingTargetsHighlightedChanged(refOldValue, m_refAreBindingTargetsHighlighted);
                    NotifyPropertyChanged("AreBindingTargetsHighlighted");
                    RaiseAreBindingTargetsHighlightedChanged(refOldValue, m_refAreBindingTargetsHighlighted);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreBindingTargetsHighlightedChanged;

        protected void RaiseAreBindingTargetsHighlightedChanged(bool refOldValue, bool refNewValue)
        {
            if (AreBindingTargetsHighlightedChanged != null)
            {
                AreBindingTargetsHighlightedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected NamedValueFeedback m_refBindingTargetsFeedback;

        /// <summary>
        /// Highlight feedback that this view owns and adds to the named values of edition views
        /// that currently give feedback to its NamedValue.
        /// </summary>
        public NamedValueFeedback BindingTargetsFeedback
        {
            get { return m_refBindingTargetsFeedback; }
            set
            {
                NamedValueFeedback refOldValue = m_refBindingTargetsFeedback;
                if (m_refBindingTargetsFeedback != value)
                {
                    m_refBindingTargetsFeedback = value;
                    HandleBindingTargetsFeedbackChanged(refOldValue, m_refBindingTargetsFeedback);
                    NotifyPropertyChanged("BindingTargetsFeedback");
                    RaiseBindingTargetsFeedbackChanged(refOldValue, m_refBindingTargetsFeedback);
                }
            }
        }
        /// <summary>
        /// Raised after the old feedback has been taken off its targets and the new one added.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueFeedback> BindingTargetsFeedbackChanged;
        protected void RaiseBindingTargetsFeedbackChanged(NamedValueFeedback refOldValue, NamedValueFeedback refNewValue)
        {
            if (BindingTargetsFeedbackChanged != null)
            {
                BindingTargetsFeedbackChanged(this, new IFWPropertyChangedEventArgs<NamedValueFeedback>(refOldValue, refNewValue));
            }
        }

        protected bool m_refShowDragDropFeedback;

        /// <summary>
        /// Only stored and announced here; its change hook is empty.
        /// </summary>
        public bool ShowDragDropFeedback
        {
            get { return m_refShowDragDropFeedback; }
            set
            {
                bool refOldValue = m_refShowDragDropFeedback;
                if (m_refShowDragDropFeedback != value)
                {
                    m_refShowDragDropFeedback = value;
                    HandleShowDragDropFeedbackChanged(refOldValue, m_refShowDragDropFeedback);
                    NotifyPropertyChanged("ShowDragDropFeedback");
                    RaiseShowDragDropFeedbackChanged(refOldValue, m_refShowDragDropFeedback);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowDragDropFeedbackChanged;

        protected void RaiseShowDragDropFeedbackChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowDragDropFeedbackChanged != null)
            {
                ShowDragDropFeedbackChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Toggles this named value as the binding source, created in the full constructor together
        /// with the two highlighting commands.
        /// </summary>
        public IFWDelegateCommand FetchProperty { get; set; }

        public IFWDelegateCommand StartHighlightingBindingTargets { get; set; }

        public IFWDelegateCommand StopHighlightingBindingTargets { get; set; }

        /// <summary>
        /// Taken from the drag and drop manager rather than created here, so every view shares that
        /// manager's Drop command.
        /// </summary>
        public IFWDelegateCommand DropCommand { get; protected set; }

        /// <summary>
        /// Snapshot of the named values that received the current BindingTargetsFeedback, kept so
        /// the same objects get the RemoveFeedback call later even if Feedbacks has changed since.
        /// </summary>
        protected List<DesignNamedValueVM> m_lstFeedbackTargets;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the commands, DropCommand and UndimmedNamedValue unset.
        /// </summary>
        public NamedValueViewForBindingSourceVM()
        {
        }

        /// <summary>
        /// The base constructor receives the binding service client; its change hook in this class
        /// subscribes to CurrentBindingSourceChanged.
        /// </summary>
        public NamedValueViewForBindingSourceVM(IIFWServicesLocator refServicesLocator, NamedValueEditor refEditor, DesignNamedValueVM refUndimmedNamedValue, BindingServiceClientVM refBindingServiceClient)
            : base(refServicesLocator, refEditor, refBindingServiceClient)
        {
            FetchProperty = new IFWDelegateCommand(ExecuteFetchProperty, CanExecuteFetchProperty);
            StartHighlightingBindingTargets = new IFWDelegateCommand(ExecuteStartHighlightingBindingTargets, CanExecuteStartHighlightingBindingTargets);
            StopHighlightingBindingTargets = new IFWDelegateCommand(ExecuteStopHighlightingBindingTargets, CanExecuteStopHighlightingBindingTargets);
            // Assigning through the property runs UpdateDimmingState, which compares against
            // NamedValue as it stands after the base constructor.
            UndimmedNamedValue = refUndimmedNamedValue;
            // Resolve is called on the locator passed in, so an IDragAndDropManager must be
            // resolvable at construction time.
            DropCommand = refServicesLocator.Resolve<IDragAndDropManager>().Drop;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The client's current binding source changed, so selection is recomputed by comparing it
        /// with this NamedValue.
        /// </summary>
        protected void OnBindingPickerCurrentBindingSourceChanged(object sender, IFWPropertyChangedEventArgs<DesignNamedValueVM> args)
        {
            UpdateIsSelected();
        }

        /// <summary>
        /// The named value swapped its whole feedback collection; storing it through Feedbacks
        /// rewires item handlers and recomputes CurrentFeedback.
        /// </summary>
        protected void OnNamedValueFeedbackChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueFeedback>> args)
        {
            Feedbacks = args.NewValue;
        }

        /// <summary>
        /// Any add or remove in the feedback collection can change the highest-priority feedback
        /// type, so it is recomputed in full.
        /// </summary>
        protected void OnFeedbacksItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentFeedback();
        }

        protected void OnFeedbacksItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UpdateCurrentFeedback();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Toggles binding-source selection: an unselected view makes its NamedValue the client's
        /// binding source, a selected view clears it by passing null. Does nothing if the client or
        /// its picker service is null.
        /// </summary>
        public void ExecuteFetchProperty(object objParam)
        {
            if (BindingServiceClient != null && BindingServiceClient.BindingPickerService != null)
            {
                if (!IsSelected)
                {
                    BindingServiceClient.SetBindingSource(NamedValue);

                    // With the string parameter "CLOSE_IN_PICKING_STATE" and the picker in
                    // PickingBindingPanelState, picking is cancelled right after the source is
                    // set.
                    if (objParam != null && objParam is string && (objParam as string) == "CLOSE_IN_PICKING_STATE" &&
                        BindingServiceClient.BindingPickerService.CurrentPickerState is PickingBindingPanelState)
                    {
                        BindingServiceClient.BindingPickerService.CancelAnyPickingOrBinding();
                    }
                }
                else
                {
                    // IsSelected is not changed here; it follows later through the client's
                    // CurrentBindingSourceChanged event and UpdateIsSelected.
                    BindingServiceClient.SetBindingSource(null);
                }

            }

        }

        /// <summary>
        /// Always enabled; the execute method checks for a missing client itself.
        /// </summary>
        public bool CanExecuteFetchProperty(object objParam)
        {
            return true;
        }

        public void ExecuteStartHighlightingBindingTargets(object objParam)
        {
            AreBindingTargetsHighlighted = true;
        }

        public bool CanExecuteStartHighlightingBindingTargets(object objParam)
        {
            // Enabled only when a feedback collection exists and highlighting is not already on,
            // so Start and Stop are never enabled together.
            return (Feedbacks != null && !AreBindingTargetsHighlighted);
        }

        public void ExecuteStopHighlightingBindingTargets(object objParam)
        {
            AreBindingTargetsHighlighted = false;
        }

        public bool CanExecuteStopHighlightingBindingTargets(object objParam)
        {
            // Enabled exactly while highlighting is on.
            return AreBindingTargetsHighlighted;
        }

        #endregion

        #region Custom implementations

        /// <summary>
        /// Order matters: detach from the old client and, if this view was its selected source,
        /// clear that source before the base handles the switch, then attach to the new client.
        /// </summary>
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.CurrentBindingSourceChanged -= new IFWPropertyChangedEventHandler<DesignNamedValueVM>(OnBindingPickerCurrentBindingSourceChanged);

                if (this.IsSelected)
                {
                    refOldValue.SetBindingSource(null);
                }
            }

            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.CurrentBindingSourceChanged += new IFWPropertyChangedEventHandler<DesignNamedValueVM>(OnBindingPickerCurrentBindingSourceChanged);
            }
        }

        /// <summary>
        /// The base runs first. Setting Feedbacks to null then detaches the old collection's item
        /// handlers before the old named value's event is unsubscribed and the new value's
        /// collection is taken over.
        /// </summary>
        protected override void HandleNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleNamedValueChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                this.Feedbacks = null;
                refOldValue.FeedbacksChanged -= new IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueFeedback>>(OnNamedValueFeedbackChanged);
            }

            if (refNewValue != null)
            {
                refNewValue.FeedbacksChanged += new IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueFeedback>>(OnNamedValueFeedbackChanged);
                // Pulls the current collection at once, since FeedbacksChanged only reports later
                // replacements.
                this.Feedbacks = refNewValue.Feedbacks;
            }
        }

        protected virtual void HandleCurrentFeedbackChanged(NamedValueFeedbackTypes refOldValue, NamedValueFeedbackTypes refNewValue)
        {
        }

        /// <summary>
        /// Called from the Feedbacks setter; with both arguments null it still resets
        /// CurrentFeedback to eNone.
        /// </summary>
        protected virtual void HandleFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnFeedbacksItemAdded);
                refOldValue.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnFeedbacksItemRemoved);
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnFeedbacksItemAdded);
                refNewValue.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnFeedbacksItemRemoved);
            }

            UpdateCurrentFeedback();
        }

        /// <summary>
        /// Any change of the reference value, including to null, recomputes dimming.
        /// </summary>
        protected virtual void HandleUndimmedNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            UpdateDimmingState();
        }

        protected virtual void HandleDimmingStateChanged(NamedValueViewDimmingStates refOldValue, NamedValueViewDimmingStates refNewValue)
        {
        }
        protected virtual void HandleIsCollectionItemChanged(bool refOldValue, bool value)
        {
        }
        protected virtual void HandleIsTemplateRootChanged(bool refOldValue, bool value)
        {
        }

        protected virtual void HandleShowDragDropFeedbackChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Called after the flag is stored, so UpdateBindingTargetsFeedback reads the new value.
        /// </summary>
        protected virtual void HandleAreBindingTargetsHighlightedChanged(bool refOldValue, bool refNewValue)
        {
            UpdateBindingTargetsFeedback();
        }

        /// <summary>
        /// Takes the old feedback off every recorded target and forgets them, then, if there is a
        /// new feedback and a collection, records the NamedValue of each NamedValueViewForEditionVM
        /// requestor and adds the feedback to it. Example: two edition-view feedbacks and one from
        /// another requestor give two targets.
        /// </summary>
        protected virtual void HandleBindingTargetsFeedbackChanged(NamedValueFeedback refOldValue, NamedValueFeedback refNewValue)
        {
            if (refOldValue != null && m_lstFeedbackTargets != null)
            {
                foreach (var target in m_lstFeedbackTargets)
                {
                    target.RemoveFeedback(refOldValue);
                }
                m_lstFeedbackTargets = null;
            }
            if (refNewValue != null && Feedbacks != null)
            {
                m_lstFeedbackTargets = Feedbacks.Where(item => item.Requestor is NamedValueViewForEditionVM)
                    .Select(item => (item.Requestor as NamedValueViewForEditionVM).NamedValue).ToList();

                foreach (var target in m_lstFeedbackTargets)
                {
                    target.AddFeedback(refNewValue);
                }
            }
        }

        /// <summary>
        /// Leaves IsSelected unchanged when there is no client; otherwise it is true only while the
        /// client's CurrentBindingSource equals this NamedValue under ==.
        /// </summary>
        protected override void UpdateIsSelected()
        {
            if (this.BindingServiceClient != null)
            {
                this.IsSelected = BindingServiceClient.CurrentBindingSource == this.NamedValue;
            }
        }

        /// <summary>
        /// Considers only feedbacks requested by edition views and picks by priority:
        /// eBindingHighlight wins, any other type gives eBindingSource, none gives eNone. Example:
        /// types eBindingSource and eBindingHighlight yield eBindingHighlight; a single eNone entry
        /// yields eBindingSource.
        /// </summary>
        protected void UpdateCurrentFeedback()
        {
            if (Feedbacks != null)
            {
                // Lazy query, enumerated again by Contains and by Count, so each reads the
                // collection as it is at that moment.
                var feedbacks = Feedbacks.Where(item => item.Requestor is NamedValueViewForEditionVM).Select(item => item.FeedbackType);

                if (feedbacks.Contains(NamedValueFeedbackTypes.eBindingHighlight))
                {
                    CurrentFeedback = NamedValueFeedbackTypes.eBindingHighlight;
                }
                else if (feedbacks.Count() > 0)
                {
                    CurrentFeedback = NamedValueFeedbackTypes.eBindingSource;
                }
                else
                {
                    CurrentFeedback = NamedValueFeedbackTypes.eNone;
                }
            }
            else
            {
                CurrentFeedback = NamedValueFeedbackTypes.eNone;
            }
        }

        /// <summary>
        /// Example: with UndimmedNamedValue set to value A, the view showing A gets eUndimmed and
        /// one showing B gets eDimmed; with it null, both get eDefault.
        /// </summary>
        protected void UpdateDimmingState()
        {
            if (UndimmedNamedValue != null)
            {
                DimmingState = (UndimmedNamedValue == this.NamedValue) ? NamedValueViewDimmingStates.eUndimmed : NamedValueViewDimmingStates.eDimmed;
            }
            else
            {
                DimmingState = NamedValueViewDimmingStates.eDefault;
            }
        }

        /// <summary>
        /// While highlighting, a new eBindingHighlight feedback is created only if none exists or
        /// the current one has another type, so repeated updates do not re-add feedback to targets;
        /// turning highlighting off sets null, which removes it from the targets.
        /// </summary>
        protected void UpdateBindingTargetsFeedback()
        {
            if (AreBindingTargetsHighlighted)
            {
                if (BindingTargetsFeedback == null || BindingTargetsFeedback.FeedbackType != NamedValueFeedbackTypes.eBindingHighlight)
                {
                    BindingTargetsFeedback = new NamedValueFeedback(NamedValueFeedbackTypes.eBindingHighlight, this);
                }
            }
            else
            {
                BindingTargetsFeedback = null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds nothing to the base disposal; handlers attached to the client, named value and
        /// collections are not detached here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Creates a valid BindingSourceViewVM.
        /// </summary>
        /// <returns>The created NamedValueViewForBindingSourceVM. Null is returned if no valid viewModel is found.</returns>
        public static NamedValueViewVM CreatePropertyView(IPropertiesProvider refPropertiesProvider, BindingServiceClientVM refBindingServiceClient, PropertyEditor refEditor, DesignNamedValueVM refUndimmedNamedValue)
        {
            // refEditor is dereferenced without a check, so it must not be null; a null
            // DesignNamedValue makes the method return null.
            DesignNamedValueVM refNamedValue = refEditor.DesignNamedValue;
            NamedValueViewForBindingSourceVM viewModel = null;

            if (refNamedValue != null)
            {
                if (refPropertiesProvider != null)
                {
                    // The Cms check is not chained to the type checks below, so a Cms property
                    // whose value type is complex or collection ends up with that view instead of
                    // the Cms one.
                    if (refNamedValue is DesignCmsPropertyVM)
                    {
                        viewModel = new CmsPropertyViewForBindingSourceVM(refEditor.ServicesLocator, refEditor, refUndimmedNamedValue, refBindingServiceClient);
                    }
                    // Subclass choice happens only with a properties provider, since the complex
                    // and collection views receive it in their constructors.
                    if (refNamedValue.Definition.ValueType is DesignComplexTypeVM)
                    {
                        viewModel = new ComplexeValueViewForBindingSourceVM(refEditor.ServicesLocator, refPropertiesProvider, refEditor, refUndimmedNamedValue, refBindingServiceClient);
                    }
                    else if (refNamedValue.Definition.ValueType is DesignCollectionTypeVM)
                    {
                        viewModel = new CollectionValueViewForBindingSourceVM(refEditor.ServicesLocator, refPropertiesProvider, refEditor, refUndimmedNamedValue, refBindingServiceClient);
                    }
                }

                // Plain view for simple values, for a Cms property when no provider is given, or
                // when nothing above matched.
                if (viewModel == null)
                {
                    viewModel = new NamedValueViewForBindingSourceVM(refEditor.ServicesLocator, refEditor, refUndimmedNamedValue, refBindingServiceClient);
                }

                // Marks the view as a template root only for template-context providers whose
                // Properties directly contain this named value.
                if (refPropertiesProvider is TemplateContextPropertiesProviderVM && (refPropertiesProvider as TemplateContextPropertiesProviderVM).Properties.Contains(refNamedValue))
                {
                    viewModel.IsTemplateRoot = true;
                }
            }

            // Null only when the editor has no DesignNamedValue; otherwise a view of some subclass
            // is always returned.
            return viewModel;
        }
        #endregion
    }
}
