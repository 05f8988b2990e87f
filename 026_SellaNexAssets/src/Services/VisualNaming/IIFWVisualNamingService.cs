/*
 * Declares a service that finds a visual view model by name, either directly or through the
 * IIFWVisualNode it exposes.
 */
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Assets.Services.VisualNaming
{
    public interface IIFWVisualNode
    {
        IFWVisualVM GetVisualByName(string strVisualName);
    }

    public interface IIFWVisualNamingService : IIFWService
    {
        IIFWVisualNode VisualNode { get; }
        IFWVisualVM GetVisualByName(String strVisualName);
    }
}
