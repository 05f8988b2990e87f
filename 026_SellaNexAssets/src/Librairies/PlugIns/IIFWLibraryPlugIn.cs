using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System.Reflection;


namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Interface de base des plugIn de librairies
  /// </summary>
  public interface IIFWLibraryPlugIn : IIFWPlugIn
  {
    /// <summary>
    /// Receives the services locator and the assembly the plug-in loads its resources from.
    /// </summary>
    void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly);
  }
}
