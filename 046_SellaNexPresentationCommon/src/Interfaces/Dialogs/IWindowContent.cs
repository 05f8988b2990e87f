using System;
using System.ComponentModel;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    /// <summary>
    /// Defines the delegate for message box action
    /// </summary>
    /// <returns></returns>
    public delegate bool MessageBoxActionDelegate();

    /// <summary>
    /// Defines the content type of window content VM
    /// </summary>
    public enum WindowType
    {
        /// <summary>
        /// Normal is the zero value, so it is the default for an unset WindowType.
        /// </summary>
        Normal,
        Floating,
        TitledFloating,
        FloatingPseudoPanel,
        FloatingPanel
    }

    /// <summary>
    /// Interface defining general behavior of the Window content VMs
    /// </summary>
    public interface IWindowContent : INotifyPropertyChanged
    {
        #region general

        /// <summary>
        /// Gets or sets Title of this window content
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// The type of window (floating or not)
        /// </summary>
        WindowType Type { get; }
        #endregion general

        #region visibility, layout and style

        /// <summary>
        /// Gets if the window content is visible or not
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Gets if the window content is focused
        /// </summary>
        bool IsFocused { get; set; }

        /// <summary>
        /// Gets or sets if the window can be resized
        /// </summary>
        bool CanResize { get; set; }

        /// <summary>
        /// Gets if the window should be closed or hidden
        /// </summary>
        bool HideToClose { get; }

        /// <summary>
        /// Gets or sets the top position
        /// </summary>
        double Top { get; set; }

        /// <summary>
        /// Gets or sets the left position
        /// </summary>
        double Left { get; set; }

        /// <summary>
        /// Gets or sets the with
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the height
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the minimum width
        /// </summary>
        double MinWidth { get; set; }

        /// <summary>
        /// Gets or sets the minimum height
        /// </summary>
        double MinHeight { get; set; }

        /// <summary>
        /// Unlike the other size properties, the maximums have no change event.
        /// </summary>
        double MaxWidth { get; set; }

        double MaxHeight { get; set; }
        #endregion visibility, layout and style


        /// <summary>
        /// These events carry both the old and the new value, whereas CancelEvent and SubmitEvent
        /// carry a generic object payload.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> TopChanged;

        event IFWPropertyChangedEventHandler<double> LeftChanged;

        event IFWPropertyChangedEventHandler<double> WidthChanged;

        event IFWPropertyChangedEventHandler<double> HeightChanged;

        event EventHandler<IFWGenericEventArgs<object>> CancelEvent;

        event EventHandler<IFWGenericEventArgs<object>> SubmitEvent;

        event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        #region commands

        /// <summary>
        /// Gets the submit command
        /// </summary>
        IFWDelegateCommand SubmitCommand { get; }

        /// <summary>
        /// Gets the cancel command
        /// </summary>
        IFWDelegateCommand CancelCommand { get; }

        /// <summary>
        /// Gets the hide command for floating window
        /// </summary>
        IFWDelegateCommand HideCommand { get; }
        #endregion commands
    }
}
