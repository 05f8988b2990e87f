/*
 * Maps each tweening type to one shared tweening object, which is built when the single factory
 * instance is first requested through Instance. Callers pass a type to GetTweening and get that
 * shared object back, or null for a type with no entry.
 */
using System.Collections.Generic;

namespace SellaNex.Animations.Tweening
{
    public class IFWTweeningFactory
    {
        #region Singleton implementation

        private static IFWTweeningFactory s_refInstance;

        public static IFWTweeningFactory Instance
        {
            get
            {
                if (s_refInstance == null)
                {
                    s_refInstance = new IFWTweeningFactory();
                }
                return s_refInstance;
            }
        }

        static IFWTweeningFactory()
        {
        }

        #endregion //Singleton implementation

        /// <summary>
        /// Keyed by tweening type. It is protected, so a subclass can register more entries or
        /// replace these five.
        /// </summary>
        protected Dictionary<IFWTweeningTypes, IFWTweening> m_mapTweeningTypesToInstances = new Dictionary<IFWTweeningTypes, IFWTweening>();

        protected IFWTweeningFactory()
        {
            m_mapTweeningTypesToInstances[IFWTweeningTypes.eLinear] = new IFWLinearTweening();
            m_mapTweeningTypesToInstances[IFWTweeningTypes.eEaseIn] = new IFWEaseInTweening();
            m_mapTweeningTypesToInstances[IFWTweeningTypes.eEaseOut] = new IFWEaseOutTweening();
            m_mapTweeningTypesToInstances[IFWTweeningTypes.eEaseInOut] = new IFWEaseInOutTweening();
            m_mapTweeningTypesToInstances[IFWTweeningTypes.eBounce] = new IFWBounceTweening();
        }

        /// <summary>
        /// Each call for the same type returns the same object, so any state that object holds is
        /// shared by all callers.
        /// </summary>
        public IFWTweening GetTweening(IFWTweeningTypes eTweeningType)
        {
            if (m_mapTweeningTypesToInstances.ContainsKey(eTweeningType))
            {
                return m_mapTweeningTypesToInstances[eTweeningType];
            }
            return null;
        }


    }
}
