/*
 * Models a selectable leaf of the action tree that wraps one action definition. Assigning
 * ActionDefinition first refreshes Label from the definition's Name. It then notifies the binding
 * and raises ActionDefinitionChanged. Selecting the node raises a bubbling GenericActionSelected
 * event carrying the current definition up to ancestor handlers. The constructor also places the
 * node in a group taken from the definition's SubCategory.
 */
using System;

using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.ViewModel.TreeStructure;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>
    /// Represents a leaf in the tree navigation structure
    /// </summary>
    public class GenericActionNodeVM : TreeNodeVM, ILabelledNode
    {
        /// <summary>
        /// Text used to describe the action node
        /// </summary>
        protected string m_refLabel;
        public string Label
        {
            get { return m_refLabel; }
            set
            {
                // Check if label actually changed.
                string oldValue = m_refLabel;
                // Equal values are ignored. Assigning the same text again raises neither the
                // property notification nor LabelChanged.
                if (m_refLabel != value)
                {
                    // Update and propagate. 
                    m_refLabel = value;
                    this.NotifyPropertyChanged("Label");

                    RaiseLabelChanged(oldValue, m_refLabel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> LabelChanged;
        protected void RaiseLabelChanged(string refOldValue, string refNewValue) { if (LabelChanged != null) { LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Action definition
        /// </summary>
        protected DesignActionDefinitionVM m_refActionDefinition;
        public DesignActionDefinitionVM ActionDefinition
        {
            get { return m_refActionDefinition; }
            set
            {
                // Check if action definition actually changed.
                DesignActionDefinitionVM oldValue = m_refActionDefinition;
                if (m_refActionDefinition != value)
                {
                    // Update and propagate. 
                    m_refActionDefinition = value;
                    // The handler runs before any notification. Label is therefore already
                    // updated, and its own events already fired, by the time listeners hear that
                    // ActionDefinition changed.
                    HandleActionDefinitionChanged(oldValue, m_refActionDefinition);
                    this.NotifyPropertyChanged("ActionDefinition");

                    RaiseActionDefinitionChanged(oldValue, m_refActionDefinition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionDefinitionVM> ActionDefinitionChanged;
        protected void RaiseActionDefinitionChanged(DesignActionDefinitionVM refOldValue,DesignActionDefinitionVM refNewValue) { if (ActionDefinitionChanged != null) { ActionDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignActionDefinitionVM>(refOldValue, refNewValue)); } }
        /// <summary>
        /// Constructor for GenericActionNodeVM
        /// </summary>
        /// <param name="refActionDefinition"></param>
        public GenericActionNodeVM(DesignActionDefinitionVM refActionDefinition)
        {
            // refActionDefinition must not be null. The field starts null, so assigning null is a
            // no-op, and the next line then throws when it reads SubCategory.
            ActionDefinition = refActionDefinition;
            // Empty or whitespace-only subcategories leave the node ungrouped. For example, " "
            // gives Group null, while "Data" gives Group "Data".
            Group = !string.IsNullOrWhiteSpace(ActionDefinition.SubCategory) ? ActionDefinition.SubCategory : null;
        }

        protected virtual void HandleActionDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            // A null definition keeps the previous label instead of clearing it.
            if(refNewValue !=null)
                Label = ActionDefinition.Name;
        }
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
            // Only selection, not deselection, announces the action to ancestors.
            if (refNewValue == true)
            {
                // The current ActionDefinition travels in the event args. Handlers up the tree
                // receive the definition, not just the node.
                RaiseEvent(new GenericActionSelectedEventArgs(this, ActionDefinition));
            }
        }
    }
}
