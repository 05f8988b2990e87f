using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Inputs.Services
{
  /// <summary>
  /// Gère les inputs visuals mis a disposition des assets nécessitant une saisie de texte par l'utilisateur
  /// </summary>
  public interface IIFWInputManagerService : IIFWService, IIFWServicesClient
  {

    /// <summary>
    /// Registers which input visual family, and optionally which variation and style, serves a data
    /// type; null leaves those optional parts unset.
    /// </summary>
    void SetInputVisualConfigurationForDataType(IFWInputDataType refDataType, string strInputVisualFamily, string strInputInputVisualVariation = null, string strInputInputVisualStyle = null);

    /// <summary>
    /// Returns the configuration registered for that data type.
    /// </summary>
    IFWInputVisualConfiguration GetInputVisualForData(IFWInputDataType refDataType);
  }
}
