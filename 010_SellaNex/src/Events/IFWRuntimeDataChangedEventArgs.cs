/*
 * Tree event arguments reporting a change of runtime data from an old value to a new one. Every
 * instance is tied to the static bubbling RuntimeDataChangedEvent defined below.
 */
#region

using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Events
{
    public class IFWRuntimeDataChangedEventArgs : IFWTreeEventArgs
    {
        #region Public properties

        public object OldValue { get; protected set; }
        public object NewValue { get; protected set; }

        #endregion

        #region Constructors

        public IFWRuntimeDataChangedEventArgs(IFWTreeViewModel refSource, object refOldValue, object refNewValue)
            :
                base(RuntimeDataChangedEvent, refSource)
        {
            OldValue = refOldValue;
            NewValue = refNewValue;
        }

        #endregion

        #region Public fields

        /// <summary>
        /// Static field initializers run before the first instance is built, so this event already
        /// exists when the constructor's base call reads it.
        /// </summary>
        public static IFWTreeEvent RuntimeDataChangedEvent =
            new IFWTreeEvent("RuntimeDataChanged", IFWRoutingMode.Bubbling);

        #endregion
    }
}
