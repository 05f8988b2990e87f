using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.Services
{
    /// The abstract VisualFeedbackViewModel
    public abstract class VisualFeedbackVM : IFWViewModel
    {
        #region Viewport Read / Write

        /// <summary>
        /// The viewport.
        /// </summary>
        protected SceneViewportVM m_refViewport = null;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public SceneViewportVM Viewport
        {
            get
            {
                return m_refViewport;
            }
            internal set
            {
                // Old value is captured before assignment so the handler and the event both
                // receive the previous viewport.
                SceneViewportVM refOldValue = m_refViewport;

                if (m_refViewport != value)
                {
                    m_refViewport = value;

                    // The subclass hook runs before binding notification and before
                    // ViewportChanged, so derived state is ready when listeners react.
                    HandleViewportChanged(refOldValue, m_refViewport);
                    NotifyPropertyChanged("Viewport");
                    RaiseViewportChanged(refOldValue, m_refViewport);
                }
            }
        }

        /// <summary>
        /// This event is fired when the property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SceneViewportVM> ViewportChanged;

        /// <summary>
        /// Raises the IFWPropertyChangedEventHandler
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
            if (ViewportChanged != null)
            {
                ViewportChanged(this, new IFWPropertyChangedEventArgs<SceneViewportVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This method is called when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
        }

        #endregion

        #region Visual Read / Write

        /// <summary>
        /// The visual on it the feedback is displayed.
        /// </summary>
        protected ContainableVisualModel m_refVisual = null;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public ContainableVisualModel Visual
        {
            get
            {
                return m_refVisual;
            }
            set
            {
                ContainableVisualModel refOldValue = m_refVisual;

                if (m_refVisual != value)
                {
                    m_refVisual = value;

                    // Same order as Viewport: hook first, so CollectionType is already updated
                    // when Visual listeners are notified.
                    HandleVisualChanged(refOldValue, m_refVisual);
                    NotifyPropertyChanged("Visual");
                    RaiseVisualChanged(refOldValue, m_refVisual);
                }
            }
        }

        /// <summary>
        /// This event is fired when the property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ContainableVisualModel> VisualChanged;

        /// <summary>
        /// Raises the IFWPropertyChangedEventHandler
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseVisualChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, new IFWPropertyChangedEventArgs<ContainableVisualModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ServicesLocator Read / Write

        /// <summary>
        /// The services locator.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator = null;

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;

                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;

                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// This event is fired when the property value has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        /// <summary>
        /// Raises the IFWPropertyChangedEventHandler
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This method is called when the property value has changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        #endregion

        #region CollectionType Read / Write

        /// <summary>
        /// The collection type of the parent of the visual.
        /// </summary>
        protected string m_refCollectionType = "Collection";

        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public String CollectionType
        {
            get
            {
                return m_refCollectionType;
            }
            set
            {
                if (m_refCollectionType != value)
                {
                    m_refCollectionType = value;

                    NotifyPropertyChanged("CollectionType");
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualFeedbackVM"/> class.
        /// </summary>
        public VisualFeedbackVM()
        {
        }

        /// <summary>
        /// CollectionType is updated only when a new visual and a services locator are both
        /// present; clearing Visual or having no locator leaves the previous value in place. A
        /// non-collection visual sets it to null rather than back to "Collection".
        /// </summary>
        protected virtual void HandleVisualChanged(ContainableVisualModel refOldValue, ContainableVisualModel refNewValue)
        {
            if (refNewValue != null && ServicesLocator != null)
            {
                if (refNewValue is CollectionModel)
                {
                    CollectionType = (refNewValue as CollectionModel).Visual;
                }
                else
                {
                    CollectionType = null;
                }
            }
        }

        /// <summary>
        /// Initializes the model with the specified services locator.
        /// </summary>
        /// <param name="refVisual">The visual on witch the feedback is displayed.</param>
        /// <param name="refViewport">The viewport on witch the visual is displayed.</param>
        public virtual void Initialize(ContainableVisualModel refVisual, SceneViewportVM refViewport)
        {
            // ServicesLocator must be set before Visual, because HandleVisualChanged reads it to
            // compute CollectionType. A null visual keeps the current locator.
            if (refVisual != null)
            {
                ServicesLocator = refVisual.ServicesLocator;
            }
            
            Visual = refVisual;
            // Viewport is assigned last; its setter is internal, so outside the assembly
            // Initialize is the way to attach one.
            Viewport = refViewport;
        }

        /// <summary>
        /// Releases the resources (event handlers.
        /// </summary>
        public override void Dispose()
        {
            // Setting Visual to null runs the change hook and raises VisualChanged with the old
            // visual, letting listeners detach before the base class releases its handlers.
            Visual = null;
            base.Dispose();
        }
    }
}
