/*
 * Hosts a canvas-family container view model in a ContentControl whose template comes from the
 * view model's Style and is replaced whenever that style changes. It also maps the four-value
 * CloseState property onto the Opened and Closed visual states of a CloseStatesGroup in the
 * template. Setting CloseState drives VisualStateManager, and the group's changing and changed
 * events write the resulting state back into CloseState. The m_bIsUserActionEnabled flag marks
 * those write-backs so they do not start another transition. Dispose unhooks the group, clears
 * both view-model properties, raises Disposing and disposes the visual host part.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows.Ink;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWCanvasContainerVM))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWCanvasContainerControl : ContentControl, IIFWContainerControl
    {
        /// <summary>
        /// Stored without a change callback; within this class only Dispose touches it, by clearing
        /// it.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty = DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWCanvasContainerControl), new FrameworkPropertyMetadata(null));

        [Category("IFWListViewView Properties"), Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .")]
        public IFWAbstractViewVM Interface
        {
            set { SetValue(InterfaceProperty, value); }
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
        }

        public static readonly DependencyProperty ContainerInterfaceProperty = DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWCanvasContainerControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContainerInterfaceChanged)));

        /// <summary>
        /// Gets or sets the ContainerInterface property. This dependency property 
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWListViewContainerView Properties"), Description("Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            set { SetValue(ContainerInterfaceProperty, value); }
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
        }

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback forwards to the virtual instance method, so subclasses can
            // extend the attach and detach logic.
            IFWCanvasContainerControl thisView = (IFWCanvasContainerControl)d;
            IFWContainerVM oldContainerInterface = (IFWContainerVM)e.OldValue;
            IFWContainerVM newContainerInterface = thisView.ContainerInterface;
            thisView.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);
        }


        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWCanvasContainerControl), new FrameworkPropertyMetadata(null));

        [Category("VisualsCollectionIFWCanvasContainerControl Properties"), Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            set { SetValue(ServicesLocatorProperty, value); }
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
        }


        
        /// <summary>
        /// Defaults to Opened, so when the template is applied a CloseStatesGroup goes to Opened
        /// without transitions, unless CloseState was changed beforehand.
        /// </summary>
        public static readonly DependencyProperty CloseStateProperty = DependencyProperty.Register(
            "CloseState", typeof(IFWClosableState), typeof(IFWCanvasContainerControl), 
            new FrameworkPropertyMetadata(IFWClosableState.Opened, OnCloseStateChanged));

        public IFWClosableState CloseState
        {
            get { return (IFWClosableState)GetValue(CloseStateProperty); }
            set { SetValue(CloseStateProperty, value); }
        }

        private static void OnCloseStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWCanvasContainerControl thisView = (IFWCanvasContainerControl)d;
            IFWClosableState oldCloseState = (IFWClosableState)e.OldValue;
            IFWClosableState newCloseState = thisView.CloseState;
            thisView.OnCloseStateChanged(oldCloseState, newCloseState);
        }

        protected virtual void OnCloseStateChanged(IFWClosableState oldCloseState, IFWClosableState newCloseState)
        {
            // Every CloseState change arrives here, including write-backs from the visual state
            // handlers; ManageCloseState filters those out through m_bIsUserActionEnabled.
            ManageCloseState(newCloseState);
        }


        /// <summary>
        /// protected members
        /// </summary>
        protected bool m_bIsUserActionEnabled = false;

        /// <summary>
        /// private members
        /// </summary>
        private bool m_bUseTransitions = false;
        /// <summary>
        /// Kept so its handlers can be detached when the template is reapplied or the control is
        /// disposed.
        /// </summary>
        private VisualStateGroup m_refCloseStatesGroup;

        /// <summary>
        /// Raised from Dispose after both view-model properties have been cleared and before the
        /// visual host part is disposed.
        /// </summary>
        public event EventHandler Disposing;

        protected void RaiseDisposing()
        {
            if (this.Disposing != null)
            {
                this.Disposing(this, new EventArgs());
            }
        }

        /// <summary>
        /// Any style change on the view model reloads the template through UpdateStyle.
        /// </summary>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateStyle();
        }

        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            // Detaching clears the template first, then the style subscription, then releases the
            // reference taken by AddReference(null) when this view model was attached.
            if (oldContainerInterface != null)
            {
                // Gets rid of the template
                Template = null;

                // Detaches inner events
                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

                // delete from references
                oldContainerInterface.RemoveReference(null);
            }

            // The family check runs before AddReference, so a view model outside
            // IIFWCanvasContainerFamily throws without being referenced or styled; by then the old
            // view model has already been detached.
            if (newContainerInterface != null)
            {
                // Checks the type
                if (!newContainerInterface.GetType().IsInheritingType(typeof(IIFWCanvasContainerFamily)))
                    throw new Exception("A IFWCanvasContainerControl can only be associated with a container of family IIFWCanvasContainerFamily !");

                // add as reference
                newContainerInterface.AddReference(null);

                // Updates the style
                UpdateStyle();

                // Binds inner events
                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;
            }
        }

        protected void UpdateStyle()
        {
            // Does nothing when the view model has no style, so the current template stays. When
            // Style.Data is not a ControlTemplate, the as-cast sets Template to null.
            if (ContainerInterface.Style != null)
            {
                // Sets the new style of the container
                Template = ContainerInterface.Style.Data as ControlTemplate;
            }
        }

        public override void OnApplyTemplate()
        {
            // Handlers are removed from the previous group before the template changes, so a group
            // left behind does not keep calling into this control.
            if (m_refCloseStatesGroup != null)
            {
                m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
            }

            base.OnApplyTemplate();

            if (m_refPARTVisualHost != null)
            {
                // The visual host from the previous template is disposed before the new part is
                // looked up.
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }


            // Either part may be missing; without a CloseStatesGroup, nothing brings the visual
            // state in line with CloseState when the template is applied.
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
            m_refCloseStatesGroup = (VisualStateGroup)GetTemplateChild("CloseStatesGroup");
            if (m_refCloseStatesGroup != null)
            {
                m_refCloseStatesGroup.CurrentStateChanging += OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged += OnCloseVisualStateChanged;

                // Aligns the new template with the current CloseState; for example, a control
                // already Closed goes straight to Closed without transitions.
                ManageCloseState(CloseState);
            }
        }

        private void ManageCloseState(IFWClosableState refCloseState)
        {
            // Only changes made from outside are acted on, since while m_bIsUserActionEnabled is
            // true the change came from a visual state handler. Transitional values request
            // animated transitions and final values jump at once: Closing calls Close(true),
            // Closed calls Close(false).
            switch (refCloseState)
        {
            case IFWClosableState.Closed:
                if (!m_bIsUserActionEnabled)
                    Close(false);
                break;
            case IFWClosableState.Closing:
                if (!m_bIsUserActionEnabled)
                    Close(true);
                break;
            case IFWClosableState.Opened:
                if (!m_bIsUserActionEnabled)
                    Open(false);
                break;
            case IFWClosableState.Opening:
                if (!m_bIsUserActionEnabled)
                    Open(true);
                break;
            default:
                break;
        }
        }



        protected virtual void OnCloseVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // Example with Close(true): m_bUseTransitions is true, so when the group starts moving
            // to Closed this writes Closing, and the flag stops ManageCloseState from calling
            // Close again. After Close(false), no intermediate value is written.
            m_bIsUserActionEnabled = true;

            if (m_bUseTransitions)
            {
                if (e.NewState.Name == "Opened")
                {
                    CloseState = IFWClosableState.Opening;
                }
                else if (e.NewState.Name == "Closed")
                {
                    CloseState = IFWClosableState.Closing;
                }
            }

            m_bIsUserActionEnabled = false;
        }

        protected virtual void OnCloseVisualStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // When the group settles, the final Opened or Closed value is written back under the
            // same flag, so Closing becomes Closed. Any other state name leaves CloseState
            // unchanged.
            m_bIsUserActionEnabled = true;
            if (e.NewState.Name == "Opened")
            {
                CloseState = IFWClosableState.Opened;
            }
            else if (e.NewState.Name == "Closed")
            {
                CloseState = IFWClosableState.Closed;
            }
            m_bIsUserActionEnabled = false;
        }

        /// <summary>
        /// Opens the header
        /// </summary>
        public void Open(bool bUserTransition)
        {
            m_bUseTransitions = bUserTransition;
            // The bool both turns animated transitions on or off and is remembered in
            // m_bUseTransitions, which decides whether the changing handler writes Opening or
            // Closing.
            VisualStateManager.GoToState(this, "Opened", bUserTransition);
        }

        /// <summary>
        /// Closes the header
        /// </summary>
        public void Close(bool bUserTransition)
        {
            m_bUseTransitions = bUserTransition;
            VisualStateManager.GoToState(this, "Closed", bUserTransition);
        }

        /// <summary>
        /// The template part 'PART_VisualHost'.
        /// </summary>
        protected IFWVisualHostControl m_refPARTVisualHost;

        public void Dispose()
        {
            if (m_refCloseStatesGroup != null)
            {
                m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
            }

            this.DisposeGeneric();

            Interface = null;
            // Clearing ContainerInterface runs OnContainerInterfaceChanged with the old view
            // model, which removes the template, detaches StyleChanged and releases its reference.
            ContainerInterface = null;
            // Subscribers are notified after the view model has been released but while the visual
            // host part still exists.
            RaiseDisposing();

            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }
        }
    }
}
