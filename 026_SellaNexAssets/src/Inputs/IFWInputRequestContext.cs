/*
 * Describes one input request: the requestor, the data type to edit, and optional language,
 * keyboard and flow-direction preferences that IFWInputVisualVM reads when it picks and configures
 * a view.
 */
namespace SellaNex.Assets.Inputs
{
    using SellaNex.Common;
    using SellaNex.MVVM.ViewModel;

    public class IFWInputRequestContext : IFWViewModel
    {
        public IIFWInputRequestor RequestSource { get; set; }
        public IFWInputDataType DataType { get; set; }
        public string DesiredLanguage { get; set; }

        public IFWInputDataType DesiredInputKeyboardDataType { get; set; }

        public IFWKeyboardLanguage DesiredKeyboardLanguage { get; set; }

        public IFWFlowDirection DesiredFlowDirection { get; set; }

        public object RequestorControl { get; set; }

        public IFWInputRequestContext(IIFWInputRequestor refSource, IFWInputDataType refDataType)
        {
            // None makes IFWInputVisualVM choose the view configuration from DataType; any other
            // value overrides it.
            DesiredInputKeyboardDataType = IFWInputDataType.None;
            RequestSource = refSource;
            DataType = refDataType;
        }
    }
}
