using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// A named action that holds other actions; because it is itself an ActionModel, groups can be
    /// nested and carry their own Delay.
    /// </summary>
    public class ActionsGroupModel : ActionModel
    {
        #region Events
        /// <summary>
        /// Event generated when changing the value of Name property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> NameChanged;
        /// <summary>
        /// Event generated when changing the value of Actions property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ActionModel>> ActionsChanged;
        #endregion

        #region Protected methods
        /// <summary>
        /// Call the notification event for the Name property.
        /// </summary>
        /// <param name="refOldValue">Old value of Name</param>
        /// <param name="refNewValue">New value of Name</param>
        protected void RaiseNameChanged(String refOldValue, String refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called when the Name property is modified. 
        /// Override it in derived class, to validate or not the modification on the Name property.
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">The requested value of the property</param>
        /// <returns>True if the property change is allowed, otherwise false</returns>
        protected virtual bool ValidateNameChange(String refOldValue, String refRequestedValue)
        {
            // String equality by value, so setting an equal name triggers no notification.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called when the Name property is modified.
        /// You can override this method in a derived class, to change the value in this case.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleNameChanged(String refOldValue, String refNewValue)
        {
        }
        /// <summary>
        /// Call the notification event for the Actions property.
        /// </summary>
        /// <param name="refOldValue">Old value of Actions</param>
        /// <param name="refNewValue">New value of Actions</param>
        protected void RaiseActionsChanged(IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ActionModel>>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called when the Actions property is modified. 
        /// Override it in derived class, to validate or not the modification on the Actions property.
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">The requested value of the property</param>
        /// <returns>True if the property change is allowed, otherwise false</returns>
        protected virtual bool ValidateActionsChange(IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refRequestedValue)
        {
            // Reference comparison: only a different collection instance counts as a change, not
            // edits inside the same collection.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called when the Actions property is modified.
        /// You can override this method in a derived class, to change the value in this case.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleActionsChanged(IFWObservableCollectionEx<ActionModel> refOldValue, IFWObservableCollectionEx<ActionModel> refNewValue)
        {
            #region DETACH OLD HANDLER
            // Detaching from the old collection stops it from still raising item notifications for
            // this group after it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnActionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnActionsItemAdded;
            }
            #endregion

            #region ATTACH NEW HANDLER
            // A null collection is allowed here; it simply gets no handlers, though other members
            // of this class use Actions without a null check.
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnActionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnActionsItemAdded;
            }
            #endregion
        }
        #endregion

        #region Property(ies)
        /// <summary>
        /// Property field Name.
        /// </summary>
        protected string m_strName;
        /// <summary>
        /// Property field Actions.
        /// </summary>
        protected IFWObservableCollectionEx<ActionModel> m_refActions;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionsGroupModel()
        {
            // Set through the property, not the field, so the item add and remove handlers are
            // attached to the initial collection.
            Actions = new IFWObservableCollectionEx<ActionModel>();

            // Listens for the bubbling obsolete-action event raised by child actions, so an action
            // can ask its enclosing group to drop it.
            AddTreeEventHandler(ObsoleteActionNotifiedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<ActionModel>>(OnObsoleteActionNotified));
        }
        #endregion

        #region IFW TreeView

        /// <summary>
        /// Gets or sets property Name.
        /// </summary>
        public String Name
        {
            get { return m_strName; }
            set
            {
                string refOldValue = m_strName;

                if (ValidateNameChange(refOldValue, value))
                {
                    // Names are interned so groups with equal names share one string instance;
                    // interning happens after validation, so the comparison uses the raw value.
                    m_strName = (value == null) ? null : String.Intern(value);
                    HandleNameChanged(refOldValue, m_strName);
                    NotifyPropertyChanged("Name", refOldValue, m_strName);
                    RaiseNameChanged(refOldValue, m_strName);
                }
            }
        }
        /// <summary>
        /// Gets or sets property Actions.
        /// </summary>
        /// <value>
        /// The  collection.
        /// </value>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ActionModel> Actions
        {
            get { return m_refActions; }
            set
            {
                IFWObservableCollectionEx<ActionModel> refOldValue = m_refActions;

                if (ValidateActionsChange(refOldValue, value))
                {
                    m_refActions = value;
                    HandleActionsChanged(refOldValue, m_refActions);
                    // Unlike Name, this notification carries no old and new values; those are
                    // passed only through ActionsChanged.
                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }
        #endregion

        #region events handlers
        public void OnObsoleteActionNotified(IFWTreeViewModel source, IFWTreeEventArgs<ActionModel> e)
        {
            // Remove does nothing when the action is not in this group; propagation is stopped
            // regardless, so only the nearest group reacts.
            Actions.Remove(e.Param);
            e.IsPropagating = false;
        }
        /// <summary>
        /// Method handling the ItemRemovedWithExtendedInfos event of the IFWObservableCollectionEx instance.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Relays collection changes as item-level notifications carrying the position, instead
            // of a whole-property change.
            NotifyItemRemovedFromCollection("Actions", e.Item, e.Position);
        }
        /// <summary>
        /// Method handling the ItemAddedWithExtendedInfos event of the IFWObservableCollectionEx instance.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnActionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("Actions", e.Item, e.Position);
        }
        #endregion


        #region Other
        /// <summary>
        /// Fill member of this instance with the copy of second instance passed in parameter.
        /// </summary>
        /// <param name="refObj">Instance of this class to copy.</param>
        /// <param name="refServicesLocator">Service locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ActionsGroupModel)
            {
                ActionsGroupModel refActionsGroupModel = refObj as ActionsGroupModel;

                Name = refActionsGroupModel.Name;

                // A fresh collection is always assigned, so the copy never shares the source list,
                // and the setter rewires the item handlers onto it.
                Actions = new IFWObservableCollectionEx<ActionModel>();

                if (refActionsGroupModel.Actions != null)
                {
                    // Each child is cloned with the same locator, giving a deep copy of nested
                    // groups as well.
                    foreach (ActionModel pActionModelItem in refActionsGroupModel.Actions)
                        Actions.Add(pActionModelItem.Clone(refServicesLocator) as ActionModel);
                }
            }
        }
        /// <summary>
        /// Remove an Action model from the Actions collection
        /// </summary>
        public void RemoveAction(ActionModel refActionModel)
        {
            if (Actions.Contains(refActionModel))
            {
                // The action is prepared for removal before it leaves the collection, and only
                // when it is actually a member.
                refActionModel.PrepareRemoving();
                Actions.Remove(refActionModel);
            }
        }
        #endregion
    }
}
