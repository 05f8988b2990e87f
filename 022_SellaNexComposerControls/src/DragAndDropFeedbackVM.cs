/*
 * Tree view model that holds drag-feedback state: the dragged items as a list and a
 * TranslateTransform for position. On a real change, each setter calls an overridable Handle hook,
 * then raises NotifyPropertyChanged for bindings, then raises a typed event with the old and new
 * values. Dispose clears both properties through their setters before base disposal, so
 * subscribers see them change to null.
 */
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows.Media;
using SellaNex.MVVM.ViewModel;
using System.Collections;

namespace SellaNex.Composer.Controls
{
    public class DragAndDropFeedbackVM : IFWTreeViewModel
    {
        #region Attributes

        /// <summary>
        /// Holds a list, not a single node; changing its contents raises no notification, only
        /// replacing the list does.
        /// </summary>
        protected IList m_refDraggedNode;
        public IList DraggedNode
        {
            get
            {
                return m_refDraggedNode;
            }
            set
            {
                IList refOldValue = m_refDraggedNode;

                // Reference comparison, so assigning the same list again raises nothing.
                if (m_refDraggedNode != value)
                {
                    m_refDraggedNode = value;

                    // Call overridable method
                    HandleDraggedNodeChanged(refOldValue, m_refDraggedNode);
                    NotifyPropertyChanged("DraggedNode");
                    RaiseDraggedNodeChanged(refOldValue, m_refDraggedNode);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IList> DraggedNodeChanged;
        protected void RaiseDraggedNodeChanged(IList refOldValue, IList refNewValue)
        {
            if (DraggedNodeChanged != null)
            {
                DraggedNodeChanged(this, new IFWPropertyChangedEventArgs<IList>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleDraggedNodeChanged(IList refOldValue, IList refNewValue)
        { }

        /// <summary>
        /// Starts as a fresh transform, so Position is non-null until it is assigned null or
        /// Dispose runs.
        /// </summary>
        protected TranslateTransform m_refPosition = new TranslateTransform();
        public TranslateTransform Position
        {
            get
            {
                return m_refPosition;
            }
            set
            {
                TranslateTransform refOldValue = m_refPosition;

                // Changing X or Y on the current transform bypasses this setter and raises no
                // Position events; only assigning a different instance does.
                if (m_refPosition != value)
                {
                    m_refPosition = value;

                    // Call overridable method
                    HandlePositionChanged(refOldValue, m_refPosition);
                    NotifyPropertyChanged("Position");
                    RaisePositionChanged(refOldValue, m_refPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<TranslateTransform> PositionChanged;
        protected void RaisePositionChanged(TranslateTransform refOldValue, TranslateTransform refNewValue)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<TranslateTransform>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandlePositionChanged(TranslateTransform refOldValue, TranslateTransform refNewValue)
        { }
        #endregion

        #region ViewModel Overridden Methods

        public override void Dispose()
        {
            // Clears both through the setters so the Handle hooks, bindings and event subscribers
            // are told of the change to null while the object still works.
            DraggedNode = null;
            Position = null;
            base.Dispose();

        }

        #endregion
    }
}
