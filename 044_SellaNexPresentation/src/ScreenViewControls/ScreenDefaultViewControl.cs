using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Presentation.Triggers.EventTriggers;
using RfidTag = SellaNex.RFID.IFWRFIDBinding;
using RfidManager = SellaNex.RFID.IFWRFIDManager;
using TouchExtensions = SellaNex.Input.TouchExtensions;
using SurfaceTouchExtensions = Microsoft.Surface.Presentation.Input.TouchExtensions;
using SellaNex.Input;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.Views;
using SellaNex.Presentation.ScreenViews;
using SellaNex.Presentation.View;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ScreenViewControls
{
    public abstract partial class AbstractScreenDefaultViewControl<T> : ScreenViewControl<T>
        where T : ScreenDefaultViewVM
    {
        #region PART fields members

        protected IFWSimpleScatterViewContainerControl m_refTypedInputHostContainer = null;

        #endregion //PART fields members

        #region Other fields members

        private bool m_bThereIsABestGesture;

        protected Point? m_refInputHostInitialPosition = null;

        // For loading RFID tag detected/lost
        protected bool m_bIsRFIDTagDetectedCommandRegistered = false;
        protected bool m_bIsRFIDTagLostCommandRegistered = false;

        #endregion //Other fields members

        #region Constructor

        protected AbstractScreenDefaultViewControl()
            : base()
        {
        }

        #endregion //Constructor

        #region Mouse handlers

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            if (TouchExtensions.GetIsTagRecognized(e.Device))
            {
                SurfaceTouchExtensions.Capture(e.Device, this);
            }
        }

        #endregion

        #region PART management

        // Called when template parts all loaded
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Cast Input cotainer
            m_refTypedInputHostContainer = m_refPART_InputHostContainer as IFWSimpleScatterViewContainerControl;

            if (m_refTypedInputHostContainer != null &&
                m_bHasToShowInputHostContainer)
            {
                m_bHasToShowInputHostContainer = false;
                // Must wait that container is fully loaded to show him
                if (m_refTypedInputHostContainer.IsLoaded)
                {
                    ShowInputHostContainer();
                }
                else
                {
                    // Wait that container is loaded to show him
                    m_refTypedInputHostContainer.Loaded += OnTypedInputHostContainerLoaded;
                }
            }
        }

        // Called when input host container loaded => Only raised once
        protected void OnTypedInputHostContainerLoaded(object sender, RoutedEventArgs e)
        {
            m_refTypedInputHostContainer.Loaded -= OnTypedInputHostContainerLoaded;
            ShowInputHostContainer();
        }

        #region Datacontext binding

        // Set datacontext of all template parts
        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            if (m_refTypedInputHostContainer != null)
                m_refTypedInputHostContainer.CloseStateChanged += OnPARTInputHostContainerCloseStateChanged;
        }

        // Set null datacontext of all template parts
        protected override void UnbindFromTemplateParts()
        {
            if (m_refTypedInputHostContainer != null)
            {
                m_refTypedInputHostContainer.Loaded -= OnTypedInputHostContainerLoaded;
                m_refTypedInputHostContainer.CloseStateChanged -= OnPARTInputHostContainerCloseStateChanged;
            }

            base.UnbindFromTemplateParts();
        }

        // Set to null all references to all the template parts
        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            m_refTypedInputHostContainer = null;
        }

        #endregion //Datacontext binding

        #endregion //PART management

        #region Misc

        // Default interface changed
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // cleat input and command bindings
                InputBindings.Clear();
                CommandBindings.Clear();

                // Uregister notification of screen change
                refOldValue.ScreenChanged -= OnScreenChanged;
            }

            if (refNewValue != null)
            {
                // Init rfid tag code
                InitializeRFIDDetection();

                // Register notification of screen change
                refNewValue.ScreenChanged += OnScreenChanged;
            }
        }

        // Allow spins depending on translation and rotation booleans
        protected void ManageInputHostContainerCanActive(IFWSimpleScatterViewContainerVM refContainerVM)
        {
            if (m_refTypedInputHostContainer != null &&
                refContainerVM != null)
            {
                m_refTypedInputHostContainer.CanActive = refContainerVM.AllowTranslate || refContainerVM.AllowRotate;
            }
        }

        // Called when the desired size of the input view changed => Show or update the input host container
        protected override void OnInputViewDesiredSizeChanged(object sender, IFWPropertyChangedEventArgs<IFWSize> args)
        {
            if (args.NewValue == null)
            {
                return;
            }

            if (m_refTypedInputHostContainer == null)
            {
                return;
            }

            if (m_bHasToShowInputHostContainer)
            {
                m_bHasToShowInputHostContainer = false;
                ShowInputHostContainer();
            }
            else
            {
                UpdateInputContainerForInputVisual(m_refTypedInputHostContainer.ContainerInterface,
                                                   args.NewValue, null, false);
            }
        }

        protected virtual bool ManageRFIDTriggerDetection(EventTriggerVM refEventTriggerVM, List<string> lstSupportedGestures)
        {
            if (TypedInterface == null)
            {
                return false;
            }

            if (refEventTriggerVM.EventName == "RFIDTagDetected" ||
                refEventTriggerVM.EventName == "RFIDTagLost")
            {
                var bIsRFIDTagCommandRegistered = refEventTriggerVM.EventName == "RFIDTagDetected" ?
                                                      m_bIsRFIDTagDetectedCommandRegistered :
                                                      m_bIsRFIDTagLostCommandRegistered;

                if (bIsRFIDTagCommandRegistered == false)
                {
                    var refRfidTag = new RfidTag();
                    switch (refEventTriggerVM.EventName)
                    {
                        case "RFIDTagDetected":

                            refRfidTag.State = RFID.IFWRFIDState.Down;
                            break;

                        case "RFIDTagLost":

                            refRfidTag.State = RFID.IFWRFIDState.Up;
                            break;
                    }
                    refRfidTag.Tag = null;

                    // Creating the command
                    var refCommand = new RoutedUICommand();
                    refRfidTag.Command = refCommand;

                    // Binding the gesture to the command
                    InputBindings.Add(refRfidTag);

                    // Binding the command to the action
                    var refCommandBinding = new CommandBinding(refCommand, ExecuteRFIDCommand);
                    CommandBindings.Add(refCommandBinding);
                    switch (refEventTriggerVM.EventName)
                    {
                        case "RFIDTagDetected":
                            m_bIsRFIDTagDetectedCommandRegistered = true;
                            break;
                        case "RFIDTagLost":
                            m_bIsRFIDTagLostCommandRegistered = true;
                            break;
                    }
                    // Register the interface in the tag extension
                    bool bIsInDesignMode = false;
                    if (ServicesLocator != null &&
                        ServicesLocator.HasService<IIFWRuntimeService>())
                    {
                        bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                    }

                    // For XAML preview sample
#if !PREVIEW
                    if (!bIsInDesignMode)
                        RFID.IFWRFIDManager.SetIsRFIDListener(this, true);
#endif
                }

                return true;
            }

            return false;
        }

        // Manage screen changed (when visual first display another screen)
        protected void OnScreenChanged(object sender, IFWPropertyChangedEventArgs<ScreenVM> args)
        {
            if (args.NewValue != null)
            {
                InitializeRFIDDetection();
            }
        }

        /// <summary>
        /// Get the view position in its parent, and angle relative to x axis
        /// Works only with an interface visual
        /// </summary>
        /// <param name="args">The input event of the tag</param>
        /// <param name="x">Returns the x position</param>
        /// <param name="y">Returns the y position</param>
        /// <param name="orientation">Returns the orientation when tagged</param>
        private void GetVisualTagPosition(InputEventArgs args, out double x, out double y, out double orientation)
        {
            var refParent = VisualTreeHelper.GetParent(this) as UIElement;
            var p = SurfaceTouchExtensions.GetPosition(args.Device, refParent);

            orientation = TouchExtensions.GetOrientation(args.Device, this);

            x = p.X;
            y = p.Y;
        }

        #endregion //Misc

        #region IDisposable implementation

        public override void Dispose()
        {
#if !PREVIEW
            RfidManager.SetIsRFIDListener(this, false);
#endif

            base.Dispose();
        }

        #endregion
    }

    #region IFWViewControl assets view level
    [IFWViewControlDefinitionAttribute(InterfaceType = typeof(ScreenDefaultViewVM))]
    public class ScreenDefaultViewControl
        : AbstractScreenDefaultViewControl<ScreenDefaultViewVM>
    {
        #region Constructor
        public ScreenDefaultViewControl()
            : base()
        {
        }
        #endregion
    }
    #endregion
}
