using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Contracts
{/// <summary>
/// Possible states of an activity
/// </summary>
    public enum IFWActivityStates
    {
        /// <summary>
        /// The activity has been started and has not been stopped since.
        /// </summary>
        Running,
        Stopped
    }
}
