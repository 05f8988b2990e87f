/*
 * Builds the display label for a container style. It prefers a non-blank name from the design
 * parts library, then the style's Name, then its ContainerName. For example, a library entry with
 * a whitespace name and a style whose Name is null and whose ContainerName is "Grid" gives the
 * label "Grid".
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Wrapper;
using SellaNex.Composer.Extensibility;

namespace SellaNex.Composer.Services.Services.RemotingManager
{
    public class ContainerTypeDefinitionVM : IFWViewModel
    {
        #region Properties
        public String ParentCollectionName { get; protected set; }
        public String ContainerName { get; protected set; }
        public String Label { get; protected set; }

        #endregion

        public ContainerTypeDefinitionVM(IDesignPartsLibrary refDesignPartsLibrary, WrapperContainerStyleInfo refContainerInterfaceInfos)
        {
            this.ParentCollectionName = refContainerInterfaceInfos.CollectionViewName;
            ContainerName = refContainerInterfaceInfos.ContainerName;

            // The lookup is keyed by both collection view name and container name, and a null
            // result is handled by the fallback below.
            DesignPartContainerDefinitionVM refContainerDesignInfos = refDesignPartsLibrary.GetContainerInfos(ParentCollectionName, ContainerName);

            String tmpStyleName = refContainerInterfaceInfos.Name != null ? (refContainerInterfaceInfos.Name) : (refContainerInterfaceInfos.ContainerName);
            this.Label = ((refContainerDesignInfos != null) && !String.IsNullOrWhiteSpace(refContainerDesignInfos.Name)) ? (refContainerDesignInfos.Name) : (tmpStyleName);
        }
    }
}
