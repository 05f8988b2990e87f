using System;
using ClosedXML.Excel;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
    /// <summary>
    /// One filter of a sheet wrapper: the column it was set on and the test a row must pass.
    /// </summary>
    public class FilterExpression
    {
        public string Column { get; set; }

        public Func<IXLRow, bool> Function { get; set; }
    }
}
