/*
 * Marks a view class with one culture it supports and that culture's priority. AllowMultiple lets
 * a class list several, and IFWInputVisualViewInfos reads them with inherit false, so only
 * attributes on the class itself count.
 */
using System;

namespace SellaNex.Assets.Inputs.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class IFWInputVisualCultureAttribute : Attribute
    {
        protected string m_strCultureName;
        protected int m_nPriority;

        public string CultureName
        {
            get { return m_strCultureName; }
            set { m_strCultureName = value; }
        }

        public int Priority
        {
            get { return m_nPriority; }
            set { m_nPriority = value; }
        }
    }
}
