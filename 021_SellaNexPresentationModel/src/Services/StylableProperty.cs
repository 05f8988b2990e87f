/*
 * Describes one catalog entry: the style property's name, the kind of part it applies to, whether
 * it is an icon, and its category. The category is not a constructor argument and is set by an
 * object initializer.
 */
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Services
{
    public class StylableProperty
    {
        #region Properties
        public string PropertyName { get; set; }
        public PartEnumType PropertyType { get; set; }
        public bool IsIconProperty { get; set; }

        public StylablePropertyType StylablePropertyType { get; set; }
        #endregion

        #region Constructors
        
        /// <summary>
        /// The icon flag defaults to false when the argument is omitted.
        /// </summary>
        public StylableProperty(string strPropertyName, PartEnumType refPropertyType, bool bIsIconProperty = false)
        {
            PropertyName = strPropertyName;
            PropertyType = refPropertyType;
            IsIconProperty = bIsIconProperty;
        }
        #endregion
    }
}
