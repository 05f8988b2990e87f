namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Represent tpes of operand
    /// </summary>
    public enum OperandTypes
    {
        /// <summary>
        /// left operand
        /// </summary>
        eLeft,
        /// <summary>
        /// right operant
        /// </summary>
        eRight
    }
}
