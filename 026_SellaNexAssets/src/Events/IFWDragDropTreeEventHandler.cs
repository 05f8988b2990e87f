using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Events
{
    /// <summary>
    /// Delegate for drag and drop event
    /// </summary>
    /// <param name="refSource">The asset which send the event</param>
    /// <param name="e">The infomation about the event</param>
    public delegate void IFWDragDropTreeEventHandler(IFWTreeViewModel refSource, IFWDragDropTreeEventArgs e);
}
