namespace SellaNex.Assets.Containers.ContainerControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Containers.Containers;
    using SellaNex.Assets.Controls;
    using SellaNex.Controls.ItemsCollections;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Default container control for selection
    /// </summary>
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWDefaultSelectableContainerControl : IFWListBoxItem, IIFWContainerControl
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
                typeof(IFWDefaultSelectableContainerControl),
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
                typeof(IFWDefaultSelectableContainerControl),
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
                typeof(IFWDefaultSelectableContainerControl),
                new FrameworkPropertyMetadata(null));

        #endregion //ServicesLocator property

        #endregion //Static members
        
        #region Properties

        #region IIFWViewControl Implementation

        /// <summary>
        /// Gets or sets the Interface property.  This dependency property 
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWUniformGridContainerView Properties")]
        [Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWAbstractViewVM Interface
        {
            get { return (IFWAbstractViewVM)this.GetValue(InterfaceProperty); }
            set { this.SetValue(InterfaceProperty, value); }
        }

        #endregion //IIFWViewControl Implementation

        #region IIFWContainerControl Implementation

        /// <summary>
        /// Gets or sets the ContainerInterface property.  This dependency property
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWUniformGridContainerView Properties")]
        [Description("Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)this.GetValue(ContainerInterfaceProperty); }
            set { this.SetValue(ContainerInterfaceProperty, value); }
        }

        #endregion //IIFWContainerControl Implementation

        #region ServicesLocator property

        /// <summary>
        /// Gets or sets the ServicesLocator property.  This dependency property
        /// indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [Category("VisualsCollectionIFWUniformGridContainerControl Properties")]
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)this.GetValue(ServicesLocatorProperty); }
            set { this.SetValue(ServicesLocatorProperty, value); }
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
            var _this = (IFWDefaultSelectableContainerControl)d;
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
                // Here the template is cleared before unhooking StyleChanged, the reverse of the
                // other containers; both steps finish before the reference is released.
                this.Template = null;

                oldContainerInterface.StyleChanged -= this.OnContainerInterfaceStyleChanged;

                // Matches the AddReference made when this model was attached, so each attachment
                // holds exactly one reference.
                oldContainerInterface.RemoveReference();
            }

            if(newContainerInterface != null)
            {
                // The reference is taken before styling so the model stays held while its template
                // is applied.
                newContainerInterface.AddReference();
                // UpdateStyle reads ContainerInterface.Style without a null check, so it depends
                // on this branch running only with a non-null model.
                this.UpdateStyle();
                newContainerInterface.StyleChanged += this.OnContainerInterfaceStyleChanged;
            }
        }

        #endregion //ContainerInterface property

        #endregion //Callbacks

        /// <summary>
        /// To style preference container view
        /// </summary>
        protected void UpdateStyle()
        {
            // Only a non-null Style replaces the template; with no style the template stays as it
            // is, which is null after a model swap.
            if((this.ContainerInterface.Style != null))
            {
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
            // In design mode the part lookup and disposal are skipped, so no visual host is held
            // by the designer.
            if(!DesignerProperties.GetIsInDesignMode(this))
            {
                // To unbinding from event source if it is not null
                this.UnbindFromTemplateParts();

                // The parts from the previous template are disposed before the new ones are
                // fetched, so one host never outlives its visual tree.
                this.ClearTemplateParts();
                this.GetTemplateParts();
                this.BindToTemplateParts();
                // Subclasses can override each step; the order unbind, clear, get, bind,
                // initialize must hold so handlers are never attached to a disposed part.
                this.InitializeTemplateParts();
            }
        }

        #region Template parts methods definition

        /// <summary>
        /// To unbinding from events source
        /// </summary>
        protected virtual void UnbindFromTemplateParts()
        {
        }

        /// <summary>
        /// To clear template parts previous references.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
            // Also reached from Dispose, so a part already cleared here is skipped on the second
            // call.
            if(this.m_refPARTVisualHost != null)
            {
                this.m_refPARTVisualHost.Dispose();
                this.m_refPARTVisualHost = null;
            }
        }

        /// <summary>
        /// To get template parts.
        /// </summary>
        protected virtual void GetTemplateParts()
        {
            // A template without PART_VisualHost, or with another type under that name, leaves the
            // field null.
            this.m_refPARTVisualHost = this.GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
        }

        /// <summary>
        /// To bind to templates.
        /// </summary>
        protected virtual void BindToTemplateParts()
        {
        }

        /// <summary>
        /// To initialize template parts.
        /// </summary>
        protected virtual void InitializeTemplateParts()
        {
        }
        #endregion //Template parts methods definition

        #endregion //Template parts definition

        #endregion //Template parts

        #region Disposable

        /// <summary>
        /// Dispose the visual.
        /// </summary>
        public virtual void Dispose()
        {
            // Unlike the other containers, Disposing is raised first, so handlers still see the
            // attached models and the template parts.
            this.RaiseDisposing();
            
            this.DisposeGeneric();
            
            this.UnbindFromTemplateParts();

            // Parts are released before the model, because clearing ContainerInterface then sets
            // the template to null.
            this.ClearTemplateParts();

            this.Interface = null;
            // Setting this to null runs the change callback, which clears the template and
            // releases the model's reference.
            this.ContainerInterface = null;
        }

        #endregion //Disposable
    }
}
