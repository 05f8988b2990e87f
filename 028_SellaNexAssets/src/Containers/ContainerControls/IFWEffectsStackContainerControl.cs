using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.CollectionViews.EffectsStack;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWEffectsStackContainerVM))]
    public class IFWEffectsStackContainerControl : ContentControl, IIFWContainerControl
    {
        protected IFWVisualHostControl m_refPARTVisualHost;

        #region Public properties

        #region ServicesLocator (servicesLocator)

        /// <summary>
        /// ServicesLocator Dependency Property
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWEffectsStackContainerControl),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ServicesLocator property. This dependency property 
        /// indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [Category("VisualsCollectionIFWEffectsStackContainerControl Properties")]
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates " +
            "the ServicesLocator (viewmodel) of this container.")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        #endregion


        #region Interface (viewmodel)

        /// <summary>
        /// Interface Dependency Property
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty =
            DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWEffectsStackContainerControl),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Interface property. This dependency property 
        /// indicates the interface (viewmodel) of this .
        /// </summary>
        [Category("IFWListViewView Properties")]
        [Description("Gets or sets the Interface property. This dependency property indicates " +
            "the interface (viewmodel) of this .")]
        public IFWAbstractViewVM Interface
        {
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

    
        #endregion

        #region Interface (ContainerInterface)

        /// <summary>
        /// Interface Dependency Property
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWEffectsStackContainerControl),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContainerInterfaceChanged)));

        /// <summary>
        /// Gets or sets the ContainerInterface property. This dependency property 
        /// indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWListViewContainerView Properties")]
        [Description("Gets or sets the ContainerInterface property. This dependency property indicates " +
            "the interface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWEffectsStackContainerControl).OnContainerInterfaceChanged((IFWContainerVM)e.OldValue, (IFWContainerVM)e.NewValue);
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Add and remove use a compare-and-swap loop so concurrent subscriptions from different
        /// threads are never lost.
        /// </summary>
        private event EventHandler m_evtDisposing;
        public event EventHandler Disposing
        {
            add
            {
                EventHandler hasBeenUpdated;
                EventHandler original;

                // Loop until we successfully update the event handler.
                do
                {
                    original = m_evtDisposing;
                    hasBeenUpdated = (EventHandler)Delegate.Combine(original, value);
                } while (Interlocked.CompareExchange<EventHandler>(ref m_evtDisposing, hasBeenUpdated, original) != original);
            }
            remove
            {
                EventHandler hasBeenUpdated;
                EventHandler original;

                // Loop until we successfully update the event handler.
                do
                {
                    original = m_evtDisposing;
                    hasBeenUpdated = (EventHandler)Delegate.Remove(original, value);
                } while (Interlocked.CompareExchange<EventHandler>(ref m_evtDisposing, hasBeenUpdated, original) != original);
            }
        }

        protected void RaiseDisposing()
        {
            if (m_evtDisposing != null)
            {
                // Raised before disposal so subscribers can detach while the control is still
                // intact.
                m_evtDisposing(this, new EventArgs());
            }
        }

        #endregion

        #endregion

        #region Constructor

        static IFWEffectsStackContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWEffectsStackContainerControl),
        new FrameworkPropertyMetadata(typeof(IFWEffectsStackContainerControl)));
        }


        #endregion

        #region Protected methods

        /// <summary>
        /// Handle when style is changed.
        /// </summary>
        /// <param name="refSource">Source of event.</param>
        /// <param name="refArgs">Parameters of event.</param>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateStyle();
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In design mode template parts are left untouched.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Destroy all sub parts of the control
                UnbindFromTemplateParts();
                // Parts are unbound and cleared before new ones are looked up, so handlers from an
                // old template are not left attached.
                ClearTemplateParts();

                // Find all template parts from this control
                GetTemplateParts();

                // Bind sub parts of the control in order to fill them with interface parameters
                BindToTemplateParts();

                // Manage the view and if it's necessary initialize it from the interface
                InitializeTemplateParts();
            }
        }

        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            // some cleaning...
            if (oldContainerInterface != null)
            {
                // Clearing the template drops visuals built from the old view model's style before
                // switching.
                Template = null;

                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

                oldContainerInterface.RemoveReference(null);
            }

            // Some filling...
            if (newContainerInterface != null)
            {
                newContainerInterface.AddReference(null);

                // Style is applied before subscribing to changes so the first template is in place
                // at once.
                UpdateStyle();

                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;

                InitializeTemplateParts();
            }
        }

        /// <summary>
        /// Unbind control parts using interface parameters.
        /// </summary>
        protected virtual void UnbindFromTemplateParts()
        {
           
        }


        protected virtual void BindToTemplateParts()
        {
           
        }


        protected virtual void GetTemplateParts()
        {
          
        }

        /// <summary>
        /// Destroy all sub parts of the control.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
        }

        /// <summary>
        /// Manage the view and if it's necessary initialize it from the interface.
        /// </summary>
        protected virtual void InitializeTemplateParts()
        {
          
        }

        /// <summary>
        /// Sets the style of container. Gets the style from the interface object.
        /// </summary>
        protected void UpdateStyle()
        {
            // Throws if ContainerInterface is null; callers invoke it only once a view model is
            // set.
            if (ContainerInterface.Style != null)
            {
                Template = ContainerInterface.Style.Data as ControlTemplate;
            }
        }

        #endregion

        #region IIFWDisposable Members

        public virtual void Dispose()
        {
            RaiseDisposing();

            this.DisposeGeneric();

            UnbindFromTemplateParts();
            ClearTemplateParts();

            // Setting null runs the change callback, which releases the reference and unsubscribes
            // from style changes.
            ContainerInterface = null;
        }

        #endregion
    }
}
