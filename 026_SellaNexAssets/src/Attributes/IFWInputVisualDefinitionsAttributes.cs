using System;

namespace SellaNex.Assets.Attributes
{
    #region " Provider definitions "

    /// <summary>
    /// input visual family definition (on interface)
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class IFWInputVisualFamilyDefinitionAttribute : Attribute
    {
        /// <summary>
        /// Get and Sets providers family (short) name
        /// </summary>
        private string m_strName;

        /// <summary>
        /// Get and Sets providers family (short) name
        /// </summary>
        public string Name
        {
            // Name is optional and stays null when the attribute is applied without it.
            get
            {
                return m_strName;
            }

            set
            {
                m_strName = value;
            }
        }
    }

    /// <summary>
    /// input visual variation definition (on interface)
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class IFWInputVisualVariationDefinitionAttribute : Attribute
    {
        /// <summary>
        /// Get and Sets provider variation (short) name
        /// </summary>
        private string m_strName;

        /// <summary>
        /// Get and Sets provider variation (short) name
        /// </summary>
        public string Name
        {
            // Name stays null when it is not given. With AllowMultiple false, an interface carries
            // at most one of these.
            get
            {
                return m_strName;
            }

            set
            {
                m_strName = value;
            }
        }
    }

    #endregion

    #region " View definition "

    /// <summary>
    /// input visual view definition (on class)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class IFWInputVisualViewDefinitionAttribute : Attribute
    {
        /// <summary>
        /// Get and Sets view (short) name
        /// </summary>
        private string m_strName;
        /// <summary>
        /// Family and Variation are stored as plain Type values with no check, so any type is
        /// accepted, including one that carries no family or variation definition attribute.
        /// </summary>
        private Type m_typFamily;
        private Type m_typVariation;
        /// <summary>
        /// Priority defaults to 0 when it is not set in the attribute usage.
        /// </summary>
        private int m_nPriority;

        /// <summary>
        /// Get and Sets view (short) name
        /// </summary>
        public string Name
        {
            // Inherited is false, so a class derived from a decorated view does not pick up this
            // definition when attributes are read with inheritance.
            get
            {
                return m_strName;
            }

            set
            {
                m_strName = value;
            }
        }

        /// <summary>
        /// Get and Sets view family
        /// </summary>
        public Type Family
        {
            get
            {
                return m_typFamily;
            }

            set
            {
                m_typFamily = value;
            }
        }

        /// <summary>
        /// Get and Sets view variation
        /// </summary>
        public Type Variation
        {
            get
            {
                return m_typVariation;
            }

            set
            {
                m_typVariation = value;
            }
        }

        /// <summary>
        /// Get and Sets view priority
        /// </summary>
        public int Priority
        {
            get { return m_nPriority; }
            set { m_nPriority = value; }
        }
    }

    #endregion
}
