/*
 * Drives a storyboard by hand from a task scheduler: instead of letting WPF run the clock, each
 * scheduled call seeks a paused storyboard to the offset matching the time elapsed since
 * StartTime. The constructor turns the run count, repeat behavior, reset flag and pause between
 * repeats into a cycle length and, for finite counts, the task's total Duration. InternalExecute
 * begins and pauses the storyboard on the first call where the target is ready, seeks on later
 * calls, and on the final call fixes the end state, runs the end delegate and unregisters a named
 * storyboard. Dispose removes the storyboard from the target only for a cancelled task, then drops
 * both references.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using SellaNex.Animations;
using SellaNex.Helpers;

namespace SellaNex.Controls.Helpers.Animations
{
    /// <summary>
    /// Permet de planifier l'execution d'une animation
    /// </summary>
    public class IFWStoryboardAnimationTask : IFWScheduledTask
    {
        /// <summary>
        /// Storyboard à utiliser pour l'animation
        /// </summary>
        public Storyboard Storyboard
        {
            get;
            protected set;
        }

        /// <summary>
        /// Objet sur lequel appliquer l'animation
        /// </summary>
        public FrameworkElement Target
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Invoked once on the final call, after the end state is applied, whether or not the
        /// target could be animated.
        /// </summary>
        public Action EndAnimtationDelegate
        {
            get;
            protected set;
        }

        /// <summary>
        /// Pause in ticks between one cycle and the next; it only counts when the run count is
        /// above one.
        /// </summary>
        public long TimeBeforeRepeat  
        {
            get;
            protected set;
        }

        public bool ResetAtEnd
        {
            get;
            protected set;
        }

        public IFWAnimationRepeatBehaviors RepeatBehavior
        {
            get;
            protected set;
        }

        public IFWStoryboardAnimationTask(Storyboard storyboard,
                                          FrameworkElement target,
                                          Action endAnimationDelegate,
                                          long nRunningCount,
                                          bool bResetValueAtEnd,
                                          IFWAnimationRepeatBehaviors eRepeatBehavior,
                                          long nTimeBeforeRepeat)
        {
            Storyboard = storyboard;
            TimeBeforeRepeat = nTimeBeforeRepeat;
            ResetAtEnd = bResetValueAtEnd;
            RepeatBehavior = eRepeatBehavior;

            // Durations are kept in ticks. An Automatic or Forever storyboard duration has no
            // TimeSpan, so the storyboard needs an explicit duration.
            m_nAnimationDuration = Math.Max(storyboard.Duration.TimeSpan.Ticks, 0);
            m_nCycleDuration = m_nAnimationDuration;

            // With auto-reverse the backward half lasts as long as the forward one; this extra
            // time is used both for the cycle length and to trim the last run.
            long nEndAnimationTimeout = 0;
            if (eRepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse)
            {
                nEndAnimationTimeout = m_nAnimationDuration;
            }

            // The reverse half is added to the cycle only when there is a repeat or a reset at the
            // end.
            if (nRunningCount > 1 || bResetValueAtEnd)
            {
                if (eRepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse)
                {
                    m_nCycleDuration += nEndAnimationTimeout;
                }
            }

            if (nRunningCount > 1)
            {
                m_nCycleDuration += nTimeBeforeRepeat;
            }

            // Int64.MaxValue marks an endless run, which leaves Duration unset.
            if (nRunningCount != Int64.MaxValue)
            {
                if (nRunningCount > 1)
                {
                    // Example: a 1000-tick auto-reverse storyboard run 3 times with a 200-tick
                    // pause has a cycle of 1000 + 1000 + 200 = 2200, so Duration is 2200 × 3 − 200
                    // = 6400. Without reset at end the last reverse half is cut, leaving 5400.
                    Duration = m_nCycleDuration * nRunningCount - nTimeBeforeRepeat;

                    if (!bResetValueAtEnd)
                        Duration -= nEndAnimationTimeout;
                }
                else
                {
                    // A single run, or a count of zero or less, lasts one cycle.
                    Duration = m_nCycleDuration;
                }
            }

            Target = target;
            EndAnimtationDelegate = endAnimationDelegate;
        }

        /// <summary>
        /// Execute l'animation
        /// </summary>
        protected override void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall)
        {
            // Time since the task started, compared below with durations in ticks.
            long nRelativeTime = nRealInvokationTime - StartTime;

            bool bCanAnimate = CanAnimateTarget();

            // The storyboard is begun as controllable and paused at once, so later calls move it
            // only with Seek. If the target is not ready, starting is tried again on the next
            // call.
            if (!m_bStoryboardHasBeenStarted)
            {
                if (bCanAnimate)
                {
                    // Only named storyboards are registered, and the same test guards the
                    // unregistering on the final call.
                    if (! string.IsNullOrWhiteSpace(Storyboard.Name))
                        refScheduler.RegisterAnimationProperty(this, Target, Storyboard.Name);

                    Storyboard.Begin(Target, true);
                    Storyboard.Pause(Target);

                    m_bStoryboardHasBeenStarted = true;
                }
            }

            if (bFinalCall)
            {
                if (bCanAnimate)
                {
                    // The final frame is applied and held so the delegate sees the end
                    // state; a task that resets at end stops instead, giving the values back.
                    Storyboard.SkipToFill(Target);
                    if (ResetAtEnd)
                        Storyboard.Stop(Target);
                    else
                        Storyboard.Pause(Target);
                }

                if (EndAnimtationDelegate != null)
                    EndAnimtationDelegate();
                
                if (! string.IsNullOrWhiteSpace(Storyboard.Name))
                    refScheduler.UnregisterAnimationTask(this);
            }
            else
            {
                if (!bCanAnimate)
                    return;

                // Position inside the current cycle, clamped at zero.
                long nTimeOffset = Math.Max(nRelativeTime % m_nCycleDuration, 0);

                if (nTimeOffset <= m_nAnimationDuration)
                {
                    Storyboard.Seek(Target, TimeSpan.FromTicks(nTimeOffset), TimeSeekOrigin.BeginTime);
                }
                else if (RepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse && nTimeOffset <= 2 * m_nAnimationDuration)
                {
                    // Example with the 2200-tick auto-reverse cycle: at 3500 ticks the offset is
                    // 1300, past the forward half, so the storyboard is seeked to 2000 − 1300 =
                    // 700.
                    long nOffset = Math.Max(2 * m_nAnimationDuration - nTimeOffset, 0);
                    Storyboard.Seek(Target, TimeSpan.FromTicks(nOffset), TimeSeekOrigin.BeginTime);
                }
                else
                {
                    // Offsets past the animated part fall in the pause between repeats.
                    // eSetStartValue holds the last frame, eAutoReverse holds the start where the
                    // reverse half ended, and any other behavior throws.
                    switch (RepeatBehavior)
                    {
                        case IFWAnimationRepeatBehaviors.eSetStartValue:
                            Storyboard.Seek(Target, TimeSpan.FromTicks(Math.Max(m_nAnimationDuration, 0)), TimeSeekOrigin.BeginTime);
                            break;
                        case IFWAnimationRepeatBehaviors.eAutoReverse:
                            Storyboard.Seek(Target, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        public override void Dispose()
        {
            // Repeated calls return at once. A finished task is not removed from the target, so
            // its held end values stay.
            if (m_bIsDisposing)
                return;

            m_bIsDisposing = true;

            if (Cancelled && Storyboard != null)
                Storyboard.Remove(Target);
            Storyboard = null;
            
            Target = null;
            
            base.Dispose();
        }

        /// <summary>
        /// Animates only a non-null target that is loaded, initialized and has a valid measure and
        /// arrange.
        /// </summary>
        private bool CanAnimateTarget()
        {
            if (Target == null)
                return false;

            if (! Target.IsLoaded)
                return false;

            if (! Target.IsInitialized)
                return false;

            if (! Target.IsMeasureValid || ! Target.IsArrangeValid)
                return false;

            return true;
        }

        /// <summary>
        /// Set once the storyboard has been begun on the target, so it is never begun twice.
        /// </summary>
        protected bool m_bStoryboardHasBeenStarted;
        /// <summary>
        /// Ticks in one full cycle: forward run, reverse half when counted, and the pause between
        /// repeats.
        /// </summary>
        protected long m_nCycleDuration;
        /// <summary>
        /// Ticks in one forward run of the storyboard, never negative.
        /// </summary>
        protected long m_nAnimationDuration;
        protected bool m_bIsDisposing;
    }
}
