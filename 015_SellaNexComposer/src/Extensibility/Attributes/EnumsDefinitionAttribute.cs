/*
 * Class attribute that holds one type and accepts it only when IFWTypeHelper.IsInheritingType
 * confirms it inherits from Enum, throwing ApplicationException otherwise.
 */
using System;

namespace SellaNex.Composer.Extensibility.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class EnumsDefinitionAttribute : Attribute
    {
        #region private fields
        /// <summary>
        /// Stays null until InfoType is assigned a type that passes the check.
        /// </summary>
        Type _refInfoType;
        #endregion

        #region public properties
        /// <summary>
        /// Reference type infos of the assets design
        /// </summary>
        public Type InfoType
        {
            get { return _refInfoType; }
            set 
            {
                // The setter runs when the attribute is instantiated, for example through
                // reflection, so an invalid type fails at that point and not at compile time.
                if (IFWTypeHelper.IsInheritingType(value, typeof(Enum)))
                {
                    _refInfoType = value; 
                }
                else
                {
                    throw new ApplicationException("Invalid type for " + GetType().ToString() + " attribute !"); 
                }
            }
        }
        #endregion

        #region Constructor
        public EnumsDefinitionAttribute() { }
        #endregion
    }
}
