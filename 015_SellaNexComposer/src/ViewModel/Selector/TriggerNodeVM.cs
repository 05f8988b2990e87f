/*
 * Tree node for one trigger definition, labelled from the definition's name and grouped by its
 * subcategory. The same definition is stored twice: TriggerDefinition drives the label and the
 * selection event, while DesignTrigger holds a counted reference under the tag "TN_DT" that
 * Dispose releases. When the node becomes selected it raises a bubbling TriggerSelectedEventArgs
 * with its TriggerDefinition. Each settable property notifies only when its value changes, and all
 * but TriggerIcon also raise a typed event with the old and new values.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common;
using SellaNex.SystemCore;
using SellaNex.Composer.ViewModel.Selector;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;

using System.Windows.Controls.Primitives;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class TriggerNodeVM : TreeNodeVM, ILabelledNode
    {
        protected string m_refLabel;
        public string Label
        {
            get
            {
                return this.m_refLabel;
            }
            set
            {
                string refOldLabel = this.m_refLabel;
                // Equal strings, including two nulls, leave the label untouched and raise nothing.
                if (this.m_refLabel != value)
                {
                    this.m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(refOldLabel, this.m_refLabel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> LabelChanged;
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            if (LabelChanged != null) {
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        } 

        protected DesignTriggerDefinitionVM m_refTriggerDefinition;
        public DesignTriggerDefinitionVM TriggerDefinition
        {
            get
            {
                return m_refTriggerDefinition;
            }
            set
            {
                DesignTriggerDefinitionVM refOldTriggerDefinition = m_refTriggerDefinition;
                if (m_refTriggerDefinition != value)
                {
                    // The field is set first because HandleTriggerDefinitionChanged reads the
                    // property, so the label update and its notification come before the
                    // TriggerDefinition notification.
                    m_refTriggerDefinition = value;
                    HandleTriggerDefinitionChanged(refOldTriggerDefinition, m_refTriggerDefinition);
                    NotifyPropertyChanged("TriggerDefinition");
                    RaiseTriggerDefinitionChanged(refOldTriggerDefinition, m_refTriggerDefinition);
                }
            }
        }

        /// <summary>
        /// Raised when TriggerDefinition changes; DesignTriggerChanged below is the one for
        /// DesignTrigger.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerDefinitionVM> DesignTriggerDefinitionChanged;
        protected void RaiseTriggerDefinitionChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            if (DesignTriggerDefinitionChanged != null)
            {
                DesignTriggerDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerDefinitionVM>(refOldValue, refNewValue));
            }
        }

        protected string m_refTriggerIcon;
        public string TriggerIcon
        {
            get
            {
                return this.m_refTriggerIcon;
            }
            set
            {
                // This one only notifies; unlike the other properties it has no typed changed
                // event.
                if (this.m_refTriggerIcon != value)
                {
                    this.m_refTriggerIcon = value;
                    NotifyPropertyChanged("TriggerIcon");
                }
            }
        }

        protected DesignTriggerDefinitionVM m_refDesignTrigger;
        /// <summary> Gets or sets a <see cref="DesignTriggerDefinitionVM" /> that refers to the 
        /// underlying trigger.</summary>	
        public DesignTriggerDefinitionVM DesignTrigger
        {
            get
            {
                return m_refDesignTrigger;
            }
            set
            {
                DesignTriggerDefinitionVM refOldDesignTrigger = m_refDesignTrigger;
                if (m_refDesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    // Reference counts move before listeners are told, so handlers see the new
                    // value already held.
                    HandleDesignTriggerChanged(refOldDesignTrigger, m_refDesignTrigger);
                    NotifyPropertyChanged("DesignTrigger");
                    RaiseDesignTriggerChanged(refOldDesignTrigger, m_refDesignTrigger);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignTriggerDefinitionVM> DesignTriggerChanged;
        protected void RaiseDesignTriggerChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            if (DesignTriggerChanged != null)
            {
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerDefinitionVM>(refOldValue, refNewValue));
            }
        }

        public TriggerNodeVM(DesignTriggerDefinitionVM refDesignTriggerDefinition)
        {
            // The argument must not be null, because Group is read from
            // TriggerDefinition.SubCategory next, with blank or whitespace subcategories mapped to
            // null.
            TriggerDefinition = refDesignTriggerDefinition;

            // Set group
            Group = !string.IsNullOrWhiteSpace(TriggerDefinition.SubCategory) ? TriggerDefinition.SubCategory : null;

            // Setting DesignTrigger to the same object adds the "TN_DT" reference;
            // TriggerDefinition takes no reference of its own.
            DesignTrigger = refDesignTriggerDefinition;
        }

        protected virtual void HandleDesignTriggerChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            // The old value is released before the new one is acquired; assigning the same object
            // makes the setter return early, so its count never shifts.
            if (refOldValue != null)
            {
                // Release reference to it
                refOldValue.RemoveReference("TN_DT");
            }

            if (refNewValue != null)
            {
                // Set a reference to it
                refNewValue.AddReference("TN_DT");
            }
        }

        protected virtual void HandleTriggerDefinitionChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            // A null definition leaves the previous label in place.
            if (refNewValue != null)
            {
                // Setup from trigger definition
                Label = TriggerDefinition.Name;
            }
        }

        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Base handling runs first; only a change to selected raises the event, and
            // deselection raises nothing.
            base.HandleIsSelectedChanged(refOldValue, refNewValue);

            if (refNewValue)
            {
                // The event carries TriggerDefinition, not DesignTrigger, though the constructor
                // sets both to the same object.
                RaiseEvent(new TriggerSelectedEventArgs(this, TriggerDefinition));
            }
        }

        /// <summary>Free external references</summary>		
        public override void Dispose()
        {
            // Going through the setter releases the "TN_DT" reference; TriggerDefinition is not
            // cleared.
            DesignTrigger = null;
            base.Dispose();
        }
    }
}
