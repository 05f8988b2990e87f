namespace SellaNex.Presentation.Common.Helpers
{
    /// <summary>
    /// Underlying values follow declaration order, so Error_701 is 3, not 701. Use the name to get
    /// the code, and add members only at the end.
    /// </summary>
    public enum OpenProjectReturnCode
    {
        Opened,
        Continue,
        Cancelled,
        Error_701,
        Error_702,
        Error_703,
        Error_704,
        Error_705,
        Error_706,
        Error_707,
        Error_708,
        Error_709,
        Error_710,
        Error_711,
        Error_712,
        Error_713,
        Error_714,
        Error_715,
        Error_716,
        Error_717,
        Error_718,
        Error_719,
        Error_720,
        Error_721,
        Error_722,
        Error_723,
        Error_724,
        Error_725,
        Error_726,
        Error_727,
        Error_728,
        Error_729,
        Error_730,
        Error_731,
        Error_732,
        Error_733,
        Error_734,
        Error_735,
        Error_736,
    }
}
