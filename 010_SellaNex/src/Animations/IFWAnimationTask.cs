/*
 * Animates one public property of a target object over time through reflection, as a task the
 * scheduler calls on every rendering tick. The constructor clamps its inputs and derives the total
 * Duration and IsRepeating from the run count and repeat behavior. The first InternalExecute reads
 * the property's current value as StartValue and fixes EndValue. Later calls map elapsed time to a
 * 0..1 factor, pass it through Tweening and write the subclass's Interpolate result back. The
 * final call writes the start or end value and drops the task's property registration.
 */
using System;
using System.Linq;
using System.Reflection;
using SellaNex.Animations.Tweening;

namespace SellaNex.Animations
{
    public abstract class IFWAnimationTask<T> : IFWScheduledTask, IIFWAnimationTask
    {
        #region Public properties

        public object Target { get; protected set; }
        public PropertyInfo Property { get; protected set; }

        /// <summary>
        /// Requested target value; at first execution it becomes EndValue directly or through
        /// EndValueInitializer.
        /// </summary>
        public T Value { get; protected set; }
        public T StartValue { get; protected set; }
        public T EndValue { get; protected set; }
        /// <summary>
        /// Length of one forward pass, in the scheduler's time units; TimeBeforeRepeat is the pause
        /// between passes.
        /// </summary>
        public long AnimationDuration { get; protected set; }
        public long TimeBeforeRepeat { get; protected set; }
        public bool ResetAtEnd { get; protected set; }
        /// <summary>
        /// True when the animation runs more than one pass or runs without end; InternalExecute
        /// then uses the periodic formulas that include the pause.
        /// </summary>
        public bool IsRepeating { get; protected set; }
        public IFWAnimationRepeatBehaviors RepeatBehavior { get; protected set; }
        public IFWTweening Tweening { get; protected set; }
        public EndValueInitializer<T> EndValueInitializer { get; protected set; }
        #endregion

        #region Protected members
        /// <summary>
        /// Set until the first InternalExecute, which captures StartValue then rather than in the
        /// constructor, so the value read is the property's value when the delay has ended.
        /// </summary>
        protected bool m_bFirstExecution = true;
        #endregion

        #region Protected abstract members
        /// <summary>
        /// Maps the factor (0 at start, 1 at end, possibly outside that range after tweening) to a
        /// value of T.
        /// </summary>
        protected abstract T Interpolate(T refStartValue, T refEndValue, double dFactor);
        #endregion

        public IFWAnimationTask(long nDelay, object objTarget, string strPropertyName, 
            T refValue, long nAnimationDuration, 
            IFWTweeningTypes eTweeningType, long nRunningCount, 
            IFWAnimationRepeatBehaviors eRepeatBehavior, EndValueInitializer<T> dlgEndValueInitializer, 
            long nTimeBeforeRepeat, bool bResetAtEnd)
        {
            this.Delay = System.Math.Max(nDelay,0);
            this.Target = objTarget;
            this.Value = refValue;
            // Looked up by name on the target's runtime type; every execution reads and writes the
            // value through it.
            this.Property = objTarget.GetType().GetProperty(strPropertyName);
            this.AnimationDuration = System.Math.Max(nAnimationDuration, 0);
            this.RepeatBehavior = eRepeatBehavior;
            this.TimeBeforeRepeat = System.Math.Max(nTimeBeforeRepeat, 0);
            this.ResetAtEnd = bResetAtEnd;
            this.Tweening = IFWTweeningFactory.Instance.GetTweening(eTweeningType);
            // A run count below 1 becomes 1; long.MaxValue means run without end.
            nRunningCount = System.Math.Max(nRunningCount,1);
            this.EndValueInitializer = dlgEndValueInitializer;

            #region Computes animation duration and estimate if needed of the animation will be repeated
            // Endless run: with no Duration the scheduler gives the task no EndTime, so it runs
            // until cancelled.
            if (nRunningCount == long.MaxValue)
            {
                this.Duration = null;
                this.IsRepeating = true;
            }
            else if(this.RepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse)
            {
                if (this.ResetAtEnd)
                {
                    // Each pass goes out and back, and with ResetAtEnd the last pass returns too;
                    // e.g. AnimationDuration 100, TimeBeforeRepeat 20, 3 runs gives 2*100*3 + 20*2
                    // = 640.
                    this.Duration = 2*this.AnimationDuration*nRunningCount + this.TimeBeforeRepeat*(nRunningCount-1);
                    this.IsRepeating = nRunningCount > 1 && this.Duration > 0;
                }
                else
                {
                    // The last run only goes forward; with the same numbers (2*100 + 20)*2 + 100 =
                    // 540.
                    this.Duration = (2*this.AnimationDuration + this.TimeBeforeRepeat) * (nRunningCount-1) + this.AnimationDuration;
                    this.IsRepeating = nRunningCount > 1 && this.Duration > 0;
                }
            }
            else
            {
                // Forward passes with pauses between them; with the same numbers 100*3 + 20*2 =
                // 340.
                this.Duration = this.AnimationDuration * nRunningCount + this.TimeBeforeRepeat * (nRunningCount-1);
                this.IsRepeating = nRunningCount > 1 && this.Duration > 0;
            }

            // A zero-length pass overrides every case above, the endless one included, so the task
            // finishes at its StartTime.
            if (this.AnimationDuration == 0)
            {
                this.Duration = 0;
                this.IsRepeating = false;
            }
            #endregion
        }

