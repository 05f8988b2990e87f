/*
 * Manages, for the generic screen view control, the scatter view container that hosts the screen's
 * input visuals, and turns RFID commands into screen events. PrepareInputContainerForInputVisual
 * builds the container hidden. UpdateInputContainerForInputVisual later reapplies the screen's
 * input options, sizes the container by ScaleFactorInputControl and places it. Placement reads
 * m_ptTemporaryPoint and m_refInputHostInitialPosition, fields shared with the rest of the class.
 * The second field remembers where the container was last placed by default, so a container the
 * user moved keeps its place. Closing the container clears the screen's RequestContext, and the
 * RFID Down and Up states raise tag detected and tag lost on the screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SellaNex.Assets.Containers;
using SellaNex.Common;
using SellaNex.Interfaces.Closable;
using SellaNex.Presentation.Triggers.EventTriggers;
using SellaNex.RFID;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ScreenViewControls
{
    /// <summary>
    /// Input host container and RFID tag detection of the default screen view control.
    /// </summary>
    public abstract partial class AbstractScreenDefaultViewControl<T>
    {
        #region Input host container

        // Builds the hidden scatter view container that hosts the input visuals of the screen
        protected override IFWContainerVM PrepareInputContainerForInputVisual()
        {
            var refContainerVM = new IFWSimpleScatterViewContainerVM();
            refContainerVM.ServicesLocator = ServicesLocator;
            refContainerVM.IsVisible = false;
            refContainerVM.AllowResize = false;
            refContainerVM.ShowMaximizeButton = false;
            refContainerVM.Orientation = 0;

            // Without a typed screen the container keeps the scatter view's own rotate, move,
            // close and background values.
            if (TypedInterface != null)
            {
                refContainerVM.AllowRotate = TypedInterface.AllowRotateInputControl;
                refContainerVM.AllowTranslate = TypedInterface.AllowMoveInputControl;
                refContainerVM.ShowCloseButton = TypedInterface.AllowCloseInputControl;
                refContainerVM.BackgroundColor = TypedInterface.InputBackgroundColor;
            }

            ManageInputHostContainerCanActive(refContainerVM);

            return refContainerVM;
        }

        // Applies the screen input options to the container, sizes it from the input view and places it
        protected override void UpdateInputContainerForInputVisual(IFWContainerVM inputContainer, IFWSize desiredSize, FrameworkElement requestorControl, bool forcePositionFromVM = false)
        {
            var refScatterViewContainer = inputContainer as IFWSimpleScatterViewContainerVM;
            if (refScatterViewContainer == null || TypedInterface == null)
            {
                return;
            }

            refScatterViewContainer.AllowRotate = TypedInterface.AllowRotateInputControl;
            refScatterViewContainer.AllowTranslate = TypedInterface.AllowMoveInputControl;
            refScatterViewContainer.ShowCloseButton = TypedInterface.AllowCloseInputControl;
            refScatterViewContainer.BackgroundColor = TypedInterface.InputBackgroundColor;
            ManageInputHostContainerCanActive(refScatterViewContainer);

            double dScaleFactor = TypedInterface.ScaleFactorInputControl;
            // A container with no height yet (NaN) is assumed to be 400 high, which puts the
            // default position 200 above the bottom edge.
            double dHalfHeight = !double.IsNaN(refScatterViewContainer.Height) ? refScatterViewContainer.Height / 2 : 200;

            if (desiredSize != null)
            {
                // Example: a desired size of 400 x 300 with a scale factor of 1.5 gives 600 x 450,
                // and the default Y becomes ActualHeight minus 225.
                refScatterViewContainer.Width = desiredSize.Width * dScaleFactor;
                refScatterViewContainer.Height = desiredSize.Height * dScaleFactor;
                dHalfHeight = refScatterViewContainer.Height / 2;
            }

            Point ptPosition = new Point(refScatterViewContainer.X, refScatterViewContainer.Y);

            if (m_ptTemporaryPoint.HasValue)
            {
                // A location requested by the screen view wins over the configured one
                ptPosition = m_ptTemporaryPoint.Value;
            }
            else if (forcePositionFromVM || !m_refInputHostInitialPosition.HasValue || m_refInputHostInitialPosition == ptPosition)
            {
                // Default position : bottom edge of the screen; a moved container stays where the user left it
                ptPosition = new Point(ActualWidth / 2, ActualHeight - dHalfHeight);
                // Configured coordinates are clamped into the control. An InputLocationX of -20
                // becomes 0, and one of 5000 on a control 1920 wide becomes 1920.
                if (!double.IsNaN(TypedInterface.InputLocationX))
                {
                    ptPosition.X = Math.Max(Math.Min(TypedInterface.InputLocationX, ActualWidth), 0);
                }
                if (!double.IsNaN(TypedInterface.InputLocationY))
                {
                    ptPosition.Y = Math.Max(Math.Min(TypedInterface.InputLocationY, ActualHeight), 0);
                }

                // Recording the default point lets a later call tell an unmoved container, whose X
                // and Y still equal this point, from one the user dragged away.
                m_refInputHostInitialPosition = ptPosition;
            }

            refScatterViewContainer.X = ptPosition.X;
            refScatterViewContainer.Y = ptPosition.Y;

            // In design mode the input host is half transparent
            bool bIsInDesignMode = false;
            // Without the runtime service the container stays fully opaque.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
            {
                bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
            }
            refScatterViewContainer.Opacity = bIsInDesignMode ? 0.35 : 1;
        }

        // The user closed the input host container : the input request ends
        protected void OnPARTInputHostContainerCloseStateChanged(object sender, IFWClosableStateChangedRoutedEventArgs e)
        {
            // Other state changes leave the request in place.
            if (TypedInterface != null && e.NewState == IFWClosableState.Closed)
            {
                TypedInterface.RequestContext = null;
            }
        }

        #endregion //Input host container

        #region RFID detection

        // Registers the RFID commands for the RFID triggers attached to the screen
        protected void InitializeRFIDDetection()
        {
            // With no screen or no attachments, no RFID command is registered.
            if (TypedInterface == null || TypedInterface.Screen == null || TypedInterface.Screen.Attachments == null)
            {
                return;
            }

            // One list is shared by all triggers and is passed to ManageRFIDTriggerDetection for
            // each of them.
            var lstSupportedGestures = new List<string>();
            foreach (var refAttachment in TypedInterface.Screen.Attachments)
            {
                // Attachments that are not event triggers are skipped.
                var refEventTriggerVM = refAttachment as EventTriggerVM;
                if (refEventTriggerVM != null)
                {
                    ManageRFIDTriggerDetection(refEventTriggerVM, lstSupportedGestures);
                }
            }
        }

        // Raises the screen view RFID event matching the state of the tag
        protected void ExecuteRFIDCommand(object sender, ExecutedRoutedEventArgs args)
        {
            // A command whose parameter is not RFID input data is ignored.
            var refRFIDEventArgs = args.Parameter as IFWRFIDInputEventArgs;
            if (refRFIDEventArgs == null || TypedInterface == null)
            {
                return;
            }

            // States other than Down and Up raise nothing.
            switch (refRFIDEventArgs.State)
            {
                case IFWRFIDState.Down:
                    TypedInterface.RaiseRFIDTagDetected(refRFIDEventArgs.Tag);
                    break;
                case IFWRFIDState.Up:
                    TypedInterface.RaiseRFIDTagLost(refRFIDEventArgs.Tag);
                    break;
            }
        }

        #endregion //RFID detection
    }
}
