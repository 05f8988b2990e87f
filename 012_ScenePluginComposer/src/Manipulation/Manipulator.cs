/*
 * Base tree view model for manipulators, holding the viewport, the services locator and the
 * hosting ManipulationManager. Each setter acts only on a different reference, stores it, calls an
 * empty virtual hook for subclasses, then raises PropertyChanged and a typed changed event. The
 * three manipulation events keep no delegate fields: their accessors register handlers with the
 * tree under static descriptors, and the Raise methods build args with this manipulator as source
 * and pass them to RaiseEvent. The constructor sets nothing; Initialize is the protected way for
 * subclasses to supply the services locator.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer.Manipulation.Managers;

namespace Scene.Plugin.Composer.Manipulation
{
    public class Manipulator : IFWTreeViewModel
    {
        #region Properties

        #region Viewport

        protected SceneViewportVM m_refViewport;
        public SceneViewportVM Viewport
        {
            get
            {
                return m_refViewport;
            }
            // Only code in the same assembly can assign the viewport; other code can read it and
            // listen to ViewportChanged.
            internal set
            {
                SceneViewportVM refOldValue = m_refViewport;
                // Reference equality alone decides whether anything happens; reassigning the same
                // viewport raises nothing.
                if (!ReferenceEquals(m_refViewport, value))
                {
                    m_refViewport = value;
                    HandleViewportChanged(refOldValue, m_refViewport);
                    NotifyPropertyChanged("Viewport");
                    RaiseViewportChanged(refOldValue, m_refViewport);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SceneViewportVM> ViewportChanged;

        protected void RaiseViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
            if (ViewportChanged != null)
            {
                ViewportChanged(this, new IFWPropertyChangedEventArgs<SceneViewportVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; called after the field is set and before any notification, so an
        /// override already sees the new value in Viewport.
        /// </summary>
        protected virtual void HandleViewportChanged(SceneViewportVM refOldValue, SceneViewportVM refNewValue)
        {
        }
        #endregion Viewport

        #region ServicesLocator

        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                if (!ReferenceEquals(m_refServicesLocator, value))
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty hook that runs with the new locator already stored and before the notifications;
        /// Initialize triggers it on the first assignment.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }
        #endregion ServicesLocator

        #region Manager

        /// <summary>
        /// Backing field for HostManager; its typed change event is named ManagerChanged.
        /// </summary>
        protected ManipulationManager m_refHostManager;
        public ManipulationManager HostManager
        {
            get
            {
                return m_refHostManager;
            }
            set
            {
                ManipulationManager refOldValue = m_refHostManager;
                if (!ReferenceEquals(m_refHostManager, value))
                {
                    m_refHostManager = value;
                    HandleManagerChanged(refOldValue, m_refHostManager);
                    // Both the property name HostManager and the name "Manager" are notified,
                    // so bindings may use either.
                    NotifyPropertyChanged("HostManager");
                    NotifyPropertyChanged("Manager");
                    RaiseManagerChanged(refOldValue, m_refHostManager);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ManipulationManager> ManagerChanged;

        protected void RaiseManagerChanged(ManipulationManager refOldValue, ManipulationManager refNewValue)
        {
            if (ManagerChanged != null)
            {
                ManagerChanged(this, new IFWPropertyChangedEventArgs<ManipulationManager>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleManagerChanged(ManipulationManager refOldValue, ManipulationManager refNewValue)
        {
        }
        #endregion Manager

        #endregion Properties

        #region Events

        #region ManipulationStarted

        /// <summary>
        /// Handlers go to AddTreeEventHandler under
        /// ManipulationStartedEventArgs.ManipulationStartedEvent rather than into a field here, so
        /// delivery rests on RaiseEvent and that descriptor; removal must pass the same delegate.
        /// </summary>
        public event ManipulationStartedEventHandler ManipulationStarted
        {
            add
            {
                AddTreeEventHandler(ManipulationStartedEventArgs.ManipulationStartedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ManipulationStartedEventArgs.ManipulationStartedEvent, value);
            }
        }

        public void RaiseManipulationStarted(IManipulationIntent refManipulationIntent)
        {
            // The args take this manipulator as source and the intent as given; nothing here
            // checks the intent for null.
            RaiseEvent(new ManipulationStartedEventArgs(this, refManipulationIntent));
        }
        #endregion ManipulationStarted

        #region ManipulationIntended

        public event ManipulationIntendedEventHandler ManipulationIntended
        {
            add
            {
                // The same static descriptor that ManipulationIntendedEventArgs passes to its base
                // constructor, which RaiseManipulationIntended creates.
                AddTreeEventHandler(ManipulationIntendedEventArgs.ManipulationIntendedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ManipulationIntendedEventArgs.ManipulationIntendedEvent, value);
            }
        }

        public void RaiseManipulationIntended(IManipulationIntent refManipulationIntent)
        {
            RaiseEvent(new ManipulationIntendedEventArgs(this, refManipulationIntent));
        }
        #endregion ManipulationIntended

        #region ManipulationCompleted

        public event ManipulationCompletedEventHandler ManipulationCompleted
        {
            add
            {
                AddTreeEventHandler(ManipulationCompletedEventArgs.ManipulationCompletedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ManipulationCompletedEventArgs.ManipulationCompletedEvent, value);
            }
        }

        /// <summary>
        /// Started, Intended and Completed can be raised in any order; this class keeps no record
        /// of which has been raised.
        /// </summary>
        public void RaiseManipulationCompleted(IManipulationIntent refManipulationIntent)
        {
            RaiseEvent(new ManipulationCompletedEventArgs(this, refManipulationIntent));
        }
        #endregion ManipulationCompleted

        #endregion Events

        #region Constructors

        /// <summary>
        /// Leaves Viewport, ServicesLocator and HostManager null until they are assigned.
        /// </summary>
        public Manipulator()
        {
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Assigns through the property so HandleServicesLocatorChanged and the notifications run;
        /// calling it again with the same locator does nothing.
        /// </summary>
        protected void Initialize(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
        #endregion Initialization
    }
}
