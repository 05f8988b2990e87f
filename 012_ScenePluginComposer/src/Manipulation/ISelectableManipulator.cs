using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scene.Plugin.Composer.Manipulation
{
    public partial interface ISelectableManipulator
    {
        // IsSelected (read-only; selection changes are requested through SelectionRequested) is
        // declared with IsEdited in EventArgs.cs.
        event ManipulatorSelectionRequestedEventHandler SelectionRequested;
        void RaiseSelectionRequested();
    }
}
