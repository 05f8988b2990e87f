using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.Composer.Common.Interfaces.Services;


namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// View model for one entry in a toolbox panel; it exposes the definition's text and icon for
    /// display, search and dragging.
    /// </summary>
    public class AbstractToolboxPanelItem : IFWViewModel, IIFWServicesClient, IDraggablePanelItemVM, IPanelItemVM
    {
        #region IIFWServicesClient Members

        /// <summary>
        /// Services Locator of this object.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

		#region Properties

        /// <summary>
        /// Property path : DraggedData
        /// </summary>
        protected object m_refDraggedData;
        /// <summary>
        /// DraggedDataProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public object DraggedData
        {
            get
            {
                return m_refDraggedData;
            }
            set
            {
                object refOldValue = m_refDraggedData;
                
                // The comparison is by reference, so assigning an equal but separate object still
                // counts as a change.
                if(m_refDraggedData != value)
                {
                    m_refDraggedData = value;
                    NotifyPropertyChanged("DraggedData");
                    RaiseDraggedDataChanged(refOldValue, m_refDraggedData);
                }
            }
        }
        /// <summary>
        /// Event triggered when DraggedData property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> DraggedDataChanged;
        /// <summary>
        /// Method to raise each time the DraggedData property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            if(DraggedDataChanged != null)
            {
                DraggedDataChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Property path : CanBeDragged
        /// </summary>
        protected bool m_refCanBeDragged = true;
        /// <summary>
        /// CanBeDraggedProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public bool CanBeDragged
        {
            get
            {
                return m_refCanBeDragged;
            }
            set
            {
                bool refOldValue = m_refCanBeDragged;
                
                if(m_refCanBeDragged != value)
                {
                    m_refCanBeDragged = value;
                    NotifyPropertyChanged("CanBeDragged");
                    RaiseCanBeDraggedChanged(refOldValue, m_refCanBeDragged);
                }
            }
        }
        /// <summary>
        /// Event triggered when CanBeDragged property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;
        /// <summary>
        /// Method to raise each time the CanBeDragged property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if(CanBeDraggedChanged != null)
            {
                CanBeDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Always null for this type.
        /// </summary>
        public string DragGhostKey
        {
            get { return null; }
        }

        /// <summary>
        /// Property path : Definition
        /// </summary>
        protected ToolboxItemDefinitionVM m_refDefinition;
        /// <summary>
        /// DefinitionProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public ToolboxItemDefinitionVM Definition
        {
            get
            {
                return m_refDefinition;
            }
            protected set
            {
                ToolboxItemDefinitionVM refOldValue = m_refDefinition;

                // By default only a different reference is accepted, so assigning the same
                // definition again raises no notification.
                if (ValidateDefinitionChange(refOldValue, value))
                {
                    m_refDefinition = value;
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }
        /// <summary>
        /// Event triggered when Definition property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ToolboxItemDefinitionVM> DefinitionChanged;
        /// <summary>
        /// Method to raise each time the Definition property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDefinitionChanged(ToolboxItemDefinitionVM refOldValue, ToolboxItemDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<ToolboxItemDefinitionVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called to ask if a refRequestedValue value change can be accepted for Definition property.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        protected virtual bool ValidateDefinitionChange(ToolboxItemDefinitionVM refOldValue, ToolboxItemDefinitionVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Method to call when Definition property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleDefinitionChanged(ToolboxItemDefinitionVM refOldValue, ToolboxItemDefinitionVM refNewValue)
        {
        }

        /// <summary>
        /// Name, Description, Icon and Category come straight from Definition and are null when
        /// there is no definition; they raise no change notification of their own when Definition
        /// changes.
        /// </summary>
        public string Name
        {
            get
            {
                if (Definition != null)
                {
                    return Definition.Name;
                }

                return null;
            }
        }
        public string Description
        {
            get
            {
                if (Definition != null)
                {
                    // Whitespace-only descriptions become null, so the view can treat them as
                    // absent.
                    return string.IsNullOrWhiteSpace(Definition.Description) ? null : Definition.Description;
                }

                return null;
            }
        }
        public Uri Icon
        {
            get
            {
                if (Definition != null)
                {
                    return Definition.Icon;
                }

                return null;
            }
        }
        public string Category
        {
            get
            {
                if (Definition != null)
                {
                    return Definition.Category;
                }

                return null;
            }
        }

        /// <summary>
        /// Property path : VisualState
        /// </summary>
        protected PanelItemVisualState m_refVisualState;
        /// <summary>
        /// VisualStateProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public PanelItemVisualState VisualState
        {
            get
            {
                return m_refVisualState;
            }
            set
            {
                PanelItemVisualState refOldValue = m_refVisualState;

                // The same pattern as Definition: validate, store, run the handle hook, then
                // notify.
                if (ValidateVisualStateChange(refOldValue, value))
                {
                    m_refVisualState = value;
                    HandleVisualStateChanged(refOldValue, m_refVisualState);
                    NotifyPropertyChanged("VisualState");
                    RaiseVisualStateChanged(refOldValue, m_refVisualState);
                }
            }
        }
        /// <summary>
        /// Event triggered when VisualState property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PanelItemVisualState> VisualStateChanged;
        /// <summary>
        /// Method to raise each time the VisualState property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
            if (VisualStateChanged != null)
            {
                VisualStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemVisualState>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called to ask if a refRequestedValue value change can be accepted for VisualState property.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Method to call when VisualState property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
        }

        /// <summary>
        /// Property path : InsertCommand
        /// </summary>
        protected IFWDelegateCommand m_refInsertCommand;
        /// <summary>
        /// InsertCommandProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public IFWDelegateCommand InsertCommand
        {
            get
            {
                return m_refInsertCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refInsertCommand;

                if (ValidateInsertCommandChange(refOldValue, value))
                {
                    m_refInsertCommand = value;
                    HandleInsertCommandChanged(refOldValue, m_refInsertCommand);
                    NotifyPropertyChanged("InsertCommand");
                    RaiseInsertCommandChanged(refOldValue, m_refInsertCommand);
                }
            }
        }
        /// <summary>
        /// Event triggered when InsertCommand property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InsertCommandChanged;
        /// <summary>
        /// Method to raise each time the InsertCommand property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (InsertCommandChanged != null)
            {
                InsertCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called to ask if a refRequestedValue value change can be accepted for InsertCommand property.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        protected virtual bool ValidateInsertCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Method to call when InsertCommand property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }
        #endregion Properties


        #region Constructors / Destructors

        /// <summary>
        /// The order matters: DraggedData is read back from the Definition property, so it holds
        /// the definition only if the setter accepted it.
        /// </summary>
        protected AbstractToolboxPanelItem(IIFWServicesLocator servicesLocator, ToolboxItemDefinitionVM definition, IFWDelegateCommand insertCommand)
        {
            ServicesLocator = servicesLocator;
            Definition = definition;
            InsertCommand = insertCommand;
            // Dragging this item carries its definition, the same object the insert command reads
            // from the item.
            DraggedData = Definition;
        }

        #endregion Constructors / Destructors

        /// <summary>
        /// Return true if the word list matches with item's name or category or description
        /// </summary>
        public bool Match(List<string> words)
        {
            // A null or empty word list matches every item, so an empty search shows the whole
            // toolbox.
            if (words == null || words.Count == 0)
            {
                return true;
            }

            // Count the number of non-matching words
            var noMatchCount = words.Count(w =>
            {
                // Fields that are null or whitespace are skipped; if all three are blank, the word
                // counts as not matching.
                bool noMatching = true;

                if (!string.IsNullOrWhiteSpace(Name))
                {
                    // The search is a case-insensitive substring test using the invariant culture,
                    // so "art" matches "Chart".
                    noMatching = (Name.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1);
                }

                if (!string.IsNullOrWhiteSpace(Category))
                {
                    noMatching = noMatching && (Category.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1);
                }

                if (!string.IsNullOrWhiteSpace(Description))
                {
                    noMatching = noMatching && (Description.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1);
                }

                // A word counts as a match as soon as any one of the three fields contains it.
                return noMatching;
            });

            // The item matches only when no word was left unmatched.
            return noMatchCount == 0;
        }
    }
}
