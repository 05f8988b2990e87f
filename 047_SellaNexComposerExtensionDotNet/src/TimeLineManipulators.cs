namespace SellaNex.Composer.Extension.DotNet
{
    #region Abstract Manipulator classes

    #region TimeLineManipulator

    /// <summary>
    /// Classe de base pour VisualManipulator des conteneurs de type IFWTimeLineContainerVM.
    /// </summary>
    public class TimeLineManipulator<T> : Scene.Plugin.Composer.Manipulation.VisualManipulator
        where T : Scene.Plugin.Composer.Manipulation.ContentManipulator
    {

        #region Properties

        /// <summary>
        /// The setter raises the notification even when the same instance is assigned again.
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
        /// Constructeur de la classe TimeLineManipulator.
        /// </summary>
        public TimeLineManipulator()
        {
            // As in the scatter view base, T must offer a public constructor taking this
            // manipulator as its single argument, or creation fails at runtime. Unlike the scatter
            // view base, this class tracks no container and no maximized state.
            ContentManipulator = (T)System.Activator.CreateInstance(typeof(T), this);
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
    }

    #endregion

    #region CollectionTimeLineManipulator

    /// <summary>
    /// Classe pour ICollectionManipulator des conteneurs de type IFWTimeLineContainerVM.
    /// </summary>
    public class CollectionTimeLineManipulator : TimeLineManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>, Scene.Plugin.Composer.Manipulation.ICollectionManipulator
    {

        #region Properties

        public Scene.Plugin.Composer.Manipulation.Managers.CollectionManipulationManager CollectionManager { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe CollectionTimeLineManipulator.
        /// </summary>
        public CollectionTimeLineManipulator()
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

    #region DefaultTimeLineManipulator

    /// <summary>
    /// Classe pour VisualManipulator des conteneurs de type IFWTimeLineContainerVM.
    /// </summary>
    public class DefaultTimeLineManipulator : TimeLineManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>
    {

        #region Constructors

        /// <summary>
        /// Constructeur de la classe DefaultTimeLineManipulator.
        /// </summary>
        public DefaultTimeLineManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type ContainerAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            // The true argument is passed to the container controller as is; no other timeline
            // handler uses this controller.
            return new ContainerAdornerController(this, true);
        }

        #endregion

    }

    #endregion

    #region GroupLayoutInTimeLineManipulator

    /// <summary>
    /// Classe pour ICollectionManipulator des conteneurs de type IFWTimeLineContainerVM, associés à un objet de disposition de type GroupLayout.
    /// </summary>
    public class GroupLayoutInTimeLineManipulator : TimeLineManipulator<Scene.Plugin.Composer.Manipulation.ContentManipulator>, Scene.Plugin.Composer.Manipulation.ICollectionManipulator
    {

        #region Properties

        public Scene.Plugin.Composer.Manipulation.Managers.CollectionManipulationManager CollectionManager { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur de la classe GroupLayoutInTimeLineManipulator.
        /// </summary>
        public GroupLayoutInTimeLineManipulator()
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

    #region RichTextInTimeLineManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type IFWTimeLineContainerVM contenant un RichText.
    /// </summary>
    public class RichTextInTimeLineManipulator : TimeLineManipulator<RichTextContentManipulator>
    {
        #region Constructors

        /// <summary>
        /// Constructeur de la classe RichTextInTimeLineManipulator.
        /// </summary>
        public RichTextInTimeLineManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            // Unlike the scatter view rich text handler, this class does not override
            // HandleIsEditingContentChanged, so the content manipulator's visibility is not tied
            // to editing here.
            return new RichTextAdornerController(this);
        }

        #endregion

    }

    #endregion

    #region TextInTimeLineManipulator

    /// <summary>
    /// Classe pour VisualManipulator de conteneurs de type IFWTimeLineContainerVM contenant un TextBox.
    /// </summary>
    public class TextInTimeLineManipulator : TimeLineManipulator<TextContentManipulator>
    {
        #region Constructors

        /// <summary>
        /// Constructeur de la classe TextInTimeLineManipulator.
        /// </summary>
        public TextInTimeLineManipulator()
        { }

        #endregion

        #region IFWVisualManipulator Members

        /// <summary>
        /// Méthode permettant d'obtenir un contrôleur de type VisualAdornerController.
        /// </summary>
        /// <returns>Le contrôleur.</returns>
        public override Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            // As for rich text in a timeline, visibility of the text content manipulator is left
            // to the base class behaviour.
            return new TextAdornerController(this);
        }

        #endregion

    }

    #endregion

    #endregion

}
