/*
 * Keeps an integer TweeningTypeIndex in step with the base editor's EditionValue, which holds an
 * IFWTweeningTypes value. A new index is cast to that enum and written to EditionValue. A new
 * non-null EditionValue is converted with Convert.ToInt32 and written to the index. Each direction
 * raises its own guard flag around its write, so the other direction skips re-syncing the value it
 * just caused.
 */
using System;
using SellaNex.Animations.Tweening;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationTweeningArgumentEditor : DefaultActionArgumentEditor
    {
        /// <summary>
        /// Index used to specify the tweening type.
        /// </summary>
        protected int m_refTweeningTypeIndex;
        /// <seealso cref="TweeningTypeIndex"/>
        public int TweeningTypeIndex
        {
            get { return m_refTweeningTypeIndex; }
            set
            {
                var lOldValue = m_refTweeningTypeIndex;
                if (m_refTweeningTypeIndex != value)
                {
                    m_refTweeningTypeIndex = value;

                    // This is called before NotifyPropertyChanged, so EditionValue already matches
                    // when bindings and TweeningTypeIndexChanged listeners react.
                    HandleTweeningTypeIndexChanged(lOldValue, m_refTweeningTypeIndex);

                    NotifyPropertyChanged("TweeningTypeIndex");
                    RaiseTweeningTypeIndexChanged(lOldValue, m_refTweeningTypeIndex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> TweeningTypeIndexChanged;
        protected void RaiseTweeningTypeIndexChanged(int refOldValue, int refNewValue)
        {
            var lhEventHandler = TweeningTypeIndexChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        public AnimationTweeningArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument)
            : base(refServicesLocator, refDesignActionArgument)
        {
        }

        protected bool m_bIgnoreTweeningTypeIndexChanged;
        protected bool m_bIgnoreTweeningEditionValueChanged;

        protected virtual void HandleTweeningTypeIndexChanged(int refOldValue, int refNewValue)
        {
            if (!m_bIgnoreTweeningTypeIndexChanged)
            {
                m_bIgnoreTweeningEditionValueChanged = true;
                // The index is cast directly, for example 3 becomes (IFWTweeningTypes)3. Any list
                // bound to the index must therefore follow the enum's numeric values.
                EditionValue = (IFWTweeningTypes)refNewValue;
                m_bIgnoreTweeningEditionValueChanged = false;
            }
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreTweeningEditionValueChanged)
            {
                // A null value leaves TweeningTypeIndex unchanged; otherwise the enum's number
                // becomes the index.
                if (refNewValue != null)
                {
                    m_bIgnoreTweeningTypeIndexChanged = true;
                    TweeningTypeIndex = Convert.ToInt32(refNewValue);
                    m_bIgnoreTweeningTypeIndexChanged = false;
                }
            }
        }
    }
}
