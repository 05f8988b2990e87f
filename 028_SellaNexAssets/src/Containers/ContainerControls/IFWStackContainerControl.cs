namespace SellaNex.Assets.Containers.ContainerControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ContainerFamilies;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Controller3D;
    using SellaNex.Assets.Controls;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Assets.Inputs;
    using SellaNex.Assets.Space3D;
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    /// <summary>
    /// Builds its look from the container view model's Style, which must hold a ControlTemplate,
    /// and looks for a template part named PART_VisualHost.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWStackContainerVM))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWStackContainerControl : ContentControl, IIFWContainerControl, IDisposable
    {
        #region dependency properties

        /// <summary>
        /// The Interface viewmodel property
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty =
            DependencyProperty.Register(
            "Interface",
            typeof(IFWAbstractViewVM),
            typeof(IFWStackContainerControl),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .
        /// </summary>
        [System.ComponentModel.Category("IFWListViewView Properties")]
        [System.ComponentModel.Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .")]
        public IFWAbstractViewVM Interface
        {
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

        /// <summary>
        /// The ContainerInterface viewmodel property
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register(
            "ContainerInterface",
            typeof(IFWContainerVM),
            typeof(IFWStackContainerControl),
            new FrameworkPropertyMetadata(null, OnContainerInterfaceChanged));

        /// <summary>
        /// Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.
        /// </summary>
        [System.ComponentModel.Category("IFWListViewContainerView Properties")]
        [System.ComponentModel.Description("Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="ContainerInterface"/> changed to update interface.
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> object.</param>
        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStackContainerControl refThis = (IFWStackContainerControl)d;
            IFWContainerVM refOldValue = (IFWContainerVM)e.OldValue;
            // Reads the live property, which matches e.NewValue inside a change callback.
            IFWContainerVM refNewValue = refThis.ContainerInterface;
            refThis.OnContainerInterfaceChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// The SevicesLocator property
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator",
            typeof(IIFWServicesLocator),
            typeof(IFWStackContainerControl),
            new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [System.ComponentModel.Category("VisualsCollectionIFWStackContainerControl Properties")]
        [System.ComponentModel.Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="ServicesLocator"/> changed to update interface.
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> object.</param>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The values are read but not used.
            IFWStackContainerControl refThis = (IFWStackContainerControl)d;
            IIFWServicesLocator refOldValue = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator refNewValue = refThis.ServicesLocator;
        }

        #endregion

        #region IFWControl event

        private event EventHandler ev_Disposing;
        /// <summary>
        /// The event raised on disposing
        /// </summary>
        public event EventHandler Disposing
        {
            add { ev_Disposing += value; }
            remove { ev_Disposing -= value; }
        }

        /// <summary>
        /// Called when <see cref="Disposing"/> event was raised
        /// </summary>
        protected void RaiseDisposing()
        {
            if (ev_Disposing != null)
            {
                // Raised after both view models are cleared, so handlers see a detached control.
                ev_Disposing(this, new EventArgs());
            }
        }

        #endregion
        #region Public Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="IFWStackContainerControl"/> class.
        /// </summary>
        public IFWStackContainerControl()
            : base()
        {
        }

        #endregion

        #region private methods

        /// <summary>
        /// The method called when the associated interface's Style property changed
        /// </summary>
        /// <param name="refSource">the source</param>
        /// <param name="refArgs">the passed event argument</param>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Reapplies the template whenever the view model's style changes.
            UpdateStyle();
        }

        /// <summary>
        /// This method is called when the <see cref="ContainerInterface"/> is changed. 
        /// This is the moment where you have to link or unlink your interface with this control.
        /// </summary>
        /// <param name="oldContainerInterface"> the old interface or null.</param>
        /// <param name="newContainerInterface"> the new interface or null.</param>
        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            if (oldContainerInterface != null)
            {
                // Clearing the template first keeps a style from the old view model from staying
                // visible if the new one has no style.
                Template = null;


                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

                // Releases the reference taken by AddReference when this view model was attached.
                oldContainerInterface.RemoveReference();
            }

            if (newContainerInterface != null)
            {
                // Rejects any view model outside the stack family. The check comes before
                // AddReference, so a rejected model is never referenced or subscribed to.
                if (!newContainerInterface.GetType().IsInheritingType(typeof(IIFWStackContainerFamily)))
                    throw new Exception("A IFWStackContainerControl can only be associated with a container of family IIFWStackContainerFamily !");

                newContainerInterface.AddReference();
                // The style is applied before subscribing, so the first template does not wait for
                // a change event.
                UpdateStyle();
                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;
            }
        }

        /// <summary>
        /// Checks the style and changes the template pseudo-class of this control for the Style's type if the type of Style is changed
        /// </summary>
        protected void UpdateStyle()
        {
            // A null style leaves the current template in place. Data that is not a
            // ControlTemplate sets Template to null. ContainerInterface must not be null here.
            if (ContainerInterface.Style != null)
                Template = ContainerInterface.Style.Data as ControlTemplate;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Executes code when the system applies the control template to your control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Let the base class to its thing... responsible for making sure the 
            // visual part of your custom control is part of the visual tree.
            base.OnApplyTemplate();

            // A reapplied template brings a new host, so the old one is disposed first.
            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }

            //// Get well-known template parts.
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
        }

        #endregion

        #region IFWDisposableViewControl Methods

        protected IFWVisualHostControl m_refPARTVisualHost = null;

        /// <summary>
        /// dispose this control
        /// </summary>
        public void Dispose()
        {
            // Nulling both view models runs the change callback, which unsubscribes and releases
            // the reference before Disposing is raised.
            this.DisposeGeneric();

            this.Interface = null;
            this.ContainerInterface = null;

            this.RaiseDisposing();

            // The template host is disposed last, after Disposing handlers have run.
            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }
        }
        #endregion
    }
}
