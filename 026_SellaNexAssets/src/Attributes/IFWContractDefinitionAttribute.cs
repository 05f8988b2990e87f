using System;

namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Marks an interface of a contract unit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class IFWContractDefinitionAttribute : System.Attribute
    {
        /// <summary>
        /// Holds the contract name; null until Name is set, and nothing here checks it is unique or
        /// non-empty.
        /// </summary>
        string m_strName;

        /// <summary>
        /// Contract name
        /// </summary>
        public string Name { get { return m_strName; } set { m_strName = value; } }
    } // class
}
