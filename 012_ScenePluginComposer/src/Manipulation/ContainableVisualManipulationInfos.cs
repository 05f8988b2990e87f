/*
 * Tree view-model node that holds a manipulator and a bounding box. Both setters follow the same
 * sequence: store the value only when it differs, call the virtual Handle hook, raise the
 * inherited property-changed notification, then raise a typed event carrying the old and new
 * values. Because of this order, subclasses update their own state before any outside listener is
 * notified.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common;

using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ContainableVisualManipulationInfos
        : IFWTreeViewModel
    {
        //--------------------------------------------------------------------
        #region Manipulator

        protected Manipulator m_refManipulator;

        public Manipulator Manipulator
        {
            get { return m_refManipulator; }
            set
            {
                Manipulator refOldValue = m_refManipulator;
                // Manipulator defines no equality operator, so the comparison is by reference and
                // only a different instance counts as a change.
                if (m_refManipulator != value)
                {
                    m_refManipulator = value;
                    // The hook runs before either notification, so subclass state is consistent
                    // when listeners react.
                    HandleManipulatorChanged(refOldValue, m_refManipulator);
                    NotifyPropertyChanged("Manipulator");
                    RaiseManipulatorChanged(refOldValue, m_refManipulator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Manipulator> ManipulatorChanged;
        protected void RaiseManipulatorChanged(Manipulator refOldValue, Manipulator refNewValue)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (ManipulatorChanged != null)
                ManipulatorChanged(this, new IFWPropertyChangedEventArgs<Manipulator>(refOldValue, refNewValue));
        }
        protected virtual void HandleManipulatorChanged(Manipulator refOldValue, Manipulator refNewValue)
        {
        }
        #endregion
        //--------------------------------------------------------------------
        #region Bounding box

        protected Rect m_refBoundingBox;

        public Rect BoundingBox
        {
            get { return m_refBoundingBox; }
            set
            {
                Rect refOldValue = m_refBoundingBox;
                // Rect compares by value, so assigning a new Rect with the same X, Y, Width and
                // Height raises nothing.
                if (m_refBoundingBox != value)
                {
                    m_refBoundingBox = value;
                    HandleBoundingBoxChanged(refOldValue, m_refBoundingBox);
                    NotifyPropertyChanged("BoundingBox");
                    RaiseBoundingBoxChanged(refOldValue, m_refBoundingBox);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Rect> BoundingBoxChanged;
        protected void RaiseBoundingBoxChanged(Rect refOldValue, Rect refNewValue)
        {
            if (BoundingBoxChanged != null)
                BoundingBoxChanged(this, new IFWPropertyChangedEventArgs<Rect>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Empty by default; overrides see the new value already stored in m_refBoundingBox.
        /// </summary>
        protected virtual void HandleBoundingBoxChanged(Rect refOldValue, Rect refNewValue)
        {
        }
        #endregion
        //--------------------------------------------------------------------
    }
}
