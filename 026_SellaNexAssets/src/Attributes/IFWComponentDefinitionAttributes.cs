using System;


namespace SellaNex.Assets.Attributes
{
    /// <summary>
    /// Represents the attribute that defines a container family.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class IFWContainerFamilyDefinitionAttribute : Attribute
    {
        #region Properties

        string m_strName = null;
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        #endregion
    }

    /// <summary>
    /// Represents the attribute that defines a container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class IFWContainerDefinitionAttribute : Attribute
    {
        #region Properties

        string m_strName = null;
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        Type m_typFamily = null;
        public Type Family
        {
            get { return m_typFamily; }
            set { m_typFamily = value; }
        }

        Type m_typVariation = null;
        public Type Variation
        {
            get { return m_typVariation; }
            set { m_typVariation = value; }
        }
        
        /// <summary>
        /// A renderer that is not set defaults to "WPF 2D".
        /// </summary>
        string m_strRenderer = "WPF 2D";
        public string Renderer
        {
            get { return m_strRenderer; }
            set { m_strRenderer = value; }
        }

        #endregion
    }

    /// <summary>
    /// Represents the attribute that defines a container variation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class IFWContainerVariationDefinitionAttribute : Attribute
    {
        #region Properties

        string m_strName = null;
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        #endregion
    }

    /// <summary>
    /// Specifies the mapping between a property of the container variation to set and a container family to contain.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class IFWContainerVariationPropertyDefinitionAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Gets the property name to set.
        /// </summary>
        public string PropertyName { get; protected set; }

        /// <summary>
        /// Gets the container family interface to contain.
        /// </summary>
        public Type ContainerFamilyType { get; protected set; }
        #endregion

        #region Class constructors
        /// <summary>
        /// Initializes an instance of the IFWContainerVariationPropertyDefinitionAttribute class.
        /// </summary>
        /// <param name="strPropertyName">Property name to set.</param>
        /// <param name="typContainerFamilyType">Container family to contain.</param>
        public IFWContainerVariationPropertyDefinitionAttribute(string strPropertyName, Type typContainerFamilyType)
        {
            PropertyName = strPropertyName;
            ContainerFamilyType = typContainerFamilyType;
        }
        #endregion
    }
}
