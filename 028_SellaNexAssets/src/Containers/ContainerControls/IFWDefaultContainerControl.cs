namespace SellaNex.Assets.Containers.ContainerControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Containers.Containers;
    using SellaNex.Assets.Controls;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Default container control
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultContainerVM))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWDefaultContainerControl: ContentControl, IIFWContainerControl
    {
        #region Static members

        #region Interface property

        /// <summary>
        /// This dependency property indicates the interface (viewmodel) of this container
        /// </summary>
        public static readonly DependencyProperty
            InterfaceProperty = DependencyProperty.Register(
                "Interface",
                typeof(IFWAbstractViewVM),
                typeof(IFWDefaultContainerControl),
                new FrameworkPropertyMetadata(null));

        #endregion //Interface property

        #region ContainerInterface property

        /// <summary>
        /// This dependency property indicates the interface (viewmodel) of this container
        /// </summary>
        public static readonly DependencyProperty
            ContainerInterfaceProperty = DependencyProperty.Register(
                "ContainerInterface",
                typeof(IFWContainerVM),
                typeof(IFWDefaultContainerControl),
                new FrameworkPropertyMetadata(null, OnContainerInterfaceChanged));
        
        #endregion //ContainerInterface property
        
        #region ServicesLocator property

        /// <summary>
        /// This dependency property indicates the ServicesLocator (viewmodel) of this container
        /// </summary>
        public static readonly DependencyProperty
            ServicesLocatorProperty = DependencyProperty.Register(
                "ServicesLocator",
                typeof(IIFWServicesLocator),
                typeof(IFWDefaultContainerControl),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        #endregion //ServicesLocator property

        #region Static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static IFWDefaultContainerControl()
        {
            // Without this override the control would keep the ContentControl default style, so
            // the theme style keyed on this type would never be picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultContainerControl), new FrameworkPropertyMetadata(typeof(IFWDefaultContainerControl)));
        }

        #endregion //Static constructor
        
        #endregion //Static members
        
        #region Properties

        #region IIFWViewControl Implementation

        /// <summary>
        /// Gets or sets the Interface property.  This dependency property 
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [System.ComponentModel.Category("IFWUniformGridContainerView Properties")]
        [System.ComponentModel.Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWAbstractViewVM Interface
        {
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

        #endregion //IIFWViewControl Implementation

        #region IIFWContainerControl Implementation

        /// <summary>
        /// Gets or sets the ContainerInterface property.  This dependency property
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [System.ComponentModel.Category("IFWUniformGridContainerView Properties")]
        [System.ComponentModel.Description("Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        #endregion //IIFWContainerControl Implementation

        #region ServicesLocator property

        /// <summary>
        /// Gets or sets the ServicesLocator property.  This dependency property
        /// indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [System.ComponentModel.Category("VisualsCollectionIFWUniformGridContainerControl Properties")]
        [System.ComponentModel.Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }
        #endregion //ServicesLocator property

        #endregion //Properties

        #region Events

        #region IIFWViewControl Implementation

        /// <summary>
        /// Occures when the view is disposing
        /// </summary>
        public event EventHandler
            Disposing;

        /// <summary>
        /// Raises the Disposing event
        /// </summary>
        protected void RaiseDisposing()
        {
            if(this.Disposing != null)
            {
                this.Disposing(this, new EventArgs());
            }
        }

        #endregion //IIFWViewControl Implementation

        #endregion //Events

        /// <summary>
        /// Receives events from default container viewmodel when its style has changed.
        /// </summary>
        /// <param name="refSource">The receiver tree</param>
        /// <param name="refArgs">The event argument. It may contain a reference to changes source (may be null) or changes information.</param>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.UpdateStyle();
        }

        #region Callbacks

        #region ContainerInterface property

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultContainerControl _this = (IFWDefaultContainerControl)d;
            // The new value is read back from the property rather than from e.NewValue; both are
            // the same inside this callback.
            _this.OnContainerInterfaceChanged((IFWContainerVM)e.OldValue, _this.ContainerInterface);
        }

        /// <summary>
        /// Basic method to catch '<see cref="ContainerInterfaceProperty"/>' dependency property change event.
        /// </summary>
        /// <param name="oldContainerInterface">the previous container interface</param>
        /// <param name="newContainerInterface">the new container interface</param>
        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            if(oldContainerInterface != null)
            {
                // Unhooking before the template is cleared keeps a late StyleChanged from the old
                // model from reapplying its template to this control.
                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

                // Clearing the template drops the visual tree built from the old model's style, so
                // nothing from it stays on screen if the new model has no style.
                this.Template = null;

                // Each AddReference taken when a model is attached is matched here, so a model
                // reassigned many times is released once per attachment.
                oldContainerInterface.RemoveReference();
            }

            if(newContainerInterface != null)
            {
                // The reference is taken before styling so the model counts as held for as long as
                // its template is in use.
                newContainerInterface.AddReference();
                // UpdateStyle dereferences ContainerInterface without a null check, so it relies
                // on this branch only running with a non-null model.
                this.UpdateStyle();
                // Subscribing after the first UpdateStyle means the initial template is applied
                // once here, and later changes arrive through the event.
                newContainerInterface.StyleChanged += this.OnContainerInterfaceStyleChanged;
            }
        }
        #endregion //ContainerInterface property
        
        #region ServicesLocator property

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultContainerControl _this = (IFWDefaultContainerControl)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = _this.ServicesLocator;
        }

        #endregion //ServicesLocator property

        #endregion //Callbacks

        /// <summary>
        /// To style preference container view
        /// </summary>
        protected void UpdateStyle()
        {
            // Only a non-null Style replaces the template; a model without a style leaves the
            // current template, which is null right after a model swap.
            if((this.ContainerInterface.Style != null))
            {
                // A Style whose Data is not a ControlTemplate yields null here, which clears the
                // template.
                this.Template = this.ContainerInterface.Style.Data as ControlTemplate;
            }
        }

        #region Template parts

        #region Template parts definition

        /// <summary>
        /// The part hosting the visual of this container
        /// </summary>
        protected IFWVisualHostControl
            m_refPARTVisualHost;

        /// <summary>
        /// To catch template applied event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A new template builds a new visual tree, so the host from the previous tree is
            // disposed before the new part is looked up.
            if(this.m_refPARTVisualHost != null)
            {
                this.m_refPARTVisualHost.Dispose();
                this.m_refPARTVisualHost = null;
            }
            // The part is optional: a template without PART_VisualHost, or with another type under
            // that name, leaves the field null.
            this.m_refPARTVisualHost = this.GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
        }

        /// <summary>
        /// Handles Template changed
        /// </summary>
        /// <param name="oldTemplate">The old template</param>
        /// <param name="newTemplate">The new template</param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        #endregion //Template parts definition

        #endregion //Template parts

        #region Disposable

        /// <summary>
        /// Dispose the visual.
        /// </summary>
        public virtual void Dispose()
        {
            // Setting ContainerInterface to null below runs the change callback, which clears the
            // template and releases the model's reference.
            this.DisposeGeneric();
            
            this.Interface = null;
            this.ContainerInterface = null;

            // Handlers of Disposing run after the models have been detached, so they see Interface
            // and ContainerInterface as null.
            this.RaiseDisposing();
            
            if(this.m_refPARTVisualHost != null)
            {
                // The host is disposed last, after the template was cleared by the model release
                // above.
                this.m_refPARTVisualHost.Dispose();
                this.m_refPARTVisualHost = null;
            }
        }

        #endregion //Disposable

    }
}
