using System;

namespace TelveFenComposerApp
{
    public class ResetTrialPeriod
    {
        #region Static fields
        /// <summary>
        /// Holds the version threshold used for trial reset, at or below 3.8.3.0.
        /// </summary>
        public static Version s_ResetTrialPeriodForVersionBeforeOrEqual = new Version("3.8.3.0");
        #endregion
    }
}
