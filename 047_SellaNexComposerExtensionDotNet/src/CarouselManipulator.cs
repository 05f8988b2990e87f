/*
 * Generic base for carousel manipulators. Each instance creates and owns one content manipulator
 * of type T and publishes it with change notification. The collection variant adds a
 * CollectionManager property and returns the collection adorner.
 */
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CarouselManipulator<T>
        : VisualManipulator
        where T : ContentManipulator
    {
        #region Public properties
        public T ContentManipulator
        {
            get { return m_refContentManipulator; }
            // The notification fires on every assignment, even when the value is unchanged.
            set { m_refContentManipulator = value; NotifyPropertyChanged("ContentManipulator"); }
        }
        #endregion

        #region Protected fields
        protected T m_refContentManipulator = default(T);
        #endregion

        #region Construction
        /// <summary>
        /// T needs a public constructor taking this manipulator as its only argument; otherwise
        /// Activator throws MissingMethodException. The property setter sends the first
        /// notification.
        /// </summary>
        public CarouselManipulator()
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

    public class CollectionCarouselManipulator
        : CarouselManipulator<ContentManipulator>, ICollectionManipulator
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
