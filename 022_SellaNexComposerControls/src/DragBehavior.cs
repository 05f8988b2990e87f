/*
 * Makes a bound element draggable and reports each drag to an IDragAndDropManager taken from the
 * ServicesLocator property. The manager is resolved only when ServicesLocator changes. Until then,
 * and whenever the locator lacks the service, every manager call below is skipped. OnAttached
 * enables both drag axes, sets a minimum displacement and installs three commands that forward
 * drag start, cancel and end to the manager. The input overrides gate the inherited drag handling
 * on CanBeDragged and keep the manager's IsDraggableItemFocused flag in step with press and
 * release.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Behaviors;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using IFWOrientation = SellaNex.Common.IFWOrientation;

namespace SellaNex.Composer.Controls
{
    public class DragBehavior : IFWDragBehavior
    {
        /// <summary>
        /// Defaults to true, so an element is draggable unless this is set to false. It is read on
        /// every press and every move.
        /// </summary>
        public static readonly DependencyProperty CanBeDraggedProperty =
            DependencyProperty.Register("CanBeDragged", typeof (bool), typeof (DragBehavior),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof (IIFWServicesLocator), typeof (DragBehavior),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Shared by the command handlers and the input overrides. It stays null until a locator
        /// that has the service is assigned, and it keeps its last value if a later locator is null
        /// or lacks the service.
        /// </summary>
        private IDragAndDropManager m_refDragAndDropManager;

        #region Properties

        public bool CanBeDragged
        {
            get { return (bool)GetValue(CanBeDraggedProperty); }
            set { SetValue(CanBeDraggedProperty, value); }
        }

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Called when [services locator changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refObject = (DragBehavior)d;
            var refOldValue = (IIFWServicesLocator)e.OldValue;
            // Reads the property after the change, which equals e.NewValue. The old value is
            // handed on, although this class's own override ignores it.
            IIFWServicesLocator refNewValue = refObject.ServicesLocator;

            refObject.OnServicesLocatorChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Performs action when service locator changes.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator,
            IIFWServicesLocator newServicesLocator)
        {
            if (newServicesLocator != null)
            {
                if (newServicesLocator.HasService<IDragAndDropManager>())
                {
                    m_refDragAndDropManager = newServicesLocator.Resolve<IDragAndDropManager>();
                }
            }
        }

        #endregion

        #region Overrides of IFWDragBehavior

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Both flags are combined so movement along either axis counts toward a drag.
            Orientation = IFWOrientation.Horizontal | IFWOrientation.Vertical;
            // Only a zero displacement is replaced: 0 becomes 1, while an explicit 5 stays 5.
            if (MinDisplacement == 0)
            {
                MinDisplacement = 1;
            }

            // Each command wraps a handler below. The param argument is ignored, and the dragged
            // object comes from the inherited DraggedData.
            DragStartedCommand = new IFWDelegateCommand(ExecuteDragStartedCommand);
            DragCanceledCommand = new IFWDelegateCommand(ExecuteDragCanceledCommand);
            DragEndedCommand = new IFWDelegateCommand(ExecuteDragEndedCommand);
        }

        /// <summary>
        /// Raised after drag operation started.
        /// </summary>
        private void ExecuteDragStartedCommand(object param)
        {
            if(m_refDragAndDropManager != null)
            {
                // The data is stored before the start notification, so the manager already holds
                // it when the notification is raised.
                m_refDragAndDropManager.SetDraggedData(DraggedData);
                m_refDragAndDropManager.RaiseDragStarted(DraggedData);
            }
            
        }

        /// <summary>
        /// Raised when drag operation canceled.
        /// </summary>
        private void ExecuteDragCanceledCommand(object param)
        {
            if (m_refDragAndDropManager != null)
            {
                // The data is reset before the cancel notification, so listeners to the cancel
                // find no leftover data in the manager.
                m_refDragAndDropManager.ResetData();
                m_refDragAndDropManager.RaiseDragCanceled();
            }
        }

        /// <summary>
        /// Raised after drag operation ended.
        /// </summary>
        private void ExecuteDragEndedCommand(object param)
        {
            if (m_refDragAndDropManager != null)
            {
                // Data is not reset here. On a drop, DropBehavior.OnDrop resets it after raising
                // the drop.
                m_refDragAndDropManager.RaiseDragEnded();
            }
        }

        protected override void OnInputDeviceDown(InputEventArgs e)
        {
            // Returning before the base call means the base handler never sees a press on a
            // non-draggable element, and the manager is not marked focused.
            if (!CanBeDragged)
                return;

            base.OnInputDeviceDown(e);

            if (m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.IsDraggableItemFocused = true;
            }
        }

        protected override void OnInputDeviceUp(InputEventArgs e)
        {
            // Not gated on CanBeDragged, so a release always clears the focused flag, even if
            // CanBeDragged changed while the button was down.
            base.OnInputDeviceUp(e);

            if (m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.IsDraggableItemFocused = false;
            }
        }

        protected override void OnInputDeviceMove(InputEventArgs e)
        {
            // Skipping the base call while CanBeDragged is false keeps moves from reaching the
            // inherited drag handling.
            if (!CanBeDragged)
                return;

            base.OnInputDeviceMove(e);
        }

        #endregion Overrides of IFWDragBehavior
    }
}
