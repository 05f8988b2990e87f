/*
 * Event arguments for a flip-presentation request routed through the view-model tree as
 * PresentationVM.FlipPresentationRequestedEvent, carrying how long the flip should take.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Visuals.Presentation.Events
{
    public class FlipPresentationRequestedEventArgs : IFWTreeEventArgs
    {
        public TimeSpan Duration { get; protected set; }

        public FlipPresentationRequestedEventArgs(IFWTreeViewModel refTreeViewModel, TimeSpan refDuration) : base(PresentationVM.FlipPresentationRequestedEvent, refTreeViewModel)
        {
            Duration = refDuration;
        }
    }
}
