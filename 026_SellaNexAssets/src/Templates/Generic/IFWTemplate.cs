/*
 * These templates test a visual against a list of conditions and, when all pass, run a list of
 * actions on it. The non-generic base gives callers a type-free IsMatching and Apply, plus the
 * services locator and a RequestApplyTemplate event. The generic class holds the conditions and
 * actions in observable collections. The template keeps one reference on each condition and action
 * it holds and pushes its services locator to each of them. It also listens to every action's
 * ActionChanged, so a change inside an action becomes RequestApplyTemplate. These links are set up
 * and torn down for items added to or removed from a collection, and also when a whole collection
 * is swapped.
 */
using System;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic
{
	public abstract class IFWTemplate : IFWTreeViewModel
	{
		protected IIFWServicesLocator m_refServicesLocator;

		/// <summary>
		/// This takes the base visual type, so callers need not know the template's type parameter.
		/// </summary>
		public abstract bool IsMatching(IFWVisualVM refCandidate, IFWTemplateContext refContext);

		public abstract IFWTemplatesApplyResult Apply(IFWVisualVM refVisual, IFWTemplateContext refContext);

		public IIFWServicesLocator ServicesLocator
		{
			get { return m_refServicesLocator; }
			set
			{
				var refOldValue = m_refServicesLocator;

				if (m_refServicesLocator != value)
				{
					m_refServicesLocator = value;

					// This runs before the notification; the generic subclass uses it to pass the
					// new locator to every condition and action.
					HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

					NotifyPropertyChanged("ServicesLocator");
				}
			}
		}

		public bool PropagateTemplate { get; set; }


		/// <summary>
		/// This is raised when one of the template's actions changes, telling listeners the
		/// template should be applied again.
		/// </summary>
		public event EventHandler RequestApplyTemplate;
		protected void RaiseRequestApplyTemplate()
		{
			var refDelegate = RequestApplyTemplate;

			if (refDelegate != null)
			{
				refDelegate(this, EventArgs.Empty);
			}
		}

		protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{

		}
	}
}

namespace SellaNex.Assets.Templates.Generic
{
    using Events;
    using SellaNex.Events;
    using Infos;
    using SellaNex.MVVM.ViewModel;
    using Actions;
    using Conditions;
    using SellaNex.SystemCore;
    using Visuals;

