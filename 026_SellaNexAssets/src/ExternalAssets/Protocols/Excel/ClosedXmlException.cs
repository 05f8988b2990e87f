using System;
using SellaNex.Exceptions;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
    /// <summary>
    ///     An exception rasied when the ClosedXML library crashed.
    /// </summary>
    public class ClosedXMLException : IFWUserException
    {
        /// <summary>
        ///     Gets the position of the cell on the column.
        /// </summary>
        public int ColumnNumber { get; protected set; }

        /// <summary>
        ///     Gets the name of the Excel file.
        /// </summary>
        public string ExcelFileName { get; protected set; }

        /// <summary>
        ///     Gets a boolean indicating whether the cell has a formula.
        /// </summary>
        public bool HasUnsupportedFormula { get; protected set; }

        /// <summary>
        /// Creates a <see cref="ClosedXMLException"/>.
        /// </summary>
        /// <param name="strExcelFileName">The name of the Excel file.</param>
        /// <param name="nColumnNumber">The position of the cell on the column.</param>
        /// <param name="bHasUnsupportedFormula">A boolean indicating whether the cell has a formula.</param>
        public ClosedXMLException(string strExcelFileName, int nColumnNumber = -1, bool bHasUnsupportedFormula = false)
                : base("ClosedXML library has crashed. ")
        {
            // The file name is stored as given; ReadColumns passes the sheet name here.
            this.ExcelFileName = strExcelFileName;
            // -1 means no position is known; ReadColumns passes the count of header cells walked,
            // starting at 1.
            this.ColumnNumber = nColumnNumber;
            this.HasUnsupportedFormula = bHasUnsupportedFormula;
        }

        /// <summary>
        /// Creates a <see cref="ClosedXMLException"/>.
        /// </summary>
        /// <param name="ex">The inner exception.</param>
        /// <param name="strExcelFileName">The name of the Excel file.</param>
        /// <param name="nColumnNumber">The position of the cell on the column.</param>
        /// <param name="bHasUnsupportedFormula">A boolean indicating whether the cell has a formula.</param>
        public ClosedXMLException(Exception ex, string strExcelFileName, int nColumnNumber = -1, bool bHasUnsupportedFormula = false)
                : base("ClosedXML library has crashed. ", ex)
        {
            // Same fields as the other constructor; the inner exception keeps what ClosedXML
            // threw.
            this.ExcelFileName = strExcelFileName;
            this.ColumnNumber = nColumnNumber;
            this.HasUnsupportedFormula = bHasUnsupportedFormula;
        }
    }
}
