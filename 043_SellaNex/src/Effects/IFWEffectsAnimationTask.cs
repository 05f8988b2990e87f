using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Animations;
using SellaNex.Animations.Tweening;


namespace SellaNex.Effects
{
    /// <summary>
    /// IFWAnimationTask for IFWEffectsCollection type
    /// </summary>
    public class IFWEffectsAnimationTask
        : IFWAnimationTask<IFWEffectsCollection>
    {
        #region Constructor

        /// <summary>
        /// Creates an animation task for an IFWEffectsCollection
        /// </summary>
        public IFWEffectsAnimationTask(long nDelay, object objTarget, string strPropertyName, IFWEffectsCollection refValue, long nAnimationDuration, IFWTweeningTypes eTweeningTypes, long nRunningCount, IFWAnimationRepeatBehaviors eRepeatBehavior, EndValueInitializer<IFWEffectsCollection> dlgEndValueInitializer, long nTimeBeforeRepeat, bool bResetAtEnd)
            : base(nDelay, objTarget, strPropertyName, refValue, nAnimationDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dlgEndValueInitializer, nTimeBeforeRepeat, bResetAtEnd)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inplements the interplate process specific to IFWEffectsCollection
        /// </summary>
        /// <param name="refStartValue">the value from wich start the interpolation</param>
        /// <param name="refEndValue">the value to tend to at the end of the interpolation </param>
        /// <param name="dFactor">the factor of interpolation</param>
        /// <returns></returns>
        protected override IFWEffectsCollection Interpolate(IFWEffectsCollection refStartValue, IFWEffectsCollection refEndValue, double dFactor)
        {
            // Working copies are consumed from the front, so the collections passed in are never
            // changed. The result is always a new collection.
            List<IFWAbstractEffectDefinitionVM> lstStartEffects = refStartValue.ToList();
            List<IFWAbstractEffectDefinitionVM> lstEndEffects = refEndValue.ToList();
            int nNextCommonEffectInStartEffects = -1;
            int nNextCommonEffectInEndEffects = -1;
            IFWEffectsCollection refRes = new IFWEffectsCollection();
            IFWAbstractEffectDefinitionVM refResEffect = null;
            // Each pass emits the leading unmatched effects of both lists, then one blended pair.
            // This keeps the relative order of matched types, so the result follows the order of
            // both lists.
            while (FindNextCommonEffect(lstStartEffects, lstEndEffects , out nNextCommonEffectInStartEffects, out nNextCommonEffectInEndEffects))
            {
                //Add all the effects that not needed to be interpolated in the StartEffects (won't affect the final effect then we don't need to interpolate)
                for (int i = 0; i != nNextCommonEffectInStartEffects; i++)
                {
                    // An effect found only in the start list fades toward its neutral value as
                    // progress goes from 0 to 1.
                    refResEffect = InterpolateEffect(lstStartEffects.First(), null, dFactor);
                    refRes.Add(refResEffect);
                    lstStartEffects.RemoveAt(0);
                }
                //Add all the effects that not needed to be interpolated in the EndEffects (won't affect the final effect then we don't need to interpolate)
                for (int i = 0; i != nNextCommonEffectInEndEffects; i++)
                {
                    // An effect found only in the end list grows from its neutral value as
                    // progress goes from 0 to 1.
                    refResEffect = InterpolateEffect(null, lstEndEffects.First(), dFactor);
                    refRes.Add(refResEffect);
                    lstEndEffects.RemoveAt(0);
                }
                //Add the interpolated effect
                refResEffect = InterpolateEffect(lstStartEffects.First(), lstEndEffects.First(), dFactor);
                refRes.Add(refResEffect);
                lstStartEffects.RemoveAt(0);
                lstEndEffects.RemoveAt(0);
            }
            //If there is no other common effects between start & end effects then just add all the other effects (in each list, those which are not in the other one : ex Blur in startList is not in endList then add it (interpolated))
            while (lstStartEffects.Count() != 0)
            {
                refResEffect = InterpolateEffect(lstStartEffects.First(), null, dFactor);
                refRes.Add(refResEffect);
                lstStartEffects.RemoveAt(0);
            }
            while (lstEndEffects.Count() != 0)
            {
                refResEffect = InterpolateEffect(null, lstEndEffects.First(), dFactor);
                refRes.Add(refResEffect);
                lstEndEffects.RemoveAt(0);
            }
            return refRes;
        }


        /// <summary>
        /// Implements the interpolation process of effect
        /// </summary>
        /// <param name="refStartValue">the starting effect</param>
        /// <param name="refEndValue">the ending effect</param>
        /// <param name="dProgress">the progress of the interpolation</param>
        /// <returns></returns>
        protected IFWAbstractEffectDefinitionVM InterpolateEffect(IFWAbstractEffectDefinitionVM refStartValue,
            IFWAbstractEffectDefinitionVM refEndValue,
            double dProgress)
        {
            // The neutral value is 0 for blur, grayscale, sepia and hue angle, and 100 for
            // brightness. For example, a start brightness of 60 at progress 0.25 gives 60*0.75 +
            // 100*0.25 = 70.
            if (refStartValue != null && refEndValue == null)
            {
                if(refStartValue is IFWBlurEffectDefinitionVM)
                    return new IFWBlurEffectDefinitionVM() { Radius = (refStartValue as IFWBlurEffectDefinitionVM).Radius * (1 - dProgress)};
                if(refStartValue is IFWGrayscaleEffectDefinitionVM)
                    return new IFWGrayscaleEffectDefinitionVM() {Factor = (refStartValue as IFWGrayscaleEffectDefinitionVM).Factor * (1- dProgress)};
                if(refStartValue is IFWSepiaEffectDefinitionVM)
                    return new IFWSepiaEffectDefinitionVM() {Factor = (refStartValue as IFWSepiaEffectDefinitionVM).Factor * (1 - dProgress)};
                if(refStartValue is IFWHueRotateEffectDefinitionVM)
                    return new IFWHueRotateEffectDefinitionVM() {Angle = (refStartValue as IFWHueRotateEffectDefinitionVM).Angle * (1 - dProgress)};
                if (refStartValue is IFWBrightnessEffectDefinitionVM)
                    return new IFWBrightnessEffectDefinitionVM() {Factor = (refStartValue as IFWBrightnessEffectDefinitionVM).Factor * (1 - dProgress) + 100 * dProgress};
            }
            else if (refStartValue == null && refEndValue != null)
            {
                // This mirrors the start-only branch. An end brightness of 60 at progress 0.25
                // gives 60*0.25 + 100*0.75 = 90.
                if (refEndValue is IFWBlurEffectDefinitionVM)
                    return new IFWBlurEffectDefinitionVM() { Radius = (refEndValue as IFWBlurEffectDefinitionVM).Radius * (dProgress) };
                if (refEndValue is IFWGrayscaleEffectDefinitionVM)
                    return new IFWGrayscaleEffectDefinitionVM() { Factor = (refEndValue as IFWGrayscaleEffectDefinitionVM).Factor * (dProgress) };
                if (refEndValue is IFWSepiaEffectDefinitionVM)
                    return new IFWSepiaEffectDefinitionVM() { Factor = (refEndValue as IFWSepiaEffectDefinitionVM).Factor * (dProgress) };
                if (refEndValue is IFWHueRotateEffectDefinitionVM)
                    return new IFWHueRotateEffectDefinitionVM() { Angle = (refEndValue as IFWHueRotateEffectDefinitionVM).Angle * (dProgress) };
                if (refEndValue is IFWBrightnessEffectDefinitionVM)
                    return new IFWBrightnessEffectDefinitionVM() { Factor = (refEndValue as IFWBrightnessEffectDefinitionVM).Factor * (dProgress) + 100 * (1- dProgress) };
            }
            else if (refStartValue != null && refEndValue != null)
            {
                // This is a plain linear blend. A start radius of 10 and an end radius of 20 at
                // progress 0.5 give a radius of 15.
                if(refStartValue is IFWBlurEffectDefinitionVM && refEndValue is IFWBlurEffectDefinitionVM)
                {
                    return new IFWBlurEffectDefinitionVM() { Radius = (refStartValue as IFWBlurEffectDefinitionVM).Radius * (1 - dProgress) + (refEndValue as IFWBlurEffectDefinitionVM).Radius * dProgress};
                }
                if(refStartValue is IFWGrayscaleEffectDefinitionVM && refEndValue is IFWGrayscaleEffectDefinitionVM)
                    return new IFWGrayscaleEffectDefinitionVM() {Factor = (refStartValue as IFWGrayscaleEffectDefinitionVM).Factor * (1- dProgress) + (refEndValue as IFWGrayscaleEffectDefinitionVM).Factor * dProgress};
                if(refStartValue is IFWSepiaEffectDefinitionVM && refEndValue is IFWSepiaEffectDefinitionVM)
                    return new IFWSepiaEffectDefinitionVM() {Factor = (refStartValue as IFWSepiaEffectDefinitionVM).Factor * (1 - dProgress) + (refEndValue as IFWSepiaEffectDefinitionVM).Factor * dProgress};
                if(refStartValue is IFWHueRotateEffectDefinitionVM && refEndValue is IFWHueRotateEffectDefinitionVM)
                    return new IFWHueRotateEffectDefinitionVM() {Angle = (refStartValue as IFWHueRotateEffectDefinitionVM).Angle * (1 - dProgress) + (refEndValue as IFWHueRotateEffectDefinitionVM).Angle * dProgress};
                if (refStartValue is IFWBrightnessEffectDefinitionVM && refEndValue is IFWBrightnessEffectDefinitionVM)
                    return new IFWBrightnessEffectDefinitionVM() {Factor = (refStartValue as IFWBrightnessEffectDefinitionVM).Factor * (1 - dProgress) + (refEndValue as IFWBrightnessEffectDefinitionVM).Factor * dProgress};
            }
            // This is reached when both arguments are null, when a pair has different types, or
            // for any effect type not listed above.
            throw new Exception ("Unexcepted exception in Effects animation !");
        }

        /// <summary>
        /// Implements the seach process for the next common effect (used to know whitch effect we need to interpolate)
        /// </summary>
        /// <param name="lstStartEffects">the list of starting effects (list of effects for IFWAnimationTask)</param>
        /// <param name="lstEndEffects">the list of ending effects (list of effects for IFWAnimationTask)</param>
        /// <param name="nNextCommonEffectInStartEffects">the index of the next common effect in list of starting effects</param>
        /// <param name="nNextCommonEffectInEndEffects">the index of the next common effect in list of ending effects</param>
        /// <returns></returns>
        protected bool FindNextCommonEffect(List<IFWAbstractEffectDefinitionVM> lstStartEffects,
            List<IFWAbstractEffectDefinitionVM> lstEndEffects,
            out int nNextCommonEffectInStartEffects,
            out int nNextCommonEffectInEndEffects)
        {
            // This returns false with both indexes at -1 when no effect type appears in both
            // lists. Types must match exactly, so subclasses do not match.
            int nFirstCommonEffectInStartEffects = -1;
            int nFirstCommonEffectInEndEffects = -1;
            int nCurrentEffectInStartEffects = 0;
            int nCurrentEffectInEndEffects = 0;
            bool boolFound = false;
            //Check the first common effect by scanning the list of startEffects
            foreach (IFWAbstractEffectDefinitionVM refStartEffect in lstStartEffects)
            {
                nCurrentEffectInEndEffects = 0;
                // The first pass finds the earliest start-list effect whose type occurs anywhere
                // in the end list.
                foreach (IFWAbstractEffectDefinitionVM refEndEffect in lstEndEffects)
                {
                    if (refStartEffect.GetType() == refEndEffect.GetType())
                    {
                        boolFound = true;
                        nFirstCommonEffectInStartEffects = nCurrentEffectInStartEffects;
                        nFirstCommonEffectInEndEffects = nCurrentEffectInEndEffects;
                        break;
                    }
                    else
                        nCurrentEffectInEndEffects++;
                }
                if (boolFound)
                    break;
                else
                    nCurrentEffectInStartEffects++;
            }
            //If there is a common effect in the startEffects then see if there is another one or more in the endEffects which are closer (==index_startEffect + index_endEffect least) to the begining (this is to be sure which effect is going to take an important part in the final effect)
            if (nFirstCommonEffectInStartEffects != -1)
            {
                // The second pass walks the end list instead and keeps whichever pair has the
                // smaller index sum. For example, with start [Blur, Sepia] and end [Sepia, Blur],
                // both pairs sum to 1, and the first-pass pair (0,1) is kept.
                nCurrentEffectInEndEffects = 0;
                boolFound = false;
                //same process that in the precedent step (with the two list switched)to find the common effect nearest to the begining
                foreach (IFWAbstractEffectDefinitionVM refEndEffect in lstEndEffects)
                {
                    nCurrentEffectInStartEffects = 0;
                    foreach(IFWAbstractEffectDefinitionVM refStartEffect in lstStartEffects)
                    { 
                        if (refStartEffect.GetType() == refEndEffect.GetType())
                        {
                            boolFound = true;
                            // A tie keeps the earlier pair, because a replacement needs a strictly
                            // smaller sum.
                            if (nCurrentEffectInStartEffects + nCurrentEffectInEndEffects >= nFirstCommonEffectInStartEffects + nFirstCommonEffectInEndEffects)
                                break;
                            else
                            {
                                nFirstCommonEffectInStartEffects = nCurrentEffectInStartEffects;
                                nFirstCommonEffectInEndEffects = nCurrentEffectInEndEffects;
                                break;
                            }
                        }
                        else
                            nCurrentEffectInStartEffects++;
                    }
                    // Only the first end effect that has any match is compared, then the scan
                    // stops.
                    if (boolFound)
                        break;
                    else
                        nCurrentEffectInEndEffects++;
                }
            }
            nNextCommonEffectInStartEffects = nFirstCommonEffectInStartEffects;
            nNextCommonEffectInEndEffects = nFirstCommonEffectInEndEffects;
            return nFirstCommonEffectInStartEffects == -1 ? false : true;
        }

        #endregion
    }
}