        #region Protected methods
        protected override void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalInvokationTime, long nRealInvokationTime,bool bFinalCall)
        {
            // Elapsed time since StartTime; every factor below is computed from it.
            long nDelta = nRealInvokationTime - this.StartTime;

            if (m_bFirstExecution)
            {
                // Registering first lets the scheduler cancel any other task already animating
                // this same property on this target.
                refScheduler.RegisterAnimationProperty(this, Target, Property.Name);
                StartValue = (T)Property.GetValue(Target,null);
                if (this.EndValueInitializer != null)
                {
                    // The initializer receives the captured start value and the requested Value,
                    // so the end can be derived from the start.
                    EndValue = this.EndValueInitializer(StartValue, Value);
                }
                else
                {
                    EndValue = Value;
                }
                m_bFirstExecution = false;
            }

            if (!bFinalCall)
            {
                double dFactor = 0;

                if (!this.IsRepeating)
                {
                    // Position within the current pass. E.g. AnimationDuration 100 and nDelta 130
                    // give 30/100 = 0.3; pass index 1 is odd, so auto-reverse turns it into 0.7.
                    long nAnimationDurationTimeAloneDelta = nDelta % AnimationDuration;

                    dFactor = nAnimationDurationTimeAloneDelta / (double)AnimationDuration;

                    if (this.RepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse && nDelta / AnimationDuration % 2 != 0)
                    {
                        dFactor = 1.0 - dFactor;
                    }
                }
                else
                {
                    if (this.RepeatBehavior == IFWAnimationRepeatBehaviors.eAutoReverse)
                    {
                        // One period is forward, back, then the pause. E.g. AnimationDuration 100,
                        // TimeBeforeRepeat 20, nDelta 350: 350 % 220 = 130, so factor 1.3 becomes
                        // 0.7; nDelta 430 gives 210 and factor 2.1, held at 0 during the pause.
                        long nAnimationDurationAutoReverseTimeAloneDelta = nDelta % (2 * AnimationDuration + TimeBeforeRepeat);

                        dFactor = nAnimationDurationAutoReverseTimeAloneDelta / (double)AnimationDuration;

                        if (dFactor > 2.0)
                            dFactor = 0;
                        else if (dFactor > 1.0)
                        {
                            dFactor = 1.0 - (dFactor - 1);
                        }
                    }
                    else
                    {
                        // One period is a forward pass then the pause; the cap at 1 holds the end
                        // value during the pause, e.g. nDelta 230 gives 230 % 120 = 110, factor
                        // 1.1, so 1.0.
                        long nAnimationDurationAutoReverseTimeAloneDelta = nDelta % (AnimationDuration + TimeBeforeRepeat);

                        dFactor = nAnimationDurationAutoReverseTimeAloneDelta / (double)AnimationDuration;

                        if (dFactor > 1.0)
                            dFactor = 1.0;
                    }
                }
                // The clamp applies before tweening only; the tween may return values outside
                // 0..1, and Interpolate receives them unclamped.
                dFactor = System.Math.Max(0,System.Math.Min(dFactor,1.0));

                dFactor = Tweening.Tween(dFactor);
                T refNextValue = this.Interpolate(StartValue, EndValue, dFactor);
                Property.SetValue(this.Target, refNextValue, null);
            }
            else
            {
                // The final call writes an exact resting value rather than the last interpolated
                // one, then frees the property so another task can take it.
                if(ResetAtEnd)
                    Property.SetValue(this.Target, StartValue,null);
                else
                    Property.SetValue(this.Target, EndValue,null);

                refScheduler.UnregisterAnimationTask(this);
            }
        }

        #endregion

        /// <summary>
        /// Cancels through the base class, then drops the references to the target and the captured
        /// values.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.Target = null;

            this.StartValue = default(T);
            this.EndValue = default(T);
        }
    }
}
