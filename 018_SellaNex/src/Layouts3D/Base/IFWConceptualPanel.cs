#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

#endregion

namespace SellaNex.Layouts3D.Base
{
    /// <summary>
    /// Acts as a 2D panel with a conceptual visual tree. Children are arrangen on this panel, not on inner visuals.
    /// </summary>
    public class IFWConceptualPanel : Panel, Interfaces.IIFWDisposable
    {
        #region Backing Values

        /// <summary>
        /// The key stays private so only this class and subclasses, through SetHasBeenDisposed, can
        /// set the flag.
        /// </summary>
        private static readonly DependencyPropertyKey HasBeenDisposedPropertyKey = DependencyProperty.RegisterReadOnly("HasBeenDisposed", typeof(bool), typeof(IFWConceptualPanel),
           new FrameworkPropertyMetadata(false, OnHasBeenDisposedChanged));

        public static readonly DependencyProperty HasBeenDisposedProperty = HasBeenDisposedPropertyKey.DependencyProperty;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Gets if the instance has been disposed
        /// </summary>
        public bool HasBeenDisposed
        {
            get { return (bool)GetValue(HasBeenDisposedProperty); }
        }

        /// <summary>
        /// Sets HasBeenDisposed actual value
        /// </summary>
        protected void SetHasBeenDisposed(bool value)
        {
            SetValue(HasBeenDisposedPropertyKey, value);
        }

        private static void OnHasBeenDisposedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWConceptualPanel panel = (IFWConceptualPanel)d;
            Boolean oldValue = (Boolean)e.OldValue;
            // The new value is read back from the property, which matches e.NewValue.
            Boolean newValue = panel.HasBeenDisposed;
            panel.OnHasBeenDisposedChanged(oldValue, newValue);
        }

        protected virtual void OnHasBeenDisposedChanged(bool oldHasBeenDisposed, bool newHasBeenDisposed)
        {
            // Disposed is raised only on the transition to true; because the callback only runs on
            // a real change, a second Dispose raises nothing.
            if (newHasBeenDisposed)
                RaiseDisposed();
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Raises the Disposed event
        /// </summary>
        protected void RaiseDisposed()
        {
            // Subscribers receive null rather than EventArgs.Empty as the event data.
            if (Disposed != null)
                Disposed(this, null);
        }

        #endregion

        #region Members

        /// <summary>
        /// Visual children of the panel
        /// </summary>
        private readonly List<Visual> m_visualChildren = new List<Visual>();

        #endregion

        #region Constructeurs

        /// <summary>
        /// Initialise a new instance of class
        /// </summary>
        public IFWConceptualPanel()
            : base()
        {
            // The handler is one-shot; it removes itself on the first Loaded.
            this.Loaded += OnLoaded;
        }

        #endregion

        #region Events Handlers

        /// <summary>
        /// Occurs when the panel is loaded and all children are located
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;

            // Initialization waits until Loaded, so the collection runs only once its children are
            // in place.
            if (Children != null && Children is IFWUIElementCollectionEx)
                (Children as IFWUIElementCollectionEx).Initialize();
            else
                Console.WriteLine(this.GetType() + " can not initialize children on OnLoaded");
        }

        /// <summary>
        /// Occurs when a child is added to the collection
        /// </summary>
        protected virtual void OnChildAdded(UIElement child)
        {

        }

        /// <summary>
        /// Occurs when a child is removed from the collection
        /// </summary>
        protected virtual void OnChildRemoved(UIElement child)
        {

        }

        /// <summary>
        /// Occurs when collection changed, dispatch event to OnChildAdded or OnChildRemoved.
        /// </summary>
        private void OnChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of Add and Remove is dispatched; Replace, Move and Reset reach
            // neither OnChildAdded nor OnChildRemoved.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    OnChildAdded(e.NewItems[0] as UIElement);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    OnChildRemoved(e.OldItems[0] as UIElement);
                    break;
            }
        }

        #endregion

        #region FE Methods

        /// <summary>
        /// Creates a new <see cref="UIElementCollection"/>.
        /// </summary>
        /// <returns>A new instance of <see cref="UIElementCollection"/>.</returns>
        protected sealed override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            // The sealed override guarantees that every Children collection is an
            // IFWUIElementCollectionEx wired to the change dispatcher.
            IFWUIElementCollectionEx resultCollection = new IFWUIElementCollectionEx(logicalParent);
            resultCollection.CollectionChanged += OnChildrenCollectionChanged;

            return resultCollection;
        }

        #region logical tree management

        /// <summary>
        /// See <see cref="FrameworkElement.VisualChildrenCount"/> to see how this method is used.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // The visual children come from this list, kept in step by
                // OnVisualChildrenChanged, rather than from Children, so subclasses may add
                // visuals that are not in Children.
                return m_visualChildren.Count;
            }
        }

        /// <summary>
        /// See <see cref="FrameworkElement.GetVisualChild"/> to see how this method is used.
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Child</returns>
        /// <exception cref="ArgumentOutOfRangeException">index was out of range.</exception>
        protected override Visual GetVisualChild(int index)
        {
            // Out-of-range indices throw, as WPF expects from GetVisualChild.
            if (index < 0 || index >= m_visualChildren.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return m_visualChildren[index];
        }

        /// <summary>
        /// See <see cref="FrameworkElement.OnVisualChildrenChanged"/> to see why this method is overridden.
        /// </summary>
        /// <param name="visualAdded">visualAdded</param>
        /// <param name="visualRemoved">visualRemoved</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Validate the parameters before use them
            //
            if (visualAdded is Visual)
                m_visualChildren.Add(visualAdded as Visual);

            // Removing a visual that is not in the list is a no-op.
            if (visualRemoved is Visual)
                m_visualChildren.Remove(visualRemoved as Visual);

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        #endregion

        #endregion

        #region Public Methodes

        public virtual void Dispose()
        {
            // Setting IsItemsHost triggers OnIsItemsHostChanged in subclasses, which can rearrange
            // the logical tree before the lists are cleared.
            IsItemsHost = false;

            if (m_visualChildren != null)
                m_visualChildren.Clear();

            if (Children is IFWUIElementCollectionEx)
                (Children as IFWUIElementCollectionEx).CollectionChanged -= OnChildrenCollectionChanged;

            this.Loaded -= OnLoaded;

            // Set last, so Disposed handlers run after the children are detached and the handlers
            // are unhooked.
            SetHasBeenDisposed(true);
        }

        #endregion
    }
}
