/*
 * Upgrades a presentation from API 11 to 12. Convert first loads the legacy experience style and
 * records the value it gives each stylable property. It then applies that style while listening to
 * the resources collection, so each URI resource the style adds is copied into the runtime data
 * folder and rewritten as a data-relative path. Finally a tree walk renames web browser properties
 * and drops properties equal to the style's values. The fields are filled in that order and read
 * by the later steps. The mashup model only has its version stamped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Style;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Resources;
using System.IO;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using System.Collections.Specialized;
using SellaNex.Presentation.Model.Common;
using SellaNex.Helpers;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    public class PresentationBridgeV12 : AbstractPresentationBridge
    {
        /// <summary>
        /// Old web browser property names mapped to new ones; only properties of a
        /// DefaultWebBrowser visual are renamed.
        /// </summary>
        static readonly Dictionary<string, string> s_mapWebbrowserRenamingMapping = new Dictionary<string, string>
                            {   {"NavigationControlsFillColor", "ControlsFillColor"},
                                {"NavigationControlsOutlineColor", "ControlsOutlineColor"},
                                {"NavigationControlsRadius", "ControlsRadius"},
                                {"NavigationControlsFlat", "ControlsFlat"},
                                {"ShowNavigationBar", "ShowControls"},
        };

        private IExperienceStylesService _experienceStylesService;
        private ExperienceStyleModel _legacyStyle;
        private Uri _legacyStyleDataFolderUri;
        private string _dataPath;
        /// <summary>
        /// Name, part type and style value for each stylable property the legacy style sets to
        /// non-null data. It stays null when there is no style service or no legacy style, which
        /// turns the removal pass off.
        /// </summary>
        private List<Tuple<string, PartEnumType, object>> _stylableProperties;

        public PresentationBridgeV12()
            : base(11, 12)
        { }

        public override void Convert(PresentationModel presentationModel)
        {
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            // Must run before UpdatePresentation, because the resource handler needs the legacy
            // data folder URI and the tree walk needs the stylable values.
            InitializeStyleInfos();

            UpdatePresentation(presentationModel);

            presentationModel.ApiNumber = ToApiNumber;
        }

        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            mashupModel.ApiNumber = ToApiNumber;
        }

        private void InitializeStyleInfos()
        {
            // Without the style service every style field stays null, and the later steps only
            // rename web browser properties.
            if (ServicesLocator.HasService<IExperienceStylesService>())
            {
                _experienceStylesService = ServicesLocator.Resolve<IExperienceStylesService>();
                _legacyStyle = _experienceStylesService.GetStyle("TelveFen Legacy Style");

                if (_legacyStyle != null)
                {
                    // The data folder is resolved against the folder of the style's mashup file. A
                    // trailing separator is added so MakeRelativeUri treats the last segment as a
                    // folder: with C:\Styles\Data\ as the folder, C:\Styles\Data\img\a.png gives
                    // img/a.png, but without the separator it gives Data/img/a.png.
                    string legacyDataFolder = Path.Combine(Path.GetDirectoryName(_legacyStyle.MashupSourceFile), _legacyStyle.Mashup.OriginalDataPath);
                    if (!legacyDataFolder.EndsWith("/") && !legacyDataFolder.EndsWith("\\"))
                    {
                        legacyDataFolder += Path.DirectorySeparatorChar;
                    }
                    _legacyStyleDataFolderUri = new Uri(legacyDataFolder, UriKind.RelativeOrAbsolute);

                    List<StylableProperty> stylableProperties = _experienceStylesService.GetStylableProperties();
                    _stylableProperties = new List<Tuple<string, PartEnumType, object>>();
                    foreach (StylableProperty prop in stylableProperties)
                    {
                        PropertyValueModel currentValue = _legacyStyle.GetPropertyValue(prop.PropertyName, prop.PropertyType);
                        if (currentValue != null && currentValue.Data != null)
                        {
                            _stylableProperties.Add(new Tuple<string, PartEnumType, object>(prop.PropertyName, prop.PropertyType, currentValue.Data));
                        }
                    }
                }
            }
        }

        private void UpdatePresentation(PresentationModel presentation)
        {
            // An absolute RuntimeDataPath is used as it is; a relative one is joined to
            // RuntimeLocalPath when that is set, so Data and C:\App give C:\App\Data.
            var locationService = this.ServicesLocator.Resolve<IIFWRuntimeService>();

            Uri fileLocation = new Uri(locationService.RuntimeDataPath, UriKind.RelativeOrAbsolute);
            _dataPath = fileLocation.OriginalString;
            if (!fileLocation.IsAbsoluteUri && locationService.RuntimeLocalPath != null)
            {
                _dataPath = Path.Combine(locationService.RuntimeLocalPath, fileLocation.OriginalString);
            }

            // The handler is attached only while Apply runs, so only resources added by the style
            // are copied and rewritten.
            presentation.Resources.CollectionChanged += OnResourcesCollectionChanged;

            if (_legacyStyle != null)
            {
                _legacyStyle.Apply(presentation);
            }

            presentation.Resources.CollectionChanged -= OnResourcesCollectionChanged;

            UpgradeModel(presentation);
        }

        /// <summary>
        /// Handles only Add events. Each added resource with an explicit URI is taken as lying
        /// under the legacy data folder. It is copied to the same relative place under _dataPath
        /// unless a file already exists there, and its default value becomes that relative data
        /// path.
        /// </summary>
        private void OnResourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ResourceModel resourceModel in args.NewItems)
                {
                    if (resourceModel.DefaultValue is ExplicitUriValueModel)
                    {
                        ExplicitUriValueModel explicitUri = resourceModel.DefaultValue as ExplicitUriValueModel;
                        // A failure in making the path relative, creating the folder or copying is
                        // logged; that resource keeps its explicit URI and the loop goes on.
                        try
                        {
                            Uri relativePlace = _legacyStyleDataFolderUri.MakeRelativeUri(explicitUri.ExplicitUri);
                            string targetFileName = Path.Combine(_dataPath, relativePlace.OriginalString);

                            if (!File.Exists(targetFileName))
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(targetFileName)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(targetFileName));
                                }
                                File.Copy(explicitUri.ExplicitUri.LocalPath, targetFileName);
                            }

                            resourceModel.DefaultValue = new DataUriValueModel { DataRelativePath = relativePlace.OriginalString };
                        }
                        catch (Exception e)
                        {
                            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Bridge - Error while copying resource for legacy style '" + explicitUri.Data + "'", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each visual at any depth is renamed first and then pruned, before its children are
        /// visited.
        /// </summary>
        private void UpgradeModel(IFWTreeViewModel model)
        {
            VisualModel visual = model as VisualModel;
            if (visual != null)
            {
                UpgradeWebbrowserProperties(visual);
                UpgradeVisualStylableProperties(visual);
            }

            foreach (IFWTreeViewModel childModel in model.Children)
            {
                UpgradeModel(childModel as AbstractModel);
            }
        }

        /// <summary>
        /// A property is matched to a stylable entry by both part type and name, and only the first
        /// match for each entry is checked.
        /// </summary>
        private void UpgradeVisualStylableProperties(VisualModel visual)
        {
            if (_stylableProperties != null)
            {
                foreach (var stylableProperty in _stylableProperties)
                {
                    var propertyModel = visual.Properties.FirstOrDefault(model => model.Type == stylableProperty.Item2
                                                                             && model.Name == stylableProperty.Item1);
                    // The RuntimeData comparison is value equality on object. A property is
                    // removed only when it holds a plain value that is equal to the style's value.
                    if (propertyModel != null
                        && propertyModel.Value is ValuePropertyValueModel
                        && object.Equals(propertyModel.RuntimeData, stylableProperty.Item3))
                    {
                        // property is an editable property that is currently the same as style's => REMOVE it
                        visual.Properties.Remove(propertyModel);
                    }
                }
            }
        }

        /// <summary>
        /// The loop runs over a ToList snapshot because it adds to and removes from the live
        /// collection. A clone with the new name is added and the original removed, so
        /// ShowNavigationBar becomes ShowControls.
        /// </summary>
        private void UpgradeWebbrowserProperties(VisualModel visual)
        {
            if (visual.Visual == "DefaultWebBrowser" && visual.Properties != null)
            {
                List<PropertyModel> properties = visual.Properties.ToList();

                foreach (PropertyModel property in properties)
                {
                    string newName = null;
                    if (s_mapWebbrowserRenamingMapping.TryGetValue(property.Name, out newName))
                    {
                        PropertyModel clone = property.Clone() as PropertyModel;
                        clone.Name = newName;
                        visual.Properties.Add(clone);
                        visual.Properties.Remove(property);
                    }
                }
            }
        }
    }
}
