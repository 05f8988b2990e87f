/*
 * Visual control contract for the presentation, also disposable and a services client: it
 * navigates to a target screen using a given transition, with an optional Action that defaults to
 * null, and flips the screen over a TimeSpan.
 */
using System.Windows;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Assets.Controls;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Presentation.ViewModel.Controls
{
    public interface IPresentationControl : IIFWVisualControl, IDisposable, IIFWServicesClient
    {
        void DoNavigate(ScreenVM refTargetScreen, AbstractScreenTransition refTransition, Action actPostTransitionAction = null);
        void DoFlipScreen(System.TimeSpan refDuration);
    }
}
