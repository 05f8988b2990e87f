using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Defintion de l'asset XamlStoryboard
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWXamlStoryboardContract", Version = 1.0)]
    [IFWContractDefinition(Name = "XamlStoryboard")]
    [IFWComposer(IsBrowsable = false, DisplayedName = "XamlStoryboard")]
    public interface IIFWXamlStoryboardContract : IIFWMediaContract, IIFWExportable, IIFWNamedContract
    {
        /// <summary>
        /// Gets or sets the XAML file path to load from our own DLL (internal to our DLL, not path to WPF resource)
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "XAML file to load from our DLL")]
        string SourceXaml { get; set; }

        /// <summary>
        /// Gets or sets the path to the storyboard in our XAML
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Storyboard to play in our XAML file")]
        string SourceStoryboard { get; set; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Duration")]
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the width of the XAML storyboard.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "XAML storyboard width")]
        int XamlStoryboardWidth { get; }

        /// <summary>
        /// Gets the height of the XAML storyboard.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "XAML storyboard height")]
        int XamlStoryboardHeight { get; }

        /// <summary>
        /// Initializes the XAML storyboard attributes.
        /// </summary>
        /// <param name="timDuration">Duration of the media file.</param>
        /// <param name="nNativeWidth">Native width of media file.</param>
        /// <param name="nNativeHeight">Native height of media file.</param>
        void InitializeXamlStoryboardAttributes(TimeSpan timDuration, int nNativeWidth, int nNativeHeight);

        /// <summary>
        /// Occurs when the XAML has changed.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event IFWTreeEventHandler SourceXamlChanged;

        /// <summary>
        /// Occurs when the XAML Storyboard has changed.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event IFWTreeEventHandler SourceStoryboardChanged;
    }
}
