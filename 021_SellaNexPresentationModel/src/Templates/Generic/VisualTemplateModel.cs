/*
 * Describes a template for visuals of type T: a visual and a style given as strings, a propagation
 * flag, and two observable collections of conditions and actions. Every property uses the same
 * setter sequence of validate, handle, notify and raise, and validation rejects only an assignment
 * of the current value. The collection setters also move the item added and removed subscriptions
 * from the old collection to the new one, so in-place edits are reported as collection
 * notifications named Conditions and Actions. The constructor creates both collections through
 * these setters, and copying rebuilds them with cloned items.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.ServicesLocator.Interfaces;


using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using System.Collections.Generic;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;

namespace SellaNex.Presentation.Model.Templates.Generic
{
	/// <summary>
	/// Non-generic, memberless base that lets templates be held without naming their visual type.
	/// </summary>
	public class VisualTemplateModel : AbstractModel
	{
	}

    /// <summary>
    /// Typed template for visuals of type T; its conditions and actions must be built for the same
    /// T.
    /// </summary>
    public class VisualTemplateModel<T> : VisualTemplateModel
        where T : VisualModel
    {
        protected string m_refVisual;
        public string Visual
        {
            get { return m_refVisual; }
            set
            {
                string refOldValue = m_refVisual;

                // Assigning the same string again is refused, so none of the four steps below
                // runs.
                if (ValidateVisualChange(refOldValue, value))
                {
                    m_refVisual = value;                                        // Affectation  => Permet d’affecter la nouvelle valeur
                    HandleVisualChanged(refOldValue, m_refVisual);          // HandleChange => Permet d’effectuer des traitements supplémentaires

                    NotifyPropertyChanged("Visual", refOldValue, value); // Notification => Permet de notifier que la propriété a changé
                    RaiseVisualChanged(refOldValue, m_refVisual);        // Raise        => Permet de déclencher l'évènement VisualChanged
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> VisualChanged;      // L'évènement VisualChanged
        protected void RaiseVisualChanged(string refOldValue, string refNewValue)
        {
            if (VisualChanged != null)                                  // On vérifie s'il y a des souscripteurs à l'évènement
                VisualChanged(this,                                     // On déclenche l'évènement en précisant :
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); // -L'ancienne valeur
            //    et la nouvelle
            //     - Args : (This, ancienne valeur, nouvelle valeur)
        }

        protected string m_refStyle;
        public string Style
        {
            get { return m_refStyle; }
            set
            {
                string refOldValue = m_refStyle;

                if (ValidateStyleChange(refOldValue, value))
                {
                    m_refStyle = value;
                    HandleStyleChanged(refOldValue, m_refStyle);

                    NotifyPropertyChanged("Style", refOldValue, value);
                    RaiseStyleChanged(refOldValue, m_refStyle);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> StyleChanged;
        protected void RaiseStyleChanged(string refOldValue, string refNewValue)
        {
            if (StyleChanged != null)
                StyleChanged(this,
                    new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Holds the conditions for T. Replacing the collection through the setter moves the item
        /// event subscriptions, and in-place edits are reported through OnConditionsItemAdded and
        /// OnConditionsItemRemoved.
        /// </summary>
        protected IFWObservableCollectionEx<TemplateConditionModel<T>> m_lstConditions;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<TemplateConditionModel<T>> Conditions
        {
            get { return m_lstConditions; }
            set
            {
                IFWObservableCollectionEx<TemplateConditionModel<T>> refOldValue = m_lstConditions;

                // Assigning the current collection again is refused; a different collection object
                // passes even if it holds the same items.
                if (ValidateConditionsChange(refOldValue, value))
                {
                    m_lstConditions = value;
                    // The hook runs before notification, so when listeners learn of the new
                    // collection, its item events already route to this template.
                    HandleConditionsChanged(refOldValue, m_lstConditions);

                    NotifyPropertyChanged("Conditions", refOldValue, value);
                    RaiseConditionsChanged(refOldValue, m_lstConditions);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<TemplateConditionModel<T>>> ConditionsChanged;
        protected void RaiseConditionsChanged(IFWObservableCollectionEx<TemplateConditionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateConditionModel<T>> refNewValue)
        {
            if (ConditionsChanged != null)
                ConditionsChanged(this,
                    new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<TemplateConditionModel<T>>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Same pattern as Conditions, applied to the template's actions.
        /// </summary>
        protected IFWObservableCollectionEx<TemplateActionModel<T>> m_lstActions;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<TemplateActionModel<T>> Actions
        {
            get { return m_lstActions; }
            set
            {
                IFWObservableCollectionEx<TemplateActionModel<T>> refOldValue = m_lstActions;

                if (ValidateActionsChange(refOldValue, value))
                {
                    m_lstActions = value;
                    HandleActionsChanged(refOldValue, m_lstActions);

                    NotifyPropertyChanged("Actions", refOldValue, value);
                    RaiseActionsChanged(refOldValue, m_lstActions);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<TemplateActionModel<T>>> ActionsChanged;
        protected void RaiseActionsChanged(IFWObservableCollectionEx<TemplateActionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateActionModel<T>> refNewValue)
        {
            if (ActionsChanged != null)
                ActionsChanged(this,
                    new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<TemplateActionModel<T>>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Defaults to true on every new template; copying overwrites it with the source's value.
        /// </summary>
        protected bool m_refPropagateTemplate = true;
        public bool PropagateTemplate
        {
            get { return m_refPropagateTemplate; }
            set
            {
                bool refOldValue = m_refPropagateTemplate;

                if (ValidatePropagateTemplateChange(refOldValue, value))
                {
                    m_refPropagateTemplate = value;                                        // Affectation  => Permet d’affecter la nouvelle valeur
                    HandlePropagateTemplateChanged(refOldValue, m_refPropagateTemplate);          // HandleChange => Permet d’effectuer des traitements supplémentaires

                    NotifyPropertyChanged("PropagateTemplate", refOldValue, m_refPropagateTemplate); // Notification => Permet de notifier que la propriété a changé
                    RaisePropagateTemplateChanged(refOldValue, m_refPropagateTemplate);        // Raise        => Permet de déclencher l'évènement PropagateTemplateChanged
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> PropagateTemplateChanged;      // L'évènement PropagateTemplateChanged
        protected void RaisePropagateTemplateChanged(bool refOldValue, bool refNewValue)
        {
            if (PropagateTemplateChanged != null)                                  // On vérifie s'il y a des souscripteurs à l'évènement
                PropagateTemplateChanged(this,                                     // On déclenche l'évènement en précisant :
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)); // -L'ancienne valeur
            //    et la nouvelle
            //     - Args : (This, ancienne valeur, nouvelle valeur)
        }


        //**********************************************************************************************
        #region Constructors

        public VisualTemplateModel() : base()
        {
            // Don't forget to create every IFWObservableCollection
            Conditions = new IFWObservableCollectionEx<TemplateConditionModel<T>>();
            // Both collections are assigned through their setters, so HandleConditionsChanged and
            // HandleActionsChanged subscribe to their item events from the start; assigning the
            // fields directly would leave item edits unreported.
            Actions = new IFWObservableCollectionEx<TemplateActionModel<T>>();
        }
        #endregion

        //**********************************************************************************************
        #region Event Handlers

        #region Actions

        protected void OnActionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Forwards a removal as a collection notification named "Actions", with the removed
            // item and the position it had.
            NotifyItemRemovedFromCollection("Actions", e.Item, e.Position);
        }

        protected void OnActionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Forwards an addition with the item and its insertion position.
            NotifyItemAddedInCollection("Actions", e.Item, e.Position);
        }

        #endregion

        #region Conditions

        protected void OnConditionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Same forwarding for Conditions, so both collections report through one notification
            // call and differ only by the name passed.
            NotifyItemRemovedFromCollection("Conditions", e.Item, e.Position);
        }

        protected void OnConditionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("Conditions", e.Item, e.Position);
        }

        #endregion

        //**********************************************************************************************
        #region Validation

        protected virtual bool ValidateVisualChange(string refOldValue, string refRequestedValue)
        {
            // Each of these validators refuses only an assignment equal to the current value;
            // overrides can tighten them.
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidateStyleChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateConditionsChange(IFWObservableCollectionEx<TemplateConditionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateConditionModel<T>> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidateActionsChange(IFWObservableCollectionEx<TemplateActionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateActionModel<T>> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual bool ValidatePropagateTemplateChange(bool refOldValue, bool refRequestedValue)
        {
            // For the flag, only a real flip passes: true to false or false to true.
            return refOldValue != refRequestedValue;
        }

        #endregion

        //**********************************************************************************************
        #region HandleChange

        protected virtual void HandleVisualChanged(string refOldValue, string refNewValue)
        {

        }
        /// <summary>
        /// Like HandleVisualChanged, these are empty hooks that run after the new value is stored
        /// and before notification.
        /// </summary>
        protected virtual void HandleStyleChanged(string refOldValue, string refNewValue)
        {

        }
        protected virtual void HandlePropagateTemplateChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected virtual void HandleConditionsChanged(IFWObservableCollectionEx<TemplateConditionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateConditionModel<T>> refNewValue)
        {
            // Detaching from the old collection first means a replaced collection no longer
            // reports its item edits as this template's.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnConditionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnConditionsItemAdded;
            }
            // A null collection is accepted and simply gets no subscriptions.
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnConditionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnConditionsItemAdded;
            }

        }
        protected virtual void HandleActionsChanged(IFWObservableCollectionEx<TemplateActionModel<T>> refOldValue,
                        IFWObservableCollectionEx<TemplateActionModel<T>> refNewValue)
        {
            // Same detach-then-attach step for the Actions collection.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnActionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnActionsItemAdded;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnActionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnActionsItemAdded;
            }
        }

        #endregion
        #endregion

        #region Clone Methods
        protected override void FillPropertiesFrom(object refObj, ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            // The base copies its own state first. Then this level copies Visual, Style,
            // Conditions, PropagateTemplate and Actions through the setters, which raise change
            // events on the copy.
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is VisualTemplateModel<T>)
            {
                VisualTemplateModel<T> _visualContainableTemplate = refObj as VisualTemplateModel<T>;
                Visual = _visualContainableTemplate.Visual;
                Style = _visualContainableTemplate.Style;

                // A fresh collection replaces the current one before any item is added, so each
                // Add below fires OnConditionsItemAdded and a "Conditions" notification. Example:
                // a source with two conditions yields two added notifications on the copy.
                Conditions = new IFWObservableCollectionEx<TemplateConditionModel<T>>();
                // If the source's Conditions is null, the copy still ends up with an empty
                // collection, not null.
                if (_visualContainableTemplate.Conditions != null)
                {
                    foreach (TemplateConditionModel<T> _template in _visualContainableTemplate.Conditions as IEnumerable<TemplateConditionModel<T>>)
                    {
                        // Adds a clone of each condition, made with the same services locator,
                        // instead of the source's instance.
                        Conditions.Add(_template.Clone(refServicesLocator) as TemplateConditionModel<T>);
                    }
                }
                // PropagateTemplate is copied between the two collections, and change events on
                // the copy follow this order.
                PropagateTemplate = _visualContainableTemplate.PropagateTemplate;
                // Same rebuild as for Conditions: a new collection, then one cloned action per
                // source item, each reported as an addition.
                Actions = new IFWObservableCollectionEx<TemplateActionModel<T>>();
                if (_visualContainableTemplate.Actions != null)
                {
                    foreach (TemplateActionModel<T> _template in _visualContainableTemplate.Actions as IEnumerable<TemplateActionModel<T>>)
                    {
                        Actions.Add(_template.Clone(refServicesLocator) as TemplateActionModel<T>);
                    }
                }

                
            }
        }
        #endregion
    }
}
