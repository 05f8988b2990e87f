/*
 * Declares three small interfaces for visuals: a model consumer that can be flagged as master
 * root, a node that exposes its children, and an object that carries a context.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.RFID;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Presentation.Events;
using SellaNex.Presentation.Common.Interfaces;
using System.Collections.Concurrent;
using System.Windows.Media.Effects;


namespace SellaNex.Presentation.Visuals.Common
{
    public interface IMasterCompliantVisual : IModelConsumer
    {
        /// <summary>
        /// Settable, so implementers must accept a change of the flag after construction.
        /// </summary>
        bool IsMasterRoot { get; set; }
    }


    /// <summary>
    /// Children can be fetched by position or by name; callers enumerate with indexes from 0 to
    /// GetChildrenCount() - 1.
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


    public interface IContextProvider
    {
        /// <summary>
        /// Typed as object, so readers must cast it to the type they expect.
        /// </summary>
        object Context { get; set; }
    }
}
