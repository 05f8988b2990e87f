using System;

namespace SellaNex.Presentation.Extensions.Common
{    
    /// <summary>
    /// Class that store default values for group parameters
    /// </summary>
    public static class GroupParametersDefaultValues
    {
        /// <summary>
        /// DateTime asset and component parameters will be init to.
        /// </summary>
        public static DateTime DEFAULT_DATE = DateTime.Today;
    }
}
