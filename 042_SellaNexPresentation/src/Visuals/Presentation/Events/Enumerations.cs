using System.Collections.Generic;
using SellaNex.Assets.Visuals;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.DataBinding;
using MediaPictureExtension;
using SellaNex.Assets.Visuals.Settings;
using SellaNex.Assets.Visuals.Enumerations;
using System.Windows;
using System.Windows.Controls;
using Animatable.Presentation.Visuals;
using SellaNex.Presentation.Visuals.Shapes2D;
using ExtensionsObjectStateObserver = SellaNex.DataBinding.ExtensionsObjectStateObserver;
using SellaNex.Presentation.Visuals.Presentation.Events;
using System.Windows.Controls.Primitives;
using FrameworkExtensions.ControlToolTipExtension;
using ParticlesWPF.Controls;
using IFWCommand = SellaNex.MVVM.ViewModel.Command.IFWCommand;
using SellaNex.Assets.Visuals.Settings.LayoutSettings;
using SellaNex.Animatable.VisualStates;
using SellaNex.Presentation.Visuals.Presentation;
using System.Windows.Media.Animation;
using SellaNex.Assets.Visuals.Assets;
using Animatable.Presentation.Visuals.CustomControllers;
using Animatable.Presentation.Visuals.Drawing;
using SellaNex.Media.Helpers;
using SellaNex.Assets.Visuals.Common;
using SellaNex.Presentation.Visuals.Common.Effects;
using System.Windows.Media.Effects;
using SellaNex.Presentation.Visuals.AssetsContainer.MultichoiceContainer;
using SellaNex.Presentation.Visuals.Containers;
using SellaNex.Presentation.Visuals.Assets.Image;
using SellaNex.Animatable.Extensions;
using SellaNex.Presentation.Visuals.Data.Loading;
using System.Deployment.Application;
using Animatable.Presentation.Visuals.RuntimeGeneration;
using SellaNex.Presentation.Visuals.Assets.Keyboard;
using SellaNex.Presentation.Visuals.Assets.InputController;
using SellaNex.Drawing;
using Animatable.Presentation.Visuals.Shapes2D;
using System.Windows.Media.Converters;
using SellaNex.Animatable.Physics;
using SellaNex.Animatable.Primitives;
using SellaNex.Presentation.Visuals.Behaviours;
using SellaNex.Common.Logger;
using CrewTree = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Windows.UIElement>>;
using SellaNex.Presentation.Data.Loading;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Common.Cache;
using Noesis.Javascript;
using SellaNex.Data.Serialization;
using ComponentAce.Compression.Libs.zlib;
using ComponentAce.Compression.ZipForge;
using System.ComponentModel.Design;
using System.Web.Hosting;

namespace SellaNex.Presentation.Visuals.Presentation.Events
{
    /// <summary>
    /// Raised when a tree view model asks for the presentation to be flipped. The arguments carry
    /// the details of the request.
    /// </summary>
    public delegate void FlipPresentationRequestedDelegate(IFWTreeViewModel resSource, FlipPresentationRequestedEventArgs e);
    /// <summary>
    /// Raised when a tree view model asks for navigation. The target and its options travel in
    /// NavigationRequestedEventArgs.
    /// </summary>
    public delegate void NavigationRequestedDelegate(IFWTreeViewModel resSource, NavigationRequestedEventArgs e);
}
