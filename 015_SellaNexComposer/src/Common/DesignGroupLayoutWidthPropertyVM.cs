/*
 * Implements the Width design property of a collection group, which keeps a companion
 * "InitialWidth" property on the owner model and may resize or move the group's visual children.
 * SetValue reads the current runtime width, stores the new value or binding as "InitialWidth", and
 * for explicit numbers calls UpdateChildrenWidth. That method either scales every child's X and
 * Width by the width ratio, or, when content is not impacted, shifts children by the width change.
 * InitializeContinueousPropertyChange snapshots the group width and each child's X and Width into
 * InitialPropertiesStore. During a drag, every step is computed from that snapshot, and
 * EndContinueousPropertyChange releases the child properties and drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Services;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.CollectionItemProviders;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Also implements IContentImpactingSizeProperty, whose two flags choose between proportional
    /// scaling of the children and shifting them by the width change.
    /// </summary>
    public class DesignGroupLayoutWidthPropertyVM : DesignModelPropertyVM, IContentImpactingSizeProperty
    {
        #region Members

        /// <summary>
        /// Set only by InitializeContinueousPropertyChange and cleared by
        /// EndContinueousPropertyChange, so a non-null value means a continuous change such as a
        /// drag is in progress.
        /// </summary>
        internal InitialPropertiesStore m_refInitialPropertiesStore;

        /// <summary>
        /// When true, an explicit width does not scale the children; they are at most shifted, and
        /// only if IsResizingPerLowerBound is also set.
        /// </summary>
        protected bool m_refDontImpactContentSize;

        /// <summary>
        /// Has an effect only together with DontImpactContentSize and an active snapshot; children
        /// are then moved along X by the width change instead of being rescaled.
        /// </summary>
        protected bool m_refIsResizingPerLowerBound;

        #endregion

        #region Properties

        public bool DontImpactContentSize
        {
            get
            {
                return m_refDontImpactContentSize;
            }
            set
            {
                if (m_refDontImpactContentSize != value)
                {
                    m_refDontImpactContentSize = value;
                    // Raised only when the value really changes, so setting the same flag again
                    // sends no notification.
                    NotifyPropertyChanged("DontImpactContentSize");
                }
            }
        }

        public bool IsResizingPerLowerBound
        {
            get
            {
                return m_refIsResizingPerLowerBound;
            }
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

        #region Ctors

        public DesignGroupLayoutWidthPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition) { }

        #endregion

        #region Helpers

        /// <summary>
        /// Snapshot taken when a continuous change starts: the group width, each child's starting X
        /// and Width keyed by child, and the child property view models that had their own
        /// continuous change opened. These must be closed later.
        /// </summary>
        internal class InitialPropertiesStore
        {
            public double Width { get; set; }
            public Dictionary<ContainableVisualModel, double> ChildrenToInitialWidth { get; set; }
            public Dictionary<ContainableVisualModel, double> ChildrenToInitialX { get; set; }
            public List<DesignPropertyVM> ChildrenWidthProperties { get; set; }
            public List<DesignPropertyVM> ChildrenXProperties { get; set; }

            public InitialPropertiesStore()
            {
                ChildrenToInitialWidth = new Dictionary<ContainableVisualModel, double>();
                ChildrenToInitialX = new Dictionary<ContainableVisualModel, double>();
                ChildrenWidthProperties = new List<DesignPropertyVM>();
                ChildrenXProperties = new List<DesignPropertyVM>();
            }
        }

        /// <summary>
        /// Applies a width change from dOldWidth to dNewWidth to the children of a CollectionModel
        /// owner and does nothing for other owners. Scaling mode uses the ratio of new to old
        /// width; lower-bound mode adds the difference to each child's X. Bound child properties
        /// are left alone in both modes.
        /// </summary>
        protected void UpdateChildrenWidth(double dOldWidth, double dNewWidth)
        {
            if (ServicesLocator != null && OwnerModel != null &&
                OwnerModel is CollectionModel && ((OwnerModel as CollectionModel).Providers != null))
            {
                if (!DontImpactContentSize)
                {
                    IFWObservableCollectionEx<CollectionItemProviderModel> refColl = (OwnerModel as CollectionModel).Providers;

                    double dRatio = 1;
                    // During a drag, the snapshot width replaces the caller's old width, so each
                    // step scales from the drag start and the steps do not compound.
                    if (m_refInitialPropertiesStore != null)
                    {
                        dOldWidth = m_refInitialPropertiesStore.Width;
                    }

                    // A zero old width keeps the ratio at 1, which avoids dividing by zero and
                    // leaves the children as they are. Example: old 200 and new 300 give a ratio
                    // of 1.5.
                    if (dOldWidth != 0)
                    {
                        dRatio = dNewWidth / dOldWidth;
                    }

                    foreach (CollectionItemProviderModel refItem in refColl)
                    {
                        if (refItem is VisualCollectionItemProviderModel)
                        {
                            ContainableVisualModel refChild = (refItem as VisualCollectionItemProviderModel).Visual;
                            // The string is a reference tag; the RemoveReference call with the
                            // same tag below releases this lookup for each child that was found.
                            DesignLocalCompositeVM refDesignChild = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refChild, "SGLWP_UpdateChildrenWidth");

                            if (refDesignChild != null)
                            {
                                DesignPropertyVM refXProperty = refDesignChild.GetProperty("X");
                                DesignPropertyVM refWidthProperty = refDesignChild.GetProperty("Width");

                                if (refXProperty != null && refWidthProperty != null)
                                {
                                    double dChildStartWidth = default(double);
                                    double dChildStartX = default(double);

                                    // A child is taken from the snapshot only when it has both X
                                    // and Width recorded. Otherwise, for example outside a drag or
                                    // for a child added after the drag began, the live current
                                    // values are used.
                                    if (m_refInitialPropertiesStore != null && m_refInitialPropertiesStore.ChildrenToInitialWidth.ContainsKey(refChild) &&
                                        m_refInitialPropertiesStore.ChildrenToInitialX.ContainsKey(refChild))
                                    {
                                        dChildStartWidth = m_refInitialPropertiesStore.ChildrenToInitialWidth[refChild];
                                        dChildStartX = m_refInitialPropertiesStore.ChildrenToInitialX[refChild];
                                    }
                                    else
                                    {
                                        dChildStartWidth = (double)refWidthProperty.CurrentValue;
                                        dChildStartX = (double)refXProperty.CurrentValue;
                                    }

                                    // Both X and Width are scaled, so the layout stretches as a
                                    // whole. Example: ratio 1.5 turns X 20 and Width 100 into X 30
                                    // and Width 150.
                                    double dChildNewWidth = dRatio * dChildStartWidth;
                                    double dChildNewX = dRatio * dChildStartX;

                                    // A property whose value is a binding is not overwritten, so
                                    // the binding stays in place and only explicit values follow
                                    // the group.
                                    if (!(refXProperty.Value is DesignBindingValueVM))
                                    {
                                        refXProperty.SetValue(new DesignExplicityValueVM(dChildNewX));
                                    }

                                    if (!(refWidthProperty.Value is DesignBindingValueVM))
                                    {
                                        refWidthProperty.SetValue(new DesignExplicityValueVM(dChildNewWidth));
                                    }
                                }

                                refDesignChild.RemoveReference("SGLWP_UpdateChildrenWidth");
                            }
                        }
                    }
                }
                else
                {
                    // Lower-bound mode runs only while a snapshot exists, because the shift is
                    // measured from the snapshot width rather than from dOldWidth.
                    if (m_refInitialPropertiesStore != null && IsResizingPerLowerBound)
                    {
                        // Example: a snapshot width of 200 and a new width of 250 give a delta of
                        // 50, so a child that started at X 10 moves to 60.
                        double dDelta = dNewWidth - m_refInitialPropertiesStore.Width;

                        IFWObservableCollectionEx<CollectionItemProviderModel> refColl = (OwnerModel as CollectionModel).Providers;


                        foreach (CollectionItemProviderModel refItem in refColl)
                        {
                            if (refItem is VisualCollectionItemProviderModel)
                            {
                                ContainableVisualModel refChild = (refItem as VisualCollectionItemProviderModel).Visual;
                                DesignLocalCompositeVM refDesignChild = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refChild, "SGLHP_UpdateChildrenWidth");

                                if (refDesignChild != null)
                                {
                                    DesignPropertyVM refXProperty = refDesignChild.GetProperty("X");
                                    DesignPropertyVM refWidthProperty = refDesignChild.GetProperty("Width");

                                    if (refXProperty != null && refWidthProperty != null)
                                    {
                                        double dChildStartX = default(double);

                                        // If the child is missing from the snapshot, the start X
                                        // stays 0 and the new X equals the delta itself.
                                        if (m_refInitialPropertiesStore.ChildrenToInitialWidth.ContainsKey(refChild) && m_refInitialPropertiesStore.ChildrenToInitialX.ContainsKey(refChild))
                                        {
                                            dChildStartX = m_refInitialPropertiesStore.ChildrenToInitialX[refChild];
                                        }

                                        double dChildNewX = dChildStartX + dDelta;

                                        if (!(refXProperty.Value is DesignBindingValueVM))
                                        {
                                            refXProperty.SetValue(new DesignExplicityValueVM(dChildNewX));
                                        }

                                        if (!(refWidthProperty.Value is DesignBindingValueVM))
                                        {
                                            // The width is written back as an explicit copy of its
                                            // current value, so the child keeps its size while its
                                            // X moves.
                                            refWidthProperty.SetValue(new DesignExplicityValueVM(refWidthProperty.CurrentValue));
                                        }
                                    }

                                    refDesignChild.RemoveReference("SGLHP_UpdateChildrenWidth");
                                }
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Reads the owner's live width from the player perspective's runtime controller, not from
        /// the design value. It returns 0 when the owner has no runtime instance or the property
        /// cannot be read.
        /// </summary>
        protected double GetCurrentWidth()
        {
            AbstractRuntimeControllerVM refController = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
            object objOwnerCompositeId = refController.GetRuntimeInstanceId(OwnerModel);
            if (objOwnerCompositeId != null)
            {
                object objValue = null;
                string strPropertyName = "Width";

                if (refController.GetCompositeProperty(objOwnerCompositeId, PartEnumType.Property, strPropertyName, out objValue))
                {
                    // The runtime value is cast directly, so the controller is expected to report
                    // Width as a boxed double.
                    return (double)objValue;
                }
            }

            return 0;
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// Before the property goes away, the child X and Width values it may have written are
        /// removed too, unless they are bindings. The condition matches the two cases in which
        /// UpdateChildrenWidth writes to children.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            if (!DontImpactContentSize || (m_refInitialPropertiesStore != null && IsResizingPerLowerBound))
            {
                // The owner is cast to CollectionModel here without the type check that
                // UpdateChildrenWidth performs.
                IFWObservableCollectionEx<CollectionItemProviderModel> refColl = (OwnerModel as CollectionModel).Providers;

                foreach (CollectionItemProviderModel refItem in refColl)
                {
                    if (refItem is VisualCollectionItemProviderModel)
                    {
                        ContainableVisualModel refChild = (refItem as VisualCollectionItemProviderModel).Visual;
                        DesignLocalCompositeVM refDesignChild = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refChild, "SGLWP_PerformPropertyRemoving");

                        if (refDesignChild != null)
                        {
                            DesignPropertyVM refXProperty = refDesignChild.GetProperty("X");
                            DesignPropertyVM refWidthProperty = refDesignChild.GetProperty("Width");

                            if (refXProperty != null && !(refXProperty.Value is DesignBindingValueVM))
                            {
                                refXProperty.PerformPropertyRemoving();
                            }

                            if (refWidthProperty != null && !(refWidthProperty.Value is DesignBindingValueVM))
                            {
                                refWidthProperty.PerformPropertyRemoving();
                            }

                            refDesignChild.RemoveReference("SGLWP_PerformPropertyRemoving");
                        }
                    }
                }
            }
                        
            // The companion "InitialWidth" value property is also removed, so no stale initial
            // width stays on the owner model after this property is gone.
            PropertyModel refPropertyModel = (from refItem in OwnerModel.Properties
                                             where refItem.Name == "InitialWidth" && refItem.Type == PartEnumType.Value
                                             select refItem).FirstOrDefault();

            if (refPropertyModel != null)
            {
                refPropertyModel.Value = null;
                OwnerModel.Properties.Remove(refPropertyModel);
            }

            // The base removal runs last, after the children and the companion property have been
            // cleaned up.
            base.PerformPropertyRemoving();
        }

        /// <summary>
        /// Does nothing for values that fail CheckValueValid. Otherwise it keeps "InitialWidth" in
        /// step with the new value. Each branch below replaces that property, removing the old
        /// PropertyModel and adding a new one, rather than editing it in place.
        /// </summary>
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // The old width is read from the runtime before base.SetValue applies the new
                // value. For an explicit number it is passed on as the old width.
                double dOldValue = GetCurrentWidth();
                PropertyModel refPropertyModel = (from refItem in OwnerModel.Properties
                                                 where refItem.Name == "InitialWidth" && refItem.Type == PartEnumType.Value
                                                 select refItem).FirstOrDefault();

                // If no "InitialWidth" exists yet, one is created from the current value. Every
                // branch below can then clear and remove it without a null check, and value kinds
                // that no branch handles keep this saved value.
                if (refPropertyModel == null)
                {
                    ValuePropertyValueModel refSavePropertyValueModel = ConvertValueToPropertyValueModel(CurrentValue);

                    refPropertyModel = new PropertyModel();
                    refPropertyModel.Name = "InitialWidth";
                    refPropertyModel.Type = PartEnumType.Value;

                    OwnerModel.Properties.Add(refPropertyModel);

                    refPropertyModel.Value = refSavePropertyValueModel;
                }

                base.SetValue(refPropertyValue);

                // Explicit numbers are parsed with the invariant culture and any number style, so
                // the result does not depend on the user's locale.
                if (Value is DesignExplicityValueVM)
                {
                    double dValue = 1;

                    if (IFWMathHelper.TryConvertToDouble((Value as DesignExplicityValueVM).ExplicitValue, out dValue,
                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
                    {
                        // Zero and negative widths are stored as 1. Example: an explicit -5 is
                        // saved as 1 and the children are scaled to a width of 1.
                        if (dValue <= 0)
                        {
                            dValue = 1;
                        }

                        // If parsing fails, this block is skipped: "InitialWidth" keeps its
                        // earlier value and the children are not touched.
                        refPropertyModel.Value = null;
                        OwnerModel.Properties.Remove(refPropertyModel);

                        object objSave = dValue;
                        ValuePropertyValueModel refPropertyValueModel = ConvertValueToPropertyValueModel(objSave);

                        refPropertyModel = new PropertyModel();
                        refPropertyModel.Name = "InitialWidth";
                        refPropertyModel.Type = PartEnumType.Value;

                        OwnerModel.Properties.Add(refPropertyModel);

                        refPropertyModel.Value = refPropertyValueModel;

                        // The children are updated only in this explicit-value path. Bindings
                        // change only the stored "InitialWidth".
                        UpdateChildrenWidth(dOldValue, (double)objSave);
                    }
                }
                else
                {
                    // For a converter binding, "InitialWidth" points at the owner composite
                    // itself, using the definition's binding name as the property path.
                    if (Value is DesignConverterBindingValueVM)
                    {
                        refPropertyModel.Value = null;
                        OwnerModel.Properties.Remove(refPropertyModel);

                        VisualPropertyValueModel refPropertyValueModel = new VisualPropertyValueModel();
                        refPropertyModel = new PropertyModel();

                        refPropertyModel.Name = "InitialWidth";
                        refPropertyModel.Type = PartEnumType.Value;

                        OwnerModel.Properties.Add(refPropertyModel);

                        refPropertyModel.Value = refPropertyValueModel;
                        refPropertyValueModel.PropertyPath = (Definition as DesignPropertyDefinitionVM).BindingName;
                        refPropertyValueModel.Composite = OwnerModel as VisualModel;
                    }
                    else
                    {
                        // For a composite binding with a source, the stored value depends on the
                        // source type. A VisualModel source gives a visual property reference, and
                        // an ExternalAssetModel source gives an external asset reference. Any
                        // other source, or none, leaves "InitialWidth" unchanged.
                        if (Value is DesignCompositeBindingValueVM)
                        {
                            if ((Value as DesignCompositeBindingValueVM).Source != null)
                            {
                                if ((Value as DesignCompositeBindingValueVM).Source is VisualModel)
                                {
                                    refPropertyModel.Value = null;
                                    OwnerModel.Properties.Remove(refPropertyModel);

                                    VisualPropertyValueModel refPropertyValueModel = new VisualPropertyValueModel();
                                    refPropertyModel = new PropertyModel();

                                    refPropertyModel.Name = "InitialWidth";
                                    refPropertyModel.Type = PartEnumType.Value;

                                    OwnerModel.Properties.Add(refPropertyModel);

                                    refPropertyModel.Value = refPropertyValueModel;
                                    refPropertyValueModel.PropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                                    refPropertyValueModel.Composite = (Value as DesignCompositeBindingValueVM).Source as VisualModel;
                                }
                                else
                                {
                                    if ((Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                                    {
                                        refPropertyModel.Value = null;
                                        OwnerModel.Properties.Remove(refPropertyModel);

                                        ExternalAssetPropertyValueModel refPropertyValueModel = new ExternalAssetPropertyValueModel();
                                        refPropertyModel = new PropertyModel();

                                        refPropertyModel.Name = "InitialWidth";
                                        refPropertyModel.Type = PartEnumType.Value;

                                        OwnerModel.Properties.Add(refPropertyModel);

                                        refPropertyModel.Value = refPropertyValueModel;
                                        string strPath = (Value as DesignCompositeBindingValueVM).PropertyPath;
                                        // The "DomainComponent/" prefix is dropped for external
                                        // assets. Example: "DomainComponent/Size" is stored as
                                        // "Size".
                                        if (strPath.StartsWith("DomainComponent/"))
                                        {
                                            strPath = strPath.Substring("DomainComponent/".Length);
                                        }

                                        refPropertyValueModel.PropertyPath = strPath;
                                        refPropertyValueModel.Composite = (Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Value is DesignContextPropertyFetchingValueVM)
                            {
                                refPropertyModel.Value = null;
                                OwnerModel.Properties.Remove(refPropertyModel);

                                PropertyValueModel refPropertyValueModel = null;

                                BindingPropertyValueModel refPropertyBindingValueModel = new BindingPropertyValueModel();
                                refPropertyBindingValueModel.PropertyPath = (Value as DesignContextPropertyFetchingValueVM).PropertyPath;
                                refPropertyBindingValueModel.BindingOriginalString = "current://" + refPropertyBindingValueModel.PropertyPath;

                                refPropertyValueModel = refPropertyBindingValueModel;

                                PropertyModel refCurrentPropertyModel = new PropertyModel();
                                refCurrentPropertyModel.Name = "InitialWidth";
                                refCurrentPropertyModel.Type = PartEnumType.Value;
                                refCurrentPropertyModel.Value = refPropertyValueModel;

                                // This branch builds a separate PropertyModel that gets its value
                                // before it is added, unlike the branches above, which add it
                                // first and assign afterwards.
                                OwnerModel.Properties.Add(refCurrentPropertyModel);
                            }
                        }
                    }
                }
            }
        }

        public override DesignValueVM GetDefaultValue()
        {
            // A new group width defaults to an explicit 200.
            return new DesignExplicityValueVM(200d);
        }

        /// <summary>
        /// Starts a continuous change such as a drag. It records the group's runtime width and each
        /// child's current X and Width, so later SetValue calls are measured from these starting
        /// values.
        /// </summary>
        public override void InitializeContinueousPropertyChange()
        {
            base.InitializeContinueousPropertyChange();

            m_refInitialPropertiesStore = new InitialPropertiesStore();
            m_refInitialPropertiesStore.Width = GetCurrentWidth();

            // The owner is cast to CollectionModel without a type check here.
            IFWObservableCollectionEx<CollectionItemProviderModel> refColl = (OwnerModel as CollectionModel).Providers;

            foreach (CollectionItemProviderModel refItem in refColl)
            {
                if (refItem is VisualCollectionItemProviderModel)
                {
                    ContainableVisualModel refChild = (refItem as VisualCollectionItemProviderModel).Visual;
                    DesignLocalCompositeVM refDesignChild = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refChild, "SGLWP_ICPC");

                    if (refDesignChild != null)
                    {
                        DesignPropertyVM refXProperty = refDesignChild.GetProperty("X");
                        DesignPropertyVM refWidthProperty = refDesignChild.GetProperty("Width");

                        if (refXProperty != null && refWidthProperty != null)
                        {
                            double dChildStartWidth = (double)refWidthProperty.CurrentValue;
                            double dChildStartX = (double)refXProperty.CurrentValue;

                            // The dictionaries are assigned through the indexer, so a child that
                            // appears twice overwrites its earlier entry instead of throwing.
                            m_refInitialPropertiesStore.ChildrenToInitialWidth[refChild] = dChildStartWidth;
                            m_refInitialPropertiesStore.ChildrenToInitialX[refChild] = dChildStartX;

                            // Each child property is held by a tagged reference and has its own
                            // continuous change opened. It is added to the lists so that
                            // EndContinueousPropertyChange can close exactly these properties.
                            refXProperty.AddReference("SGLWP_ICPC_X");
                            refXProperty.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenXProperties.Add(refXProperty);

                            refWidthProperty.AddReference("SGLWP_ICPC_W");
                            refWidthProperty.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenWidthProperties.Add(refWidthProperty);
                        }

                        // Only the lookup reference on the composite is released here; the
                        // references on the child properties stay until the change ends.
                        refDesignChild.RemoveReference("SGLWP_ICPC");
                    }
                }
            }
        }

        /// <summary>
        /// Ends the continuous change. It closes each child X and then Width property opened at the
        /// start and removes the references with the tags added there.
        /// </summary>
        public override void EndContinueousPropertyChange()
        {
            base.EndContinueousPropertyChange();

            if (m_refInitialPropertiesStore != null)
            {
                foreach (DesignPropertyVM refChildrenXProperty in m_refInitialPropertiesStore.ChildrenXProperties)
                {
                    refChildrenXProperty.EndContinueousPropertyChange();
                    refChildrenXProperty.RemoveReference("SGLWP_ICPC_X");
                }

                foreach (DesignPropertyVM refChildrenWidthProperty in m_refInitialPropertiesStore.ChildrenWidthProperties)
                {
                    refChildrenWidthProperty.EndContinueousPropertyChange();
                    refChildrenWidthProperty.RemoveReference("SGLWP_ICPC_W");
                }

                // Clearing the snapshot makes later SetValue calls scale from the caller's old
                // width and turns off lower-bound shifting until the next continuous change.
                m_refInitialPropertiesStore = null;
            }
        }

        #endregion
    }
}
