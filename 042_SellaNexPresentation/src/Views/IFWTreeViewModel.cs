/*
 * Declares three event delegate types, for RFID, visual tag and keyboard events, plus the
 * ScreenLoadingMode enum. Each delegate takes an IFWTreeViewModel as its source, followed by its
 * own event-args type.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Visuals.Common;

namespace SellaNex.Presentation.Views
{
    //Event management for RFID
    public delegate void RFIDTreeEventHandler(IFWTreeViewModel refSource, RFIDTreeEventArgs e);
    //Event management for visualTag
    public delegate void VisualTagTreeEventHandler(IFWTreeViewModel refSource, VisualTagTreeEventArgs e);
    //Event management for Keyboard
    public delegate void KeyboardTreeEventHandler(IFWTreeViewModel source, KeyboardTreeEventArgs args);

    /// <summary>
    /// Has two values, so a plain bool test is not enough to tell them apart.
    /// </summary>
    public enum ScreenLoadingMode
    {
        OnlyBackground,
        Complete
    }
  
}
