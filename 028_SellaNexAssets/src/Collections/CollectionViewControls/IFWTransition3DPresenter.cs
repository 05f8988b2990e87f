using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Controls.ItemsCollections;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// List showing its selected item, which turns over like a card to show the next or previous
    /// one: the presenter folds to its edge around its vertical axis, the selection moves, and it
    /// unfolds again. NextTransitionEnded / PreviousTransitionEnded are raised once it lies flat.
    /// </summary>
    public class IFWTransition3DPresenter : IFWListBox
    {
        public static readonly RoutedEvent PreviousTransitionEndedEvent = EventManager.RegisterRoutedEvent("PreviousTransitionEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransition3DPresenter));
        public event RoutedEventHandler PreviousTransitionEnded
        {
            add { AddHandler(PreviousTransitionEndedEvent, value); }
            remove { RemoveHandler(PreviousTransitionEndedEvent, value); }
        }

        public static readonly RoutedEvent NextTransitionEndedEvent = EventManager.RegisterRoutedEvent("NextTransitionEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransition3DPresenter));
        public event RoutedEventHandler NextTransitionEnded
        {
            add { AddHandler(NextTransitionEndedEvent, value); }
            remove { RemoveHandler(NextTransitionEndedEvent, value); }
        }

        public static readonly DependencyProperty UpdateSelectedIndexWhenItemsChangeProperty = DependencyProperty.Register("UpdateSelectedIndexWhenItemsChange", typeof(bool), typeof(IFWTransition3DPresenter), new FrameworkPropertyMetadata(true));
        public bool UpdateSelectedIndexWhenItemsChange
        {
            get { return (bool)GetValue(UpdateSelectedIndexWhenItemsChangeProperty); }
            set { SetValue(UpdateSelectedIndexWhenItemsChangeProperty, value); }
        }

        /// <summary>
        /// Time of a whole turn (fold and unfold).
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(TimeSpan), typeof(IFWTransition3DPresenter), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.6)));
        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        protected ScaleTransform m_refFlipTransform = new ScaleTransform(1, 1);

        public IFWTransition3DPresenter()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = m_refFlipTransform;
        }

        /// <summary>
        /// Keeps a usable selection as the items change, unless UpdateSelectedIndexWhenItemsChange
        /// is false: a selection lost with its item moves to the nearest remaining one.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (UpdateSelectedIndexWhenItemsChange && SelectedIndex == -1 && Items.Count > 0)
            {
                SelectedIndex = Math.Max(0, Math.Min(e.OldStartingIndex, Items.Count - 1));
            }
        }

        /// <summary>
        /// Turns to the next item; past the last one it goes back to the first when bWrap is set,
        /// else nothing happens.
        /// </summary>
        public void SelectNext(bool bWrap)
        {
            Turn(1, bWrap, NextTransitionEndedEvent);
        }

        /// <summary>
        /// Turns to the previous item, wrapping to the last one when bWrap is set.
        /// </summary>
        public void SelectPrevious(bool bWrap)
        {
            Turn(-1, bWrap, PreviousTransitionEndedEvent);
        }

        protected virtual void Turn(int nStep, bool bWrap, RoutedEvent refEndedEvent)
        {
            int nCount = Items.Count;
            int nIndex = SelectedIndex + nStep;
            if (nCount == 0 || ((nIndex < 0 || nIndex >= nCount) && !bWrap))
            {
                return;
            }
            nIndex = (nIndex + nCount) % nCount;

            Duration refHalf = new Duration(TimeSpan.FromTicks(TransitionDuration.Ticks / 2));
            DoubleAnimation refFold = new DoubleAnimation(1, 0, refHalf);
            refFold.Completed += (sender, args) =>
            {
                SelectedIndex = nIndex;
                DoubleAnimation refUnfold = new DoubleAnimation(0, 1, refHalf);
                refUnfold.Completed += (s, a) => RaiseEvent(new RoutedEventArgs(refEndedEvent, this));
                m_refFlipTransform.BeginAnimation(ScaleTransform.ScaleXProperty, refUnfold);
            };
            m_refFlipTransform.BeginAnimation(ScaleTransform.ScaleXProperty, refFold);
        }
    }
}
