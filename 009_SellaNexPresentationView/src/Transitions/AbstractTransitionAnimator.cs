/*
 * Base for transitions that animate a source element out and a target element in within a host
 * element. Callers set SourceElement, TargetElement and Duration, then call Start. Subclasses
 * react to element assignment through the two Handle hooks, and when their animation ends they
 * call CompleteAndDispose. That method raises Completed and then releases every reference held
 * here.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Helpers;

namespace SellaNex.Presentation.View.Transitions
{
    public abstract class AbstractTransitionAnimator
    {
        /// <summary>
        /// Gets or sets the target
        /// </summary>
        public FrameworkElement TransitionHost { get; set; }

        private FrameworkElement m_refSourceElement = null;
        /// <summary>
        /// Gets or sets the source element
        /// </summary>
        public FrameworkElement SourceElement
        {
            get
            {
                return m_refSourceElement;
            }
            // The hook runs only when the reference actually changes; assigning the same element
            // again calls nothing.
            set
            {
                var oldValue = m_refSourceElement;
                if (oldValue != value)
                {
                    m_refSourceElement = value;

                    HandleSourceElementChanged(oldValue, m_refSourceElement);
                }
            }
        }

        private FrameworkElement m_refTargetElement = null;
        /// <summary>
        /// Gets or sets the target element
        /// </summary>
        public FrameworkElement TargetElement
        {
            get { return m_refTargetElement; }
            set
            {
                var oldValue = m_refTargetElement;
                if (oldValue != value)
                {
                    m_refTargetElement = value;

                    HandleTargetElementChanged(oldValue, m_refTargetElement);
                }
            }
        }

        /// <summary>
        /// Length that subclasses give to their storyboards and animations.
        /// </summary>
        public Duration Duration { get; set; }

        /// <summary>
        /// Implementations record refTransitionHost as TransitionHost and build and begin their
        /// animation on it.
        /// </summary>
        public abstract bool Start(FrameworkElement refTransitionHost);

        #region CompletedEvent
        public event EventHandler Completed;

        private void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion

        protected virtual void HandleSourceElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
        }

        protected virtual void HandleTargetElementChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
        }

        protected void CompleteAndDispose()
        {

            // Completion is deferred twice: first through a named task, then at Loaded priority on
            // the application dispatcher. Completed is raised before Dispose because Dispose
            // clears the Completed subscribers; in the reverse order no handler would run.
            IFWNamedTask.AddNamedTask("CompleteAnimationTransition", 25, () =>
                                             {
                                                 //Check if app is not null to prevent crash if app is closed without completing animation
                                                 if (Application.Current != null && Application.Current.Dispatcher != null)
                                                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                                                         new Action(() =>
                                                             {
                                                                 RaiseCompleted();
                                                                 Dispose();
                                                             }));
                                             });

        }

        /// <summary>
        /// Nulling the elements goes through their setters, so subclasses receive a final Handle
        /// call with a null new value. Subclasses that override Dispose must release their own
        /// state before calling this, since TransitionHost is null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            TransitionHost = null;

            SourceElement = null;
            TargetElement = null;

            Completed = null;
        }

    }
}