    public abstract class IFWTemplate<T> : IFWTemplate where T : IFWVisualVM
    {
        /// <summary>
        /// This is replaced only through the Conditions setter, which moves event handlers and
        /// references from the old collection to the new one.
        /// </summary>
        protected IFWObservableCollection<IFWTemplateCondition<T>> m_refConditions;
        public IFWObservableCollection<IFWTemplateCondition<T>> Conditions
        {
            get { return m_refConditions; }

            set
            {
                IFWObservableCollection<IFWTemplateCondition<T>> refOldValue = m_refConditions;
                if (m_refConditions != value)
                {
                    m_refConditions = value;
                    HandleConditionsChanged(refOldValue, m_refConditions);
                    NotifyPropertyChanged("Conditions");
                    RaiseConditionsChanged(refOldValue, m_refConditions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWTemplateCondition<T>>> ConditionsChanged;

        protected void RaiseConditionsChanged(IFWObservableCollection<IFWTemplateCondition<T>> refOldValue,
                                              IFWObservableCollection<IFWTemplateCondition<T>> refNewValue)
        {
            if (ConditionsChanged != null)
            {
                ConditionsChanged(this,
                                  new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWTemplateCondition<T>>>(
                                      refOldValue, refNewValue));
            }
        }

        protected IFWObservableCollection<IFWTemplateAction<T>> m_refActions;
        public IFWObservableCollection<IFWTemplateAction<T>> Actions
        {
            get { return m_refActions; }

            set
            {
                IFWObservableCollection<IFWTemplateAction<T>> refOldValue = m_refActions;
                if (m_refActions != value)
                {
                    m_refActions = value;
                    HandleActionsChanged(refOldValue, m_refActions);
                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWTemplateAction<T>>> ActionsChanged;

        protected void RaiseActionsChanged(IFWObservableCollection<IFWTemplateAction<T>> refOldValue, 
                                           IFWObservableCollection<IFWTemplateAction<T>> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWTemplateAction<T>>>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// A newly added condition gets the template's reference and the current locator, so it can
        /// resolve its lookups.
        /// </summary>
        private void OnConditionsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTemplateCondition<T> refCondition = e.Param as IFWTemplateCondition<T>;
            if (refCondition != null)
            {
                refCondition.AddReference();
                refCondition.ServicesLocator = ServicesLocator;
            }
        }

        /// <summary>
        /// This reverses OnConditionsItemAdded: the locator is cleared before the reference is
        /// released.
        /// </summary>
        private void OnConditionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTemplateCondition<T> refCondition = e.Param as IFWTemplateCondition<T>;
            if (refCondition != null)
            {
                refCondition.ServicesLocator = null;
                refCondition.RemoveReference();
            }
        }

        /// <summary>
        /// Besides setting the reference and the locator, this subscribes to ActionChanged, so
        /// edits in the action reach OnActionChanged.
        /// </summary>
        private void OnActionsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTemplateAction<T> refAction = e.Param as IFWTemplateAction<T>;
            if (refAction != null)
            {
                refAction.AddReference();
                refAction.ActionChanged += OnActionChanged;
                refAction.ServicesLocator = ServicesLocator;
            }
        }

        private void OnActionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IFWTemplateAction<T> refAction = e.Param as IFWTemplateAction<T>;
            if (refAction != null)
            {
                refAction.ActionChanged -= OnActionChanged;
                refAction.ServicesLocator = null;
                refAction.RemoveReference();
            }
        }

        /// <summary>
        /// Assigning through the setters runs HandleConditionsChanged and HandleActionsChanged, so
        /// the empty collections already have their item handlers attached.
        /// </summary>
        public IFWTemplate()
        {
            Conditions = new IFWObservableCollection<IFWTemplateCondition<T>>();
            Actions = new IFWObservableCollection<IFWTemplateAction<T>>();
        }

        /// <summary>
        /// This pushes the property value, which already holds refNewValue, to every child; each
        /// child's own setter skips the work if it already has that locator.
        /// </summary>
        protected override void HandleServicesLocatorChanged(ServicesLocator.Interfaces.IIFWServicesLocator refOldValue, ServicesLocator.Interfaces.IIFWServicesLocator refNewValue)
        {
            if (Conditions != null)
            {
                foreach (var condition in Conditions)
                {
                    condition.ServicesLocator = ServicesLocator;
                }
            }

            if (Actions != null)
            {
                foreach (var action in Actions)
                {
                    action.ServicesLocator = ServicesLocator;
                }
            }
        }

        /// <summary>
        /// This detaches from the old collection before attaching to the new one. Assigning the
        /// same instance never reaches here, because the setter compares references.
        /// </summary>
        protected virtual void HandleConditionsChanged(IFWObservableCollection<IFWTemplateCondition<T>> refOldValue, IFWObservableCollection<IFWTemplateCondition<T>> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnConditionsItemAdded;
                refOldValue.ItemRemoved -= OnConditionsItemRemoved;

                // Like actions, conditions are released on a swap and the new ones referenced
                // below, so each condition held by the current collection carries one reference
                // from this template.
                foreach (IFWTemplateCondition<T> _condition in refOldValue)
                {
                    _condition.ServicesLocator = null;
                    _condition.RemoveReference();
                }
            }

            if(refNewValue != null)
            {
                refNewValue.ItemAdded += OnConditionsItemAdded;
                refNewValue.ItemRemoved += OnConditionsItemRemoved;

                foreach(IFWTemplateCondition<T> _condition in refNewValue)
                {
                    _condition.AddReference();
                    _condition.ServicesLocator = ServicesLocator;
                }
            }
        }

        protected virtual void HandleActionsChanged(IFWObservableCollection<IFWTemplateAction<T>> refOldValue, IFWObservableCollection<IFWTemplateAction<T>> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnActionsItemAdded;
                refOldValue.ItemRemoved -= OnActionsItemRemoved;

                // Each action leaving with the old collection loses the template's reference, its
                // ActionChanged link and its locator, as OnActionsItemRemoved does for a single
                // item.
                foreach (IFWTemplateAction<T> _action in refOldValue)
                {
                    _action.RemoveReference();
                    _action.ActionChanged -= OnActionChanged;
                    _action.ServicesLocator = null;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnActionsItemAdded;
                refNewValue.ItemRemoved += OnActionsItemRemoved;

                foreach (IFWTemplateAction<T> _action in refNewValue)
                {
                    _action.AddReference();
                    _action.ActionChanged += OnActionChanged;
                    _action.ServicesLocator = ServicesLocator;
                }
            }
        }

        /// <summary>
        /// Any action's change becomes a request to apply this template again.
        /// </summary>
        private void OnActionChanged(object sender, System.EventArgs eventArgs)
        {
            RaiseRequestApplyTemplate();
        }

        /// <summary>
        /// Visuals of another type never match. With an empty Conditions collection, every T
        /// matches. Conditions are checked in order, and the first failure stops the loop.
        /// </summary>
        public override bool IsMatching(IFWVisualVM refCandidate, IFWTemplateContext refContext)
        {
            if (!(refCandidate is T))
            {
                return false;
            }

            foreach (IFWTemplateCondition<T> _condition in Conditions)
            {
                if (!_condition.MatchesCondition((T)refCandidate, refContext))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only a matching visual is changed. Actions run in collection order, and each result is
        /// merged into a fresh result with Combine.
        /// </summary>
        public override IFWTemplatesApplyResult Apply(IFWVisualVM refVisual, IFWTemplateContext refContext)
        {
            if (IsMatching(refVisual, refContext))
            {
                IFWTemplatesApplyResult refResult;
                IFWTemplatesApplyResult refFinalResult = new IFWTemplatesApplyResult();

                foreach (IFWTemplateAction<T> _action in Actions)
                {
                    refResult = _action.Apply((T)refVisual, refContext);

                    refFinalResult.Combine(refResult);
                }

                return refFinalResult;
            }

            return IFWTemplatesApplyResult.EmptyResult;
        }

        public override void Dispose()
        {
            // Clearing the locator first pushes null to every condition and action while the
            // template still holds them.
            ServicesLocator = null;
            Conditions.Clear();
            Actions.Clear();

            // Setting each collection to null runs its change handler, which detaches the item
            // events and releases the references of any items still in it.
            Conditions = null;
            Actions = null;

            base.Dispose();
        }
    }
}
