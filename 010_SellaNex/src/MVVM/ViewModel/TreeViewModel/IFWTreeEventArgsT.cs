/*
 * Adds typed payloads to tree event arguments: either a single parameter, or a first and second
 * value described as the old and new values. Both classes pass the event and the view model to the
 * base class. Their protected setters leave the payload to the constructor or a subclass. The
 * IFWComposer and IFWViewModelInterfaceProperty attributes give each payload property a display
 * name, a description and a browsable flag.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public class IFWTreeEventArgs<T> : IFWTreeEventArgs
    {
        [IFWComposer(Description = "Indicates the trigger parameter.", DisplayedName = "Trigger parameter", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public T Param { get; protected set; }

        public IFWTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, T refParam)
            : base(refRoutedEvent, refViewModel)
        {
            Param = refParam;
        }
    }

    public class IFWTreeEventArgs<T, U> : IFWTreeEventArgs
    {
        [IFWComposer(Description = "Indicates the old value.", DisplayedName = "Old value", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public T FirstParam { get; protected set; }

        [IFWComposer(Description = "Indicates the new value.", DisplayedName = "New value", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public U SecondParam { get; protected set; }

        public IFWTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, T refFirstParam, U refSecondParam)
            : base(refRoutedEvent, refViewModel)
        {
            FirstParam = refFirstParam;
            SecondParam = refSecondParam;
        }
    }
}
