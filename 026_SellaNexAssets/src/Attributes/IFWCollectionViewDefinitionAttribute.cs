using System;

using SellaNex.Assets.Containers.Families;

namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Metadata for a collection view implementation.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class,
        AllowMultiple = false,
        Inherited = false)]
    public class IFWCollectionViewDefinitionAttribute : Attribute
    {
        #region Members

        /// <summary>
        /// Left unset, Priority is 0 and Name is null.
        /// </summary>
        private string m_strName;
        private int m_nPriority;
        /// <summary>
        /// Without an explicit setting, the view applies to IIFWDefaultContainerFamily.
        /// </summary>
        private Type m_typContainerFamilyType = typeof(IIFWDefaultContainerFamily);
        /// <summary>
        /// Without an explicit setting, the renderer is "WPF 2D".
        /// </summary>
        private string m_strRenderer = "WPF 2D";

        #endregion

        #region Properties

        /// <summary>
        /// The name of the view.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        /// <summary>
        /// The type of the container family this collection view is applicable to.
        /// </summary>
        public Type ContainerFamilyType
        {
            get { return m_typContainerFamilyType; }
            set { m_typContainerFamilyType = value; }
        }

        /// <summary>
        /// The renderer this collection view implementation is applicable to.
        /// </summary>
        public string Renderer
        {
            get { return m_strRenderer; }
            set { m_strRenderer = value; }
        }

        /// <summary>
        /// The priority of this view.
        /// </summary>
        public int Priority
        {
            get { return m_nPriority; }
            set { m_nPriority = value; }
        }

        #endregion
    }
}
