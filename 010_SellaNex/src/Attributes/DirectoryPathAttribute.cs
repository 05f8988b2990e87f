/*
 * Marks a property as holding a directory path. The attribute carries no data, so only its
 * presence matters.
 */
using System;

namespace SellaNex.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DirectoryPathAttribute : Attribute
    {
        #region "Constructors & Destructors"

        /// <summary>
        /// Default constructor
        /// </summary>
        public DirectoryPathAttribute()
        {
        }

        #endregion
    }
}
