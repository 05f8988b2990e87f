using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;

namespace SellaNex.Presentation.Model.Style
{
    public class ExperienceStyleModel : IFWTreeViewModel, IIFWServicesClient
    {
        #region Fields

        protected String m_refName;
        protected String m_refIcon;
        protected ResourceModel m_refAssociatedResource;
        protected ModelsMashupModel m_refMashup;
        protected TemplatesCollectionModel m_refTemplatesModel;
        protected String m_strMashupSourceFile;

        #endregion
        #region Properties
        
        /// <summary>
        /// The locator of services
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }
         
        /// <summary>
        /// The name of the style.
        /// </summary>
        public String Name
        {
            get { return this.m_refName; }
            set
            {
                var refOldValue = this.m_refName;

                // A new value is applied only when it differs from the current one, so setting the
                // same value raises no notifications. The order is fixed: the field is stored,
                // then the handler runs, then the property notification, then the event.
                if (this.ValidateNameChange(refOldValue, value))
                {
                    this.m_refName = value;
                    this.HandleNameChanged(refOldValue, this.m_refName);
                    this.NotifyPropertyChanged("Name");
                    this.RaiseNameChanged(refOldValue, this.m_refName);
                }
            }
        }

        /// <summary>
        /// Represents the method that will handle the NameChanged event raised when the resource's Name property value changed.
        /// The new value has been correctly applied to the property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> NameChanged;

