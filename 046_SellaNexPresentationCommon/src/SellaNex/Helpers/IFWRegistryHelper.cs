using System;
using System.Globalization;
using Microsoft.Win32;
using SellaNex.Common;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Reads and writes the application's own values (first run marker, version...) under
    /// HKEY_CURRENT_USER\Software\&lt;company&gt;\&lt;product&gt;, the names coming from the entry assembly.
    /// Values are stored as invariant text.
    /// </summary>
    public class IFWRegistryHelper
    {
        private readonly string m_strSubKey;

        public IFWRegistryHelper()
        {
            m_strSubKey = "Software";
            if (!string.IsNullOrEmpty(IFWApplicationDetails.CompanyName))
                m_strSubKey += "\\" + IFWApplicationDetails.CompanyName;
            if (!string.IsNullOrEmpty(IFWApplicationDetails.ProductName))
                m_strSubKey += "\\" + IFWApplicationDetails.ProductName;
        }

        public bool HasKey(string strName)
        {
            using (RegistryKey refKey = Registry.CurrentUser.OpenSubKey(m_strSubKey, false))
            {
                return refKey != null && refKey.GetValue(strName) != null;
            }
        }

        /// <summary>
        /// Returns null when the value does not exist.
        /// </summary>
        public string Read(string strName)
        {
            using (RegistryKey refKey = Registry.CurrentUser.OpenSubKey(m_strSubKey, false))
            {
                object objValue = refKey != null ? refKey.GetValue(strName) : null;
                return objValue != null ? Convert.ToString(objValue, CultureInfo.InvariantCulture) : null;
            }
        }

        public void Write(string strName, object objValue)
        {
            using (RegistryKey refKey = Registry.CurrentUser.CreateSubKey(m_strSubKey))
            {
                refKey.SetValue(strName, Convert.ToString(objValue, CultureInfo.InvariantCulture));
            }
        }
    }
}
