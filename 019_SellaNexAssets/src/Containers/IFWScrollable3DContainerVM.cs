/*
 * Holds a focus flag for a 3D container and turns each change of it into a chain of effects.
 * Setting IsFocused runs ValidateIsFocusedChange, stores the value, lets HandleIsFocusedChanged
 * recompute ContainerContentRelation and raise the MovedIntoFocus or MovedOutOfFocus tree event,
 * then sends the property-change notice and the typed IsFocusedChanged event. The two tree events
 * are registered through the static IFWTreeEvent objects declared below, and
 * UpdateContainerContentRelation maps focus to LooselyCoupled or None. A separate plain
 * ScrollIntoFocusRequested event carries scroll requests without touching the flag.
 */
using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// This is a scrollable container of the WPF 3D rendering engine.
    /// </summary>
    [IFWContainerDefinition(Name = "Scrollable 3D container"
        , Family = typeof(IIFWScrollable3DContainerFamily)
        , Variation = typeof(IIFWDefaultContainerVariation)
        , Renderer = "WPF 3D")]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWScrollable3DContainerVM : IFWSimple3DContainerVM, IIFWScrollable3DContainerFamily
    {
        /// <summary>
        /// Backing field of <see cref="IsFocused"/>.
        /// </summary>
        protected bool m_refIsFocused;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is focused.
        /// </summary>
        /// <value><c>true</c> if this instance is focused; otherwise, <c>false</c>.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Is in focus (When collection items are in focus, they are active)", DisplayedName = "Is in focus", Category = " ", IsBrowsable = false, IsReadOnly = true)]
        public bool IsFocused
        {
            get
            {
                return m_refIsFocused;
            }
            set
            {
                // Example: with the flag false, assigning true passes validation, stores true,
                // sets LooselyCoupled, raises MovedIntoFocus, notifies "IsFocused" and raises
                // IsFocusedChanged(false, true); assigning true again fails validation and nothing
                // at all happens.
                var refOldValue = m_refIsFocused;
                if (this.ValidateIsFocusedChange(refOldValue, value))
                {
                    // The field is written before HandleIsFocusedChanged runs, so
                    // UpdateContainerContentRelation, which reads IsFocused, already sees the new
                    // value.
                    m_refIsFocused = value;
                    this.HandleIsFocusedChanged(refOldValue, m_refIsFocused);
                    this.NotifyPropertyChanged("IsFocused");
                    this.RaiseIsFocusedChanged(refOldValue, m_refIsFocused);
                }
            }
        }

        /// <summary>
        /// Raised last in the setter with the old and new values, after tree-event handlers and
        /// PropertyChanged listeners have already run.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        protected void RaiseIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscriber the delegate is null and nothing is raised.
            if (this.IsFocusedChanged != null)
            {
                IsFocusedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The base rule accepts only a real change; an override can reject more values, and a
        /// rejected value leaves the field, the relation and every event untouched.
        /// </summary>
        protected virtual bool ValidateIsFocusedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// An override that skips the base call loses both the relation update and the focus tree
        /// events.
        /// </summary>
        protected virtual void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            this.UpdateContainerContentRelation();

            if (refNewValue == true)
            {
                this.RaiseMovedIntoFocus();
            }
            else
            {
                this.RaiseMovedOutOfFocus();
            }
        }

        /// <summary>
        /// Occurs when the item is moved into focus.
        /// </summary>
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ",
            DisplayedName = "Moved into focus", Description = "Items in focus can be opened and accept trigger events", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved in focus")]
        public event IFWTreeEventHandler MovedIntoFocus
        {
            add
            {
                // Handlers go to the tree-event registry under the static MovedIntoFocusTreeEvent
                // key rather than to a delegate field, so RaiseMovedIntoFocus reaches them through
                // RaiseEvent.
                this.AddTreeEventHandler(MovedIntoFocusTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(MovedIntoFocusTreeEvent, value);
            }
        }

        /// <summary>
        /// Public, so the event can also be raised without any change of IsFocused.
        /// </summary>
        public void RaiseMovedIntoFocus()
        {
            this.RaiseEvent(new IFWTreeEventArgs(MovedIntoFocusTreeEvent, this));
        }


        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved out of focus")]
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ",
            DisplayedName = "Moved out of focus", Description = "Raised when item is moved out of focus", IsBrowsable = true)]
        public event IFWTreeEventHandler MovedOutOfFocus
        {
            add
            {
                // Paired with the add accessor above; both must use the same static key or a
                // handler cannot be removed.
                this.AddTreeEventHandler(MovedOutOfFocusTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(MovedOutOfFocusTreeEvent, value);
            }
        }

        public void RaiseMovedOutOfFocus()
        {
            this.RaiseEvent(new IFWTreeEventArgs(MovedOutOfFocusTreeEvent, this));
        }


        /// <summary>
        /// Represents the event when this item is moved into focus.
        /// </summary>
        public static IFWTreeEvent MovedIntoFocusTreeEvent = new IFWDispatchableTreeEvent("MovedIntoFocus", IFWRoutingMode.Cascading, IFWDispatchingModes.Centralized);

        /// <summary>
        /// Represents the event when this item is moved out of focus.
        /// </summary>
        public static IFWTreeEvent MovedOutOfFocusTreeEvent = new IFWDispatchableTreeEvent("MovedOutOfFocus", IFWRoutingMode.Cascading, IFWDispatchingModes.Centralized);

        /// <summary>
        /// Occurs when scrolling this item into focus is requested.
        /// </summary>
        public event EventHandler ScrollIntoFocusRequested;

        /// <summary>
        /// Only raises the event; IsFocused is left unchanged here.
        /// </summary>
        public void RaiseScrollIntoFocusRequested()
        {
            if (this.ScrollIntoFocusRequested != null)
            {
                this.ScrollIntoFocusRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// This initiates 3D containers.
        /// </summary>
        public IFWScrollable3DContainerVM()
        {
            // Nothing has set the flag yet, so it reads false and the relation becomes None,
            // replacing the IndirectSynchro value the base constructor set.
            this.UpdateContainerContentRelation();
        }

        /// <summary>
        /// Updates the container content relation according to the focus state.
        /// </summary>
        protected virtual void UpdateContainerContentRelation()
        {
            // Focused containers get LooselyCoupled and all others None; no other relation is
            // produced here.
            if (this.IsFocused)
            {
                this.ContainerContentRelation = ContainerContentRelations.LooselyCoupled;
            }
            else
            {
                this.ContainerContentRelation = ContainerContentRelations.None;
            }
        }
    }
}
