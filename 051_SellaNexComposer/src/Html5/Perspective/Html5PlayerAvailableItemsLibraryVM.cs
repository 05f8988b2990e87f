/*
 * Fills the HTML player's toolbox with item definitions that point at .dax files shipped beside
 * the assembly. PrepareToolboxItems, an override of AbstractPlayerAvailableItemsLibraryVM,
 * resolves the assembly folder and builds the Resources/Html5/Toolbox root under it. It then
 * appends one ToolboxItemDefinitionVM per item, to AssetsDefinitions for single assets and to
 * CollectionsDefinitions for containers. Each definition receives the services locator inherited
 * from the base class, and the order of the Add calls is the order of the lists.
 */
using SellaNex.Composer.Libraries.Extensibility;
using SellaNex.Presentation.Model.Contracts;

using System.Windows;
using System.Windows.Media.Animation;
using System.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using System.IO;
using SellaNex.Composer.Libraries;
using SellaNex.Composer.Common.Toolbox;


namespace SellaNex.Composer.Html5.Perspective
{
    public class Html5PlayerAvailableItemsLibraryVM : AbstractPlayerAvailableItemsLibraryVM
    {
        /// <summary>
        /// Only forwards the locator to the base, which exposes it as the ServicesLocator used by
        /// every definition below; no toolbox work happens here.
        /// </summary>
        public Html5PlayerAvailableItemsLibraryVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {

        }

        /// <summary>
        /// Appends to both lists without clearing them first, so a second call would add every
        /// entry again.
        /// </summary>
        protected override void PrepareToolboxItems()
        {
            // Paths are resolved from the assembly's own folder rather than the working directory;
            // for an assembly at C:\App\Html5.dll, localDir is C:\App.
            string localDir = Path.GetDirectoryName(GetType().Assembly.Location);

            // Assets Toolbox Files
            string dirName = System.IO.Path.Combine(localDir, "Resources", "Html5", "Toolbox");

            // Each entry follows the pattern Toolbox/<Name>/<Name>.dax, so with localDir C:\App
            // this line yields C:\App\Resources\Html5\Toolbox\Image\Image.dax.
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Image", "Image.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Video", "Video.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Webcam", "Webcam.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Document", "Document.dax")));
            // Path.Combine keeps spaces verbatim, so the folder and file on disk must be named
            // exactly "Web browser".
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Web browser", "Web browser.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Text", "Text.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Rich text", "Rich text.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Flash", "Flash.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "3D object", "3D object.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Audio", "Audio.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Deep zoom", "Deep zoom.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Button", "Button.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Text input", "Text input.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Toggle button", "Toggle button.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Linear Gauge", "Linear Gauge.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Circle", "Circle.dax")));
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Ellipse", "Ellipse.dax")));
            // Last of the eighteen asset entries; anything placed before the collection lines
            // lands in the asset list.
            AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Rectangle", "Rectangle.dax")));

            // Collections Toolbox Files
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Group", "Group.dax")));
            // Collection entries, starting with Group just above, read from the same Toolbox root
            // but go to a list separate from the assets.
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Pinboard", "Pinboard.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Asset grid", "Asset grid.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Asset flow", "Asset flow.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Carousel", "Carousel.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Helix", "Helix.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Flip chart", "Flip chart.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Slide show", "Slide show.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Circular panel", "Circular panel.dax")));
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Map", "Map.dax")));
            // Last of the eleven collection entries; a new toolbox item needs its folder and .dax
            // file under this root plus one Add line in the matching list.
            CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(dirName, "Timeline", "Timeline.dax")));
        }
    }
}
