/*
 * Defines the free scatter-view container, registered under the scatter-view family with the
 * default variation. Its movement, resizing and rotation come from the manipulable base class. The
 * only state it sets is its content relation.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Variations;
using SellaNex.SystemCore.Reflection;
namespace SellaNex.Assets.Containers
{
    #region Container definition
    [IFWContainerDefinition(
        Name = "Scatter view container",
        Family = typeof(IIFWScatterViewContainerFamily),
        Variation = typeof(IIFWDefaultContainerVariation))]
    #endregion
    [IFWComposer(DisplayedName = "Free", IsBrowsable = true, Description = "Can be moved, resized and rotated")]
    /// <summary>
    /// IFWSimpleScatterViewContainerVM allows developers to have an unpinnable container. 
    /// The assets can be moved, resized and rotated.
    /// </summary>
    public class IFWSimpleScatterViewContainerVM : IFWAbstractManipulableScatterViewContainerVM,IIFWDefaultContainerVariation
    {
        public IFWSimpleScatterViewContainerVM()
        {
            // Compatible matches the pinnable container and contrasts with the static container,
            // which marks itself Incompatible.
            ContainerContentRelation = ContainerContentRelations.Compatible;
        }
    }
}
