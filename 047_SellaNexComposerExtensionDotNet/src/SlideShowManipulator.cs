/*
 * Generic base for slide-show manipulators. Each instance creates and owns one content manipulator
 * of type T, publishes it with change notification, and tracks whether an item's size is being
 * edited. The collection variant adds a CollectionManager property and uses the collection
 * adorner.
 */
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;

namespace SellaNex.Composer.Extension.DotNet
{
    public class SlideShowManipulator<T>
        : VisualManipulator
        where T : ContentManipulator
    {
        #region Public properties
        public T ContentManipulator
        {
            get { return m_refContentManipulator; }
            // Notifies on every assignment, even when the same instance is set again.
            set { m_refContentManipulator = value; NotifyPropertyChanged("ContentManipulator"); }
        }

        public bool IsItemSizeBeingEdited
        {
            get { return m_refIsItemSizeBeingEdited; }
            set
            {
                // Stores and announces only a real change, so setting the current value leaves
                // listeners alone.
                if (m_refIsItemSizeBeingEdited != value)
                {
                    m_refIsItemSizeBeingEdited = value;
                    NotifyPropertyChanged("IsItemSizeBeingEdited");
                }
            }
        }
        #endregion

        #region Protected fields
        protected T m_refContentManipulator = default(T);
        protected bool m_refIsItemSizeBeingEdited = false;
        #endregion

        #region Construction
        /// <summary>
        /// T must provide a public constructor that takes this manipulator as its single argument,
        /// or Activator throws MissingMethodException and the manipulator cannot be built. The
        /// setter raises the first notification.
        /// </summary>
        public SlideShowManipulator()
        {
            // Force per-child widget creation
            ContentManipulator = (T)Activator.CreateInstance(typeof(T), new object[] { this });
        }
        #endregion

        #region Public methods
        public override ContentManipulator GetContent()
        {
            return ContentManipulator;
        }
        #endregion
    }

    public class CollectionSlideShowManipulator
        : SlideShowManipulator<ContentManipulator>, ICollectionManipulator
    {
        #region Public methods
        public override VisualAdornerController GetAdornerController()
        {
            return new CollectionAdornerController(this);
        }
        #endregion

        #region Public properties
        public CollectionManipulationManager CollectionManager { get; set; }
        #endregion
    }
}
