/*
 * Adapts an indexed container control to a view model that has a focus state, and keeps the two in
 * step in three ways. When the view model reports that it is synchronized with the control,
 * selection changes are copied into the view model's IsFocused. While the view model is unfocused,
 * tap and drag-and-drop behaviors are removed, and they are rebuilt when it regains focus. The
 * SelectNext and SelectPrevious routed commands are forwarded to the view model's Next and
 * Previous. The IsFocusedChanged and IsContainerControlSynchronizedChanged subscriptions move from
 * the old view model to the new one on every ContainerInterface change.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;

namespace SellaNex.Assets.Containers.ContainerControls.Common
{
    /// <summary>
    /// T must be both a container view model and a focused family member, so UpdateFocus can cast
    /// ContainerInterface to T and set IsFocused directly. The two static commands live in a
    /// generic class, so each constructed T gets its own command instances.
    /// </summary>
    public abstract class IFWAbstractFocusedContainerControl<T> : IFWAbstractIndexedContainerControl<T> where T : IFWContainerVM, IIFWFocusedContainerFamily
    {
        /// <summary>
        /// Selects the next item by executing the appropriate command.
        /// </summary>
        public static RoutedUICommand SelectNext = new RoutedUICommand("Select next", "SelectNext", typeof(IFWAbstractFocusedContainerControl<T>));

        /// <summary>
        /// Selects the previous item by executing the appropriate command.
        /// </summary>
        public static RoutedUICommand SelectPrevious = new RoutedUICommand("Select Previous", "SelectPrevious", typeof(IFWAbstractFocusedContainerControl<T>));

        /// <summary>
        /// Virtual so a subclass can replace navigation; by default it calls Previous, which does
        /// nothing when no focused-family view model is attached.
        /// </summary>
        protected virtual void ExecuteSelectPrevious(object sender, ExecutedRoutedEventArgs e)
        {
            Previous();
        }

        protected virtual void ExecuteSelectNext(object sender, ExecutedRoutedEventArgs e)
        {
            Next();
        }

        protected override void OnContainerInterfaceChanged(T oldContainerInterface, T newContainerInterface)
        {
            // The old view model is unsubscribed before the base call, so it can no longer drive
            // focus or synchronization updates on this control once it is replaced.
            if (oldContainerInterface != null)
            {
                oldContainerInterface.IsFocusedChanged -= OnContainerInterfaceIsFocusedChanged;
                oldContainerInterface.IsContainerControlSynchronizedChanged -= OnContainerInterfaceIsContainerControlSynchronizedChanged;
            }

            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            if (newContainerInterface != null)
            {
                // These handlers are attached only after the base call, so they start running once
                // the base has taken the new view model.
                newContainerInterface.IsFocusedChanged += OnContainerInterfaceIsFocusedChanged;
                newContainerInterface.IsContainerControlSynchronizedChanged += OnContainerInterfaceIsContainerControlSynchronizedChanged;

                // This event is necessary as the output VM may be set later on
                this.RaiseUpdateDragAndDropRequestedEvent();
            }
        }

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            // Attaches the events
            CommandBindings.Add(new CommandBinding(SelectNext, ExecuteSelectNext));
            // The bindings sit on the control itself, so SelectNext or SelectPrevious raised on
            // it, or on an element inside it, reaches the handlers above.
            CommandBindings.Add(new CommandBinding(SelectPrevious, ExecuteSelectPrevious));
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            // Detaches the events
            if (m_refPARTVisualHost != null)
            {
                // Runs after the base unbinding and empties the visual host's command bindings; it
                // does nothing more when the host part is absent.
                m_refPARTVisualHost.CommandBindings.Clear();
            }
        }

        #region Update Focus

        /// <summary>
        /// Is called when a listbox item is selected, and updates the viewModel accordingly.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);

            // The view model must implement IIFWSynchronizedContainer and also report
            // IsContainerControlSynchronized; otherwise a selection change leaves IsFocused
            // untouched.
            if ((ContainerInterface is IIFWSynchronizedContainer) && ((IIFWSynchronizedContainer)ContainerInterface).IsContainerControlSynchronized)
            {
                UpdateFocus();
            }
        }

        /// <summary>
        /// Is called when a listbox item is unselected, and updates the viewModel accordingly.
        /// </summary>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);

            if ((ContainerInterface is IIFWSynchronizedContainer) && ((IIFWSynchronizedContainer)ContainerInterface).IsContainerControlSynchronized)
            {
                UpdateFocus();
            }
        }

        /// <summary>
        /// Defines behavior when tap_down event is raised.
        /// - if the container is not focused, removes the tap behavior
        /// - else applies the base logic
        /// </summary>
        protected override void ManageTapBehavior()
        {
            IIFWFocusedContainerFamily containerInterface = ContainerInterface as IIFWFocusedContainerFamily;
            // If the view model is missing or not a focused family, the base logic runs. Only an
            // unfocused one strips the tap behavior, and the early return keeps the base from
            // installing it again.
            if (containerInterface != null && !containerInterface.IsFocused)
            {
                RemoveTapBehavior();
                return;
            }

            base.ManageTapBehavior();
        }

        protected override void ManageDragAndDropBehavior(IFWOrientation refOrientation)
        {
            IIFWFocusedContainerFamily containerInterface = ContainerInterface as IIFWFocusedContainerFamily;
            // Same rule as tap handling: while unfocused, drag-and-drop is removed and the base is
            // skipped.
            if (containerInterface != null && !containerInterface.IsFocused)
            {
                RemoveDragAndDropBehavior();
                return;
            }

            base.ManageDragAndDropBehavior(refOrientation);
        }

        #endregion

        #region IIFWContainerControl Events
        protected virtual void OnContainerInterfaceIsFocusedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // A focus toggle re-evaluates both behaviors. Losing focus removes them, and gaining
            // focus lets the base rebuild them, using the last drag-and-drop orientation kept in
            // m_refLastDragAndDropBehavior.
            ManageTapBehavior();
            ManageDragAndDropBehavior(m_refLastDragAndDropBehavior);
            this.RaiseUpdateDragAndDropRequestedEvent();
        }

        protected virtual void OnContainerInterfaceIsContainerControlSynchronizedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Runs whatever the new synchronization value is, so switching synchronization on
            // copies the current selection into IsFocused at once.
            UpdateFocus();
        }
        #endregion

        /// <summary>
        /// update focus
        /// </summary>
        protected virtual void UpdateFocus()
        {
            T containerInterface = (T)ContainerInterface;
            if (containerInterface == null) return;

            // For example, selecting the item sets IsFocused to true, and unselecting it sets
            // IsFocused to false.
            containerInterface.IsFocused = this.IsSelected;
        }

        #region IIFWFocusedContainerFamily

        /// <summary>
        /// Calls the "previous" function
        /// </summary>
        public void Previous()
        {
            IIFWFocusedContainerFamily containerInterface = ContainerInterface as IIFWFocusedContainerFamily;
            // Does nothing when no focused-family view model is attached; Next follows the same
            // rule.
            if (containerInterface != null)
                containerInterface.Previous();
        }

        /// <summary>
        /// calls the next function
        /// </summary>
        public void Next()
        {
            IIFWFocusedContainerFamily containerInterface = ContainerInterface as IIFWFocusedContainerFamily;
            if (containerInterface != null)
                containerInterface.Next();
        }

        #endregion
    }
}
