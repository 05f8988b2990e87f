/*
 * Carries a thumb and its selection state in a tree event. The event bubbles upward from the
 * source view model, so ancestors can react to selection changes.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace InteractivityPanel.Plugin.Composer.ViewModels.Panel.EventArgs
{
  /// <summary>
  /// thumb's IsSelected event argument
  /// </summary>
  public class ThumbIsSelectedChangedEventArgs : IFWTreeEventArgs
  {
    public TriggerActionThumb Thumb { get; protected set; }
    public bool IsSelected { get; protected set; }

    public static IFWTreeEvent Event =
      new IFWTreeEvent(
        "ThumbIsSelectedChanged", IFWRoutingMode.Bubbling);

    public ThumbIsSelectedChangedEventArgs(
     IFWTreeViewModel refSource, TriggerActionThumb refThumb)
     : base(Event, refSource)
    {
      Thumb = refThumb;
      // The state is copied when the args are built, so later changes to the thumb do not alter
      // it; a null thumb throws a NullReferenceException here.
      IsSelected = Thumb.IsSelected;
    }
  }
}
