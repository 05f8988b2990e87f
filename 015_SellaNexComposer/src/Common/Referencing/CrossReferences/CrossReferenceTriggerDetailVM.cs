/*
 * View model for one trigger in a cross-reference listing. It pairs a trigger with its owning
 * composite, shows the trigger's name and icon, and keeps a synchronized collection of per-action
 * detail view models. Setting Trigger rebuilds that collection and the name and icon. Setting
 * Composite moves a named reference from the old composite to the new one. A selection service
 * taken from the services locator drives IsSelected through its SelectionChanged event, and the
 * ShowTriggerDetails command pushes the composite and trigger into that selection. Dispose clears
 * both references, which releases the collection and the composite reference, and then
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    #region CrossReferenceTriggerDetailVM

    public class CrossReferenceTriggerDetailVM : IFWViewModel
    {
        #region Members

        #region Composite

        /// <summary>
        /// Composite that owns the trigger; also handed to every action detail created for the
        /// Actions collection.
        /// </summary>
        protected DesignLocalCompositeVM m_refComposite;
        public DesignLocalCompositeVM Composite
        {
            get
            {
                return m_refComposite;
            }
            // Every property setter here follows the same order: store the new value, run the
            // Handle hook, raise PropertyChanged, then raise the typed event with old and new
            // values. Assigning the current value does nothing, so no duplicate notifications
            // occur.
            set
            {
                DesignLocalCompositeVM refOldValue = m_refComposite;

                if (m_refComposite != value)
                {
                    m_refComposite = value;
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        /// <summary>
        /// Typed change event carrying both old and new composite, unlike PropertyChanged, which
        /// carries only the name.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // With no subscribers the event is skipped.
            if (CompositeChanged != null)
            {
                CompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Trigger being shown; Actions is non-null exactly while this is non-null, which
        /// HandleTriggerChanged relies on.
        /// </summary>
        protected DesignTriggerVM m_refTrigger;
        public DesignTriggerVM Trigger
        {
            get
            {
                return m_refTrigger;
            }
            set
            {
                DesignTriggerVM refOldValue = m_refTrigger;

                if (m_refTrigger != value)
                {
                    m_refTrigger = value;
                    HandleTriggerChanged(refOldValue, m_refTrigger);
                    NotifyPropertyChanged("Trigger");
                    RaiseTriggerChanged(refOldValue, m_refTrigger);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignTriggerVM> TriggerChanged;

        protected void RaiseTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (TriggerChanged != null)
            {
                TriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region TriggerName

        protected string m_refTriggerName;
        public string TriggerName
        {
            get
            {
                return m_refTriggerName;
            }
            set
            {
                string refOldValue = m_refTriggerName;

                // String inequality compares by value, so assigning an equal string with a
                // different instance raises nothing.
                if (m_refTriggerName != value)
                {
                    m_refTriggerName = value;
                    HandleTriggerNameChanged(refOldValue, m_refTriggerName);
                    NotifyPropertyChanged("TriggerName");
                    RaiseTriggerNameChanged(refOldValue, m_refTriggerName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TriggerNameChanged;

        protected void RaiseTriggerNameChanged(string refOldValue, string refNewValue)
        {
            if (TriggerNameChanged != null)
            {
                TriggerNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region TriggerIcon

        protected string m_refTriggerIcon;
        public string TriggerIcon
        {
            get
            {
                return m_refTriggerIcon;
            }
            set
            {
                string refOldValue = m_refTriggerIcon;

                if (m_refTriggerIcon != value)
                {
                    m_refTriggerIcon = value;
                    HandleTriggerIconChanged(refOldValue, m_refTriggerIcon);
                    NotifyPropertyChanged("TriggerIcon");
                    RaiseTriggerIconChanged(refOldValue, m_refTriggerIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TriggerIconChanged;

        protected void RaiseTriggerIconChanged(string refOldValue, string refNewValue)
        {
            if (TriggerIconChanged != null)
            {
                TriggerIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion
        
        #region Actions

        /// <summary>
        /// Detail view models mirrored from the trigger's own Actions collection; rebuilt each time
        /// Trigger changes.
        /// </summary>
        protected IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> m_refActions;
        [IFWRegisterChildrenCollection()]
        public IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> Actions
        {
            get
            {
                return m_refActions;
            }
            set
            {
                IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> refOldValue = m_refActions;

                if (m_refActions != value)
                {
                    m_refActions = value;
                    HandleActionsChanged(refOldValue, m_refActions);
                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM>> ActionsChanged;

        protected void RaiseActionsChanged(IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> refOldValue, IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsSelected

        protected bool m_refIsSelected;
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            // Raises only PropertyChanged and has no typed event, unlike the properties above.
            set
            {
                bool refOldValue = m_refIsSelected;

                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        #region TriggerIsSelected
        protected bool m_refTriggerIsSelected;
        /// <summary>
        /// Mirrors the trigger's own IsSelected flag, refreshed by UpdateIsSelected.
        /// </summary>
        public bool TriggerIsSelected
        {
            get
            {
                return m_refTriggerIsSelected;
            }
            set
            {
                bool refOldValue = m_refTriggerIsSelected;

                if (m_refTriggerIsSelected != value)
                {
                    m_refTriggerIsSelected = value;
                    HandleTriggerIsSelectedChanged(refOldValue, m_refTriggerIsSelected);
                    NotifyPropertyChanged("TriggerIsSelected");
                }
            }
        }
        #endregion

        /// <summary>
        /// Resolved in the constructor and set to null in Dispose; UpdateIsSelected checks for null
        /// because it also runs before this is assigned.
        /// </summary>
        protected ISelectionService m_refSelectionService;

        #region CommandsDefinition

        public IFWDelegateCommand ShowTriggerDetails { get; protected set; }

        #endregion


        #region Service Locator

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        #endregion




        #region Constructor

        /// <summary>
        /// ServicesLocator and Composite are set before Trigger because setting Trigger builds the
        /// Actions collection, whose factory reads both. This object subscribes to SelectionChanged
        /// here, so it must be disposed to unsubscribe.
        /// </summary>
        public CrossReferenceTriggerDetailVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignTriggerVM refTrigger)
        {
            this.ServicesLocator = refServicesLocator;
            this.Composite = refComposite;
            this.Trigger = refTrigger;

            m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            m_refSelectionService.SelectionChanged += this.OnSelectionChanged;

            ShowTriggerDetails = new IFWDelegateCommand(ExecuteShowTriggerDetails, CanExecuteShowTriggerDetails);
            // Needed again because the UpdateIsSelected call inside HandleTriggerChanged ran while
            // the selection service was still null, which left IsSelected unset.
            UpdateIsSelected();
        }

        #endregion




        #region Util

        /// <summary>
        /// Selects the composite and the trigger together, composite first, so the selection
        /// service receives both at once.
        /// </summary>
        public void ExecuteShowTriggerDetails(object objParam)
        {
            if (Trigger != null && CanExecuteShowTriggerDetails(objParam))
            {
                // Add selection of composite
                List<ISelectableObject> refSelectedObjects = new List<ISelectableObject>();
                refSelectedObjects.Add(Composite);
                refSelectedObjects.Add(Trigger);
                
                m_refSelectionService.Select(refSelectedObjects, true);
            }
        }

        /// <summary>
        /// Only the trigger is checked; a null Composite does not disable the command.
        /// </summary>
        public bool CanExecuteShowTriggerDetails(object objParam)
        {
            return (Trigger != null);
        }

        #endregion




        #region Handling of Notifications

        /// <summary>
        /// Removes the reference key from the old composite and adds it to the new one. This way,
        /// each composite this view model points at holds one reference under this key while it is
        /// set.
        /// </summary>
        protected virtual void HandleCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference("CRTDt_C");
            }

            if(refNewValue != null)
            {
                refNewValue.AddReference("CRTDt_C");
            }
        }

        /// <summary>
        /// Runs after the field already holds refNewValue, so this.Trigger inside equals
        /// refNewValue.
        /// </summary>
        protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Disposes the old collection before replacing it; setting Actions to null also
                // raises ActionsChanged for listeners.
                Actions.Dispose();
                Actions = null;
                TriggerName = "";
            }

            if (refNewValue != null)
            {
                // Binds to the new trigger's "Actions" property using the three delegates below as
                // filter, factory and finalizer.
                Actions = new IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM>(refNewValue, "Actions", ActionDetailEvaluationDelegate, CreateActionDetailForDesignAction, FinalizeRemoveActionDetail);
                TriggerName = this.Trigger.Definition.Name;
                TriggerIcon = this.Trigger.Definition.Icon;
            }

            // Selection depends on which trigger is shown, so it is recomputed after every trigger
            // change, including a change to null.
            UpdateIsSelected();
        }

        protected virtual void HandleTriggerNameChanged(string refOldValue, string refNewValue)
        {

        }

        protected virtual void HandleTriggerIconChanged(string refOldValue, string refNewValue)
        {

        }

        protected virtual void HandleActionsChanged(IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> refOldValue, IFWSynchronizedCollection<DesignActionVM, CrossReferenceActionDetailVM> refNewValue)
        {
        }

        #endregion



        #region Collection Handling

        /// <summary>
        /// Accepts every source action, so each action of the trigger gets a detail; override to
        /// filter.
        /// </summary>
        protected virtual bool ActionDetailEvaluationDelegate(DesignActionVM refSource)
        {
            return true;
        }

        /// <summary>
        /// Each detail receives the same locator and the composite current at creation time.
        /// </summary>
        protected virtual CrossReferenceActionDetailVM CreateActionDetailForDesignAction(DesignActionVM refSource)
        {
            return new CrossReferenceActionDetailVM(this.ServicesLocator, this.Composite, refSource);
        }

        /// <summary>
        /// Details removed from the collection are disposed here, since the collection created
        /// them.
        /// </summary>
        protected virtual void FinalizeRemoveActionDetail(CrossReferenceActionDetailVM refElement)
        {
            refElement.Dispose();
        }

        #endregion

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            
        }

        protected virtual void HandleTriggerIsSelectedChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// IsSelected becomes true when the selection holds the trigger itself or any
        /// DesignActionVM whose Trigger is this trigger. For example, if the selection holds one
        /// action of this trigger, the query yields 1 item and IsSelected is true; if it holds only
        /// another trigger's actions, it yields 0 and IsSelected is false.
        /// </summary>
        protected void UpdateIsSelected()
        {
            if (m_refSelectionService != null)
            {
                var refSelectedDesignActions = from item in m_refSelectionService.Selection
                    where item == this.Trigger || (item is DesignActionVM && (item as DesignActionVM).Trigger == this.Trigger)
                    select item;
                IsSelected = (refSelectedDesignActions.Count() != 0);
            }
            // Takes a snapshot of the trigger's own flag; it changes here only on a selection
            // change or a trigger change.
            if (this.Trigger != null)
            {
                TriggerIsSelected = this.Trigger.IsSelected;
            }
        }

        /// <summary>
        /// Handler subscribed in the constructor; recomputes both selection flags on every
        /// selection change.
        /// </summary>
        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateIsSelected();
        }

        /// <summary>
        /// Clearing Composite removes its reference and clearing Trigger disposes the Actions
        /// collection, both through the Handle hooks. The handler is removed before base disposal
        /// so the service stops calling into this object.
        /// </summary>
        public override void Dispose()
        {
            Composite = null;
            Trigger = null;

            if (m_refSelectionService != null)
            {
                m_refSelectionService.SelectionChanged -= OnSelectionChanged;
                m_refSelectionService = null;
            }

            base.Dispose();
        }
    }
    #endregion
}
