/*
 * Holds a culture name and the two parts it is split into on each assignment, plus a priority.
 * Instances are built either from culture attributes on view classes or, through GetCulture, from
 * a bare name used for lookup.
 */
namespace SellaNex.Assets.Infos
{
    using System;
    using SellaNex.SystemCore.Reflection;

    public class IFWInputVisualCultureInfos : IFWItemInfo
    {
        public string CultureName 
        { 
            get { return m_strCultureName; }

            // Assigning resets both parts, then splits on '-': the first piece becomes
            // CultureCountry and the second CultureRegion, and any later pieces are ignored. For
            // example "fr-CA" gives "fr" and "CA", "en" gives "en" and null, and null or empty
            // leaves both null.
            set
            {
                m_strCultureName = value;
                m_strCultureCountry = null;
                m_strCultureRegion = null;

                if (!String.IsNullOrEmpty(m_strCultureName))
                {
                    string[] aCultures = m_strCultureName.Split('-');

                    if (aCultures != null && aCultures.Length > 0)
                    {
                        m_strCultureCountry = aCultures[0];
                        m_strCultureRegion = null;

                        if (aCultures.Length > 1)
                        {
                            m_strCultureRegion = aCultures[1];
                        }
                    }
                }
            }
        }

        public string CultureCountry
        {
            get { return m_strCultureCountry; }
        }
        
        public string CultureRegion
        {
            get { return m_strCultureRegion; }
        }
        
        public int Priority
        {
            get
            {
                return m_nPriority;
            }
            set
            {
                m_nPriority = value;
            }
        }
                    
        protected string m_strCultureName;        
        protected string m_strCultureCountry;
        protected string m_strCultureRegion;        
        protected int m_nPriority; 

        /// <summary>
        /// Only the name is set, so Priority stays at 0.
        /// </summary>
        public static IFWInputVisualCultureInfos GetCulture(string strCultureName)
        {
            return new IFWInputVisualCultureInfos { CultureName = strCultureName };
        }
    }
}