        /// <summary>
        /// Raises the NameChanged event.
        /// </summary>
        /// <param name="refOldValue">The property's value before the change.</param>
        /// <param name="refNewValue">The property's value after the change.</param>
        protected void RaiseNameChanged(String refOldValue, String refNewValue)
        {
            if (this.NameChanged != null)
                this.NameChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Verifies if the new value provided is valid. Can be overridded.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refRequestedValue">The new requested value of the property.</param>
        /// <returns>True if the requested property value is valid; false otherwise.</returns>
        protected virtual Boolean ValidateNameChange(String refOldValue, String refRequestedValue)
        {
            // Strings compare by value here, so an equal string is rejected. Overrides can add
            // rules but should keep this check to avoid needless events.
            return (refOldValue != refRequestedValue);

        }

        /// <summary>
        /// Handles the change of the Name property. Can be overridden. Do not call.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected virtual void HandleNameChanged(String refOldValue, String refNewValue)
        {
        }

        /// <summary>
        /// The icon path of the style
        /// </summary>
        public string Icon
        {
            get { return this.m_refIcon; }
            set
            {
                var refOldValue = this.m_refIcon;

                if (this.ValidateIconChange(refOldValue, value))
                {
                    this.m_refIcon = value;
                    this.HandleIconChanged(refOldValue, this.m_refIcon);
                    this.NotifyPropertyChanged("Icon");
                    this.RaiseIconChanged(refOldValue, this.m_refIcon);
                }
            }
        }

        /// <summary>
        /// Represents the method that will handle the IconChanged event raised when the resource's Icon property value changed.
        /// The new value has been correctly applied to the property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> IconChanged;

        /// <summary>
        /// Raises the IconChanged event.
        /// </summary>
        /// <param name="refOldValue">The property's value before the change.</param>
        /// <param name="refNewValue">The property's value after the change.</param>
        protected void RaiseIconChanged(String refOldValue, String refNewValue)
        {
            if (this.IconChanged != null)
                this.IconChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Verifies if the new value provided is valid. Can be overridded.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refRequestedValue">The new requested value of the property.</param>
        /// <returns>True if the requested property value is valid; false otherwise.</returns>
        protected virtual Boolean ValidateIconChange(String refOldValue, String refRequestedValue)
        {
            return (refOldValue != refRequestedValue);

        }

        /// <summary>
        /// Handles the change of the Icon property. Can be overridden. Do not call.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected virtual void HandleIconChanged(String refOldValue, String refNewValue)
        {
        }

        /// <summary>
        /// Returns the associated resource of the style.
        /// </summary>
        public ResourceModel AssociatedResource
        {
            get { return this.m_refAssociatedResource; }
            protected set
            {
                var refOldValue = this.m_refAssociatedResource;

                if (this.ValidateAssociatedResourceChange(refOldValue, value))
                {
                    this.m_refAssociatedResource = value;
                    this.HandleAssociatedResourceChanged(refOldValue, this.m_refAssociatedResource);
                    this.NotifyPropertyChanged("AssociatedResource");
                    this.RaiseAssociatedResourceChanged(refOldValue, this.m_refAssociatedResource);

                }
            }
        }

        /// <summary>
        /// Represents the method that will handle the AssociatedResourceChanged event raised when the resource's AssociatedResource property value changed.
        /// The new value has been correctly applied to the property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ResourceModel> AssociatedResourceChanged;

        /// <summary>
        /// Raises the AssociatedResourceChanged event.
        /// </summary>
        /// <param name="refOldValue">The property's value before the change.</param>
        /// <param name="refNewValue">The property's value after the change.</param>
        protected void RaiseAssociatedResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
            if (this.AssociatedResourceChanged != null)
                this.AssociatedResourceChanged(this, new IFWPropertyChangedEventArgs<ResourceModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Verifies if the new value provided is valid. Can be overridded.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refRequestedValue">The new requested value of the property.</param>
        /// <returns>True if the requested property value is valid; false otherwise.</returns>
        protected virtual Boolean ValidateAssociatedResourceChange(ResourceModel refOldValue, ResourceModel refRequestedValue)
        {
            // ResourceModel is compared with != , which is reference equality unless that type
            // overloads the operator.
            return (refOldValue != refRequestedValue);

        }

        /// <summary>
        /// Handles the change of the AssociatedResource property. Can be overridden. Do not call.
        /// </summary>
        /// <param name="refOldValue">The old value of the property.</param>
        /// <param name="refNewValue">The new value of the property.</param>
        protected virtual void HandleAssociatedResourceChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
        }

        /// <summary>
        /// The path to the mashup file containing the style
        /// </summary>
        public String MashupSourceFile
        {
            get
            {
                return m_strMashupSourceFile;
            }
        }

        /// <summary>
        /// Contains the style content
        /// </summary>
        public ModelsMashupModel Mashup
        {
            get
            {
                if (IsMashup)
                {
                    if (m_refMashup == null)
                    {
                        m_refMashup = LoadMashup(m_strMashupSourceFile);
                    }
                    return m_refMashup;
                }
                return null;
            }
        }

        /// <summary>
        /// Indicates if the style is a mashup style.
        /// </summary>
        public Boolean IsMashup
        {
            get
            {
                return (!String.IsNullOrEmpty(m_strMashupSourceFile));
            }
        }

        /// <summary>
        /// Indicates if the style is created by the user
        /// </summary>
        public Boolean IsCustom
        {
            get
            {
                // Every style that has no source file counts as custom, including one built from a
                // resource declared in the presentation.
                return !IsMashup;
            }
        }

        /// <summary>
        /// The collection of templates of the style
        /// </summary>
        public TemplatesCollectionModel Templates
        {
            get
            {
                // For mashup 3.0
                if (m_refTemplatesModel != null)
                {
                    return m_refTemplatesModel;
                }                
                // For mashup >= 4.0
                else if (AssociatedResource != null)
                {
                    return AssociatedResource.Templates;
                }
                // For mashup <= 3.0
                else if (Mashup != null) 
                {
                    // Lazily caches the style resource's templates, so later reads take the first
                    // branch and stop touching the mashup. The lookup picks the first root whose
                    // resource has type "style"; when none exists the getter returns null every
                    // time.
                    var mashup = Mashup.Roots.OfType<MashupResourceModel>().FirstOrDefault(model => model.Resource != null && model.Resource.Type == "style");
                    if (mashup != null)
                    {
                        m_refTemplatesModel = mashup.Resource.Templates;
                        return m_refTemplatesModel;
                    }
                }
                return null;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Create an style model from a mashup file hosting the style.
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <param name="styleFilePath"></param>
        /// <param name="strStylesDirectory"></param>
        public ExperienceStyleModel(IIFWServicesLocator servicesLocator, String styleFilePath, string strStylesDirectory)
        {
            this.ServicesLocator = servicesLocator;
            // Setting the source file is what makes IsMashup true, and it must happen before
            // Mashup is read below. The name is written to the field directly, so no change
            // notification or NameChanged event is raised during construction.
            m_strMashupSourceFile = styleFilePath;
            if (Mashup == null)
            {
                return;
            }
            // Create the style from mashup file (local)
            var mashup = Mashup.Roots.OfType<MashupResourceModel>().FirstOrDefault(model => model.Resource != null && model.Resource.Type == "style");
            if (mashup != null)
            {
                m_refName = mashup.Resource.DefaultValue.Data as String;
            }

            // Icon
            if (!String.IsNullOrEmpty(Mashup.Icon))
            {
                String name = System.IO.Path.GetFileName(Mashup.Icon);
                // The icon is looked up by file name only under <stylesDirectory>/<style
                // name>/Data/Icons. For example, an icon "x/a.png" in style "Blue" under "C:\S"
                // resolves to "C:\S\Blue\Data\Icons\a.png". Path.Combine throws if the name is
                // null, and the icon is left unset when the file is absent.
                String iconPath = System.IO.Path.Combine(strStylesDirectory, m_refName, "Data", "Icons", name);
                if (System.IO.File.Exists(iconPath))
                {
                    Icon = iconPath;
                }
            }
        }

        /// <summary>
        /// Create an style model from a pres-declared style.
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <param name="name"></param>
        /// <param name="templates"></param>
        public ExperienceStyleModel(IIFWServicesLocator servicesLocator, String name, TemplatesCollectionModel templates)
        {
            this.ServicesLocator = servicesLocator;

            // This goes through the setter, so ValidateNameChange and the change events run. A
            // null name equals the initial null and is ignored.
            Name = name;

            // Associate resource
            m_refTemplatesModel = templates;
        }

        /// <summary>
        /// Create a mashup style model from a pres-declared style
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <param name="resource"></param>
        public ExperienceStyleModel(IIFWServicesLocator servicesLocator,  ResourceModel resource)
        {
            this.ServicesLocator = servicesLocator;

            Name = resource.DefaultValue.Data as String;

            // A resource is associated to the style
            m_refTemplatesModel = resource.Templates;
            AssociatedResource = resource;

            // Icon
            if (resource.Dependencies.Count == 1 && resource.Dependencies[0] != null && resource.Dependencies[0].URI != null && resource.Dependencies[0].URI.Data != null)
            {
                Icon = resource.Dependencies[0].URI.Data.ToString();
            }
        }


        #endregion

        #region Methods

        #region Utils
         
        protected ModelsMashupModel LoadMashup(String path)
        {
            try
            {
                Xml.Deserializer deserializer = new Xml.Deserializer();
                deserializer.DeserializeFile(path, true);
                ModelsMashupModel mashup = deserializer.ModelsMashup;
                // Relative Path for OriginalLocalPath
                if (mashup != null)
                {
                    if (mashup.OriginalLocalPath != null)
                    {
                        // Relative paths stored in the file are resolved against the directory of
                        // the style file and normalised with GetFullPath. Absolute paths are kept
                        // as they are.
                        Uri refUri = new Uri(mashup.OriginalLocalPath, UriKind.RelativeOrAbsolute);
                        if (!refUri.IsAbsoluteUri)
                        {
                            string refAbsolutePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), refUri.OriginalString);
                            mashup.OriginalLocalPath = System.IO.Path.GetFullPath(refAbsolutePath);
                        }
                    }
                    if (mashup.OriginalDataPath != null)
                    {
                        Uri refUri = new Uri(mashup.OriginalDataPath, UriKind.RelativeOrAbsolute);
                        if (!refUri.IsAbsoluteUri)
                        {
                            string refAbsolutePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), refUri.OriginalString);
                            mashup.OriginalDataPath = System.IO.Path.GetFullPath(refAbsolutePath);
                        }
                    }
                    if (mashup.Icon != null)
                    {
                        Uri refUri = new Uri(mashup.Icon, UriKind.RelativeOrAbsolute);
                        if (!refUri.IsAbsoluteUri)
                        {
                            string refAbsolutePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), refUri.OriginalString);
                            mashup.Icon = System.IO.Path.GetFullPath(refAbsolutePath);
                        }
                    }
                    // Upgrade the mashup --> for example for style v3 -> v4
                    if (ServicesLocator.HasService<SellaNex.Presentation.ViewModel.Bridge.IPresentationBridgeService>())
                    {
                        var experienceBridgeService = ServicesLocator.Resolve<SellaNex.Presentation.ViewModel.Bridge.IPresentationBridgeService>();
                        experienceBridgeService.Upgrade(mashup);
                    }
                }
                return mashup;
            }
            catch (Exception ex)
            {
                // Any failure, including in deserialisation or upgrade, is logged and turned into
                // a null result rather than thrown.
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while loading style '" + path + "'.", ex);
            }
            return null;
        }

        #endregion

        #region Public
        /// <summary>
        /// Utility method that creates a mashup injector to checks if the style is already created
        /// </summary>
        /// <returns></returns>
        protected List<ResourceModel> CheckAndInjectStyle()
        {
            // If not already in current presentation inject it
            if (AssociatedResource == null)
            {
                PresentationModel currentPresentation = this.ServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                // For mashup file
                if (IsMashup)
                {
                    MashupInjector injector = new MashupInjector(this.ServicesLocator, Mashup);
                    injector.ReplaceRootExternalAssetWithTargets = true;
                    injector.ReplaceRootResourceWithTargets = true;
                    List<SellaNex.Presentation.Model.Common.AbstractModel> injectedModels = injector.Inject(currentPresentation, null);
                    // Find the style resource ref 
                    var res = injectedModels.OfType<SellaNex.Presentation.Model.Resources.ResourceModel>().FirstOrDefault(model => model.Type == "style");
                    if (res != null)
                    {
                        this.AssociatedResource = res;
                    }
                    // The loaded mashup is dropped once injected so the injected models are not
                    // reused; a later read of Mashup loads and upgrades the file again. Because
                    // AssociatedResource is now set, Templates no longer falls back to it.
                    m_refMashup = null;
                    // Only mashup injection returns anything: the injected "uri" resources. The
                    // non-mashup branch and the already-associated case both return null, so
                    // callers must accept null.
                    return injectedModels.OfType<SellaNex.Presentation.Model.Resources.ResourceModel>().Where(model => model.Type == "uri").ToList();
                }
                // Not Present && Not mashup file --> we did not create it yet
                else
                {
                    // A custom style gets a new style resource in the current presentation that
                    // shares this style's template collection rather than a copy.
                    ResourceModel rsrcStyle = currentPresentation.AddStyleResource(Name, "");
                    rsrcStyle.Templates = Templates;
                    AssociatedResource = rsrcStyle;
                }
            }
            return null;
        }
        
        public PropertyValueModel GetPropertyValue(String propertyName, PartEnumType propertyType)
        {
            // Reading Templates may load the mashup file.
            if (this.Templates == null)
            {
                return null;
            }

            // The search returns the value from the first set-property action whose nested
            // property matches both name and type, in template order then action order. Non-asset
            // templates are skipped, and null means no match.
            foreach (VisualTemplateModel template in Templates.Templates)
            {
                var assetTemplate = template as AssetTemplateModel;
                if(assetTemplate != null)
                {
                    foreach (TemplateActionModel<AssetModel> action in assetTemplate.Actions)
                    {
                        var setAction = action as AssetTemplateSetPropertyActionModel;
                        if (setAction != null && setAction.NestedProperty != null)
                        {
                            if (setAction.NestedProperty.Type == propertyType && setAction.NestedProperty.Name == propertyName)
                            {
                                return setAction.NestedProperty.Value;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the style to a visual model.
        /// </summary>
        /// <param name="visual"></param>
        public void Apply(VisualModel visual)
        {
            // The style is injected before its resource is checked, so applying it can add
            // resources to the current presentation even when applying fails.
            CheckAndInjectStyle();

            // Check style resource
            if (AssociatedResource == null)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No associated resource for the style '" + Name + "'. The style can't be applied.", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return;
            }

            // The visual refers to the shared style resource instead of receiving a copy of the
            // templates, so later edits to that resource affect every element using it.
            visual.Templates = new ResourcePropertyValueModel()
            {
                Resource = this.AssociatedResource
            };
        }


        /// <summary>
        /// Applies the style to a presentation.
        /// </summary>
        /// <param name="presentation"></param>
        public void Apply(PresentationModel presentation)
        {
            // Injection always targets the current presentation from IPlayerNamingService, which
            // may not be the presentation passed in.
            CheckAndInjectStyle();

            // Check style resource
            if (AssociatedResource == null)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "No associated resource for the style '" + Name + "'. The style can't be applied.", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                return;
            }

            presentation.Templates = new ResourcePropertyValueModel()
            {
                Resource = this.AssociatedResource
            };
        }

        public List<ResourceModel> InjectStyle()
        {
            return CheckAndInjectStyle();
        }

        /// <summary>
        /// Associates a resource to the style.
        /// </summary>
        /// <param name="resourceModel"></param>
        public void AssociateToResource(ResourceModel resourceModel, Boolean bForceTemplatesRefresh = false)
        {
            // A style can be bound to a resource only once. Call CleanUp first to rebind. Passing
            // null is allowed and leaves the style unbound.
            if (AssociatedResource != null)
            {
                throw new InvalidOperationException("A style can't be associated to more than one resource.");
            }

            this.AssociatedResource = resourceModel;
            // Without the flag, templates cached earlier keep priority over the new resource's
            // templates in Templates.
            if (bForceTemplatesRefresh
                && this.AssociatedResource != null
                && this.AssociatedResource.Templates != null)
            {
                this.m_refTemplatesModel = this.AssociatedResource.Templates;
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void CleanUp()
        {
            // Clearing the association raises the change events, and the next Apply injects the
            // style again.
            AssociatedResource = null;
        }

        /// <summary>
        /// Destruct all links and references on the object, so it can be removed
        /// </summary>
        public override void Dispose()
        {
            CleanUp();
            // The order of these steps is needed: CleanUp runs first so the change events fire
            // while the object is still intact, and the caches are cleared before the base
            // teardown.
            m_refMashup = null;
            m_refTemplatesModel = null;
            base.Dispose();
        }
        #endregion // !Public
        #endregion // !Methods
    }
}
