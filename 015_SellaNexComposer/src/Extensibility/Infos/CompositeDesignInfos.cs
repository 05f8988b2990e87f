using System;
using System.Collections.Generic;

using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.Infos
{

    /// <summary>
    /// Base class for design infos. This class has an internal mechanism to fetch design information based
    /// on object types. The class is intended to be derived in application in order to setup
    /// custom design infos.
    /// </summary>
    public class CompositeDesignInfos
    {
        #region Public methods

        /// <summary>
        /// Test if the candidate matches the Design info.
        /// </summary>
        /// <param name="refCompositeDefinition"></param>
        /// <returns>0 if doesn't match, greater than 0 if matches a candidate. 1 means that there are only specified values set (eg no precise information).</returns> 
        public virtual long MatchesComposite(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A score of 0 means no match, and a higher score means a closer match. The base class
            // returns 1, so a plain instance matches any definition with the lowest possible
            // score.
            return 1;
        }

        /// <summary>
        /// Get the custom properties of the associated Design info.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual T GetDesignInfosProperties<T>() where T : class
        {
            // Values are stored per exact type, so a value set as a derived type is not found when
            // asked for by a base type.
            if (m_typAttributeTypesToValue.ContainsKey(typeof(T)))
            {
                return m_typAttributeTypesToValue[typeof(T)] as T;
            }
            return null;
        }

        /// <summary>
        /// Set the custom properties of the associated Design info.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="refValue"></param>
        public virtual void SetDesignInfosProperties<T>(T refValue) where T : class
        {
            // Setting a type again replaces the earlier value, and passing null stores null under
            // that type.
            m_typAttributeTypesToValue[typeof(T)] = refValue;
        }

        #endregion

        #region Protected fields

        protected Dictionary<Type, object> m_typAttributeTypesToValue = new Dictionary<Type, object>();

        #endregion
        
    }
}
