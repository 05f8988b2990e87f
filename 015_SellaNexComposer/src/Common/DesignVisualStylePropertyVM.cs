/*
 * Presents and edits a visual model's visual style (its Visual and Style strings) as a design
 * property value. The owner model's StyleChanged and VisualChanged events trigger UpdateValue,
 * which rebuilds Value from the design composite's style definition; SetValue goes the other way
 * and writes Style and Visual to the model. For collection models, SetValue also renames
 * predefined collections, adds or removes the InitialWidth/InitialHeight properties around the
 * "Group" view, and reassigns item containers. m_bIgnoreModelVisualChanges stops the model events
 * from calling UpdateValue while SetValue is writing the model. Each design composite or property
 * fetched from the manager under a string tag is released with RemoveReference using that same
 * tag.
 */
using System;
using System.Globalization;
using System.Linq;

using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Property view-model whose value wraps an AbstractDesignVisualStyleDefinition (explicit) or a
    /// default value, kept in step with the owner model's Visual and Style.
    /// </summary>
    public class DesignVisualStylePropertyVM : DesignCompositePropertyVM
    {
        #region Attributes

        /// <summary>
        /// Boolean which checks if we should ignore the model changes
        /// </summary>        
        protected bool m_bIgnoreModelVisualChanges;
        /// <summary>
        /// Indicates whether the value changed notification should be sent
        /// </summary>
        protected bool m_bIgnoreValueChanges;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignVisualStylePropertyVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refOwnerModel">The reference owner model.</param>
        /// <param name="refDefinition">The reference definition.</param>
        public DesignVisualStylePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignVisualStylePropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs when the owner's Visual changes, including changes made by SetValue. In that case
        /// the value is not rebuilt, but the model cleaner still runs over the whole presentation
        /// model.
        /// </summary>
        protected void OnVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // SetValue raises this flag before writing refModel.Visual, so a change it made itself
            // does not re-read the value partway through the write.
            if (!this.m_bIgnoreModelVisualChanges)
                UpdateValue();

            //Clean model, due to potential datasources adataters removal on XmlModelStyle loading
            var modelCleaner = new ModelCleaner(this.ServicesLocator,
                                                this.ServicesLocator.Resolve<IPresentationService>().PresentationModel);
            modelCleaner.Process();
        }

        /// <summary>
        /// Same suppression rule as OnVisualChanged. A style change only refreshes the value and
        /// does no model cleaning.
        /// </summary>
        protected void OnStyleChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            if (!this.m_bIgnoreModelVisualChanges)
                UpdateValue();
        }

        /// <summary>
        /// Moves both event subscriptions from the old owner to the new one. Only
        /// ContainableVisualModel owners are wired, so other owners never push updates through
        /// these handlers.
        /// </summary>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // Base handling runs first, so OwnerModel already refers to the new owner when
            // UpdateValue reads it below.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            // Remove old value changed handler
            if (refOldValue != null && refOldValue is ContainableVisualModel)
            {
                (refOldValue as ContainableVisualModel).StyleChanged -= OnStyleChanged;
                (refOldValue as ContainableVisualModel).VisualChanged -= OnVisualChanged;
            }

            // Add value changed handler
            if (refNewValue != null && refNewValue is ContainableVisualModel)
            {
                (refNewValue as ContainableVisualModel).StyleChanged += OnStyleChanged;
                (refNewValue as ContainableVisualModel).VisualChanged += OnVisualChanged;
            }
            // Refreshes whatever the new owner is. A null or non-VisualModel owner ends with Value
            // set to null.
            UpdateValue();
        }

        /// <summary>
        /// The style definition is looked up again after the definition changes, because the value
        /// is derived from the definition and the owner together.
        /// </summary>
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            // Update value
            UpdateValue();
        }

        /// <summary>
        /// Any non-null value counts as valid. SetValue depends on this, so a null argument makes
        /// SetValue do nothing at all.
        /// </summary>
        public override bool CheckValueValid(DesignValueVM refValue)
        {
            // Return 
            return (refValue != null);
        }

        /// <summary>
        /// Updates the value.
        /// </summary>
        protected void UpdateValue()
        {
            // Only VisualModel owners carry a visual style. Any other owner, or none, clears Value
            // in the final else branch.
            if (OwnerModel != null && OwnerModel is VisualModel)
            {
                var refModel = OwnerModel as VisualModel;

                //get autoset visual style and autoset it
                var designVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refModel, "DVSP_UV");
                // The composite was taken under the "DVSP_UV" tag and is released under the same
                // tag once both branches below have run.
                if (designVM != null)
                {
                    bool bIsAutoSetVisualStyle;
                    // Gives the style definition to display and, through the out flag, whether
                    // that style must be applied to the model instead of only being shown.
                    AbstractDesignVisualStyleDefinition designVSDef = (designVM as DesignLocalVisualVM).GetDesignVisualStyleDefinition(out bIsAutoSetVisualStyle, true);

                    // Auto-set branch: the model itself is changed through SetValue rather than
                    // only mirrored into Value.
                    if (bIsAutoSetVisualStyle)
                    {
                        // The write is queued on the main thread and runs after UpdateValue
                        // returns. The lambda captures designVSDef, so it applies the definition
                        // found now, even if the composite has been released by then.
                        ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread( // delayed set value => model / view coherence for visual style
                            () =>
                            {
                                // The queued action can run after this view-model has been
                                // disposed. In that case nothing is written to the model.
                                if (!m_bHasBeenDisposed)
                                {
                                    var designValueVm = new DesignExplicityValueVM(designVSDef);
                                    // Starting and stopping recording around SetValue groups its
                                    // Style, Visual, name and property edits into one undoable
                                    // "Autoset visual style" action.
                                    UndoHelper.TryStartActionRecording(ServicesLocator, "Autoset visual style");
                                    SetValue(designValueVm);
                                    UndoHelper.TryStopActionRecording(ServicesLocator);
                                }
                            });
                    }
                    else
                    {
                        // Mirror-only branch: Value is replaced to match the model and nothing is
                        // written back. The flag stays raised only around these assignments.
                        m_bIgnoreValueChanges = true;

                        if (designVSDef != null)
                        {
                            Value = new DesignExplicityValueVM(designVSDef);
                        }
                        else
                        {
                            // No definition resolved, so the model shows the default value rather
                            // than an explicit style.
                            Value = new DesignDefaultValueVM();
                        }

                        m_bIgnoreValueChanges = false;
                    }

                    designVM.RemoveReference("DVSP_UV");
                }
                else
                {
                    // No design composite exists for the model, so the default value is shown
                    // under the same flag.
                    m_bIgnoreValueChanges = true;
                    Value = new DesignDefaultValueVM();
                    m_bIgnoreValueChanges = false;
                }
            }
            else
            {
                // Unlike the other branches, this assignment is not wrapped in
                // m_bIgnoreValueChanges.
                Value = null;
            }
        }
        
        /// <summary>
        /// Applies a chosen value to the owner model. A DesignExplicityValueVM must wrap an
        /// AbstractDesignVisualStyleDefinition, otherwise it throws. A DesignDefaultValueVM clears
        /// Style and Visual. Any other value type leaves the model untouched.
        /// </summary>
        public override void SetValue(DesignValueVM refProperty)
        {
            if (CheckValueValid(refProperty) && OwnerModel != null && OwnerModel is VisualModel)
            {
                var refModel = OwnerModel as VisualModel;

                // Raised for the whole write, so the StyleChanged and VisualChanged events that
                // the model raises below do not call UpdateValue. It is cleared at the end of the
                // method.
                m_bIgnoreModelVisualChanges = true;

                // The old view name and the new one are compared below to detect a change of
                // collection view. The new name stays null unless an explicit definition with a
                // ViewName was passed.
                var strOldViewName  = (OwnerModel as VisualModel).Visual;
                string strNewViewName = null;
                if (refProperty != null && refProperty is DesignExplicityValueVM && (refProperty as DesignExplicityValueVM).ExplicitValue != null &&
                    (refProperty as DesignExplicityValueVM).ExplicitValue is AbstractDesignVisualStyleDefinition && ((refProperty as DesignExplicityValueVM).ExplicitValue as AbstractDesignVisualStyleDefinition).ViewName != null)
                {
                    strNewViewName = ((refProperty as DesignExplicityValueVM).ExplicitValue as AbstractDesignVisualStyleDefinition).ViewName;
                }

                if (refProperty is DesignExplicityValueVM)
                {
                    if ((refProperty as DesignExplicityValueVM).ExplicitValue is AbstractDesignVisualStyleDefinition)
                    {
                        // The definition supplies Name, StyleName and ViewName, which are all
                        // written to the model below.
                        var refValue = (refProperty as DesignExplicityValueVM).ExplicitValue as AbstractDesignVisualStyleDefinition;

                        // Set value
                        Value = refProperty;

                        // Unselect all
                        ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);

                        // Renaming applies only to collections with no
                        // DataSourceCollectionItemProviderModel provider. It happens when the
                        // "HasBeenRenamed" extension is missing, empty, or not parseable as true.
                        // For example, "True" blocks renaming, while "yes" fails TryParse and
                        // leaves the flag false, so the model is renamed.
                        var hasBeenRenamedFlag = false;

                        //rename predefined collectionvisual model in a friendly manner immediately:
                        //the name of predefined collection visual should be always by a wala part,
                        //and this is not possible any more on mto 2 application, because the constructor
                        //and explicit named value must be defined by a script.
                        //so, we need to apply the renaming operation here.
                        if (refModel is CollectionModel && (refModel as CollectionModel).Providers.OfType<DataSourceCollectionItemProviderModel>().Count() <= 0)
                        {
                            //if model has not been renamed yet
                            hasBeenRenamedFlag = false;
                            // Only the first extension named "HasBeenRenamed" is read.
                            if (
                                OwnerModel.ComposerExtensions.FirstOrDefault(item => item.Name == "HasBeenRenamed") is
                                ComposerExtensionModel hasBeenRenamedExtension && !string.IsNullOrEmpty(hasBeenRenamedExtension.Value))
                            {
                                // When parsing fails, TryParse sets the flag to false, so an
                                // unparseable value allows renaming.
                                bool.TryParse(hasBeenRenamedExtension.Value, out hasBeenRenamedFlag);
                            }
                            if (!hasBeenRenamedFlag)
                            {
                                //rename model if not already done
                                if (!string.IsNullOrEmpty(refValue.Name))
                                    refModel.Name = refValue.Name;
                            }
                        }

                        // update models Style for special CollectionModelTag                        
                        var refCollectionmodel = OwnerModel as CollectionModel;
                        // Group size properties are adjusted before Style and Visual are written.
                        // For example, "Group" to "List" deletes InitialWidth/InitialHeight,
                        // "List" to "Group" resets them, and "Group" to "Group" is skipped because
                        // the names are equal.
                        if (refCollectionmodel != null && strOldViewName != strNewViewName)
                        {
                            // case 1: collection style Group to another one
                            if (strOldViewName == "Group")
                            {
                                DeleteInitialGroupSize(OwnerModel as CollectionModel);
                            }
                            // case 2: any collection style to group style
                            if (refValue.ViewName == "Group")
                            {
                                ResetInitialGroupSize(OwnerModel as CollectionModel);
                            }
                        }

                        // Set style
                        refModel.Style = refValue.StyleName;

                        // Set visual
                        refModel.Visual = refValue.ViewName;

                        //update container for item collection:
                        if (refCollectionmodel != null && strOldViewName != strNewViewName)
                        {
                            // Runs after Visual has been set, passing the new view name so each
                            // item gets the default container for that collection view.
                            UpdateItemContainers(refCollectionmodel, refValue.ViewName);
                        }

                        // Reselect
                        ServicesLocator.Resolve<ISelectionService>().Select(refModel, false);
                    }
                    else
                    {
                        // An explicit value that does not wrap a visual style definition is
                        // rejected. When this happens, m_bIgnoreModelVisualChanges is not cleared
                        // by this method.
                        throw new Exception("Invalid Visual value !");
                    }
                        
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    // Erase value
                    Value = null;

                    // Erase style and visual
                    refModel.Style = null;
                    // Once Visual is cleared, the collection-specific steps of the explicit branch
                    // (group sizes, containers) do not run here.
                    refModel.Visual = null;
                }

                m_bIgnoreModelVisualChanges = false;
            }
        }

        /// <summary>
        /// For each VisualCollectionItemProviderModel in the collection, builds a property set that
        /// places its item at the default position in the collection and applies it to the item's
        /// design composite. The container is overridden with the default container for the new
        /// collection view when the item definition reports one. Other provider types are skipped.
        /// </summary>
        private void UpdateItemContainers(CollectionModel refCollectionModel, string strNewCollectionViewName)
        {
            if (refCollectionModel == null)
                return;

            // Released with the "DVSP_UIC_1" tag at the end of the method. Each item's composite
            // uses its own "DVSP_UIC_2" tag and is released inside the loop.
            var designLocalCollectionModel = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "DVSP_UIC_1");
            if (designLocalCollectionModel != null)
            {
                var itemProviders = refCollectionModel.Providers;
                foreach (var provider in itemProviders)
                {
                    if (provider is VisualCollectionItemProviderModel)
                    {
                        var refItemModel = (provider as VisualCollectionItemProviderModel).Visual;
                        var designLocalItemModelVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refItemModel, "DVSP_UIC_2") as DesignLocalContainableVisualVM;
                        var containerName = (designLocalItemModelVM.Definition as DesignLocalContainableVisualDefinitionVM).GetDefaultContainerForCollection(strNewCollectionViewName);
                        var initPropSet = ServicesLocator.Resolve<IVisualConfigurationService>().ConfigureItemAddedAtDefaultPosition(designLocalCollectionModel as DesignLocalVisualVM, refItemModel);
                        // A null container name leaves the container chosen by the configuration
                        // service as it is.
                        if (containerName != null)
                        {
                            initPropSet.Container = containerName;
                        }
                        designLocalItemModelVM.ApplyPropertiesSet(initPropSet);
                        designLocalItemModelVM.RemoveReference("DVSP_UIC_2");
                    }
                }
            }
            // The null-conditional call also covers the case where no composite was found.
            designLocalCollectionModel?.RemoveReference("DVSP_UIC_1");
        }
        #region Special collection visual treatments

        /// <summary>
        /// restore initial width and height to next parent group which has initial group size, or to the collection size if none found
        /// this method should be called when the collection visual is changed from a group collection visual to something else
        /// </summary>
        /// <param name="refCollectionModel">WARNING: the collection model should have the new collection view name</param>
        /// <returns></returns>
        private void ResetInitialGroupSize(CollectionModel refCollectionModel)
        {
            // Takes the nearest ancestor collection's View/ItemWidth and View/ItemHeight as the
            // group size. If either of those is 0 or missing, it uses the collection's own Width
            // and Height instead. It then adds InitialWidth and InitialHeight when they are
            // absent.
            if (refCollectionModel == null)
                return;

            //find a parent collection with group style
            double dParentGroupWidth = 0;
            double dParentGroupHeight = 0;

            // Only the nearest CollectionModel ancestor is checked; higher ancestors are not
            // searched.
            var parentCollection = refCollectionModel.FindAncestor<CollectionModel>(false);
            if (parentCollection != null)
            {
                // The composite and both binding-path properties share the "DVSP_RIGS" tag, and
                // each one is released separately below.
                var designParent = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(parentCollection, "DVSP_RIGS");
                if (designParent != null)
                {
                    var designWidthProp = designParent.GetPropertyForBindingPath("View/ItemWidth", "DVSP_RIGS");
                    var designHeightProp = designParent.GetPropertyForBindingPath("View/ItemHeight", "DVSP_RIGS");
                    if (designWidthProp != null)
                    {
                        if (designWidthProp.CurrentValue != null)
                            dParentGroupWidth = Convert.ToDouble(designWidthProp.CurrentValue);
                        designWidthProp.RemoveReference("DVSP_RIGS");
                    }
                    if (designHeightProp != null)
                    {
                        if (designHeightProp.CurrentValue != null)
                            dParentGroupHeight = Convert.ToDouble(designHeightProp.CurrentValue);
                        designHeightProp.RemoveReference("DVSP_RIGS");
                    }
                }
                designParent?.RemoveReference("DVSP_RIGS");
            }

            // If either dimension is 0, both are replaced, so a parent size of 120 by 0 falls back
            // entirely to the collection's own Width and Height, each read through
            // GetDoubleValueForProperty.
            if (dParentGroupWidth == 0 || dParentGroupHeight == 0) //if not, apply group size of current collection size
            {
                var widthModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "Width");
                dParentGroupWidth = this.GetDoubleValueForProperty(widthModel, "Width");
                var heightModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "Height");
                dParentGroupHeight = this.GetDoubleValueForProperty(heightModel, "Height");
            }
            else //if width and height are found, then set it on the collection as width and height (in case it's absent)
            {
                // With a parent size such as 120 by 80, the collection's Width and Height become
                // explicit values "120" and "80". Missing properties are created as CV_EXPLICIT,
                // and existing values are overwritten.
                var widthModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "Width");
                var heightModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "Height");
                if (widthModel == null)
                {
                    widthModel = new PropertyModel { Name = "Width", Type = PartEnumType.CV_EXPLICIT };
                    refCollectionModel.Properties.Add(widthModel);
                }
                if (heightModel == null)
                {
                    heightModel = new PropertyModel { Name = "Height", Type = PartEnumType.CV_EXPLICIT };
                    refCollectionModel.Properties.Add(heightModel);
                }
                // Invariant culture keeps the decimal separator fixed, so 120.5 is stored as
                // "120.5" whatever the current culture.
                widthModel.Value = new ValuePropertyValueModel { ExplicitValue = dParentGroupWidth.ToString(CultureInfo.InvariantCulture) };
                heightModel.Value = new ValuePropertyValueModel { ExplicitValue = dParentGroupHeight.ToString(CultureInfo.InvariantCulture) };
            }

            //set InitialWidth and InitialHeight as properties in model (if it doesn't exist) 
            if (dParentGroupWidth > 0)
            {
                // InitialWidth is added only when the width is positive and no InitialWidth
                // property exists yet. An existing one keeps its old value.
                var initWidthModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "InitialWidth");
                if (initWidthModel == null)
                {
                    var initialWidthValueModel = new ValuePropertyValueModel { ExplicitValue = dParentGroupWidth.ToString() };
                    var initialWidthPropModel = new PropertyModel { Name = "InitialWidth", Type = PartEnumType.SYSTEM, Value = initialWidthValueModel };
                    refCollectionModel.Properties.Add(initialWidthPropModel);
                }
            }
            // Same rule for InitialHeight: a size of 0 or an existing property means nothing is
            // added.
            if (dParentGroupHeight > 0)
            {
                var initHeightModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "InitialHeight");
                if (initHeightModel == null)
                {
                    var initialHeightValueModel = new ValuePropertyValueModel { ExplicitValue = dParentGroupHeight.ToString() };
                    var initialHeightPropModel = new PropertyModel { Name = "InitialHeight", Type = PartEnumType.SYSTEM, Value = initialHeightValueModel };
                    refCollectionModel.Properties.Add(initialHeightPropModel);
                }
            }
        }

        /// <summary>
        /// Undoes ResetInitialGroupSize by removing InitialWidth and InitialHeight. Only the first
        /// property with each name is removed, and absent properties are ignored.
        /// </summary>
        private void DeleteInitialGroupSize(CollectionModel refCollectionModel)
        {
            if (refCollectionModel == null)
                return;

            var initWidthModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "InitialWidth");
            if (initWidthModel != null)
                refCollectionModel.Properties.Remove(initWidthModel);
            var initHeightModel = refCollectionModel.Properties.FirstOrDefault(x => x.Name == "InitialHeight");
            if (initHeightModel != null)
                refCollectionModel.Properties.Remove(initHeightModel);
        }

        /// <summary>
        /// Reads a property as a double and returns 0 for a null property, a null value, a text
        /// that cannot be parsed, or an unsupported value kind. A visual value is followed into its
        /// composite's property of the same name. For example, Width → VisualPropertyValueModel →
        /// composite property Width "250" gives 250.
        /// </summary>
        private double GetDoubleValueForProperty(PropertyModel refPropertyModel, string refPropertyName)
        {
            if (refPropertyModel == null)
                return 0;

            if (refPropertyModel.Value != null)
            {
                if (refPropertyModel.Value is ValuePropertyValueModel)
                {
                    double dValue = 0;
                    // The explicit text is parsed with invariant culture and NumberStyles.Any. A
                    // parse failure falls through to the final return of 0.
                    if (IFWMathHelper.TryConvertToDouble((refPropertyModel.Value as ValuePropertyValueModel).ExplicitValue, out dValue, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        return dValue;
                    }
                }
                else if (refPropertyModel.Value is VisualPropertyValueModel)
                {
                    var data = (refPropertyModel.Value as VisualPropertyValueModel).Data;
                    if (data is CompositeModel)
                    {
                        var subProperies = (data as CompositeModel).Properties;
                        var subPropertyModel = subProperies.Where(x => x.Name == refPropertyName).FirstOrDefault();
                        // Recursion continues through nested visual values until it reaches an
                        // explicit value, a missing property, or an unsupported kind.
                        return this.GetDoubleValueForProperty(subPropertyModel, refPropertyName);
                    }
                    // else not supported for now
                }
                // else not supported for now
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// This property can never be removed; every removal request throws.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        /// <summary>
        /// Only base disposal runs. A main-thread action already queued by UpdateValue checks
        /// m_bHasBeenDisposed before writing to the model.
        /// </summary>
        public override void Dispose()
        {
            // Dispose base
            base.Dispose();
        }
        #endregion
    }
}
