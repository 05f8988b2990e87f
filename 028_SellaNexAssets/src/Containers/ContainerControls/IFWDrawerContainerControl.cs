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
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    
    /// <summary>
    /// Default container control
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDrawerContainerVM))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWDrawerContainerControl : IFWDrawerItem, IIFWContainerControl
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
                typeof(IFWDrawerContainerControl),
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
                typeof(IFWDrawerContainerControl),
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
                typeof(IFWDrawerContainerControl),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        #endregion //ServicesLocator property

        #endregion //Static members

        #region Properties

        #region IIFWViewControl Implementation

        /// <summary>
        /// Gets or sets the Interface property.  This dependency property 
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWDrawerContainerView Properties")]
        [Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWAbstractViewVM Interface
        {
            get { return (IFWAbstractViewVM)this.GetValue(InterfaceProperty); }
            set { base.SetValue(InterfaceProperty, value); }
        }

        #endregion //IIFWViewControl Implementation

        #region IIFWContainerControl Implementation

        /// <summary>
        /// Gets or sets the ContainerInterface property.  This dependency property
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWDrawerContainerView Properties")]
        [Description("Gets or sets the ContainerInterface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)this.GetValue(ContainerInterfaceProperty); }
            set { base.SetValue(ContainerInterfaceProperty, value); }
        }

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = (IFWDrawerContainerControl)d;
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
                // Clearing the template first drops the visual tree built from the old model's
                // style before its handlers are removed.
                this.Template = null;
                oldContainerInterface.StyleChanged -= this.OnContainerInterfaceStyleChanged;
                // Customize containerVM handling
                var drawerContainerVM = oldContainerInterface as IFWDrawerContainerVM;
                // Only drawer models carry position and size events; a plain container model has
                // just the StyleChanged subscription to undo.
                if(drawerContainerVM != null)
                {
                    // Every subscription made when the model was attached is removed here, so a
                    // released model holds no handler back into this control.
                    drawerContainerVM.PositionChanged -= this.OnDrawerContainerVMPositionChanged;
                    drawerContainerVM.WidthChanged -= this.OnDrawerContainerVMWidthChanged;
                    drawerContainerVM.MinWidthChanged -= this.OnDrawerContainerVMMinWidthChanged;
                    drawerContainerVM.MaxWidthChanged -= this.OnDrawerContainerVMMaxWidthChanged;
                    drawerContainerVM.HeightChanged -= this.OnDrawerContainerVMHeightChanged;
                    drawerContainerVM.MinHeightChanged -= this.OnDrawerContainerVMMinHeightChanged;
                    drawerContainerVM.MaxHeightChanged -= this.OnDrawerContainerVMMaxHeightChanged;
                }
                // Matches the AddReference made at the end of attaching, so each attachment holds
                // one reference.
                oldContainerInterface.RemoveReference();
            }

            if(newContainerInterface != null)
            {
                // UpdateStyle here checks ContainerInterface for null itself, unlike the other two
                // containers.
                this.UpdateStyle();
                newContainerInterface.StyleChanged += this.OnContainerInterfaceStyleChanged;
                // Customize containerVM handling
                var drawerContainerVM = newContainerInterface as IFWDrawerContainerVM;
                if(drawerContainerVM != null)
                {
                    // Subscribing before the initial Manage calls means a change raised during
                    // them is still followed.
                    drawerContainerVM.PositionChanged += this.OnDrawerContainerVMPositionChanged;
                    drawerContainerVM.WidthChanged += this.OnDrawerContainerVMWidthChanged;
                    drawerContainerVM.MinWidthChanged += this.OnDrawerContainerVMMinWidthChanged;
                    drawerContainerVM.MaxWidthChanged += this.OnDrawerContainerVMMaxWidthChanged;
                    drawerContainerVM.HeightChanged += this.OnDrawerContainerVMHeightChanged;
                    drawerContainerVM.MinHeightChanged += this.OnDrawerContainerVMMinHeightChanged;
                    drawerContainerVM.MaxHeightChanged += this.OnDrawerContainerVMMaxHeightChanged;

                    // We manage properties update
                    this.ManagePosition(drawerContainerVM.Position);
                    // Each size is copied once now, because the change events only report later
                    // changes.
                    this.ManageWidth(drawerContainerVM.Width);
                    this.ManageMinWidth(drawerContainerVM.MinWidth);
                    this.ManageMaxWidth(drawerContainerVM.MaxWidth);
                    this.ManageHeight(drawerContainerVM.Height);
                    this.ManageMinHeight(drawerContainerVM.MinHeight);
                    // The order of the size calls matters to WPF only at layout; setting Width
                    // before MinWidth or MaxWidth does not clamp the stored values.
                    this.ManageMaxHeight(drawerContainerVM.MaxHeight);
                }
                else
                {
                    // A non-drawer model is still accepted, styled and referenced; only the
                    // position and size link is skipped.
                    Console.WriteLine(this.GetType() + "::OnContainerInterfaceChanged: the new IFWContainerVM is not an IFWDrawerContainerVM");
                }
                // Increment reference needed to ensure value will not be disposed while container exists
                newContainerInterface.AddReference();
            }
        }
        #endregion //IIFWContainerControl Implementation

        #region ServicesLocator property

        /// <summary>
        /// Gets or sets the ServicesLocator property.  This dependency property
        /// indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [Category("VisualsCollectionIFWDrawerContainerControl Properties")]
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)this.GetValue(ServicesLocatorProperty); }
            set { base.SetValue(ServicesLocatorProperty, value); }
        }

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDrawerContainerControl _this = (IFWDrawerContainerControl)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = _this.ServicesLocator;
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

        #region Constructors

        /// <summary>
        /// Basic constructor
        /// </summary>
        public IFWDrawerContainerControl()
        {
        }

        #endregion //Constructors

        /// <summary>
        /// Receives method calls from default container viewmodel when its style has changed.
        /// </summary>
        /// <param name="refSource">The receiver tree</param>
        /// <param name="refArgs">The method argument. It may contain a reference to changes source (may be null) or changes information.</param>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.UpdateStyle();
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Position new value</param>
        protected void OnDrawerContainerVMPositionChanged(object sender, IFWPropertyChangedEventArgs<String> args)
        {
            // An unknown position string keeps the current Position and only logs a warning, but
            // the content relation is still recalculated.
            this.ManagePosition(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageWidth(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMMinWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageMinWidth(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMMaxWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageMaxWidth(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageHeight(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMMinHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageMinHeight(args.NewValue);
        }

        /// <summary>
        /// To manage events from ContainerVM
        /// </summary>
        /// <param name="sender">the IFWViewModel</param>
        /// <param name="args">The Dimension new value</param>
        protected void OnDrawerContainerVMMaxHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.ManageMaxHeight(args.NewValue);
        }

        /// <summary>
        /// To style preference container view
        /// </summary>
        protected void UpdateStyle()
        {
            // The null check on ContainerInterface also covers a StyleChanged raised after the
            // model was detached.
            if(this.ContainerInterface != null && this.ContainerInterface.Style != null)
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
            // A new template builds a new visual tree, so the previous host is disposed before the
            // new part is looked up.
            if(this.m_refPARTVisualHost != null)
            {
                this.m_refPARTVisualHost.Dispose();
                this.m_refPARTVisualHost = null;
            }
            this.m_refPARTVisualHost = this.GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
        }

        #endregion //Template parts definition

        #endregion //Template parts

        #region Disposable

        /// <summary>
        /// Dispose the visual.
        /// </summary>
        public void Dispose()
        {
            // Setting ContainerInterface to null below removes every drawer subscription and
            // releases the model's reference.
            this.DisposeGeneric();

            this.Interface = null;
            this.ContainerInterface = null;

            // Disposing is raised after the models are detached, so handlers see Interface and
            // ContainerInterface as null.
            this.RaiseDisposing();

            if(this.m_refPARTVisualHost != null)
            {
                this.m_refPARTVisualHost.Dispose();
                this.m_refPARTVisualHost = null;
            }
        }

        #endregion //Disposable

        /// <summary>
        /// To catch Position IFWViewModel change
        /// </summary>
        /// <param name="newValue">The position to manage</param>
        protected void ManagePosition(String newValue)
        {
            IFWDrawerSections direction;
            // Enum.TryParse is case-sensitive and also accepts numeric strings, so a string such
            // as "1" maps to the member with that value and is not rejected.
            if(Enum.TryParse<IFWDrawerSections>(newValue, out direction))
            {
                // Position is set before ContainerContentRelation is recalculated, so the relation
                // always follows the position just applied.
                this.Position = direction;
            }
            else
            {
                // The warning goes through ServicesLocator, which may still be null if the model
                // is attached before the locator is set.
                IFWLoggerHelper.WriteWarningEntry(
                    this.ServicesLocator,
                    "IFWDrawerContainerControl: '" + newValue + "' is not a valid Position.");
            }

            // Runs on both branches, so the model's relation is reapplied from the current
            // Position even when the string was rejected.
            this.ManageContainerContentRelation();
        }

        /// <summary>
        /// To catch Width IFWViewModel change
        /// </summary>
        /// <param name="newValue">The width to manage</param>
        protected void ManageWidth(double newValue)
        {
            // The value goes straight to Width; NaN means automatic sizing in WPF, and a negative
            // or infinite value makes WPF throw.
            this.Width = newValue;
        }

        /// <summary>
        /// To catch MinWidth IFWViewModel change
        /// </summary>
        /// <param name="newValue">The minimum width to manage</param>
        protected void ManageMinWidth(double newValue)
        {
            // MinWidth must be a finite, non-negative value; NaN or infinity makes WPF throw.
            this.MinWidth = newValue;
        }

        /// <summary>
        /// To catch MaxWidth IFWViewModel change
        /// </summary>
        /// <param name="newValue">The maximum width to manage</param>
        protected void ManageMaxWidth(double newValue)
        {
            // MaxWidth must be non-negative and not NaN, but positive infinity is allowed and
            // means no limit.
            this.MaxWidth = newValue;
        }

        /// <summary>
        /// To catch Height IFWViewModel change
        /// </summary>
        /// <param name="newValue">The height to manage</param>
        protected void ManageHeight(double newValue)
        {
            // NaN means automatic sizing; a negative or infinite height makes WPF throw.
            this.Height = newValue;
        }

        /// <summary>
        /// To catch MinHeight IFWViewModel change
        /// </summary>
        /// <param name="newValue">The minimum height to manage</param>
        protected void ManageMinHeight(double newValue)
        {
            // MinHeight must be finite and non-negative, or WPF throws.
            this.MinHeight = newValue;
        }

        /// <summary>
        /// To catch MaxHeight IFWViewModel change
        /// </summary>
        /// <param name="newValue">The maximum height to manage</param>
        protected void ManageMaxHeight(double newValue)
        {
            // MaxHeight accepts positive infinity as no limit; NaN or a negative value makes WPF
            // throw.
            this.MaxHeight = newValue;
        }

        /// <summary>
        /// To manage ContainerViewModel and ContainerControl relations
        /// </summary>
        protected void ManageContainerContentRelation()
        {
            // With no model attached, for example during Dispose, Position changes do not update
            // any relation.
            if(this.ContainerInterface != null)
            {
                switch(this.Position)
                {
                    case IFWDrawerSections.Header:
                    case IFWDrawerSections.Content:
                        // Top and Bottom drawers share one relation; every other position,
                        // including ones added to the enum later, takes the default branch.
                        this.ContainerInterface.ContainerContentRelation = ContainerContentRelations.InvisibleContentFilling;
                        break;
                    default:
                        // ContentSizing is the fallback for Left, Right and any other section.
                        this.ContainerInterface.ContainerContentRelation = ContainerContentRelations.ContentSizing;
                        break;
                }
            }
        }
    }
}
