/*
 * Keeps a group's design-time height in step with its children and with a stored "InitialHeight"
 * entry on the owner model. Setting an explicit height either scales each child's Y and Height by
 * the ratio of new to old height, or moves children by the height difference when content sizing
 * is turned off and resizing follows the lower bound. During a continuous change such as a drag,
 * InitializeContinueousPropertyChange snapshots the group and child geometry and opens continuous
 * changes on the child properties. Each update is then computed from that snapshot rather than
 * from the last intermediate value, and EndContinueousPropertyChange closes and releases what the
 * start opened.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Services;
using SellaNex.Maths;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SellaNex.Composer.Common
{
    #region Layout height

    /// <summary>
    /// Height property view model for a group whose owner is expected to be a CollectionModel; it
    /// also reports through IContentImpactingSizeProperty whether its changes may alter the
    /// children.
    /// </summary>
    public class DesignGroupLayoutHeightPropertyVM : DesignModelPropertyVM, IContentImpactingSizeProperty
    {
        /// <summary>
        /// Backing field for DontImpactContentSize; when false, height changes scale the children
        /// proportionally.
        /// </summary>
        protected bool m_refDontImpactContentSize;
        /// <summary>
        /// Backing field for IsResizingPerLowerBound; consulted only when DontImpactContentSize is
        /// true and a snapshot exists.
        /// </summary>
        protected bool m_refIsResizingPerLowerBound;
        /// <summary>
        /// Snapshot created by InitializeContinueousPropertyChange and cleared by
        /// EndContinueousPropertyChange; when non-null, UpdateChildrenHeight takes its reference
        /// values from here instead of from the live properties.
        /// </summary>
        internal InitialPropertiesStore m_refInitialPropertiesStore;
        #region IContentImpactingSizeProperty Members

        /// <summary>
        /// Raises a change notification only when the value actually differs, so assigning the same
        /// value is silent.
        /// </summary>
        public bool DontImpactContentSize
        {
            get { return m_refDontImpactContentSize; }
            set
            {
                if (m_refDontImpactContentSize != value)
                {
                    m_refDontImpactContentSize = value;
                    NotifyPropertyChanged("DontImpactContentSize");
                }
            }
        }

        #endregion

        #region IContentImpactingSizeProperty Members

        /// <summary>
        /// Like DontImpactContentSize, notifies only on an actual change.
        /// </summary>
        public bool IsResizingPerLowerBound
        {
            get { return m_refIsResizingPerLowerBound; }
            set
            {
                if (m_refIsResizingPerLowerBound != value)
                {
                    m_refIsResizingPerLowerBound = value;
                    NotifyPropertyChanged("IsResizingPerLowerBound");
                }
            }
        }

        #endregion

        /// <summary>
        /// Geometry captured at the start of a continuous change: the group height, each child's
        /// starting Y and Height keyed by the child visual, and the child properties whose
        /// continuous change was opened and which need closing later.
        /// </summary>
        internal class InitialPropertiesStore
        {
            #region Properties

            public double Height
            {
                get;
                set;
            }

            public Dictionary<ContainableVisualModel, double> ChildrenToInitialHeight
            {
                get;
                set;
            }
            public Dictionary<ContainableVisualModel, double> ChildrenToInitialY
            {
                get;
                set;
            }
            /// <summary>
            /// Child Height properties that received a reference and an opened continuous change;
            /// EndContinueousPropertyChange walks this list to undo both.
            /// </summary>
            public List<DesignPropertyVM> ChildrenHeightProperties
            {
                get;
                set;
            }
            public List<DesignPropertyVM> ChildrenYProperties
            {
                get;
                set;
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Creates empty collections so callers can add entries and look up keys without null
            /// checks.
            /// </summary>
            public InitialPropertiesStore()
            {
                ChildrenToInitialHeight = new Dictionary<ContainableVisualModel, double>();
                ChildrenToInitialY = new Dictionary<ContainableVisualModel, double>();
                ChildrenHeightProperties = new List<DesignPropertyVM>();
                ChildrenYProperties = new List<DesignPropertyVM>();
            }

            #endregion
        }        

        #region Constructor
        /// <summary>
        /// No extra setup; the snapshot stays null until a continuous change begins.
        /// </summary>
        public DesignGroupLayoutHeightPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            
        }


        #endregion

        /// <summary>
        /// Rewrites the Y and Height of every visual child to follow a change of this group's
        /// height from dOldHeight to dNewHeight, using scaling or shifting depending on the two
        /// flags.
        /// </summary>
        protected void UpdateChildrenHeight(double dOldHeight, double dNewHeight)
        {
            // Does nothing unless the owner is a CollectionModel with a provider list, so other
            // owners are left unchanged.
            if (ServicesLocator != null &&
                OwnerModel != null &&
                OwnerModel as CollectionModel != null &&
                (OwnerModel as CollectionModel).Providers != null)
            {               
                // Proportional mode: each child's Y and Height are multiplied by new height
                // divided by old height.
                if (!DontImpactContentSize)
                {
                    var collection = (OwnerModel as CollectionModel).Providers;

                    double coefficient = 1;

                    // During a continuous change the reference height is the height captured at
                    // the start, so repeated drag updates do not compound each other.
                    if (m_refInitialPropertiesStore != null)
                    {
                        dOldHeight = m_refInitialPropertiesStore.Height;
                    }
                    // Guards the division; with an old height of 0 the coefficient stays 1 and
                    // children are set back to their reference values. Example: reference 200 and
                    // new 300 give 1.5, so a child at Y 40 with Height 100 becomes Y 60, Height
                    // 150.
                    if (dOldHeight != 0)
                    {
                        coefficient = dNewHeight / dOldHeight;
                    }

                    // Only providers of type VisualCollectionItemProviderModel contribute a child;
                    // other provider kinds are skipped.
                    foreach (var prov in collection)
                    {
                        if (prov is VisualCollectionItemProviderModel)
                        {
                            var visualProp = (prov as VisualCollectionItemProviderModel).Visual;
                            // The composite is acquired under a tag and released with
                            // RemoveReference using the same tag once its properties have been
                            // updated.
                            var gluContainer = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualProp, "SGLHP_UpdateChildrenHeight");
                            if (gluContainer != null)
                            {
                                var YProp = gluContainer.GetProperty("Y");
                                var HeightProp = gluContainer.GetProperty("Height");

                                // Children lacking either a Y or a Height property are not
                                // touched, but the composite reference is still released.
                                if (YProp != null && HeightProp != null)
                                {
                                    double dInitialHeight = 0;
                                    double dInitialY = 0;
                                    // Snapshot values are used only when both Height and Y were
                                    // recorded for this child; otherwise the child's current
                                    // values are read and cast to double.
                                    if (m_refInitialPropertiesStore != null && m_refInitialPropertiesStore.ChildrenToInitialHeight.ContainsKey(visualProp)
                                        && m_refInitialPropertiesStore.ChildrenToInitialY.ContainsKey(visualProp))
                                    {
                                        dInitialHeight = m_refInitialPropertiesStore.ChildrenToInitialHeight[visualProp];
                                        dInitialY = m_refInitialPropertiesStore.ChildrenToInitialY[visualProp];
                                    }
                                    else
                                    {
                                        dInitialHeight = (double)HeightProp.CurrentValue;
                                        dInitialY = (double)YProp.CurrentValue;
                                    }

                                    double dNextHeight = coefficient * dInitialHeight;
                                    double dNextY = coefficient * dInitialY;

                                    // A property holding a DesignBindingValueVM keeps its binding;
                                    // only non-bound values are overwritten with explicit numbers.
                                    if (!(YProp.Value is DesignBindingValueVM))
                                    {
                                        YProp.SetValue(new DesignExplicityValueVM(dNextY));
                                    }
                                    if (!(HeightProp.Value is DesignBindingValueVM))
                                    {
                                        HeightProp.SetValue(new DesignExplicityValueVM(dNextHeight));
                                    }                                    
                                }
                                // Releases the reference taken by GetDesignComposite with the
                                // matching tag.
                                gluContainer.RemoveReference("SGLHP_UpdateChildrenHeight");
                            }
                        }
                    }
                }
                else if (m_refInitialPropertiesStore != null && IsResizingPerLowerBound)
                {
                    // Lower-bound mode moves children by the height difference measured from the
                    // snapshot. Example: snapshot height 200 and new height 250 give a shift of
                    // 50, so a child that started at Y 30 goes to Y 80.
                    double dHeightShift = dNewHeight - m_refInitialPropertiesStore.Height;
                    {
                        var collection = (OwnerModel as CollectionModel).Providers;

                        foreach (var prov in collection)
                        {
                            if (prov is VisualCollectionItemProviderModel)
                            {
                                var visualProp = (prov as VisualCollectionItemProviderModel).Visual;
                                var gluContainer = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualProp, "SGLHP_UpdateChildrenHeight");
                                if (gluContainer != null)
                                {
                                    var YProp = gluContainer.GetProperty("Y");
                                    var HeightProp = gluContainer.GetProperty("Height");

                                    if (YProp != null && HeightProp != null)
                                    {
                                        // A child that has no entries in the snapshot starts from
                                        // Y 0, so its new Y equals the shift itself.
                                        double dInitialY = 0;
                                        if (m_refInitialPropertiesStore.ChildrenToInitialHeight.ContainsKey(visualProp)
                                            && m_refInitialPropertiesStore.ChildrenToInitialY.ContainsKey(visualProp))
                                        {
                                            dInitialY = m_refInitialPropertiesStore.ChildrenToInitialY[visualProp];
                                        }

                                        double dNextY = dInitialY + dHeightShift;

                                        if (!(YProp.Value is DesignBindingValueVM))
                                        {
                                            YProp.SetValue(new DesignExplicityValueVM(dNextY));
                                        }
                                        if (!(HeightProp.Value is DesignBindingValueVM))
                                        {
                                            // Height is not resized here; it is rewritten with its
                                            // own current value as an explicit value, which keeps
                                            // the child height unchanged.
                                            HeightProp.SetValue(new DesignExplicityValueVM(HeightProp.CurrentValue));
                                        }
                                    }
                                    gluContainer.RemoveReference("SGLHP_UpdateChildrenHeight");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the height that the runtime instance of the owner currently reports, via the
        /// player perspective's runtime controller.
        /// </summary>
        protected double GetCurrentHeight()
        {
            var refRC = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;

            // A null instance id means the owner has no runtime instance, and the method falls
            // through to return 0.
            var id = refRC.GetRuntimeInstanceId(OwnerModel);
            if (id != null)
            {
                object value = null;
                if (refRC.GetCompositeProperty(
                    id,
                    PartEnumType.PropertyDefinition,
                    "Height",
                    out value))
                {
                    // The runtime value is cast straight to double, so the stored Height must be a
                    // boxed double.
                    return (double)value;
                }
            }
            // A result of 0 reaches UpdateChildrenHeight as the old height, where it leads to a
            // coefficient of 1.
            return 0;
        }

        #region Methods

        /// <summary>
        /// Before the property is removed, child Y and Height properties that this property may
        /// have driven are removed too, then the InitialHeight entry, and finally the base removal
        /// runs.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // Same gate as UpdateChildrenHeight: children are involved in proportional mode, or in
            // lower-bound mode while a snapshot exists.
            if (!DontImpactContentSize || (m_refInitialPropertiesStore != null && IsResizingPerLowerBound))
            {
                var collection = (OwnerModel as CollectionModel).Providers;

                foreach (var prov in collection)
                {
                    if (prov is VisualCollectionItemProviderModel)
                    {
                        var visualProp = (prov as VisualCollectionItemProviderModel).Visual;
                        var gluContainer = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualProp, "SGLHP_PerformPropertyRemoving");
                        if (gluContainer != null)
                        {
                            var YProp = gluContainer.GetProperty("Y");
                            var HeightProp = gluContainer.GetProperty("Height");

                            // Bound child properties are left alone, just as UpdateChildrenHeight
                            // does not overwrite them.
                            if (YProp != null && !(YProp.Value is DesignBindingValueVM)) YProp.PerformPropertyRemoving();
                            if (HeightProp != null && !(HeightProp.Value is DesignBindingValueVM)) HeightProp.PerformPropertyRemoving();

                            gluContainer.RemoveReference("SGLHP_PerformPropertyRemoving");
                        }
                    }
                }
            }

            // Matches by both name and ModelControllerDefinition type, so a property of another
            // type named InitialHeight is not affected.
            var refInitialHeightPropertyModel = OwnerModel.Properties.Where(item => item.Name == "InitialHeight" && item.Type == PartEnumType.ModelControllerDefinition).FirstOrDefault();
            if (refInitialHeightPropertyModel != null)
            {
                refInitialHeightPropertyModel.Value = null;
                OwnerModel.Properties.Remove(refInitialHeightPropertyModel);
            }

            // Base removal runs last, after the children and the InitialHeight entry have been
            // handled.
            base.PerformPropertyRemoving();
        }

        /// <summary>
        /// Applies a new value, then makes the InitialHeight entry on the owner mirror it, and for
        /// explicit numbers also updates the children. Invalid values are ignored entirely.
        /// </summary>
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // The old height is read from the runtime before base.SetValue applies the new
                // value, so it still reflects the previous height.
                double dOldHeight = GetCurrentHeight();

                PropertyModel refInitialHeightPropertyModel = OwnerModel.Properties.Where(item => item.Name == "InitialHeight" && item.Type == PartEnumType.ModelControllerDefinition).FirstOrDefault();
                // Makes sure an InitialHeight entry exists, seeded from the current value, so the
                // branches below always have an entry to replace.
                if (refInitialHeightPropertyModel == null)
                {
                    // set up initial height to the current value
                    PropertyValueModel refInitialHeightPropertyValueModel = ConvertValueToPropertyValueModel(CurrentValue);

                    refInitialHeightPropertyModel = new PropertyModel();
                    refInitialHeightPropertyModel.Name = "InitialHeight";
                    refInitialHeightPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                    OwnerModel.Properties.Add(refInitialHeightPropertyModel);
                    refInitialHeightPropertyModel.Value = refInitialHeightPropertyValueModel;
                }

                // After this call Value holds the new value, and its type decides which form of
                // InitialHeight is written.
                base.SetValue(refPropertyValue);
                // Explicit values are parsed as numbers; if parsing fails no branch returns and
                // the InitialHeight from before the call is kept without child updates.
                if (Value is DesignExplicityValueVM)
                {
                    double dNewHeigth = 1;

                    // Parsing uses the invariant culture with NumberStyles.Any, so "250.5" parses
                    // the same on every machine locale.
                    if (IFWMathHelper.TryConvertToDouble(((DesignExplicityValueVM)Value).ExplicitValue, out dNewHeigth, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        // Zero and negative heights are clamped to 1 before being stored or used
                        // for scaling.
                        if (dNewHeigth <= 0)
                        {
                            dNewHeigth = 1;
                        }

                        // update InitialHeight
                        refInitialHeightPropertyModel.Value = null;
                        // InitialHeight is replaced rather than edited: its value is cleared, the
                        // entry removed, and a fresh PropertyModel holding the clamped number is
                        // added.
                        OwnerModel.Properties.Remove(refInitialHeightPropertyModel);

                        var objParam = dNewHeigth;
                        PropertyValueModel refInitialHeightPropertyValueModel = ConvertValueToPropertyValueModel(objParam);

                        refInitialHeightPropertyModel = new PropertyModel();
                        refInitialHeightPropertyModel.Name = "InitialHeight";
                        refInitialHeightPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                        OwnerModel.Properties.Add(refInitialHeightPropertyModel);
                        refInitialHeightPropertyModel.Value = refInitialHeightPropertyValueModel;
                        // Children follow from the runtime height read before the change to the
                        // clamped new height; for example, an entry of -5 scales them as if 1 had
                        // been entered.
                        UpdateChildrenHeight((double)dOldHeight, (double)objParam);
                        return;
                    }
                }
                else if (Value is DesignConverterBindingValueVM)
                {
                    // remove initial height, not needed with a Binding Converter
                    refInitialHeightPropertyModel.Value = null;
                    // With a converter binding, InitialHeight becomes a VisualPropertyValueModel
                    // on the owner itself, addressed by this property's BindingName.
                    OwnerModel.Properties.Remove(refInitialHeightPropertyModel);

                    VisualPropertyValueModel propertyValueModel = new VisualPropertyValueModel();
                    PropertyModel refInitialWidthPropertyModel = new PropertyModel();
                    refInitialWidthPropertyModel.Name = "InitialHeight";
                    refInitialWidthPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                    OwnerModel.Properties.Add(refInitialWidthPropertyModel);
                    refInitialWidthPropertyModel.Value = propertyValueModel;

                    // Definition is cast to DesignPropertyDefinitionVM to reach BindingName.
                    propertyValueModel.PropertyPath = ((DesignPropertyDefinitionVM)Definition).BindingName;
                    propertyValueModel.Composite = OwnerModel as VisualModel;

                    return;
                }
                else if (Value is DesignCompositeBindingValueVM)
                {
                    // A composite binding with a null source, or with a source that is neither a
                    // VisualModel nor an ExternalAssetModel, leaves InitialHeight as it was before
                    // the call.
                    if (((DesignCompositeBindingValueVM)Value).Source != null)
                    {
                        // A visual source gives a VisualPropertyValueModel that points at the
                        // bound visual and keeps the path unchanged.
                        if (((DesignCompositeBindingValueVM)Value).Source is VisualModel)
                        {
                            refInitialHeightPropertyModel.Value = null;
                            OwnerModel.Properties.Remove(refInitialHeightPropertyModel);

                            VisualPropertyValueModel refInitialWidthPropertyValueModel = new VisualPropertyValueModel();
                            PropertyModel refInitialWidthPropertyModel = new PropertyModel();
                            refInitialWidthPropertyModel.Name = "InitialHeight";
                            refInitialWidthPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                            OwnerModel.Properties.Add(refInitialWidthPropertyModel);
                            refInitialWidthPropertyModel.Value = refInitialWidthPropertyValueModel;

                            refInitialWidthPropertyValueModel.PropertyPath = ((DesignCompositeBindingValueVM)Value).PropertyPath;
                            refInitialWidthPropertyValueModel.Composite = ((DesignCompositeBindingValueVM)Value).Source as VisualModel;
                            return;
                        }
                        else if (((DesignCompositeBindingValueVM)Value).Source is ExternalAssetModel)
                        {
                            // An external asset source gives an ExternalAssetPropertyValueModel
                            // instead of a visual one.
                            refInitialHeightPropertyModel.Value = null;
                            OwnerModel.Properties.Remove(refInitialHeightPropertyModel);

                            ExternalAssetPropertyValueModel refInitialWidthPropertyValueModel = new ExternalAssetPropertyValueModel();
                            PropertyModel refInitialWidthPropertyModel = new PropertyModel();
                            refInitialWidthPropertyModel.Name = "InitialHeight";
                            refInitialWidthPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                            OwnerModel.Properties.Add(refInitialWidthPropertyModel);
                            refInitialWidthPropertyModel.Value = refInitialWidthPropertyValueModel;

                            string strPath = ((DesignCompositeBindingValueVM)Value).PropertyPath;
                            // Removes a leading "DomainComponent/" from the path, so
                            // "DomainComponent/Size" is stored as "Size"; other paths are kept as
                            // they are.
                            if (strPath.StartsWith("DomainComponent/"))
                            {
                                strPath = strPath.Substring("DomainComponent/".Length);
                            }
                            refInitialWidthPropertyValueModel.PropertyPath = strPath;
                            refInitialWidthPropertyValueModel.Composite = ((DesignCompositeBindingValueVM)Value).Source as ExternalAssetModel;
                            return;
                        }
                    }
                }
                else if (Value is DesignContextPropertyFetchingValueVM)
                {
                    // remove initial height
                    refInitialHeightPropertyModel.Value = null;
                    OwnerModel.Properties.Remove(refInitialHeightPropertyModel);

                    PropertyValueModel refInitialWidthPropertyValueModel = null;

                    BindingPropertyValueModel bindingPropertyValueModel = new BindingPropertyValueModel();
                    bindingPropertyValueModel.PropertyPath = ((DesignContextPropertyFetchingValueVM)Value).PropertyPath;
                    bindingPropertyValueModel.BindingOriginalString = "current://" + bindingPropertyValueModel.PropertyPath;
                    refInitialWidthPropertyValueModel = bindingPropertyValueModel;

                    PropertyModel refInitialWidthPropertyModel = new PropertyModel();
                    refInitialWidthPropertyModel.Name = "InitialHeight";
                    refInitialWidthPropertyModel.Type = PartEnumType.ModelControllerDefinition;
                    refInitialWidthPropertyModel.Value = refInitialWidthPropertyValueModel;
                    OwnerModel.Properties.Add(refInitialWidthPropertyModel);
                }
            }
        }

        /// <summary>
        /// A new height defaults to the explicit value 200.
        /// </summary>
        public override DesignValueVM GetDefaultValue()
        {
            return new DesignExplicityValueVM(200d);
        }

        /// <summary>
        /// Starts a continuous change on the group and records the starting geometry, so that each
        /// later SetValue during the change scales from the same baseline.
        /// </summary>
        public override void InitializeContinueousPropertyChange()
        {
            base.InitializeContinueousPropertyChange();

            // A new snapshot replaces any earlier one; its Height comes from the runtime and
            // becomes the reference used by UpdateChildrenHeight.
            m_refInitialPropertiesStore = new InitialPropertiesStore();
            m_refInitialPropertiesStore.Height = GetCurrentHeight();

            var collection = (OwnerModel as CollectionModel).Providers;

            foreach (var prov in collection)
            {
                if (prov is VisualCollectionItemProviderModel)
                {
                    var visualProp = (prov as VisualCollectionItemProviderModel).Visual;
                    var gluContainer = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualProp, "SGLHP_ICPC");
                    if (gluContainer != null)
                    {
                        var YProp = gluContainer.GetProperty("Y");
                        var HeightProp = gluContainer.GetProperty("Height");

                        if (YProp != null && HeightProp != null)
                        {
                            // Children without both Y and Height are not recorded, so updates
                            // during the change fall back to their live values.
                            double dInitialHeight = (double)HeightProp.CurrentValue;
                            double dInitialY = (double)YProp.CurrentValue;

                            // Indexer assignment overwrites rather than throws if the same visual
                            // occurs twice among the providers.
                            m_refInitialPropertiesStore.ChildrenToInitialHeight[visualProp] = dInitialHeight;
                            m_refInitialPropertiesStore.ChildrenToInitialY[visualProp] = dInitialY;

                            // Each child property gets its own reference and opened continuous
                            // change; both are recorded in the lists so
                            // EndContinueousPropertyChange can undo them with the same tags.
                            YProp.AddReference("SGLWP_ICPC_Y"); YProp.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenYProperties.Add(YProp);
                            HeightProp.AddReference("SGLWP_ICPC_H"); HeightProp.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenHeightProperties.Add(HeightProp);
                        }
                        // The composite itself is released at once; only the child properties stay
                        // referenced until the change ends.
                        gluContainer.RemoveReference("SGLHP_ICPC");
                    }
                }
            }
        }

        /// <summary>
        /// Closes the continuous change: each child property recorded at the start is ended and its
        /// reference removed, then the snapshot is dropped.
        /// </summary>
        public override void EndContinueousPropertyChange()
        {
            // The base class ends its own change first, before the child properties are processed.
            base.EndContinueousPropertyChange();

            // unset initial store
            if (m_refInitialPropertiesStore != null)
            {
                // Calling this without a preceding InitializeContinueousPropertyChange is
                // harmless, since the null check skips the child handling.
                foreach (var prop in m_refInitialPropertiesStore.ChildrenYProperties)
                {
                    prop.EndContinueousPropertyChange();
                    prop.RemoveReference("SGLWP_ICPC_Y");
                }

                foreach (var prop in m_refInitialPropertiesStore.ChildrenHeightProperties)
                {
                    prop.EndContinueousPropertyChange();
                    prop.RemoveReference("SGLWP_ICPC_H");
                }

                // Clearing the snapshot returns UpdateChildrenHeight to using live values and
                // turns lower-bound shifting off until the next continuous change.
                m_refInitialPropertiesStore = null;
            }
        }
        #endregion
    }

    #endregion
}
