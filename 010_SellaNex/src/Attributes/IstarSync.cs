/*
 * Marks a property for IstarSync. The public skip field is false unless it is set where the
 * attribute is applied, for example IstarSync(skip = true).
 */
using System;

namespace SellaNex.Attributes
{
    using System.Windows;

    
    [AttributeUsage(AttributeTargets.Property)]
    public class IstarSync : Attribute
    {
        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IstarSync()
        {

        }

        #endregion

        public bool skip;

    }
}
