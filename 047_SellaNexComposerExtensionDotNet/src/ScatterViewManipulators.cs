namespace SellaNex.Composer.Extension.DotNet
{
    #region Abstract Manipulator classes

    #region ScatterViewManipulator

    /// <summary>
    /// Classe de base pour VisualManipulator des conteneurs de type ManipulableScatterViewContainerVM.
    /// </summary>
    public class ScatterViewManipulator<T> : Scene.Plugin.Composer.Manipulation.VisualManipulator
        where T : Scene.Plugin.Composer.Manipulation.ContentManipulator
    {

        #region Properties

        /// <summary>
        /// The setter does not compare old and new values, so assigning the same instance still
        /// raises a change notification.
        /// </summary>
        public T ContentManipulator
        {
            get { return m_refContentManipulator; }
            set
            {
                m_refContentManipulator = value;
                NotifyPropertyChanged("ContentManipulator");
            }
        }

        protected T m_refContentManipulator = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe ScatterViewManipulator.
        /// </summary>
        public ScatterViewManipulator()
        {
            // T is created through Activator with this manipulator as the only constructor
            // argument, so every T used here needs a public constructor taking one argument
            // compatible with this type; otherwise the call throws at runtime, not at compile
            // time. Because this runs in the base constructor, the content manipulator exists
            // before any derived constructor body runs.
            ContentManipulator = (T)System.Activator.CreateInstance(typeof(T), this);
        }

        #endregion

        #region Specific handlers

        /// <summary>
        /// Méthode appelée lorsque la propriété Visual a changé.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected override void HandleVisualChanged(SellaNex.Assets.Visuals.IFWContainableVisualVM refOldValue, SellaNex.Assets.Visuals.IFWContainableVisualVM refNewValue)
        {
            // Appel de la classe de base
            base.HandleVisualChanged(refOldValue, refNewValue);

            // Gestion de l'ancien visuel
            if (refOldValue != null)
            {
                // Unsubscribing from the old visual keeps a replaced visual from still driving
                // updates on this manipulator when its container changes.
                refOldValue.ContainerInterfaceChanged -= new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.IFWContainerVM>(OnContainerInterfaceChanged);
            }

            // Gestion du nouveau visuel
            if (refNewValue != null)
            {
                // Subscribing here keeps ManipulableScatterViewContainer in step when the visual
                // is moved to another container after it was assigned.
                refNewValue.ContainerInterfaceChanged += new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.IFWContainerVM>(OnContainerInterfaceChanged);
            }

            // On vérifie les valeurs manipulées
            UpdateManipulableScatterViewContainer();
        }

        /// <summary>
        /// Méthode appelée lorsque la propriété ManipulableScatterViewContainer a changé.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected virtual void HandleManipulableScatterViewContainerChanged(SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refOldValue, SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refNewValue)
        {
            // Gestion de l'ancien conteneur
            if (refOldValue != null)
            {
                // Unhooking from the previous container matters because containers outlive the
                // manipulator's interest in them; a leftover handler would keep recomputing
                // IsMaximized from a container no longer tracked.
                refOldValue.InitialViewStateChanged -= new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.ScatterViewInitialViewStates>(OnContainerInitialViewStateChanged);
            }

            // Gestion du nouveau conteneur
            if (refNewValue != null)
            {
                // Hooking the new container lets IsMaximized follow later changes of its initial
                // view state, not only the value read at assignment.
                refNewValue.InitialViewStateChanged += new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.ScatterViewInitialViewStates>(OnContainerInitialViewStateChanged);
            }

            // On vérifie les valeurs manipulées
            UpdateIsMaximized();
        }

        /// <summary>
        /// Méthode appelée lorsque la propriété associée de IFWContainableVisualVM.ContainerInterface.
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement.</param>
        /// <param name="args">Arguments complémentaires.</param>
        protected void OnContainerInterfaceChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.IFWContainerVM> args)
        {
            // Any change of the visual's container goes through the same path as a visual change,
            // so subscriptions and IsMaximized are rebuilt from the current state.
            UpdateManipulableScatterViewContainer();
        }

        /// <summary>
        /// Méthode appelée lorsque la propriété associée de IFWAbstractManipulableScatterViewContainerVM.InitialViewState.
        /// </summary>
        /// <param name="sender">L'expéditeur de l'événement.</param>
        /// <param name="args">Arguments complémentaires.</param>
        protected void OnContainerInitialViewStateChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.ScatterViewInitialViewStates> args)
        {
            UpdateIsMaximized();
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Méthode permettant de mettre à jour la propriété ManipulableScatterViewContainer en fonction du conteneur du visuel manipulé.
        /// </summary>
        protected void UpdateManipulableScatterViewContainer()
        {
            // Gestion du changement sur la propriété associée
            if (Visual != null && Visual.ContainerInterface != null)
            {
                // The as cast yields null when the visual sits in a container that is not a
                // manipulable scatter view container, so such visuals end up with no container and
                // IsMaximized false.
                ManipulableScatterViewContainer = Visual.ContainerInterface as SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM;
            }
            else
            {
                // A null visual or a visual without a container also clears the tracked container,
                // which unsubscribes from the previous one.
                ManipulableScatterViewContainer = null;
            }
        }
        
        /// <summary>
        /// Méthode permettant de mettre à jour la propriété IsMaximized en fonction du conteneur du visuel manipulé.
        /// </summary>
        protected void UpdateIsMaximized()
        {
            // Gestion du changement sur la propriété associée
            if (Visual != null && ManipulableScatterViewContainer != null)
            {
                // IsMaximized is true only for the Maximized initial view state; every other
                // state, and any missing visual or container, gives false.
                IsMaximized = (ManipulableScatterViewContainer.InitialViewState == SellaNex.Assets.Containers.ScatterViewInitialViewStates.Maximized);
            }
            else
            {
                IsMaximized = false;
            }
        }

        #endregion

        #region IFWContentManipulator Members

        /// <summary>
        /// Méthode renvoyant le manipulateur de l'élément visuel manipulé.
        /// </summary>
        /// <returns>Le manipulateur.</returns>
        public override Scene.Plugin.Composer.Manipulation.ContentManipulator GetContent()
        {
            return ContentManipulator;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Propriété contenant le conteneur manipulé par le manipulateur.
        /// </summary>
        public SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM ManipulableScatterViewContainer
        {
            get
            {
                return m_refManipulableScatterViewContainer;
            }
            set
            {
                SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refOldValue = m_refManipulableScatterViewContainer;
                // Assigning the current value is rejected by the default validation, so the
                // handler, the notification and the event run only on a real change and
                // subscriptions are never doubled.
                if (ValidateManipulableScatterViewContainerChange(refOldValue, value))
                {
                    m_refManipulableScatterViewContainer = value;
                    // The handler runs before the notifications so that subscriptions and
                    // IsMaximized are already updated when listeners of the container change are
                    // called.
                    HandleManipulableScatterViewContainerChanged(refOldValue, m_refManipulableScatterViewContainer);
                    NotifyPropertyChanged("ManipulableScatterViewContainer");
                    RaiseManipulableScatterViewContainerChanged(refOldValue, m_refManipulableScatterViewContainer);
                }
            }
        }
        /// <summary>
        /// Champ privé de la propriété ManipulableScatterViewContainer
        /// </summary>
        protected SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM m_refManipulableScatterViewContainer = null;

        /// <summary>
        /// Evénement déclenché lorsque la propriété ManipulableScatterViewContainer a changé de valeur.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM> ManipulableScatterViewContainerChanged;

        /// <summary>
        /// Méthode levant l'événement ManipulableScatterViewContainerChanged.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected void RaiseManipulableScatterViewContainerChanged(SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refOldValue, SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refNewValue)
        {
            // Copying the delegate to a local before the null check avoids a race where the last
            // subscriber detaches between the check and the call.
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM> refInternalHandler = ManipulableScatterViewContainerChanged;
            if (refInternalHandler != null)
            {
                refInternalHandler(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Méthode appelée lors d'une demande de changement de la propriété ManipulableScatterViewContainer.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refRequestedValue">La valeur demandée.</param>
        /// <returns>True si la demande est acceptée, false sinon.</returns>
        protected virtual bool ValidateManipulableScatterViewContainerChange(SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refOldValue, SellaNex.Assets.Containers.IFWAbstractManipulableScatterViewContainerVM refRequestedValue)
        {
            // Reference comparison: a different instance is accepted even if it represents the
            // same container.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Propriété contenant l'état de maximisation du conteneur.
        /// </summary>
        public bool IsMaximized
        {
            get
            {
                return m_refIsMaximized;
            }
            set
            {
                bool refOldValue = m_refIsMaximized;
                // Same pattern as the container property: equal values are ignored, so
                // IsMaximizedChanged fires only when the boolean actually flips.
                if (ValidateIsMaximizedChange(refOldValue, value))
                {
                    m_refIsMaximized = value;
                    HandleIsMaximizedChanged(refOldValue, m_refIsMaximized);
                    NotifyPropertyChanged("IsMaximized");
                    RaiseIsMaximizedChanged(refOldValue, m_refIsMaximized);
                }
            }
        }
        /// <summary>
        /// Champ privé de la propriété IsMaximized
        /// </summary>
        protected bool m_refIsMaximized = false;

        /// <summary>
        /// Evénement déclenché lorsque la propriété IsMaximized a changé de valeur.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsMaximizedChanged;

        /// <summary>
        /// Méthode levant l'événement IsMaximizedChanged.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected void RaiseIsMaximizedChanged(bool refOldValue, bool refNewValue)
        {
            // Local copy of the delegate for the same reason as for the container event.
            SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> refInternalHandler = IsMaximizedChanged;
            if (refInternalHandler != null)
            {
                refInternalHandler(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Méthode appelée lors d'une demande de changement de la propriété IsMaximized.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refRequestedValue">La valeur demandée.</param>
        /// <returns>True si la demande est acceptée, false sinon.</returns>
        protected virtual bool ValidateIsMaximizedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Méthode appelée lorsque la propriété IsMaximized a changé et a été validée.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected virtual void HandleIsMaximizedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
    }

    #endregion

    #region CollectionScatterViewManipulator

    /// <summary>
    /// Classe pour ICollectionManipulator des conteneurs de type ManipulableScatterViewContainerVM.
    /// </summary>
    public class CollectionScatterViewManipulator : ScatterViewManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>, Scene.Plugin.Composer.Manipulation.ICollectionManipulator
    {

        #region Properties

        /// <summary>
        /// This property is only stored; nothing in this class reads it.
        /// </summary>
        public Scene.Plugin.Composer.Manipulation.Managers.CollectionManipulationManager CollectionManager { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe CollectionScatterViewManipulator.
        /// </summary>
        public CollectionScatterViewManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            // A new controller is built on every call, so callers get a distinct overlay instance
            // each time.
            return new CollectionAdornerController(this);
        }

        #endregion

    }

    #endregion

    #region GroupLayoutInScatterViewManipulator

    /// <summary>
    /// Classe pour ICollectionManipulator des conteneurs de type ManipulableScatterViewContainerVM, associés à un objet de disposition de type GroupLayout.
    /// </summary>
    public class GroupLayoutInScatterViewManipulator : ScatterViewManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>, Scene.Plugin.Composer.Manipulation.ICollectionManipulator
    {

        #region Properties

        public Scene.Plugin.Composer.Manipulation.Managers.CollectionManipulationManager CollectionManager { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe GroupLayoutInScatterViewManipulator.
        /// </summary>
        public GroupLayoutInScatterViewManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            return new CollectionAdornerController(this);
        }

        #endregion

    }

    #endregion

    #region NonProportionalScatterViewManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type ManipulableScatterViewContainerVM à taille non proportionnelle.
    /// </summary>
    public class NonProportionalScatterViewManipulator : ScatterViewManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>
    {

        #region Constructors

        /// <summary>
        /// Constructeur de la classe NonProportionalScatterViewManipulator.
        /// </summary>
        public NonProportionalScatterViewManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            // The true argument is the only difference from the proportional handler, which passes
            // false to the same controller type.
            return new ScatterViewAdornerController(this, true);
        }

        #endregion

    }

    #endregion

    #region ProportionalScatterViewManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type ManipulableScatterViewContainerVM à taille proportionnelle.
    /// </summary>
    public class ProportionalScatterViewManipulator : ScatterViewManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>
    {

        #region Constructors

        /// <summary>
        /// Constructeur de la classe ProportionalScatterViewManipulator.
        /// </summary>
        public ProportionalScatterViewManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            return new ScatterViewAdornerController(this, false);
        }

        #endregion

    }

    #endregion

    #region RichTextScatterViewManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type ManipulableScatterViewContainerVM contenant un RichText.
    /// </summary>
    public class RichTextScatterViewManipulator : ScatterViewManipulator<RichTextContentManipulator>
    {
        #region Constructors

        /// <summary>
        /// Constructeur de la classe RichTextScatterViewManipulator.
        /// </summary>
        public RichTextScatterViewManipulator()
        { }

        #endregion

        #region Private Handlers

        /// <summary>
        /// Méthode appelée lorsque la propriété IsEditingContent a changé et a été validée.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            // The content manipulator is shown only while content is being edited and hidden as
            // soon as editing ends.
            ContentManipulator.IsVisible = refNewValue;
        }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            return new RichTextAdornerController(this);
        }

        #endregion

    }

    #endregion

    #region TextScatterViewManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type ManipulableScatterViewContainerVM contenant un TextBox.
    /// </summary>
    public class TextScatterViewManipulator : ScatterViewManipulator<TextContentManipulator>
    {
        #region Constructors

        /// <summary>
        /// Constructeur de la classe TextScatterViewManipulator.
        /// </summary>
        public TextScatterViewManipulator()
        { }

        #endregion

        #region Private Handlers

        /// <summary>
        /// Méthode appelée lorsque la propriété IsEditingContent a changé et a été validée.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur.</param>
        /// <param name="refNewValue">La nouvelle valeur.</param>
        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            // Same rule as the rich text handler: the text content manipulator is visible only
            // during content editing.
            ContentManipulator.IsVisible = refNewValue;
        }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            return new TextAdornerController(this);
        }

        #endregion

    }

    #endregion

    #endregion

}
