using System;

namespace SellaNex.WebBrowser
{
    /**
    * <summary>
    * Classe servant à renseigner le web engine implémentant la classe IWebBrowser.
    * </summary>
    */
    [System.ComponentModel.Composition.MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class WebEngineAttribute : Attribute, IWebEngineMetadata
    {
        Type m_refWebEngineType = null;
        string m_refWebEngine = null;
        int m_refPriority = 0;

        /**
         * <summary>
         * Propriété WebEngineType  
         * </summary>
         * <value>type du Web engine</value>
         */
        public Type WebEngineType
        {
            get { return m_refWebEngineType; }
            set { m_refWebEngineType = value; }
        }


        public string WebEngine
        {
            get { return m_refWebEngine; }
            set { m_refWebEngine = value; }
        }

        /// <summary>
        /// Used to rank the available engines; defaults to zero when not set.
        /// </summary>
        public int Priority
        {
            get { return m_refPriority; }
            set { m_refPriority = value; }
        }
    }
}
