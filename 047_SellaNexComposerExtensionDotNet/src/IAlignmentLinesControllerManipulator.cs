/*
 * Declares a boolean setting for suppressing alignment lines, paired with a typed property-changed
 * event for it.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet
{
    public interface IAlignmentLinesControllerManipulator
    {
        bool NoAlignmentLines { get; set; }
        event IFWPropertyChangedEventHandler<bool> NoAlignmentLinesChanged;
    }
}
