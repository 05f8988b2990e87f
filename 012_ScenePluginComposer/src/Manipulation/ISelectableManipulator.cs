using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scene.Plugin.Composer.Manipulation
{
    public interface ISelectableManipulator
    {
        /// <summary>
        /// IsSelected is read-only. Selection changes are requested through SelectionRequested.
        /// </summary>
        bool IsSelected { get; }
        
        event ManipulatorSelectionRequestedEventHandler SelectionRequested;
        void RaiseSelectionRequested();
    }
}
