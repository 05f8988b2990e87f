/*
 * Tree-node view models for a selector: a node that invokes a service action on a target
 * composite, a node whose selection resets the selection, a node that holds a chosen composite,
 * and a record pairing a category with asset items. Every property setter runs in the same order:
 * it captures the old value, stores the new one, runs a Handle hook for side effects, then raises
 * the property-changed notification and a typed event carrying the old and new values. Composites
 * held by a node get AddReference when assigned and RemoveReference under the same key when
 * replaced. Dispose sets those properties to null, so the matching RemoveReference runs before
 * base disposal.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel.Selector
{
    #region Invoke Service Action

    /// <summary>
    /// Node corresponding to a service action node in the binding library
    /// <para>Define the service action and its target</para>
    /// </summary>
    public class InvokeServiceActionNodeVM : TreeNodeVM, ILabelledNode
    {
        #region Label

        protected string m_refLabel;

        /// <summary>
        /// Raised only when the label really changes, with both the previous and the new text.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LabelChanged;

        /// <summary>
        /// Label of the node
        /// </summary>
        public string Label
        {
            get { return m_refLabel; }
            set
            {
                // The old value is captured before assignment so that LabelChanged can report it.
                string stOldValue = m_refLabel;
                // Strings compare by value, so assigning equal text raises no notification.
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(stOldValue, m_refLabel);
                }
            }
        }

        /// <summary>
        /// Method invoked after a change of the LabelProp
        /// </summary>
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers the event is null, so the check avoids a NullReferenceException.
            if (LabelChanged != null)
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion

        #region ActionDefinitionProp

        protected DesignActionDefinitionVM m_refActionDefinition;

        public event IFWPropertyChangedEventHandler<DesignActionDefinitionVM> ActionDefinitionChanged;

        /// <summary>
        /// Invoked referring services action definition
        /// </summary>
        public DesignActionDefinitionVM ActionDefinition
        {
            get { return m_refActionDefinition; }
            set
            {
                // The field is written before the hook runs, so HandleActionDefinitionChanged can
                // read the new value through the ActionDefinition property.
                DesignActionDefinitionVM refOldValue = m_refActionDefinition;
                if (m_refActionDefinition != value)
                {
                    m_refActionDefinition = value;
                    // The hook runs before this property's own notifications. Setting a definition
                    // named "Play" therefore raises the Label notifications for "Play" before
                    // ActionDefinitionChanged fires.
                    HandleActionDefinitionChanged(refOldValue, m_refActionDefinition);
                    NotifyPropertyChanged("ActionDefinition");
                    RaiseActionDefinitionChanged(refOldValue, m_refActionDefinition);
                }
            }
        }

        /// <summary>
        /// Method invoked after a change of the ActionDefinitionProp
        /// </summary>
        protected void RaiseActionDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            if (ActionDefinitionChanged != null)
                ActionDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignActionDefinitionVM>(refOldValue, refNewValue));
        }

        #endregion

        #region TargetProp

        protected AbstractDesignCompositeVM m_refTarget;

        public event IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> TargetChanged;

        /// <summary>
        /// Composite target of the action
        /// </summary>
        public AbstractDesignCompositeVM Target
        {
            get { return m_refTarget; }
            set
            {
                AbstractDesignCompositeVM refOldValue = m_refTarget;
                // Assigning the same instance again does nothing, so AddReference is not repeated
                // for one target.
                if (m_refTarget != value)
                {
                    m_refTarget = value;
                    // Replacing target A with B calls A.RemoveReference, then B.AddReference, then
                    // raises the notifications.
                    HandleTargetChanged(refOldValue, m_refTarget);
                    NotifyPropertyChanged("Target");
                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        /// <summary>
        /// Method invoked after a change of the TargetProp
        /// </summary>
        protected void RaiseTargetChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if (TargetChanged != null)
                TargetChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignCompositeVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refActionDefinition">Action definition of the scene service</param>
        public InvokeServiceActionNodeVM(DesignActionDefinitionVM refActionDefinition, AbstractDesignCompositeVM refTarget)
        {
            // ActionDefinition must be set first and must not be null, because the Group
            // assignment reads its SubCategory. A null refActionDefinition throws a
            // NullReferenceException there. A blank or whitespace SubCategory leaves Group null.
            ActionDefinition = refActionDefinition;
            Target = refTarget;

            //Set Category of the item
            Group = !string.IsNullOrWhiteSpace(ActionDefinition.SubCategory) ? ActionDefinition.SubCategory : null;
        }

        #endregion

        #region HandleActionDefinitionChanged

        /// <summary>
        /// Method invoked after a change of the ActionDefinitionProp
        /// </summary>
        protected virtual void HandleActionDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            // A null definition leaves Label unchanged, so the node keeps its last label after
            // Dispose.
            if (refNewValue != null)
            {
                Label = ActionDefinition.Name;
            }
        }

        #endregion

        #region HandleTargetChanged

        /// <summary>
        /// Method invoked after a change of the TargetProp
        /// </summary>
        protected virtual void HandleTargetChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // The same key is used for removal and addition, so every reference added for a target
            // is released when the target is replaced or cleared.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("ISAcN_Ta");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("ISAcN_Ta");
            }
        }

        #endregion

        #region HandleIsSelectedChanged

        /// <summary>
        /// The base handling runs first. Only a change to selected raises the event, which carries
        /// the current action and target; deselection raises nothing.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
            if (refNewValue)
            {
                RaiseEvent(new InvokeServiceActionSelectedEventArgs(this, ActionDefinition, Target));
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clearing through the setters runs the hooks: the target's reference is removed, and
        /// ActionDefinitionChanged and TargetChanged fire before base disposal.
        /// </summary>
        public override void Dispose()
        {
            ActionDefinition = null;
            Target = null;
            base.Dispose();
        }

        #endregion
    }

    #endregion

    #region Common

    /// <summary>
    /// Class allows to reset the selection from the selector
    /// </summary>
    public class NoSelectionNodeVM : TreeNodeVM, ILabelledNode
    {
        #region Label

        protected string m_refLabel;

        public event IFWPropertyChangedEventHandler<string> LabelChanged;

        /// <summary>
        /// Label of the node
        /// </summary>
        public string Label
        {
            get { return m_refLabel; }
            set
            {
                string stOldValue = m_refLabel;
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(stOldValue, m_refLabel);
                }
            }
        }

        /// <summary>
        /// Method invoked after a change of the LabelProp
        /// </summary>
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            if (LabelChanged != null)
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion

        /// <summary>
        /// The setter is used, so PropertyChanged and LabelChanged fire here, before any outside
        /// handler can subscribe.
        /// </summary>
        public NoSelectionNodeVM()
        {
            Label = "";
        }

        #region HandleIsSelectedChanged

        /// <summary>
        /// Selecting this node raises SelectionResetEventArgs instead of a value-carrying event;
        /// deselecting it raises nothing.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
            if (refNewValue)
            {
                RaiseEvent(new SelectionResetEventArgs(this));
            }
        }

        #endregion
    }

    #endregion

    #region CompositeSelector

    /// <summary>
    /// Node corresponding to all composites
    /// </summary>
    public class CompositeSelectorNodeVM : TreeNodeVM
    {
        #region SelectedItemProp

        /// <summary>
        /// Backing field for SelectedItem. It holds a reference registered under the key used in
        /// HandleSelectedItemChanged.
        /// </summary>
        protected AbstractDesignCompositeVM m_refSelectedItem;

        public event IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> SelectedItemChanged;

        /// <summary>
        /// SelectedItem corresponding to the selector
        /// </summary>
        public AbstractDesignCompositeVM SelectedItem
        {
            get { return m_refSelectedItem; }
            set
            {
                AbstractDesignCompositeVM refOldValue = m_refSelectedItem;
                if (m_refSelectedItem != value)
                {
                    m_refSelectedItem = value;
                    // The hook, including the Select command, runs before the SelectedItem
                    // notifications are raised.
                    HandleSelectedItemChanged(refOldValue, m_refSelectedItem);
                    NotifyPropertyChanged("SelectedItem");
                    RaiseSelectedItemChanged(refOldValue, m_refSelectedItem);
                }
            }
        }

        /// <summary>
        /// Method invoked after a change of the SelectedItemProp
        /// </summary>
        protected void RaiseSelectedItemChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignCompositeVM>(refOldValue, refNewValue));
        }

        #endregion

        #region HandleSelectedItemChanged

        /// <summary>
        /// Method invoked after a change of the SelectedItemProp
        /// </summary>
        protected virtual void HandleSelectedItemChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // The previous composite is released before the new one is registered, so at most one
            // composite holds this node's key.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CSN_SI");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CSN_SI");

                // Only a non-null assignment executes the node's Select command. Clearing
                // SelectedItem, as Dispose does, releases the reference without selecting.
                Select.Execute(null);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Setting null calls RemoveReference on the current composite and raises
        /// SelectedItemChanged, but does not execute Select.
        /// </summary>
        public override void Dispose()
        {
            SelectedItem = null;
            base.Dispose();
        }

        #endregion
    }

    #endregion


    #region Group Definitions

    /// <summary>
    /// Defines an external assets group as a category name associated to a collection of external asset TreeItemVM
    /// </summary>
    public class ExternalAssetsGroupDefinition
    {
        public string Category { get; protected set; }
        /// <summary>
        /// The collection passed in is stored as the same instance, so changes made to it by the
        /// caller show up here.
        /// </summary>
        public IFWObservableCollection<TreeItemVM> ExternalAssets { get; protected set; }

        /// <summary>
        /// Both setters are protected, so after construction only a subclass can reassign Category
        /// or ExternalAssets.
        /// </summary>
        public ExternalAssetsGroupDefinition(string strCategory, IFWObservableCollection<TreeItemVM> refExternalAssets)
        {
            Category = strCategory;
            ExternalAssets = refExternalAssets;
        }
    }

    #endregion
}
