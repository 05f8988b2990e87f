/*
 * Reports whether PowerPoint, Excel and Word are registered by looking for each one's ProgID key
 * under HKEY_CLASSES_ROOT. Each property caches its answer in its own nullable static field. After
 * the first call has stored a value, later calls return the cached result without reading the
 * registry again. The three properties share the same probe logic and differ only in the key name
 * and the field they use.
 */
using Microsoft.Win32;

namespace SellaNex.Composer.Utilities
{
    public static class ExternalApplication
    {
        /// <summary>
        /// Null means the key has not been probed yet; true or false is the cached answer.
        /// </summary>
        private static bool? isPptInstalled;

        public static bool IsPowerPointInstalled
        {
            get
            {
                if (isPptInstalled != null)
                    return (bool)isPptInstalled;

                try
                {
                    // A non-null key opened read-only means the PowerPoint.Application ProgID
                    // exists, and that is taken as installed.
                    var rk = Registry.ClassesRoot.OpenSubKey("PowerPoint.Application", false);
                    if (rk != null)
                    {
                        // The key is closed at once, since only its existence matters.
                        rk.Close();
                        isPptInstalled = true;
                    }
                    else
                        isPptInstalled = false;
                }
                catch
                {
                    // Any exception during the probe is cached as not installed.
                    isPptInstalled = false;
                }
                return (bool)isPptInstalled;
            }
        }

        /// <summary>
        /// Cache for IsExcelInstalled, with the same meaning of null, true and false.
        /// </summary>
        private static bool? b_IsExlInstalled;

        public static bool IsExcelInstalled
        {
            get
            {
                if (b_IsExlInstalled != null)
                    return (bool)b_IsExlInstalled;

                try
                {
                    // Same probe and caching as PowerPoint, using the Excel.Application key.
                    var rk = Registry.ClassesRoot.OpenSubKey("Excel.Application", false);
                    if (rk != null)
                    {
                        rk.Close();
                        b_IsExlInstalled = true;
                    }
                    else
                        b_IsExlInstalled = false;
                }
                catch
                {
                    b_IsExlInstalled = false;
                }
                return (bool)b_IsExlInstalled;
            }
        }

        private static bool? b_IsWordInstalled;

        public static bool IsWordInstalled
        {
            get
            {
                if (b_IsWordInstalled != null)
                    return (bool)b_IsWordInstalled;

                try
                {
                    // Same probe and caching as PowerPoint, using the Word.Application key.
                    var rk = Registry.ClassesRoot.OpenSubKey("Word.Application", false);
                    if (rk != null)
                    {
                        rk.Close();
                        b_IsWordInstalled = true;
                    }
                    else
                        b_IsWordInstalled = false;
                }
                catch
                {
                    b_IsWordInstalled = false;
                }
                return (bool)b_IsWordInstalled;
            }
        }
    }
}
