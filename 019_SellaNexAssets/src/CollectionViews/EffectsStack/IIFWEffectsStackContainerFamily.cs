using SellaNex.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.Interfaces;
using SellaNex.IO;
using SellaNex.MVVM;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.CollectionViews.EffectsStack;

namespace SellaNex.Assets.CollectionViews.EffectsStack
{
    /// <summary>
    /// Container family interface.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Effects stack container family")]
    public interface IIFWEffectsStackContainerFamily : IIFWContainerFamily
    {
        /// <summary>
        /// Gets or sets the effect definition.
        /// </summary>
        [IFWComposer(DisplayedName = "EffectDefinition", IsBrowsable = true)]
        string EffectsDefinition { get; set; }

        /// <summary>
        /// Occurs when EffectsDefinition has changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<string> EffectsDefinitionChanged;
    }
}
