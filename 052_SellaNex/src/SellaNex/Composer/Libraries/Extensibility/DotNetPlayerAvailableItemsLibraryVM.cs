/*
 * Fills the toolbox with item definitions, each loaded from a .dax file that ships beside the
 * running assembly. PrepareToolboxItems, overriding the base library, builds one folder path and
 * appends a ToolboxItemDefinitionVM per file to either AssetsDefinitions or
 * CollectionsDefinitions. The constructor only forwards the services locator to the base class.
 */
using System.IO;

using SellaNex.Composer.Common.Toolbox;


using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Libraries.Extensibility
{
	/// <summary>
	/// .Net player available items library VM.
	/// </summary>
	/// <remarks>
	/// This available items library is provided by default in the main toolbox with the .Net player.	
	/// </remarks>
	public class DotNetPlayerAvailableItemsLibraryVM : AbstractPlayerAvailableItemsLibraryVM
	{

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="refServicesLocator">The services locator.</param>
		public DotNetPlayerAvailableItemsLibraryVM(IIFWServicesLocator refServicesLocator)
			: base(refServicesLocator)
		{
		}

		#endregion

		#region Overriden methods

		/// <see cref="AbstractPlayerAvailableItemsLibraryVM.PrepareToolboxItems"/>
		protected override void PrepareToolboxItems()
		{
			// The folder comes from the directory of this assembly's own file, not the current
			// working directory. For example, an assembly at C:\App\Composer.dll gives
			// C:\App\Resources\DotNet\Toolbox.
			string strToolboxFolder = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Resources", "DotNet", "Toolbox");

			// assets.

			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Image", "Image.dax")));
			// Each item sits in a subfolder named after it, holding a .dax file of the same name,
			// so this resolves to Toolbox\Video\Video.dax. The order of these Add calls sets the
			// order of entries in the list.
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Video", "Video.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "YouTube", "Youtube.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Webcam", "Webcam.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Document", "Document.dax")));
			// Path.Combine keeps the spaces in names such as "Web browser", so the folder and file
			// on disk must use exactly these names.
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Web browser", "Web browser.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Text", "Text.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Rich text", "Rich text.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Flash", "Flash.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "3D object", "3D object.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Audio", "Audio.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Deep zoom", "Deep zoom.dax")));

			// The blank line only groups the source; these entries still go to AssetsDefinitions,
			// after the twelve added above.
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Button", "Button.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Text input", "Text input.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Toggle button", "Toggle button.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Linear Gauge", "Linear Gauge.dax")));

			// These two items are also appended to AssetsDefinitions, making eighteen asset
			// entries in all.
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Ellipse", "Ellipse.dax")));
			AssetsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Rectangle", "Rectangle.dax")));

			// collections.

			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Group", "Group.dax")));
			// From here on, entries go to CollectionsDefinitions instead, which keeps collection
			// items in a list apart from the assets.
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Pinboard", "Pinboard.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Asset grid", "Asset grid.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Asset flow", "Asset flow.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Carousel", "Carousel.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Helix", "Helix.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Flip chart", "Flip chart.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Slide show", "Slide show.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Circular panel", "Circular panel.dax")));
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Map", "Map.dax")));
			// This is the last of eleven collection entries. Adding an item means placing a folder
			// and .dax file under the toolbox folder and adding one more line here.
			CollectionsDefinitions.Add(new ToolboxItemDefinitionVM(ServicesLocator, Path.Combine(strToolboxFolder, "Timeline", "Timeline.dax")));
		}

		#endregion // Overriden methods
	}
}
