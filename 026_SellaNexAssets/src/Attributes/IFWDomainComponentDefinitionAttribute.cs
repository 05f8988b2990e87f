/*
 * Marks a class, at most once and not inherited by subclasses, with a domain component's name and
 * default contract type. Both values are null unless they are set in the attribute usage.
 */
using System;
using SellaNex.Assets.Infos;


namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Represents the attribute that defines a domain component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
    public class IFWDomainComponentDefinitionAttribute : Attribute
    {
        #region Properties

        string m_strName = null;
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        Type m_typDefaultContractType = null;
        public Type DefaultContractType
        {
            get { return m_typDefaultContractType; }
            set { m_typDefaultContractType = value; }
        }

        #endregion
    }
}
