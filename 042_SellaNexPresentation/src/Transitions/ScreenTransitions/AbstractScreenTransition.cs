/*
 * Common base for the screen-transition view models; it adds only a settable WPF Duration.
 */
namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using System.Windows;
    public class AbstractScreenTransition : IFWTreeViewModel
    {
        public Duration Duration { get; set; }
    }
}
