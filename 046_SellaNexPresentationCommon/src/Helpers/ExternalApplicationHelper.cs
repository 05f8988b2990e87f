/*
 * Reports whether the application key it looks up exists under the registry's classes root. It
 * checks once and caches the answer in a nullable flag for the life of the process.
 */
using Microsoft.Win32;

namespace SellaNex.Presentation.Common.Helpers
{
    public static class ExternalApplicationHelper
    {
        #region Properties

        #region IsPowerPointInstalled

        /// <summary>
        /// Null means not checked yet. After the first read it holds the result, so later registry
        /// changes go unseen.
        /// </summary>
        private static bool? isPptInstalled;
        public static bool IsPowerPointInstalled
        {
            get
            {
                if (isPptInstalled.HasValue)
                {
                    return isPptInstalled.Value;
                }

                try
                {
                    RegistryKey key = Registry.ClassesRoot.OpenSubKey("PowerPoint.Application", false);
                    if (key != null)
                    {
                        key.Close();
                        isPptInstalled = true;
                    }
                    else
                    {
                        isPptInstalled = false;
                    }
                }
                catch
                {
                    // Any registry access error counts as not installed instead of being thrown.
                    isPptInstalled = false;
                }

                return isPptInstalled.Value;
            }
        }

        #endregion
        #endregion
    }
}
