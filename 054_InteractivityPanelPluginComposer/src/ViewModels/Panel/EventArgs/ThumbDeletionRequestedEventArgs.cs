/*
 * Carries the thumb whose deletion is requested in a tree event. The event bubbles upward from the
 * source view model, so ancestors can handle the request.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace InteractivityPanel.Plugin.Composer.ViewModels.Panel.EventArgs
{
  /// <summary>
  /// thumb's deleted event argument
  /// </summary>
  public class ThumbDeletionRequestedEventArgs : IFWTreeEventArgs
  {
    public TriggerActionThumb Thumb { get; protected set; }

    /// <summary>
    /// One shared identifier that every instance passes to its base constructor.
    /// </summary>
    public static IFWTreeEvent Event =
      new IFWTreeEvent(
        "ThumbDeletionRequested", IFWRoutingMode.Bubbling);

    public ThumbDeletionRequestedEventArgs(
     IFWTreeViewModel refSource, TriggerActionThumb refThumb)
     : base(Event, refSource)
    {
      Thumb = refThumb;
    }
  }
}
