/*
 * Holds the state shown while a tree node is dragged: the node being dragged, and a translate
 * transform that places the feedback. Both properties use the same sequence: a reference change
 * check, a subclass hook, the standard notification, and a typed event with old and new values.
 * Dispose clears both through their setters, so listeners are notified before the base disposal
 * runs.
 */
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows.Media;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    public class DragAndDropFeedbackVM :
    IFWTreeViewModel
    {
        public BaseNodeVM DraggedNode
        {
            get { return m_refDraggedNode; }
            set
            {
                BaseNodeVM refOldValue = m_refDraggedNode;

                // Assigning the same node again does nothing, so the hook and events fire only
                // when a different node, or null, is assigned.
                if (this.m_refDraggedNode != value)
                {
                    this.m_refDraggedNode = value;

                    this.HandleDraggedNodeChanged(refOldValue, m_refDraggedNode);
                    this.NotifyPropertyChanged("DraggedNode");
                    this.RaiseDraggedNodeChanged(refOldValue, m_refDraggedNode);
                }
            }
        }
        protected BaseNodeVM m_refDraggedNode;

        public event IFWPropertyChangedEventHandler<BaseNodeVM> DraggedNodeChanged;

        protected void RaiseDraggedNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (DraggedNodeChanged != null)
            {
                DraggedNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Runs before the notification and the typed event. An override can react to the drag
        /// starting (node set) or ending (null).
        /// </summary>
        protected virtual void HandleDraggedNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
        }

        public TranslateTransform Position
        {
            get { return m_refPosition; }
            set
            {
                TranslateTransform refOldValue = m_refPosition;

                // Only replacing the transform instance raises these notifications. Changing X or
                // Y on the existing instance bypasses this setter and its events.
                if (this.m_refPosition != value)
                {
                    this.m_refPosition = value;

                    this.HandlePositionChanged(refOldValue, m_refPosition);
                    this.NotifyPropertyChanged("Position");
                    this.RaisePositionChanged(refOldValue, m_refPosition);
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
        {
        }

        /// <summary>
        /// Starts as a new zero-offset transform, so Position is non-null until it is replaced or
        /// disposed.
        /// </summary>
        protected TranslateTransform m_refPosition = new TranslateTransform();

        public override void Dispose()
        {
            DraggedNode = null;
            Position = null;
            base.Dispose();
        }
    }
}
