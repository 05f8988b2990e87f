/*
 * Turns a PowerPoint file into a presentation model: each slide becomes its own space showing the
 * slide as a full-size image, and a "Home" space gets a centred grid of thumbnail buttons, one per
 * slide. BuildPresentationFromPPT is the entry point and runs Import, which opens the file through
 * PowerPoint automation. Import then runs InitBase (layout and home space), GenerateSlideCapture
 * (PNG export and thumbnails) and CreateSpaceFromSlides (spaces, links and swipe navigation) in
 * that order, because each step reads fields the one before it filled. Each image resource is tied
 * to its PNG file, and the file is deleted when the resource is disposed.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using Microsoft.Office.Interop.PowerPoint;
using ApplicationType = Microsoft.Office.Interop.PowerPoint.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DefaultPowerPointImporter.Plugin.Composer
{
    public class PowerpointImporter : IPowerPointImporter
    {
        #region Members

        private Microsoft.Office.Interop.PowerPoint.Presentation presentation;
        /// <summary>
        /// Grid size found by GenerateLayout. CreateSpaceFromSlides later overwrites itemsInCols
        /// with the slide count of the last row.
        /// </summary>
        private int itemsInCols = 1;
        private int rowsNumber = 1;
        /// <summary>
        /// Gap kept on each side of a thumbnail inside its grid cell, in model units.
        /// </summary>
        private double margin = 20;

        #region Ratio
        private int captureHeight;
        private int captureWidth;
        private int slideCount;
        /// <summary>
        /// Slide width divided by slide height, read from the slide master.
        /// </summary>
        private float ratio;
        private double cellWidth;
        private double cellHeight;
        private double thumbHeight;
        private double thumbWidth;
        #endregion

        #region Services
        private IPresentationService refPresentationService;
        private IResourcesLibraryService refResLibSvc;
        #endregion

        #region Import

        /// <summary>
        /// Maps each exported slide PNG path to its thumbnail path. The thumbnail path is null
        /// until the parallel resize step fills it in.
        /// </summary>
        private Dictionary<string, string> slidesPathToThumb;
        /// <summary>
        /// Maps slide titles by 1-based capture order, so CreateSpaceFromSlides can find a title
        /// from its own 0-based counter plus one.
        /// </summary>
        private Dictionary<int, string> slidesIndexToSlideName;

        #endregion

        private SpaceModel root;
        private PresentationModel m_refPresentationModel;
        private IIFWServicesLocator m_refServicesLocator;
        private string m_refPowerPointPath = null;
        private string m_refIP3path = null;

        #region Autonamer

        /// <summary>
        /// Remembers the source file of each added resource, so that file can be deleted once the
        /// resource reports Disposed.
        /// </summary>
        private Dictionary<DesignResourceDefinition, string> resToSource = new Dictionary<DesignResourceDefinition, string>();

        #endregion

        #endregion

        /// <summary>
        /// Requires ServicesLocator to be set first. Replaces the first existing space of
        /// refPresentationModel with the imported content and leaves the importer's per-import
        /// state cleared.
        /// </summary>
        public void BuildPresentationFromPPT(string strPPTPath, string strIP3Path, PresentationModel refPresentationModel)
        {
            // A null result means the "Powerpoint.Application" ProgID is not registered, so the
            // import stops before anything in the model is touched.
            Type pptApp = Type.GetTypeFromProgID("Powerpoint.Application");

            // PowerPoint must be installed
            if (pptApp == null)
            {
                throw new Exception("PowerPoint must be installed on the PC !");
            }

            // The optimizer service, if one is registered, is switched off while spaces and links
            // are built and switched back on after Clear.
            IPresentationOptimizerService optimizerService = null;

            if (ServicesLocator.HasService<IPresentationOptimizerService>())
            {
                optimizerService = ServicesLocator.Resolve<IPresentationOptimizerService>();
                optimizerService.IsServiceActive = false;
            }

            PowerpointPath = strPPTPath;
            IP3path = strIP3Path;
            PresentationModel = refPresentationModel;
            // The first space is registered as deprecated and cleaned before it is removed. Import
            // then adds the new "Home" space as the startup space.
            ModelCleaner cleaner = new ModelCleaner(ServicesLocator, PresentationModel);
            cleaner.RegisterDeprecatedModel(PresentationModel.Spaces[0]);
            cleaner.Process(true);
            PresentationModel.RemoveSpace(PresentationModel.Spaces[0]);
            Import();
            Clear();

            if (ServicesLocator.HasService<IPresentationOptimizerService>())
            {
                optimizerService = ServicesLocator.Resolve<IPresentationOptimizerService>();
                optimizerService.IsServiceActive = true;
            }
        }

        /// <summary>
        /// Drops the paths, model, maps and root so the next import starts from fresh state. Import
        /// recreates both dictionaries in InitBase.
        /// </summary>
        private void Clear()
        {
            PowerpointPath = null;
            IP3path = null;
            PresentationModel = null;
            slidesPathToThumb.Clear();
            slidesIndexToSlideName.Clear();
            slidesPathToThumb = null;
            slidesIndexToSlideName = null;
            root = null;
        }

        private void Import()
        {
            refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            refResLibSvc = ServicesLocator.Resolve<IResourcesLibraryService>();

            presentation = null;
            ApplicationType pptAppClass = null;

            // Starts the automation application from a fixed CLSID. The instance is shut down at
            // the end of this method with Quit.
            pptAppClass = (ApplicationType)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));


            // open the powerpoint file
            if(string.Equals(Path.GetExtension(PowerpointPath), ".ppt", StringComparison.OrdinalIgnoreCase))
                presentation = pptAppClass.Presentations.Open(PowerpointPath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
            else 
                presentation = pptAppClass.Presentations.Open2007(PowerpointPath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);

            InitBase();
            GenerateSlideCapture();
            CreateSpaceFromSlides();

            // The model is serialized while the presentation is still open, and only then are the
            // presentation and application closed.
            refPresentationService.Serialize();

            presentation.Close();
            presentation = null;
            pptAppClass.Quit();
            pptAppClass = null;
        }

        /// <summary>
        /// Builds the grid before any slide is captured, because the thumbnail resize reads
        /// cellWidth and cellHeight. Makes "Home" the startup space, and CreateSpaceFromSlides puts
        /// the links on its "Bottom" layer.
        /// </summary>
        private void InitBase()
        {
            slideCount = presentation.Slides.Count;
            slidesPathToThumb = new Dictionary<string, string>();
            slidesIndexToSlideName = new Dictionary<int, string>();
            GenerateLayout(slideCount);
            root = refPresentationService.AddNewSpace("Home", null, int.MaxValue);
            refPresentationService.RaiseResetSpaceViewportEvent();
            PresentationModel.StartUpSpace = root;
        }

        private void CreateSpace(int position, string imgPath)
        {
           
        }

        private void GenerateSlideCapture()
        {

            // Captures keep the slide's aspect ratio at the model's height. For example, a 720×540
            // master gives a ratio of about 1.333, so a 1080-high model yields 1440×1080 PNGs.
            ratio = presentation.SlideMaster.Width / presentation.SlideMaster.Height;
            captureHeight = PresentationModel.Height;
            captureWidth = (int)(PresentationModel.Height * ratio);

            int cpt = 1;

            // Capture
            foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in presentation.Slides)
            {
                // get slide name
                string slideName = "";
                // HasTitle is compared against msoFalse rather than msoTrue, since the true value
                // is -1. Slides with no title, or an empty one, fall back to "Slide N".
                if (slide.Shapes.HasTitle != Microsoft.Office.Core.MsoTriState.msoFalse && !string.IsNullOrEmpty(slide.Shapes.Title.TextFrame.TextRange.Text))
                {
                    slideName = slide.Shapes.Title.TextFrame.TextRange.Text;
                    // Control whitespace becomes spaces and %, \ and / become hyphens. For
                    // example, "Q1/Q2\r\nSales" becomes "Q1-Q2  Sales".
                    slideName = Regex.Replace(slideName, @"\t|\v|\n|\r", " ");
                    slideName = Regex.Replace(slideName, @"\%|\\|\/", "-");
                }
                else
                {
                    slideName = "Slide " + slide.SlideNumber.ToString();
                }

                // The PNG is written next to the IP3 file as SlideN.png. Dictionary.Add throws if
                // two slides produce the same path.
                string tempFile = Path.GetDirectoryName(IP3path) + "\\Slide" + slide.SlideNumber.ToString() + ".png";
                slide.Export(tempFile, "png", captureWidth, captureHeight);

                slidesPathToThumb.Add(tempFile, null);
                slidesIndexToSlideName.Add(cpt , slideName);
                
                cpt++;
            }

            // Thumb generation
            List<string> keys = slidesPathToThumb.Keys.ToList();
            // Resizes each capture to SlideN_thumb.png in parallel. The target is (int)cellWidth
            // by (int)(cellHeight / ratio); for example, a cellHeight of 540 with a ratio of 1.333
            // gives 405. Writes are locked because Dictionary is not thread-safe.
            Parallel.For(0, slideCount, i =>
            {
                string key = keys.ElementAt(i);
                string outFile = Path.GetDirectoryName(key) + "\\" + Path.GetFileNameWithoutExtension(key) + "_thumb.png";
                BitmapHelper.ResizeImage(key, outFile, (int)cellWidth, (int)(cellHeight / ratio), true);
                lock (slidesPathToThumb)
                {
                    slidesPathToThumb[key] = outFile;
                }
            });

        }

        private string GenerateSpaceThumb(string file)
        {
            return "";
        }

        /// <summary>
        /// For each slide, creates a space in the "Slides" sequence, a thumbnail link on Home and
        /// gesture triggers. Swiping N or S on any slide goes Home. W goes to the next slide and E
        /// to the previous one; E on the first slide and W on the last slide go Home.
        /// </summary>
        private void CreateSpaceFromSlides()
        {

            SequenceModel sequence = refPresentationService.AddNewSequence("Slides", null, int.MaxValue);

            int cpt = 0;
            SpaceModel lastSpace = null;
            bool secondPass = false;
            int slideCountTmp = 0;

            foreach (KeyValuePair<string, string> kvp in slidesPathToThumb)
            {
                // Creates two resources per slide, the full capture and the thumbnail, and both
                // are registered for file deletion on dispose.
                ResourceModel resource = AddAutoCleanedResourceModel(kvp.Key);
                ResourcePropertyValueModel resourceViewProperty = new ResourcePropertyValueModel();
                resourceViewProperty.Resource = resource;

                ResourceModel resourceThumb = AddAutoCleanedResourceModel(kvp.Value);

                string spaceName = "";
                // Titles are looked up by cpt + 1 to match the 1-based keys. The result is "3.
                // Title", or "Slide 3" when no title is found.
                if (slidesIndexToSlideName.Keys.Contains(cpt + 1))
                {
                    spaceName = slidesIndexToSlideName[cpt + 1];
                }
                if (string.IsNullOrEmpty(spaceName))
                {
                    spaceName = "Slide " + (cpt + 1);
                }
                else
                {
                    spaceName = (cpt + 1) + ". " + spaceName;
                }


                // Create space
                SpaceModel space = refPresentationService.AddNewSpace(spaceName, sequence, int.MaxValue);
                refPresentationService.RaiseResetSpaceViewportEvent();

                if (space != null && ServicesLocator != null)
                {

                    // Takes the space's design composite under the "PPtI_CSFS" reference, sets its
                    // Image property to the full capture, and then releases that same reference.
                    DesignLocalCompositeVM spaceComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(space, "PPtI_CSFS");

                    if (spaceComposite != null)
                    {
                        // Set view of new space
                        DesignPropertyVM property = spaceComposite.GetProperty("Image");

                        if (property != null)
                        {
                            property.SetValue(new DesignResourceValueVM(resource));
                        }

                        spaceComposite.RemoveReference("PPtI_CSFS");
                    }
                }


                // Create thumb Position
                int line;
                // Rows above the last one use plain division and modulo. On reaching the last row,
                // itemsInCols shrinks to the number of slides left so that row can be centred. For
                // example, with 5 slides in 3×2, slides 0–2 get columns 0–2 of row 0, and slides
                // 3–4 get columns 0–1 of row 1 with itemsInCols set to 2.
                if (secondPass)
                {
                    line = rowsNumber-1;
                }
                else
                {
                    line = (int)Math.Floor(cpt / (double)itemsInCols);
                }
                    
                int col = 0;

                if ( (line +  1 == rowsNumber) && !secondPass)
                {
                    slideCountTmp = slideCount - (line * itemsInCols);
                    itemsInCols = slideCountTmp;
                    secondPass = true;
                }

                if (!secondPass)
                {
                    col = cpt % itemsInCols;
                }
                else
                {
                    col = cpt - (slideCount - slideCountTmp);
                }

                // Centres the row on the model's horizontal midpoint. With a width of 1920 and
                // cellWidth 640, a full 3-item row gets X values of 320, 960 and 1600, and a
                // 2-item last row gets 640 and 1280.
                double PositionX = (PresentationModel.Width / 2) + (cellWidth * (col - (itemsInCols / 2.0))) + (cellWidth / 2.0);
                // Because thumbHeight plus 2 × margin equals cellHeight, this works out to line ×
                // cellHeight + cellHeight / 2, the vertical centre of the row.
                double PositionY = (thumbHeight * line) + (margin * line) + (margin * line) + cellHeight / 2.0;

                // Get Home space Bottom Layer
                LayerModel pModelBottomLayer = root.Layers.Where(l => l.Name == "Bottom").FirstOrDefault();

                AssetModel LinkSlide = CreateLink(pModelBottomLayer, PositionX, PositionY, thumbWidth, thumbHeight, space, new ZoomInTransitionModel() { Duration = TimeSpan.FromSeconds(0.5)} );
                LinkSlide.Name = "To Slide " + (cpt + 1).ToString();

                // The released and pressed states use the same thumbnail, so the button looks the
                // same when pressed.
                LinkSlide.Properties.Add(new PropertyModel
                {
                    Type = SellaNex.Presentation.Model.Common.PartEnumType.Native,
                    Name = "ReleasedImage",
                    Value = new ResourcePropertyValueModel() { Resource = resourceThumb }
                });

                LinkSlide.Properties.Add(new PropertyModel
                {
                    Type = SellaNex.Presentation.Model.Common.PartEnumType.Native,
                    Name = "PressedImage",
                    Value = new ResourcePropertyValueModel() { Resource = resourceThumb }
                });

                CreateGestureTrigger("DirectionN", space, root, SellaNex.Presentation.Model.Common.DirectionEnumType.DownToUp, TimeSpan.FromMilliseconds(500));
                CreateGestureTrigger("DirectionS", space, root, SellaNex.Presentation.Model.Common.DirectionEnumType.UpToDown, TimeSpan.FromMilliseconds(500));

                // Links the previous slide to this one in both directions. The first slide has no
                // previous slide, so its E gesture goes Home.
                if (lastSpace != null)
                {
                    CreateGestureTrigger("DirectionW", lastSpace, space, SellaNex.Presentation.Model.Common.DirectionEnumType.RightToLeft, TimeSpan.FromMilliseconds(500));
                    CreateGestureTrigger("DirectionE", space, lastSpace, SellaNex.Presentation.Model.Common.DirectionEnumType.LeftToRight, TimeSpan.FromMilliseconds(500));
                }
                else
                {
                    CreateGestureTrigger("DirectionE", space, root, SellaNex.Presentation.Model.Common.DirectionEnumType.LeftToRight, TimeSpan.FromMilliseconds(500));
                }
                
                    lastSpace = space;
                cpt++;


            }

            if (lastSpace != null)
            {
                CreateGestureTrigger("DirectionW", lastSpace, root, SellaNex.Presentation.Model.Common.DirectionEnumType.RightToLeft, TimeSpan.FromMilliseconds(500));
            }

            // Selects the first space in the model once every space and link exists.
            if (PresentationModel != null && PresentationModel.Spaces != null && PresentationModel.Spaces.Count > 0)
            {
                ServicesLocator.Resolve<ISelectionService>().Select(PresentationModel.Spaces[0],true);
            }

        }

        /// <summary>
        /// Attaches to origin a "GestureDetected" trigger whose AND list holds a single check,
        /// GestureName == gestureName. When the check passes, it navigates to target with a slide
        /// transition of the given direction and duration.
        /// </summary>
        private void CreateGestureTrigger(string gestureName, SpaceModel origin, SpaceModel target, SellaNex.Presentation.Model.Common.DirectionEnumType direction, TimeSpan timeSpan)
        {
            EventTriggerModel trigger = new EventTriggerModel();
            trigger.EventName = "GestureDetected";
            trigger.EventType = SellaNex.Presentation.Model.Common.PartEnumType.Native;

            trigger.ConditionsList = new ConditionsListModel
            {
                Operator = ConditionsListOperator.And
            };

            ComparisonConditionModel conditionTriggerN = new ComparisonConditionModel
            {
                Operator = ComparisonConditionOperator.Equal,
                LeftOperand = new ArgumentParameterModel
                {
                    ArgumentName = "GestureName",
                },
                RightOperand = new ValueParameterModel
                {
                    Value = new ValuePropertyValueModel
                    {
                        ExplicitValue = gestureName
                    }
                }
            };

            trigger.ConditionsList.Conditions.Add(conditionTriggerN);
            origin.Attachments.Add(trigger);

            var navigateToSpaceAction = new NavigateModel();
            TransitionModel transition = new SlideTransitionModel
            {
                Direction = direction,
                Duration = timeSpan
            };
            navigateToSpaceAction.Transition = transition;
            navigateToSpaceAction.SetTargetSpace(target);
            trigger.Actions.Add(navigateToSpaceAction);
        }

        /// <summary>
        /// Adds the file to the resource library and, if a definition comes back, records its
        /// source path and listens for disposal. Dictionary.Add throws if the same definition is
        /// added twice.
        /// </summary>
        private ResourceModel AddAutoCleanedResourceModel(string path)
        {
            var resourceModel = refResLibSvc.AddResource(path, "");

            var resourceDefinition = refResLibSvc.GetResourceByModel(resourceModel);
            if (resourceDefinition != null)
            {
                resToSource.Add(resourceDefinition, path);
                resourceDefinition.StatusChanged += OnResourceStatusChanged;
            }
            return resourceModel;
        }

        /// <summary>
        /// On Disposed, the handler unsubscribes first, so a later status change cannot delete the
        /// file a second time.
        /// </summary>
        private void OnResourceStatusChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<ResourceDefinitionStatus> args)
        {
            if (args.NewValue == ResourceDefinitionStatus.Disposed)
            {
                (sender as DesignResourceDefinition).StatusChanged -= OnResourceStatusChanged;
                RemoveSourceFile(sender as DesignResourceDefinition);
            }
        }

        /// <summary>
        /// The path is taken out of the map under a lock, and the file is deleted outside the lock.
        /// A definition that is not in the map deletes nothing.
        /// </summary>
        private void RemoveSourceFile(DesignResourceDefinition res)
        {
            if (res != null)
            {
                string path = null;

                lock (resToSource)
                {
                    if (resToSource.ContainsKey(res))
                    {
                        path = resToSource[res];
                        resToSource.Remove(res);
                    }
                }

                if (path != null)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                        System.Console.WriteLine("Fail...");
                    }
                }
            }

        }
        
        /// <summary>
        /// Builds a static ImageButton asset positioned by its centre-based X and Y, whose Released
        /// event navigates to target. The asset is added to container through a visual provider.
        /// </summary>
        private AssetModel CreateLink(LayerModel container, double xPosition, double yPosition, double width, double height, SpaceModel target, TransitionModel transition = null)
        {
             AssetModel asset = new AssetModel();
             asset.Name = "Button";
             asset.Domain = new ValuePropertyValueModel { ExplicitValue = "VisibleTrigger" };
             asset.Visual = "ImageButton";
             asset.Container = "Static";

            // Values are formatted with the invariant culture so decimals always use '.', whatever
            // the machine's locale.
            ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(asset, "Orientation", "0", false);
            ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(asset, "Width", width.ToString(CultureInfo.InvariantCulture), false);
            ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(asset, "Height", height.ToString(CultureInfo.InvariantCulture), false);
            ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(asset, "Y", yPosition.ToString(CultureInfo.InvariantCulture), false);
            ServicesLocator.Resolve<IPresentationService>().SetContainerProperty(asset, "X", xPosition.ToString(CultureInfo.InvariantCulture), false);

            EventTriggerModel eventTrigger = new EventTriggerModel();
            eventTrigger.EventName = "Released";
            eventTrigger.EventType = SellaNex.Presentation.Model.Common.PartEnumType.Native;
            asset.Attachments.Add(eventTrigger);

            NavigateModel navigate = new NavigateModel();

            // When no transition is given, the link falls back to a right-to-left slide
            // transition.
            if (transition == null)
            {
                SlideTransitionModel tsm = new SlideTransitionModel();
                tsm.Direction = SellaNex.Presentation.Model.Common.DirectionEnumType.RightToLeft;
                transition = tsm;
            }

            navigate.Transition = transition;
            navigate.SetTargetSpace(target);
            eventTrigger.Actions.Add(navigate);

            VisualCollectionItemProviderModel prod = new VisualCollectionItemProviderModel();
            prod.Visual = asset;
            container.Providers.Add(prod);

            return asset;
        }

        /// <summary>
        /// Grows columns and rows in turn, adding a row only when columns outnumber rows, until the
        /// grid holds numSpaceItems. For example, 5 items go 1×1 → 2×1 → 2×2 → 3×2, ending with 3
        /// columns and 2 rows; 0 items leave the starting size unchanged.
        /// </summary>
        protected void GenerateLayout(int numSpaceItems)
        {
            bool find = false;

            while (!find)
            {
                if (itemsInCols * rowsNumber < numSpaceItems)
                {
                    if (itemsInCols > rowsNumber)
                    {
                        rowsNumber++;
                    }
                    else
                    {
                        itemsInCols++;
                    }
                }
                else
                {
                    find = true;
                }
            }

            cellWidth = PresentationModel.Width / itemsInCols;
            cellHeight = PresentationModel.Height / rowsNumber;

            // The margin is taken off both sides, so a cell 640 wide gives a thumbnail 600 wide.
            thumbWidth = cellWidth - (margin * 2);
            thumbHeight = cellHeight - (margin * 2);
        }

        #region Prop 

        public PresentationModel PresentationModel
        {
            get
            {
                return m_refPresentationModel;
            }
            set
            {
                m_refPresentationModel = value;
            }
        }

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                m_refServicesLocator = value;
            }
        }

        public string PowerpointPath
        {
            get
            {
                return m_refPowerPointPath;
            }
            set
            {
                m_refPowerPointPath = value;
            }
        }

        public string IP3path
        {
            get
            {
                return m_refIP3path;
            }
            set
            {
                m_refIP3path = value;
            }
        }

        #endregion
    }

   
} // End Namespace
