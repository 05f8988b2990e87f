/*
 * Keeps a gesture trigger's model and a gesture picker in step. Initialize takes the trigger's
 * EventTriggerModel and copies the definition's available gestures into a collection, skipping
 * duplicates. It wraps that collection in a grouped, sorted view for ComboBoxes, then selects the
 * gesture whose name the model currently holds. Later selection changes write the chosen gesture's
 * ModelName into the model's gesture comparison as one undoable action. The m_bDontImpactModel
 * flag, shared by UpdateSelectedGestureDefinition and the selection handler, stops the
 * model-to-selection sync from writing straight back into the model.
 */
using SellaNex.Composer.Common.ViewModels.TriggerEditors;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Utils;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Trigger's editors for TouchGestures and MouseGestures.
    /// </summary>
    public class GestureTriggerEditorVM : TriggerEditorVM
    {
        #region Properties

        #region Experience Manager managment
        /// <summary>
        /// Stays null unless Initialize finds an EventTriggerModel on the trigger, and is set back
        /// to null by Dispose; while null, selection changes never touch a model.
        /// </summary>
        protected EventTriggerModel m_refGestureTriggerModel;
        /// <summary>
        /// TriggerModel for the gesture trigger which is linked to a Trigger in the experience
        /// </summary>
        public EventTriggerModel GestureTriggerModel
        {
            get { return m_refGestureTriggerModel; }
            // Order matters: the handler runs first, then the MVVM notification, then the typed
            // event, so listeners of both see the handler's work already done. Assigning the
            // current instance again does nothing.
            protected set
            {
                // Captured before the assignment so the handler and the event both receive the
                // previous model.
                var oldValue = m_refGestureTriggerModel;

                if (m_refGestureTriggerModel == value)
                    return;

                m_refGestureTriggerModel = value;
                HandleGestureTriggerModelChanged(oldValue, m_refGestureTriggerModel);
                NotifyPropertyChanged("GestureTriggerModel");
                RaiseGestureTriggerModelChanged(oldValue, m_refGestureTriggerModel);
            }
        }
        /// <summary>
        /// Raised each time the property is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<EventTriggerModel> GestureTriggerModelChanged;
        /// <summary>
        /// The null check lets the property change even when nobody subscribes to the event.
        /// </summary>
        protected void RaiseGestureTriggerModelChanged(EventTriggerModel refOldValue, EventTriggerModel refNewValue)
        {
            if (GestureTriggerModelChanged != null)
            {
                GestureTriggerModelChanged(this, new IFWPropertyChangedEventArgs<EventTriggerModel>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region UI Managment
        /// <summary>
        /// Rebuilt by each Initialize call on an EventTriggerModel trigger; holds each available
        /// gesture at most once, in the definition's order.
        /// </summary>
        protected IFWObservableCollection<DesignGestureDefinition> m_refGestureDefinition;
        /// <summary>
        /// Defines the available gesture for this trigger.
        /// </summary>
        public IFWObservableCollection<DesignGestureDefinition> GestureDefinition
        {
            get { return m_refGestureDefinition; }
            set
            {
                if (m_refGestureDefinition == value)
                    return;

                m_refGestureDefinition = value;
                NotifyPropertyChanged("GestureDefinition");
            }
        }
        /// <summary>
        /// Grouping and sorting apply only to this view, so GestureDefinition keeps insertion
        /// order, which the fallback in GetGestureInfoByName relies on.
        /// </summary>
        protected ICollectionView m_refGestureDefinitionView;
        /// <summary>
        /// Defines the available gesture for ComboBoxes.
        /// </summary>
        public ICollectionView GestureDefinitionView
        {
            get { return m_refGestureDefinitionView; }
            set
            {
                if (m_refGestureDefinitionView == value)
                    return;

                m_refGestureDefinitionView = value;
                NotifyPropertyChanged("GestureDefinitionView");
            }
        }

        protected DesignGestureDefinition m_refSelectedGestureDefinition;
        /// <summary>
        /// Defines the currently selected gesture of this editor.
        /// </summary>
        public DesignGestureDefinition SelectedGestureDefinition
        {
            get { return m_refSelectedGestureDefinition; }
            // Public so the ComboBox can bind to it; outside the model sync, each new value is
            // written into the trigger model by HandleSelectedGestureDefinitionChanged.
            set
            {
                var oldValue = m_refSelectedGestureDefinition;

                if (m_refSelectedGestureDefinition == value)
                    return;

                m_refSelectedGestureDefinition = value;
                HandleSelectedGestureDefinitionChanged(oldValue, m_refSelectedGestureDefinition);
                NotifyPropertyChanged("SelectedGestureDefinition");
                RaiseSelectedGestureDefinitionChanged(oldValue, m_refSelectedGestureDefinition);
            }
        }
        /// <summary>
        /// Raised each time the property is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignGestureDefinition> SelectedGestureDefinitionChanged;
        protected void RaiseSelectedGestureDefinitionChanged(DesignGestureDefinition refOldValue, DesignGestureDefinition refNewValue)
        {
            if (SelectedGestureDefinitionChanged != null)
            {
                SelectedGestureDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignGestureDefinition>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Prevents the model from being modified while the selection is synchronized from it.
        /// </summary>
        protected bool m_bDontImpactModel;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Services locator.</param>
        public GestureTriggerEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region Handlers for base class members

        /// <summary>
        /// Empty hook for subclasses, also reached from Dispose with the new value null.
        /// </summary>
        protected virtual void HandleGestureTriggerModelChanged(EventTriggerModel refOldValue, EventTriggerModel refNewValue)
        {
        }
        protected virtual void HandleSelectedGestureDefinitionChanged(DesignGestureDefinition refOldValue, DesignGestureDefinition refNewValue)
        {
            // Skipped while the selection is being synced from the model, and when no model is
            // attached.
            if (!m_bDontImpactModel && GestureTriggerModel != null)
            {
                // Start and stop bracket the operand replacement so it is recorded as one undoable
                // step named after the gesture change.
                UndoHelper.TryStartActionRecording(this.ServicesLocator, "Change gesture trigger's gesture", null, false);

                // The comparison whose right operand carries the gesture name, the same place
                // GetGestureName reads from in UpdateSelectedGestureDefinition.
                ComparisonConditionModel linkedComparison = DesignTouchGestureTriggerDefinitionVM.GetGestureCondition(this.GestureTriggerModel);

                // Replaces the whole operand rather than editing it, e.g. selecting a definition
                // whose ModelName is "X" leaves the comparison's right operand as an explicit
                // value "X".
                linkedComparison.RightOperand = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = refNewValue.ModelName
                    }
                };
                UndoHelper.TryStopActionRecording(this.ServicesLocator, null);
            }
        }

        /// <summary>
        /// Returns the first definition whose ModelName equals strName. If none matches, including
        /// a null name, it returns the first definition in insertion order. It returns null only
        /// when the collection is null or empty.
        /// </summary>
        private DesignGestureDefinition GetGestureInfoByName(string strName)
        {
            if (GestureDefinition != null && GestureDefinition.Count > 0)
            {
                foreach (var objGesture in GestureDefinition)
                {
                    if (objGesture.ModelName == strName)
                        return objGesture;
                }
                // Fallback so an unknown or missing name in the model still shows a selection
                // instead of leaving the picker empty.
                return GestureDefinition[0];
            }
            return null;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the trigger.
        /// </summary>
        /// <param name="refComposite">The design composite that owns the trigger.</param>
        /// <param name="refTrigger">The design trigger.</param>
        public override void Initialize(AbstractDesignCompositeVM refComposite, DesignTriggerVM refTrigger)
        {
            // Called first so DesignTrigger is set before its Definition is read.
            base.Initialize(refComposite, refTrigger);

            // Read only for its AvailableGestures list.
            var triggerDef = this.DesignTrigger.Definition as DesignTouchGestureTriggerDefinitionVM;

            var triggerModel = refTrigger.Model;

            // For any other trigger model type, the gesture model, collection, view and selection
            // stay as they were.
            if (triggerModel is EventTriggerModel)
            {
                this.GestureTriggerModel = triggerModel as EventTriggerModel;

                // Build available gestures
                GestureDefinition = new IFWObservableCollection<DesignGestureDefinition>();
                // With no available gestures, the collection stays empty and the selection
                // resolves to null.
                if (triggerDef.AvailableGestures != null)
                {                    
                    foreach (var objAvailable in triggerDef.AvailableGestures)
                        if (!GestureDefinition.Contains(objAvailable))
                            GestureDefinition.Add(objAvailable);
                }

                // ListCollectionView follows later changes to GestureDefinition, so the view needs
                // no rebuild when items are added.
                GestureDefinitionView = new ListCollectionView(GestureDefinition);
                // Grouped by Category, then sorted by Category and DisplayedName within the view,
                // so the ComboBox lists gestures grouped and alphabetized.
                GestureDefinitionView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
                GestureDefinitionView.SortDescriptions.Add(new SortDescription("Category", ListSortDirection.Ascending));
                GestureDefinitionView.SortDescriptions.Add(new SortDescription("DisplayedName", ListSortDirection.Ascending));

                // Last, because the lookup needs both the gesture model and the filled collection.
                UpdateSelectedGestureDefinition();
            }
        }

        /// <summary>
        /// Shows the model's current gesture in the selection without recording an undo action or
        /// rewriting the comparison. The change events for SelectedGestureDefinition are still
        /// raised.
        /// </summary>
        protected void UpdateSelectedGestureDefinition()
        {
            m_bDontImpactModel = true;
            var strGesture = DesignTouchGestureTriggerDefinitionVM.GetGestureName(this.GestureTriggerModel);
            this.SelectedGestureDefinition = GetGestureInfoByName(strGesture);
            // Cleared right after, so later user selections write to the model again.
            m_bDontImpactModel = false;
        }

        /// <summary>
        /// Dispose implementation
        /// </summary>
        public override void Dispose()
        {
            // Clearing the model first raises the gesture-model handler and event with the old
            // model and null, before the base class releases its own links.
            this.GestureTriggerModel = null;
            base.Dispose();
        }
        #endregion
    }
}
