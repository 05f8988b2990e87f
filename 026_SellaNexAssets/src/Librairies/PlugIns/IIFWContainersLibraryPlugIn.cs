/*
 * Declares a container library plugin that lists its container families, variations and
 * interfaces.
 */
using System.Collections.Generic;

using SellaNex.Assets.Infos;

namespace SellaNex.Assets.Librairies.PlugIns
{
  public interface IIFWContainersLibraryPlugIn : IIFWLibraryPlugIn
  {
    List<IFWContainerFamilyInfos> ListAvailableContainerFamilies();
    List<IFWContainerVariationInfos> ListAvailableContainerVariations();
    List<IFWContainerInterfaceInfos> ListAvailableContainerInterfaces();
  }
}
