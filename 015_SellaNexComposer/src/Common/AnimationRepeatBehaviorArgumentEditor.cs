/*
 * Keeps an integer RepeatBehaviorIndex in step with the base editor's EditionValue, which holds an
 * IFWAnimationRepeatBehaviors value. Changing the index casts it to that enum and writes
 * EditionValue. A new non-null EditionValue is converted back to an int and written to the index.
 * Two guard flags are each raised only around their own write, so a write made by one side is not
 * echoed back by the other.
 */
using System;
using SellaNex.Animations;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationRepeatBehaviorArgumentEditor : DefaultActionArgumentEditor
    {
        #region Properties

        protected int m_refRepeatBehaviorIndex;
        /// <summary>
        /// Index used to specify the repeat behavior.
        /// </summary>
        public int RepeatBehaviorIndex
        {
            get { return m_refRepeatBehaviorIndex; }
            set
            {
                var lOldValue = m_refRepeatBehaviorIndex;
                if (m_refRepeatBehaviorIndex != value)
                {
                    m_refRepeatBehaviorIndex = value;

                    // This runs before NotifyPropertyChanged, so EditionValue already holds the
                    // matching enum when bindings and RepeatBehaviorIndexChanged listeners see the
                    // new index.
                    HandleRepeatBehaviorIndexChanged(lOldValue, m_refRepeatBehaviorIndex);

                    NotifyPropertyChanged("RepeatBehaviorIndex");
                    RaiseRepeatBehaviorIndexChanged(lOldValue, m_refRepeatBehaviorIndex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> RepeatBehaviorIndexChanged;
        protected void RaiseRepeatBehaviorIndexChanged(int refOldValue, int refNewValue)
        {
            var lhEventHandler = RepeatBehaviorIndexChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        #endregion // Properties

        public AnimationRepeatBehaviorArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {
        }

        protected bool m_bIgnoreRepeatBehaviorIndexChanged;
        protected bool m_bIgnoreRepeatBehaviorEditionValueChanged;

        protected virtual void HandleRepeatBehaviorIndexChanged(int refOldValue, int refNewValue)
        {
            if (!m_bIgnoreRepeatBehaviorIndexChanged)
            {
                // If this write reaches HandleEditionValueChanged, the guard makes it skip
                // re-deriving the index. For example, index 2 becomes
                // (IFWAnimationRepeatBehaviors)2.
                m_bIgnoreRepeatBehaviorEditionValueChanged = true;
                EditionValue = (IFWAnimationRepeatBehaviors)refNewValue;
                m_bIgnoreRepeatBehaviorEditionValueChanged = false;
            }
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreRepeatBehaviorEditionValueChanged)
            {
                // A null value leaves the index at its last value; otherwise the enum's underlying
                // number becomes the index.
                if (refNewValue != null)
                {
                    m_bIgnoreRepeatBehaviorIndexChanged = true;
                    RepeatBehaviorIndex = Convert.ToInt32(refNewValue);
                    m_bIgnoreRepeatBehaviorIndexChanged = false;
                }
            }
        }
    }
}
