using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using SellaNex.Commands;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class provides basic feedback to element that are droppable.
    /// Attach this to a control, define droppable Types using TypeFilters property then affect Source property to an element to serve a drag source feedback
    /// When Source is under the creation of an adorner, all visual elements with corresponding IFWFeedbackVisual will show visual feedback.
    /// </summary>
    [ObsoleteAttribute("IFWDropFeedbackBahevior is obsolete, use the new IFWDragBehaior")]
    public class IFWDropFeedbackBehavior : Behavior<FrameworkElement>
    {
        #region Dependency properties
        /// <summary>
        /// Source Dependency Property
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(FrameworkElement),
            typeof(IFWDropFeedbackBehavior),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// Gets or sets the Source property.
        /// </summary>
        public FrameworkElement Source
        {
            get { return (FrameworkElement)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Source property.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWDropFeedbackBehavior)d).OnSourceChanged(e);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the Source property.
        /// </summary>
        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// TypeFilters Dependency Property
        /// </summary>
        public static readonly DependencyProperty TypeFiltersProperty = DependencyProperty.Register(
            "TypeFilters",
            typeof(ObservableCollection<object>),
            typeof(IFWDropFeedbackBehavior),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnTypeFiltersChanged)));

        /// <summary>
        /// Gets or sets the TypeFilters property.
        /// </summary>
        public ObservableCollection<object> TypeFilters
        {
            get { return (ObservableCollection<object>)GetValue(TypeFiltersProperty); }
            set { SetValue(TypeFiltersProperty, value); }
        }

        /// <summary>
        /// Handles changes to the TypeFilters property.
        /// </summary>
        private static void OnTypeFiltersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWDropFeedbackBehavior)d).OnTypeFiltersChanged(e);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the TypeFilters property.
        /// </summary>
        protected virtual void OnTypeFiltersChanged(DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        #region Member objects
        private FrameworkElement m_eltAttachedElement;
        private FrameworkElement m_refDropTargetedElement = null;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Default collection is created per instance here rather than in metadata, so instances
        /// never share one list.
        /// </summary>
        public IFWDropFeedbackBehavior() {
            TypeFilters = new ObservableCollection<object>();
        }
        #endregion

        #region Event handlers
        protected override void OnAttached()
        {
            // Kept so OnDetaching uses the same element the handlers were added to.
            m_eltAttachedElement = AssociatedObject;

            if (TypeFilters != null)
            {
                // Converts filter entries already present before the change notifications are
                // hooked.
                ChangeObjectByType();
                TypeFilters.CollectionChanged += new NotifyCollectionChangedEventHandler(OnTypeFiltersCollectionChanged);
            }

            // handledEventsToo is true so moves and touch up arrive even after a child marks them
            // handled.
            m_eltAttachedElement.AddHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnContactChanged), true);
            m_eltAttachedElement.AddHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnContactUp), true);
        }

        protected override void OnDetaching()
        {
            // Assumes TypeFilters is still non-null at detach.
            TypeFilters.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnTypeFiltersCollectionChanged);
            m_eltAttachedElement.RemoveHandler(FrameworkElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnContactChanged));
            m_eltAttachedElement.RemoveHandler(FrameworkElement.TouchUpEvent, new EventHandler<TouchEventArgs>(OnContactUp));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Replaces each non-Type entry by its runtime type, so filters may be given as sample
        /// instances or as Types.
        /// </summary>
        private void ChangeObjectByType()
        {
            //Convert objects to their Type for each TypeFilters
            if (TypeFilters != null)
            {
                for (int i = 0; i < TypeFilters.Count; i++)
                {
                    object oCurrentElement = TypeFilters[i];
                    if (!(oCurrentElement is Type))
                    {
                        Type tCurrentElement = oCurrentElement.GetType();
                        // Writing into the collection raises a Replace notification, which
                        // re-enters this method; already converted entries are skipped, so it
                        // settles.
                        TypeFilters[i] = tCurrentElement;
                        oCurrentElement = null;
                    }
                }
            }
        }

        private void OnTypeFiltersCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            //added or replaced objects are converted to their associated type afterwards
            switch (e.Action)
            {
                // Only Add and Replace can bring in unconverted objects; other actions are
                // ignored.
                case NotifyCollectionChangedAction.Add :
                    break;
                case NotifyCollectionChangedAction.Remove :
                    return;
                case NotifyCollectionChangedAction.Replace :
                    break;
                default:
                    return;
            }
            ChangeObjectByType();
        }

        /// <summary>
        /// Hit-test callback that stores the first matching drop target and stops the walk.
        /// </summary>
        private HitTestResultBehavior DropResultCallback(HitTestResult result)
        {
            //do we hit a frameworkelement,the visual? if no, we return we need to check for eachtype in filter if it is handled
            FrameworkElement currentElement = result.VisualHit as FrameworkElement;
            if (currentElement != null)
            {
                //ignore items that lie in tree of source element
                if ((currentElement == Source) || (currentElement.TemplatedParent == Source))
                {
                    m_refDropTargetedElement = null;
                    return HitTestResultBehavior.Continue;
                }

                //if type is in TypeFilter, we don't need to test template parent
                Type typFrameworkElement = currentElement.GetType();

                if (TypeFilters != null)
                {

                    // Match is by exact runtime type; subclasses of a filtered type do not match.
                    if (TypeFilters.Contains(typFrameworkElement))
                    {
                        m_refDropTargetedElement = currentElement;
                        //this is the type we don't need to check parents !
                        return HitTestResultBehavior.Stop;
                    }
                }

                // Template parts, such as a border inside a button, are matched through their
                // templated parent's type.
                if (currentElement.TemplatedParent != null)
                {
                    Type typTemplatedParentElement = currentElement.TemplatedParent.GetType();
                    if (TypeFilters != null)
                    {
                        if (TypeFilters.Contains(typTemplatedParentElement))
                        {
                            m_refDropTargetedElement = currentElement.TemplatedParent as FrameworkElement;
                            return HitTestResultBehavior.Stop;
                        }
                    }
                }
            }

            // Continues to the next visual behind when nothing matched.
            return HitTestResultBehavior.Continue;
        }

        private void OnContactChanged(object obj, TouchEventArgs eArgs)
        {
            // Position is relative to the application's main window, so handlers get window
            // coordinates.
            Point ptOriginPosition = eArgs.GetTouchPoint(Application.Current.MainWindow).Position;
            IFWDragDropCommandArgs wCommandArgs = new IFWDragDropCommandArgs(m_eltAttachedElement, null, ptOriginPosition);
            // Raised on every move with a null target; target resolution happens only on touch up.
            IFWCommandHelper.RaiseCommand(IFWDragDropCommands.ItemMoved, wCommandArgs, m_eltAttachedElement, null);
        }

        private void OnContactUp(object obj, TouchEventArgs eArgs)
        {
            Point ptPosition = eArgs.GetTouchPoint(Application.Current.MainWindow).Position;

            // Hit test is made in main window coordinates, matching the position just read.
            HitTestParameters hitTestParams = new PointHitTestParameters(ptPosition);

            // Reset before the hit test so a target left over from a previous drop is never
            // reused.
            m_refDropTargetedElement = null;
            VisualTreeHelper.HitTest(Application.Current.MainWindow, null, new HitTestResultCallback(DropResultCallback), hitTestParams);

            //Raise ItemDropped command only if a drop target has been found
            if (m_refDropTargetedElement != null)
            {
                IFWDragDropCommandArgs wCommandArgs = new IFWDragDropCommandArgs(m_eltAttachedElement, m_refDropTargetedElement, ptPosition);
                IFWCommandHelper.RaiseCommand(IFWDragDropCommands.ItemDropped, wCommandArgs, m_eltAttachedElement, m_refDropTargetedElement);
            }
        }
        #endregion
    }
}
