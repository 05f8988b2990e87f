/*
 * Pushes a collection's Height value down to the Height property of each child composite reached
 * through the owning CollectionModel's item providers. GetChildrenComposites resolves those
 * children through IDesignCompositeManager and takes a reference on each under the key "TOTO".
 * Each method that gathers children then hands the same list to ReleaseChildrenComposites, which
 * drops those references. SetValue opens a continuous change around its work unless one is already
 * open, tracked by m_bIsPerformingContinueousPropertyChange. Children that implement
 * IContentImpactingSizeProperty receive the two flags given when the change opens, and both flags
 * are reset to false when it ends.
 */
using System.Collections.Generic;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Maths;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Represents the view model of an Height design model property corresponding to the common grid layout.
    /// </summary>
    public class DesignItemsHeightPropertyVM : DesignModelPropertyVM
    {
        /// <summary>
        /// Indicates if a continueous property change is in progress
        /// </summary>
        protected bool m_bIsPerformingContinueousPropertyChange = false;


        /// <summary>
        /// Initializes a new instance of the DesignItemsHeightPropertyVM class
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refOwnerModel">Model of the property owner</param>
        /// <param name="refDefinition">Property definition</param>
        public DesignItemsHeightPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition) :
            base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }

        /// <summary>
        /// Forces the removing process for the property VM
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // The base removal runs first, then each child's Height property is removed in turn.
            base.PerformPropertyRemoving();

            // Every composite in this list holds a "TOTO" reference until
            // ReleaseChildrenComposites runs below.
            List<DesignLocalCompositeVM> lstComposites = GetChildrenComposites();

            foreach (DesignLocalCompositeVM refADesignComposite in lstComposites)
            {
                // Children that expose no Height property are skipped.
                DesignPropertyVM refDesignProperty = refADesignComposite.GetProperty("Height");
                if (refDesignProperty != null)
                    refDesignProperty.PerformPropertyRemoving();
            }

            // Drops the references taken by GetChildrenComposites above.
            ReleaseChildrenComposites(lstComposites);
        }

        /// <summary>
        /// Sets the new value to the current property
        /// </summary>
        /// <param name="refPropertyValue">New property value</param>
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            // Records whether this call opened the continuous change, so that only the call that
            // opened it also ends it.
            bool bShouldEndContinueousChange = false;

            // If a caller has already called InitializeContinueousPropertyChange(true, true), the
            // flag is set. This call then neither reopens nor ends the change, and the children
            // keep the flags that caller chose.
            if (!m_bIsPerformingContinueousPropertyChange)
            {
                bShouldEndContinueousChange = true;

                // A change opened here passes false for both flags, so children with
                // IContentImpactingSizeProperty resize with default behaviour.
                InitializeContinueousPropertyChange(false, false);
            }

            // The base value is set before the children are touched, so CurrentValue already holds
            // the new result when it is copied.
            base.SetValue(refPropertyValue);

            // Children are updated only when the resulting CurrentValue is a double; any other
            // value leaves them unchanged.
            if (CurrentValue != null && CurrentValue is double)
            {
                double dHeight = (double)CurrentValue;

                List<DesignLocalCompositeVM> lstComposites = GetChildrenComposites();

                foreach (DesignLocalCompositeVM refADesignComposite in lstComposites)
                {
                    // For example, a resulting height of 120.0 gives each child Height a new
                    // explicit value of 120.0.
                    DesignPropertyVM refDesignProperty = refADesignComposite.GetProperty("Height");
                    if (refDesignProperty != null)
                        refDesignProperty.SetValue(new DesignExplicityValueVM(dHeight));
                }

                // Released inside the branch because the list exists only when children were
                // gathered.
                ReleaseChildrenComposites(lstComposites);
            }

            // Ends the change that this call opened, which also ends each child's change and
            // clears the flag.
            if (bShouldEndContinueousChange)
                EndContinueousPropertyChange();
        }

        /// <summary>
        /// Initialize a continueous property change
        /// </summary>
        public override void InitializeContinueousPropertyChange()
        {
            // The two-argument overload also goes through this method, so the flag is set however
            // the change is opened.
            m_bIsPerformingContinueousPropertyChange = true;
            base.InitializeContinueousPropertyChange();
        }

        /// <summary>
        /// Initialize a continueous property change
        /// </summary>
        /// <param name="bDontImpactContentSize">Indicates if the property current item class should impact the item content size or not</param>
        /// <param name="bIsResizingPerLowerBound">Indicates if the current property is resizing the owner item according to lower bound</param>
        public void InitializeContinueousPropertyChange(bool bDontImpactContentSize, bool bIsResizingPerLowerBound)
        {
            // Opens this property's own change first and sets the flag before any child change is
            // opened.
            InitializeContinueousPropertyChange();

            List<DesignLocalCompositeVM> lstComposites = GetChildrenComposites();

            foreach (DesignLocalCompositeVM refADesignComposite in lstComposites)
            {
                DesignPropertyVM refDesignProperty = refADesignComposite.GetProperty("Height");
                if (refDesignProperty != null)
                {
                    // Each child's change is opened before its flags are assigned.
                    refDesignProperty.InitializeContinueousPropertyChange();
                    if (refDesignProperty is IContentImpactingSizeProperty)
                    {
                        (refDesignProperty as IContentImpactingSizeProperty).DontImpactContentSize = bDontImpactContentSize;
                        (refDesignProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = bIsResizingPerLowerBound;
                    }
                }
            }

            ReleaseChildrenComposites(lstComposites);
        }

        /// <summary>
        /// Ends a continueous property change
        /// </summary>
        public override void EndContinueousPropertyChange()
        {
            // The base change ends first, then each child's, and the flag is cleared last.
            base.EndContinueousPropertyChange();

            List<DesignLocalCompositeVM> lstComposites = GetChildrenComposites();

            foreach (DesignLocalCompositeVM refADesignComposite in lstComposites)
            {
                DesignPropertyVM refDesignProperty = refADesignComposite.GetProperty("Height");
                if (refDesignProperty != null)
                {
                    // Both flags are reset before the child's change ends, so a later change on
                    // that child starts from false.
                    if (refDesignProperty is IContentImpactingSizeProperty)
                    {
                        (refDesignProperty as IContentImpactingSizeProperty).DontImpactContentSize = false;
                        (refDesignProperty as IContentImpactingSizeProperty).IsResizingPerLowerBound = false;
                    }
                    refDesignProperty.EndContinueousPropertyChange();
                }
            }

            ReleaseChildrenComposites(lstComposites);

            // Clearing the flag lets the next standalone SetValue open and end its own change.
            m_bIsPerformingContinueousPropertyChange = false;
        }

        /// <summary>
        /// Builds the child list from the providers of the owning CollectionModel. A data-source
        /// provider whose Master is a VisualPropertyValueModel contributes that value's Composite.
        /// A visual-collection provider contributes its Visual. The list is empty when OwnerModel
        /// is not a CollectionModel. The caller must pass the result to ReleaseChildrenComposites.
        /// </summary>
        protected List<DesignLocalCompositeVM> GetChildrenComposites()
        {
            List<DesignLocalCompositeVM> retList = new List<DesignLocalCompositeVM>();

            CollectionModel owningCollModel = OwnerModel as CollectionModel;
            if (owningCollModel != null)
            {
                foreach (CollectionItemProviderModel itemProviderModel in owningCollModel.Providers)
                {
                    DesignLocalCompositeVM refDesignComposite = null;

                    if (itemProviderModel is DataSourceCollectionItemProviderModel)
                    {
                        DataSourceCollectionItemProviderModel datasourceItemProviderModel = itemProviderModel as DataSourceCollectionItemProviderModel;
                        if (datasourceItemProviderModel.Master != null && datasourceItemProviderModel.Master is VisualPropertyValueModel)
                        {
                            VisualPropertyValueModel visualPropModel = datasourceItemProviderModel.Master as VisualPropertyValueModel;
                            if (visualPropModel != null)
                            {
                                VisualModel visualModel = visualPropModel.Composite;
                                // The "TOTO" key must match the one ReleaseChildrenComposites
                                // removes.
                                refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualModel, "TOTO");
                            }
                        }
                    }

                    if (itemProviderModel is VisualCollectionItemProviderModel)
                    {
                        ContainableVisualModel containableVisualModel = (itemProviderModel as VisualCollectionItemProviderModel).Visual;
                        refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(containableVisualModel, "TOTO");
                    }

                    // A null result from the manager is not added, so no reference is released for
                    // it.
                    if (refDesignComposite != null)
                    {
                        retList.Add(refDesignComposite);
                    }
                }
            }

            return retList;
        }

        /// <summary>
        /// Removes one "TOTO" reference per composite. It should receive exactly the list returned
        /// by a single GetChildrenComposites call.
        /// </summary>
        protected void ReleaseChildrenComposites(List<DesignLocalCompositeVM> lstComposites)
        {
            foreach (DesignLocalCompositeVM refADesignComposite in lstComposites)
                refADesignComposite.RemoveReference("TOTO");
        }
    }
}
