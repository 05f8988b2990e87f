using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Visuals;
using Animatable.Presentation.Visuals.Containers;
using SellaNex.Animatable.VisualStates;
using SellaNex.Common.Patterns;
using SellaNex.Common.Debugger;
using SellaNex.UI.MediaElementManager;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using RFIDListener.Interop;
using SellaNex.Presentation.Visuals.Containers;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.AssetsContainer.MultichoiceContainer;
using SellaNex.Presentation.Visuals.Shapes2D;
using Animatable.Presentation.Visuals.CustomControllers;
using Animatable.Presentation.Common.Converters;
using Animatable.Presentation.Common.AnimatableEventArgs;
using Animatable.Presentation.Common.ValueConverters;
using SellaNex.Assets.Visuals.Events;
using SellaNex.Assets.Visuals.Settings;
using SellaNex.Assets.Visuals.CustomControllers;
using Animatable.Presentation.Visuals.Shapes2D;
using SellaNex.Animatable.Physics;
using Animatable.Presentation.Visuals.RuntimeGeneration;
using Animatable.Presentation.Common.RuntimeGenerationAlgorithm;
using SellaNex.DataBinding;
using SellaNex.RFID;
using SellaNex.Animatable.Extensions;
using MediaPictureExtension;
using SellaNex.Common.Logger;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Presentation.Events;
using SellaNex.Media.Helpers;
using CommonValueConverters;
using SellaNex.UI.Controllers;
using SellaNex.MVVM.ViewModel.Command;
using SellaNex.Drawing;
using SellaNex.MVVM.Message;
using SellaNex.UI.Controllers.LinearController;
using SellaNex.Presentation.Visuals.Shapes2D.PolygonShape;
using DragListener.Interop;
using SellaNex.Assets.Visuals.Common;
using SellaNex.Presentation.Common.Converters;
using SellaNex.Presentation.Common.Interfaces;
using Animatable.Presentation.Visuals;
using System.Collections.Concurrent;
using SellaNex.Assets.Visuals.Scripting;
using System.Windows.Media.Effects;


namespace SellaNex.Presentation.Visuals.Common
{
    /// <summary>
    /// A visual that can act as the root of a master. Its model comes through IModelConsumer.
    /// </summary>
    public interface IMasterCompliantVisual : IModelConsumer
    {
        bool IsMasterRoot { get; set; }
    }


    /// <summary>
    /// Gives indexed and named access to a node's child view models. Valid indexes run from 0 up to
    /// GetChildrenCount() minus 1.
    /// </summary>
    public interface IPresentationNode
    {
        //Nombre d'enfants
        int GetChildrenCount();
        //GetChild(nIndex): récupération d'un enfant
        IFWVisualVM GetChild(int nIndex);
        //GetChild(strName): récupération par son nom
        IFWVisualVM GetChild(string strName);
    }


    /// <summary>
    /// Holds an arbitrary context object. It is typed object, so readers have to cast it and check
    /// for null.
    /// </summary>
    public interface IContextProvider
    {
        object Context { get; set; }
    }
}
