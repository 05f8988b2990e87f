/*
 * Lets a text box receive RFID tag reads. On attach it adds an RFID input binding tied to a new
 * routed command, and a command binding that sends that command to ExecuteRFIDDetected, which
 * writes the tag into the box's Text. The box is registered as an RFID listener with
 * IFWRFIDManager only while it is both loaded and visible. Loaded, Unloaded and IsVisibleChanged
 * all go through UpdateRFIDListener to keep that registration current. The services locator is
 * handed to UndoHelper around the tag write.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.RFID;
using SellaNex.ServicesLocator.Interfaces;
namespace InteractivityPanel.Plugin.Composer.Behaviors
{
    public class TextBoxRFIDListenerBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Holds the services locator passed to UndoHelper when a tag is written; defaults to null.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator",
                                                                                                        typeof(IIFWServicesLocator),
                                                                                                        typeof(TextBoxRFIDListenerBehavior),
                                                                                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Input binding and command binding created in OnAttached, then removed from the box and
        /// cleared in OnDetaching; both share one command instance.
        /// </summary>
        protected IFWRFIDBinding m_refRFIDBinding;
        protected CommandBinding m_refCommandBinding;

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }



        #region Local methods

        protected override void OnAttached()
        {
            base.OnAttached();

            m_refRFIDBinding = new IFWRFIDBinding();
            m_refRFIDBinding.State = IFWRFIDState.None;
            // Each attached box gets its own command instance, which ties its input binding to its
            // own command binding.
            var command = new RoutedUICommand();
            m_refRFIDBinding.Command = command;
            AssociatedObject.InputBindings.Add(m_refRFIDBinding);

            m_refCommandBinding = new CommandBinding(command, ExecuteRFIDDetected);
            AssociatedObject.CommandBindings.Add(m_refCommandBinding);


            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
            AssociatedObject.IsVisibleChanged += OnAssociatedObjectIsVisibleChanged;

            // Loaded may have fired before attaching, so a box that is already loaded and visible
            // is registered here directly.
            if (AssociatedObject.IsLoaded && AssociatedObject.IsVisible)
                IFWRFIDManager.SetIsRFIDListener(AssociatedObject, true);
        }

        private void ExecuteRFIDDetected(object sender, ExecutedRoutedEventArgs args)
        {
            if (AssociatedObject == null)
                return;

            // Executions whose parameter is not RFID input event args are ignored.
            var refRFIDEventArgs = args.Parameter as IFWRFIDInputEventArgs;
            if (refRFIDEventArgs == null)
                return;

            // The Text write sits between enabling and disabling UndoHelper's one-record mode,
            // with the label "Change tag ID"; the write must stay between these two calls.
            UndoHelper.EnableOneRecordMode(ServicesLocator, "Change tag ID");
            AssociatedObject.Text = refRFIDEventArgs.Tag;
            UndoHelper.DisableOneRecordMode(ServicesLocator);
        }

        private void UpdateRFIDListener()
        {
            if (AssociatedObject == null)
                return;

            // True only when loaded and visible; e.g. a loaded box that becomes hidden is
            // unregistered, and is registered again when shown.
            bool bUpdate = AssociatedObject.IsLoaded && AssociatedObject.IsVisible;
            IFWRFIDManager.SetIsRFIDListener(AssociatedObject, bUpdate);
        }

        private void OnAssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateRFIDListener();
        }

        protected override void OnDetaching()
        {
            // Detaching tears everything down.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            AssociatedObject.IsVisibleChanged -= OnAssociatedObjectIsVisibleChanged;

            if (m_refRFIDBinding != null)
            {
                AssociatedObject.InputBindings.Remove(m_refRFIDBinding);
                AssociatedObject.CommandBindings.Remove(m_refCommandBinding);
                m_refRFIDBinding = null;
                m_refCommandBinding = null;
            }

            base.OnDetaching();
        }

        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unregisters the box, since IsLoaded is false by this point.
            UpdateRFIDListener();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateRFIDListener();
        }
        #endregion
    }
}
