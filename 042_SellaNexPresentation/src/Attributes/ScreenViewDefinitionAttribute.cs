/*
 * Marks a class, at most once, with how it is shown as a screen view: a name, a description, a
 * renderer and a priority, each held in a backing field behind a plain property.
 */
namespace SellaNex.Presentation.Attributes
{
    using System;

    /// <summary>
    /// Attribute allowing to define <see cref="IVisualProvider"/> parameters for a given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ScreenViewDefinitionAttribute : Attribute
    {
        private int m_nPriority = 0; // defaultValue

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        public string Renderer
        {
            get { return m_strRenderer; }
            set { m_strRenderer = value; }
        }

        public int Priority
        {
            get { return m_nPriority; }
            set { m_nPriority = value; }
        }

        private string m_strName;
        private string m_strDescription;
        /// <summary>
        /// Renderer falls back to a fixed string when the attribute usage leaves it unset, while
        /// Name and Description stay null.
        /// </summary>
        private string m_strRenderer = "WPF 2D"; //defaultValue
    }
}
