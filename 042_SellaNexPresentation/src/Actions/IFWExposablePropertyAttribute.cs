using System;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// How an action property is exposed to the people who edit the presentation.
    /// </summary>
    public enum EIFWExposedPropertyType
    {
        Editable,
        Exposable
    }

    /// <summary>
    /// Marks an action property as exposed, and how.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IFWExposablePropertyAttribute : Attribute
    {
        public IFWExposablePropertyAttribute(EIFWExposedPropertyType eType)
        {
            Type = eType;
        }

        public EIFWExposedPropertyType Type { get; private set; }
    }
}
