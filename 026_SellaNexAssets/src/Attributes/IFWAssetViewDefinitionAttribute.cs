/*
 * Marks a class, at most once and not inherited by subclasses, with an asset view's name, contract
 * type, renderer and priority. The properties are plain fields with no validation.
 */
using System;
using SellaNex.Assets.Infos;


namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Represents the attribute that defines an asset view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class IFWAssetViewDefinitionAttribute : Attribute
    {
        #region Properties

        string m_strName = null;
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        Type m_typContractType = null;
        public Type ContractType
        {
            get { return m_typContractType; }
            set { m_typContractType = value; }
        }

        /// <summary>
        /// Unless set in the attribute usage, the renderer is "WPF 2D" and the priority is 0.
        /// </summary>
        string m_strRenderer = "WPF 2D";
        public string Renderer
        {
            get { return m_strRenderer; }
            set { m_strRenderer = value; }
        }

        int m_nPriority = 0;
        public int Priority
        {
            get { return m_nPriority; }
            set { m_nPriority = value; }
        }

        #endregion
    }
}
