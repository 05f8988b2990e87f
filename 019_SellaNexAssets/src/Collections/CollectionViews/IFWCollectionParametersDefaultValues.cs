using System;

namespace SellaNex.Assets.Collections.CollectionViews
{
    //Public static class that contains Date default values
    public static class IFWCollectionParametersDefaultValues
    {
        /// <summary>
        /// Read once when the type is first initialised, so it stays on that day while the process
        /// runs.
        /// </summary>
        public static DateTime DEFAULT_DATE = DateTime.Today;
    }

}
