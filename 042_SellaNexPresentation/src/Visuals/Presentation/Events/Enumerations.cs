/*
 * Declares two delegate types for flip-presentation and navigation requests. Both take the
 * requesting IFWTreeViewModel first and their own event-args type second, so a handler for one
 * cannot be attached to an event of the other type.
 */
using System.Collections.Generic;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.Visuals.Common;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.Visuals.Presentation.Events;
using System.Windows.Controls.Primitives;
using SellaNex.Presentation.Visuals.Presentation;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Deployment.Application;
using System.Windows.Media.Converters;
using CrewTree = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Windows.UIElement>>;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using Noesis.Javascript;
using System.ComponentModel.Design;
using System.Web.Hosting;

namespace SellaNex.Presentation.Visuals.Presentation.Events
{
    /// <summary>
    /// Handler signature for a flip request; the FlipPresentationRequestedEventArgs carries the
    /// details of that request.
    /// </summary>
    public delegate void FlipPresentationRequestedDelegate(IFWTreeViewModel resSource, FlipPresentationRequestedEventArgs e);
    /// <summary>
    /// Same shape as the flip delegate above, but takes NavigationRequestedEventArgs as its second
    /// parameter.
    /// </summary>
    public delegate void NavigationRequestedDelegate(IFWTreeViewModel resSource, NavigationRequestedEventArgs e);
}
