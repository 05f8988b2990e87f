/*
 * Turns a folder tree on disk into a presentation model. BuildPresentationFromFolder drops the
 * model's first space, then ImportPresentation walks the folder. CreatePresentationStructure
 * recurses through it: a folder holding only files becomes a space, and a folder with subfolders
 * becomes a sequence plus a default space. Readable files become assets or a background through
 * CreateAssets, and folders named with a "dir" prefix become single folder assets with a carousel,
 * slideshow or Pellicule visual. AddNavigateButtons then links each sequence's first space to its
 * other spaces and back, placing buttons on a grid kept in two shared index fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Composer.Helpers;
using SellaNex.Composer.Utilities;

namespace DefaultPowerPointImporter.Plugin.Composer
{
	public class FolderImporter : IFolderImporter
	{
		/// <summary>
		/// Folder names are lowercased before comparing, so these match in any case; both longer
		/// prefixes also start with "dir", so the DIR_PREFIX test sends all three kinds to
		/// CreatePrefixedDirectory, which picks among them.
		/// </summary>
		private const string DIR_PREFIX = "dir";
		private const string DIR_CAROUSEL_PREFIX = "dir-carousel";
		private const string DIR_SLIDESHOW_PREFIX = "dir-slideshow";

		#region attributes and accessors

		private PresentationModel refPresentationModel = null;
		public PresentationModel PresentationModel
		{
			get { return this.refPresentationModel; }
			set { this.refPresentationModel = value; }
		}

		/// <summary>
		/// Must be assigned before BuildPresentationFromFolder, which sets the other three
		/// properties itself but not this one; every model change in this class goes through
		/// services resolved from it.
		/// </summary>
		private IIFWServicesLocator refServiceLocator = null;
		public IIFWServicesLocator ServicesLocator
		{
			get { return this.refServiceLocator; }
			set { this.refServiceLocator = value; }
		}

		private string refPresentationName = null;
		public string PresentationName
		{
			get { return this.refPresentationName; }
			set { this.refPresentationName = value; }
		}

		private String refFolderPath = null;
		public String FolderPath
		{
			get { return this.refFolderPath; }
			set { this.refFolderPath = value; }
		}

		/// <summary>
		/// Column and row of the next navigation button; every button kind on every space advances
		/// the same pair, so positions carry on across spaces within one sequence pass.
		/// </summary>
		private double dNavigationButtonXPositionIndex;
		private double dNavigationButtonYPositionIndex;
		#endregion

		#region constructors and destructors
		public FolderImporter()
		{

		}
		#endregion

		#region IImporter implementation
		/// <summary>
		/// Expects the model to hold at least one space: Spaces[0] is registered as deprecated,
		/// cleaned with Process(true) and removed before the folder is imported.
		/// </summary>
		public void BuildPresentationFromFolder(String strFolderPath, String strIP3Path, PresentationModel refPresentationModel)
		{
			this.PresentationName = refPresentationModel.Name;
			this.FolderPath = strFolderPath;
			this.PresentationModel = refPresentationModel;

			var modelCleaner = new ModelCleaner(ServicesLocator, PresentationModel);
			modelCleaner.RegisterDeprecatedModel(PresentationModel.Spaces[0]);
			modelCleaner.Process(true);
			PresentationModel.RemoveSpace(PresentationModel.Spaces[0]);
			ImportPresentation();
		}
		#endregion

		public void ImportPresentation()
		{
			if (Directory.Exists(this.FolderPath))
			{
				if (IsFolderImportable(this.FolderPath))
				{
					string[] strAllFilesName = Directory.GetFiles(this.FolderPath);
					string[] subDirectories = Directory.GetDirectories(this.FolderPath);
					// Presentation folder contains files
					if (strAllFilesName.Count() > 0 || subDirectories.Count() > 0)
					{
						// The root folder goes in with no parent sequence; buttons come only after
						// the whole tree exists because they point at spaces anywhere in it.
						CreatePresentationStructure(this.FolderPath);
						AddNavigateButtons();
					}
					else
					{
						// An empty root still yields one sequence and one space, both named after
						// the folder, e.g. folder "Demo" gives sequence "Demo" containing space
						// "Demo".
						DirectoryInfo di = new DirectoryInfo(this.FolderPath);

						// Create a new sequence for our presentation
						int index = Int32.MaxValue; // The index will be automatically the last one
						SequenceModel refNewSequence = this.ServicesLocator.Resolve<IPresentationService>().AddNewSequence(di.Name, null, index);

						// Add a Space in the sequence
						this.ServicesLocator.Resolve<IPresentationService>().AddNewSpace(di.Name, refNewSequence, index);
					}
				}
			}
			// Runs even when the folder is missing or unreadable, so the model is saved in
			// whatever state the cleanup left it.
			ServicesLocator.Resolve<IPresentationService>().Serialize();
		}

		/// <summary>
		/// Example: Root holding only subfolders Intro (with a.pptx) and "dir-carousel Pics" gives
		/// sequence Root with default space Root holding the carousel asset, and a space Intro
		/// inside sequence Root holding a.pptx. A folder with nothing in it gets an empty space.
		/// </summary>
		public void CreatePresentationStructure(string dirPath, SequenceModel refParentSequence = null)
		{
			if (Directory.Exists(dirPath) && IsFolderImportable(dirPath))
			{
				var files = Directory.GetFiles(dirPath);
				var directories = Directory.GetDirectories(dirPath);
				if (files.Count() > 0 && directories.Count() == 0)
				{
					var di = new DirectoryInfo(dirPath);
					// Add a new space
					var space = ServicesLocator.Resolve<IPresentationService>().AddNewSpace(di.Name, refParentSequence);
					var dirPrefix = di.Name.ToLowerInvariant();

					// A files-only folder with the prefix becomes one folder asset inside its own
					// new space, not one asset per file.
					if (dirPrefix.StartsWith(DIR_PREFIX))
					{
						CreatePrefixedDirectory(dirPath, space);
					}
					else
					{
						for (int j = 0; j < files.Count(); j++)
						{
							// Files that cannot be opened for reading are logged and skipped, and
							// the import continues.
							if (IsFileImportable(files[j]))
							{
								CreateAssets(files[j], space);
							}
						}
					}
				}
				else if (files.Count() >= 0 && directories.Count() > 0)
				{
					var di = new DirectoryInfo(dirPath);
					// Add a new sequence
					var sequence = ServicesLocator.Resolve<IPresentationService>().AddNewSequence(di.Name, refParentSequence);
					// Add a default space in the sequence
					var space = ServicesLocator.Resolve<IPresentationService>().AddNewSpace(di.Name, sequence);

					// Loose files of a folder with subfolders land in the sequence's default
					// space, ahead of any folder assets added below.
					for (int j = 0; j < files.Count(); j++)
					{
						if (IsFileImportable(files[j]))
						{
							CreateAssets(files[j], space);
						}
					}

					for (int j = 0; j < directories.Count(); j++)
					{
						var dirPrefix = new DirectoryInfo(directories[j]).Name.ToLowerInvariant();
						if (dirPrefix.StartsWith(DIR_PREFIX))
						{
							CreatePrefixedDirectory(directories[j], space);
						}
						else
						{
							// Non-prefixed subfolders recurse with this sequence as parent, so the
							// sequence nesting mirrors the folder nesting.
							CreatePresentationStructure(directories[j], sequence);
						}
					}
				}
				// Presentation folder is empty
				else if (files.Count() == 0 && directories.Count() == 0)
				{
					// retrieve the name of the root folder
					var di = new DirectoryInfo(dirPath);
					// Add a Space in the sequence
					var space = ServicesLocator.Resolve<IPresentationService>().AddNewSpace(di.Name, refParentSequence);
				}
			}
			else
			{
				// Reached when the path is missing or cannot be listed: a placeholder sequence
				// "Sequence" with space "Scene 1" is added without a parent, in place of the
				// folder's content.
				var sequence = ServicesLocator.Resolve<IPresentationService>().AddNewSequence("Sequence");
				ServicesLocator.Resolve<IPresentationService>().AddNewSpace("Scene 1", sequence);
			}
		}

		/// <summary>
		/// Only the listed extensions are imported, matched case-insensitively; other files are
		/// ignored without a log entry.
		/// </summary>
		private void CreateAssets(string assetPath, SpaceModel space)
		{
			string strExtension = Path.GetExtension(assetPath);
			if (strExtension != null)
			{
				var ext = strExtension.ToLowerInvariant();
				if (ext == ".ppt" || ext == ".pptx" || ext == ".xls"
					|| ext == ".xlsx" || ext == ".pdf" || ext == ".doc"
					|| ext == ".docx" || ext == ".jpg" || ext == ".png" 
					|| ext == ".wmv" || ext == ".avi" || ext == ".mp4" 
					|| ext == ".webm" || ext == ".mkv" || ext == ".flv" || ext == ".mov")
				{
					string filename = Path.GetFileName(assetPath);
					if (filename != null)
					{
						if (ext == ".jpg" || ext == ".png")
						{
							// The "bg" match is case-sensitive and anywhere in the name, e.g.
							// "bgTitle.png" or "logbg.jpg"; a later such image in the same space
							// replaces the earlier background.
							if (filename.Contains("bg"))
							{
								ResourceModel resourceModel = ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(assetPath, "");
								ResourcePropertyValueModel valModel = new ResourcePropertyValueModel();
								valModel.Resource = resourceModel;
								space.BackgroundAsset = new AssetModel();
								space.BackgroundAsset.Name = "BackgroundAsset";
								space.BackgroundAsset.Uri = valModel;
								// The resource is still added to the library, but returning here
								// keeps the image from also becoming a regular asset.
								return;
							}
						}
					}
					// Import the object in the resource library
					ResourceModel resource = ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(assetPath, "");
					ServicesLocator.Resolve<IPresentationService>().AddAssetFromResource(space, resource, Path.GetFileName(assetPath));
				}
			}
		}

		#region Folders
		/// <summary>
		/// Carousel and slideshow prefixes are tested first; any other name starting with "dir",
		/// such as "dir-photos" or "directory", falls through to CreatePelliculleFolder.
		/// </summary>
		private void CreatePrefixedDirectory(string dirpath, SpaceModel space)
		{
			var dirPrefix = new DirectoryInfo(dirpath).Name.ToLowerInvariant();
			if (dirPrefix.StartsWith(DIR_CAROUSEL_PREFIX))
			{
				CreateCarouselFolder(dirpath, space);
			}
			else if (dirPrefix.StartsWith(DIR_SLIDESHOW_PREFIX))
			{
				CreateSlideShowFolder(dirpath, space);
			}
			else
			{
				CreatePelliculleFolder(dirpath, space);
			}
		}

		/// <summary>
		/// The folder path itself, not its files, is added as one resource, and the resulting asset
		/// gets the Carousel visual.
		/// </summary>
		void CreateCarouselFolder(string assetPath, SpaceModel space)
		{
			// Import the object in the resource library
			ResourceModel resource = ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(assetPath, "");
			AssetModel asset = ServicesLocator.Resolve<IPresentationService>().AddAssetFromResource(space, resource, Path.GetFileName(assetPath)) as AssetModel;
			asset.Visual = "Carousel";
		}

		void CreatePelliculleFolder(string assetPath, SpaceModel space)
		{
			// Each step is guarded: a missing folder, missing service, null resource or a result
			// that is not an AssetModel ends the method without setting a visual.
			if (Directory.Exists(assetPath) && ServicesLocator != null && ServicesLocator.HasService<IResourcesLibraryService>())
			{
				ResourceModel resource = ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(assetPath, "");

				if (resource != null)
				{
					if (ServicesLocator.HasService<IPresentationService>())
					{
						// Add the resource as an asset
						var asset = ServicesLocator.Resolve<IPresentationService>().AddAssetFromResource(space, resource, Path.GetFileName(assetPath)) as AssetModel;
						if (asset != null)
						{
							asset.Visual = "Pellicule";
						}
					}
				}
			}
		}

		/// <summary>
		/// Same steps as the carousel case, with the Slideshow visual.
		/// </summary>
		void CreateSlideShowFolder(string assetPath, SpaceModel space)
		{
			// Import the object in the resource library
			var resource = ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(assetPath, "");
			var asset = ServicesLocator.Resolve<IPresentationService>().AddAssetFromResource(space, resource, Path.GetFileName(assetPath)) as AssetModel;
			asset.Visual = "Slideshow";
		}
		#endregion

		#region NavigateButtons
		/// <summary>
		/// Only sequences directly under the root sequence are walked here; spaces sitting directly
		/// under the root get no buttons from this pass.
		/// </summary>
		private void AddNavigateButtons()
		{
			dNavigationButtonXPositionIndex = 0;
			dNavigationButtonYPositionIndex = 0;

			foreach (var item in PresentationModel.Sequence.Items)
			{
				if (item is SequenceModel)
				{
					CreateNavigateButtonsFromSequenceModel((SequenceModel)item);
				}
			}
		}

		/// <summary>
		/// Gathers the sequence's spaces and, for each nested sequence, its first item, then treats
		/// the first gathered item as the hub. Every other item gets a button on the hub leading to
		/// it, plus on its own space a Home button and, when the hub is not the model's first
		/// space, a button back to the hub. Nested sequences recurse during gathering, so the
		/// shared indices reaching the button loop are those the last nested call left.
		/// </summary>
		private void CreateNavigateButtonsFromSequenceModel(SequenceModel sequence, SpaceSequenceItemModel refParentSpaceSequenceItemModel = null)
		{
			dNavigationButtonXPositionIndex = 0;
			dNavigationButtonYPositionIndex = 0;

			// Get all SpaceSequenceItemModels
			List<SpaceSequenceItemModel> SpaceSequenceItems = new List<SpaceSequenceItemModel>();
			foreach (var item in sequence.Items)
			{
				if (item is SpaceSequenceItemModel)
				{

					SpaceSequenceItems.Add((SpaceSequenceItemModel)item);
				}

				if (item is SequenceModel)
				{
					// A nested sequence is represented by its first item, which is expected to be
					// a space item, so the hub can link into it.
					SpaceSequenceItems.Add(((SequenceModel)item).Items[0] as SpaceSequenceItemModel);
					CreateNavigateButtonsFromSequenceModel((SequenceModel)item, sequence.Items[0] as SpaceSequenceItemModel);
				}
			}

			foreach (var spaceSequenceItemModel in SpaceSequenceItems)
			{
				// Create the new button
				if (spaceSequenceItemModel != SpaceSequenceItems[0])
				{
					// Example with hub H and items A, B: A's button on H takes column 0 (X=200),
					// Home on A column 1 (X=500), back on A column 2 (X=600), then B's button on H
					// column 3 (X=700).
					AssetModel buttonModel = new AssetModel();
					buttonModel.Name = "Button";
					buttonModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "VisibleTrigger" };
					buttonModel.Visual = "Button";
					buttonModel.Container = "Default";

					// Define the value of "Text"                
					ServicesLocator.Resolve<IPresentationService>().SetVisualProperty(buttonModel, "Text", spaceSequenceItemModel.GetSpace().Name, true);

					// Define the value of some container properties
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Orientation", "0", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Width", "100", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Height", "100", true);

					// Set the X position
					double dXPosition = 100 * dNavigationButtonXPositionIndex + 200;
					if (dNavigationButtonXPositionIndex != 0)
						dXPosition += 200;

					if (dXPosition + 200 > PresentationModel.Width)
					{
						dNavigationButtonXPositionIndex = 0;
						dXPosition = 0;
						dNavigationButtonYPositionIndex++;
					}

					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "X", dXPosition.ToString(), true);
					dNavigationButtonXPositionIndex++;

					// Set the Y position
					double dYPosition = 100 * dNavigationButtonYPositionIndex + 200;
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Y", dYPosition.ToString(), true);


					// The navigation runs when the button raises "Triggered", zooming in from the
					// hub to the target space.
					var eventTriggerToolModel = new EventTriggerModel();
					eventTriggerToolModel.EventName = "Triggered";
					eventTriggerToolModel.EventType = PartEnumType.NotSelected;
					buttonModel.Attachments.Add(eventTriggerToolModel);

					// Create a navigate action
					var navigateActionModel = new NavigateModel();
					var zoomInTransitionModel = new ZoomInTransitionModel();
					navigateActionModel.Transition = zoomInTransitionModel;
					navigateActionModel.SetTargetSpace(spaceSequenceItemModel.GetSpace());
					eventTriggerToolModel.Actions.Add(navigateActionModel);
					// The button goes on the hub's space, not on the target's.
					ServicesLocator.Resolve<IPresentationService>().AddAsset(buttonModel, SpaceSequenceItems[0].GetSpace());
				}

				// Home button on each non-hub space except the model's first space; it fades
				// through black to the startup space the presentation service reports.
				if (spaceSequenceItemModel.GetSpace() != PresentationModel.Spaces[0] && spaceSequenceItemModel != SpaceSequenceItems[0])
				{
					AssetModel buttonModel = new AssetModel();
					buttonModel.Name = "Button";
					buttonModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "VisibleTrigger" };
					buttonModel.Visual = "Button";
					buttonModel.Container = "Default";

					// Define the value of "Text"                
					ServicesLocator.Resolve<IPresentationService>().SetVisualProperty(buttonModel, "Text", "Home", true);

					// Define the value of some container properties
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Orientation", "0", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Width", "100", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Height", "100", true);

					// Set the X position
					double dXPosition = 100 * dNavigationButtonXPositionIndex + 200;
					if (dNavigationButtonXPositionIndex != 0)
						dXPosition += 200;

					if (dXPosition + 200 > PresentationModel.Width)
					{
						dNavigationButtonXPositionIndex = 0;
						dXPosition = 0;
						dNavigationButtonYPositionIndex++;
					}

					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "X", dXPosition.ToString(), true);

					// Set the Y position
					double dYPosition = 100 * dNavigationButtonYPositionIndex + 200;
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Y", dYPosition.ToString(), true);

					dNavigationButtonXPositionIndex++;

					var eventTriggerToolModel = new EventTriggerModel();
					eventTriggerToolModel.EventName = "Triggered";
					eventTriggerToolModel.EventType = PartEnumType.NotSelected;
					buttonModel.Attachments.Add(eventTriggerToolModel);

					// Create a navigate action
					var navigateActionModel = new NavigateModel();
					var zoomInTransitionModel = new BlackFadeTransitionModel();
					navigateActionModel.Transition = zoomInTransitionModel;
					navigateActionModel.SetTargetSpace(ServicesLocator.Resolve<IPresentationService>().GetStartupSpace());
					eventTriggerToolModel.Actions.Add(navigateActionModel);
					ServicesLocator.Resolve<IPresentationService>().AddAsset(buttonModel, spaceSequenceItemModel.GetSpace());
				}

				// Back button on each non-hub space, labelled with the hub's name and zooming out
				// to the hub; skipped when the hub is the model's first space.
				if (spaceSequenceItemModel != SpaceSequenceItems[0] && SpaceSequenceItems[0].GetSpace() != PresentationModel.Spaces[0])
				{
					AssetModel buttonModel = new AssetModel();
					buttonModel.Name = "Button";
					buttonModel.Domain = new ValuePropertyValueModel() { ExplicitValue = "VisibleTrigger" };
					buttonModel.Visual = "Button";
					buttonModel.Container = "Default";

					// Define the value of "Text"                
					ServicesLocator.Resolve<IPresentationService>().SetVisualProperty(buttonModel, "Text", SpaceSequenceItems[0].GetSpace().Name, true);

					// Define the value of some container properties
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Orientation", "0", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Width", "100", true);
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Height", "100", true);

					// Set the X position
					var dXPosition = 100 * dNavigationButtonXPositionIndex + 200;
					if (dNavigationButtonXPositionIndex != 0)
						dXPosition += 200;

					if (dXPosition + 200 > PresentationModel.Width)
					{
						dNavigationButtonXPositionIndex = 0;
						dXPosition = 0;
						dNavigationButtonYPositionIndex++;
					}

					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "X", dXPosition.ToString(), true);

					// Set the Y position
					var dYPosition = 100 * dNavigationButtonYPositionIndex + 200;
					ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(buttonModel, "Y", dYPosition.ToString(), true);
					dNavigationButtonXPositionIndex++;
					var eventTriggerToolModel = new EventTriggerModel();
					eventTriggerToolModel.EventName = "Triggered";
					eventTriggerToolModel.EventType = PartEnumType.NotSelected;
					buttonModel.Attachments.Add(eventTriggerToolModel);

					// Create a navigate action
					var navigateActionModel = new NavigateModel();
					var zoomInTransitionModel = new ZoomOutTransitionModel();
					navigateActionModel.Transition = zoomInTransitionModel;
					navigateActionModel.SetTargetSpace(SpaceSequenceItems[0].GetSpace());
					eventTriggerToolModel.Actions.Add(navigateActionModel);
					ServicesLocator.Resolve<IPresentationService>().AddAsset(buttonModel, spaceSequenceItemModel.GetSpace());
				}
			}
		}

		#endregion

		/// <summary>
		/// Opening and closing the file tests read access; UnauthorizedAccessException and
		/// IOException, such as a locked file, make the file not importable.
		/// </summary>
		private bool IsFileImportable(string filename)
		{
			var fileInfo = new FileInfo(filename);
			try
			{
				// Nothing is read; the stream is closed at once, so the probe leaves no handle
				// open.
				var stream = fileInfo.OpenRead();
				stream.Close();
				return true;
			}
			catch (UnauthorizedAccessException e)
			{
				Logger.Error(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error(e.Message);
				return false;
			}
		}

		private bool IsFolderImportable(String folderName)
		{
			// Only access denial is caught; other exceptions from GetFiles propagate, and both
			// callers test Directory.Exists before calling.
			try
			{
				Directory.GetFiles(folderName);
				return true;
			}
			catch (UnauthorizedAccessException e)
			{
				Logger.Error(e.Message);
				return false;
			}
		}
	}
}
