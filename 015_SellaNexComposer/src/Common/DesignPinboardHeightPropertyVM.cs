using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Maths;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Services;
using SellaNex.SystemCore;
using System.Windows.Controls;
using SellaNex.Composer.Common.Properties;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Represents the view model of an Height design model property (expecting an double value > 0) corresponding to the common pinboard layout.
    /// </summary>
    public class DesignPinboardHeightPropertyVM : DesignModelPropertyVM, IContentImpactingSizeProperty
    {
        /// <summary>
        /// Store the value indicating if changing this property should impact the item content size or not
        /// </summary>
        protected bool m_refDontImpactContentSize = false;
        /// <summary>
        /// Store the value indicating if the current property is resizing the owner item according to lower bound
        /// </summary>
        protected bool m_refIsResizingPerLowerBound = false;

        /// <summary>
        /// This store is set only between InitializeContinueousPropertyChange and
        /// EndContinueousPropertyChange. It holds the height and the child Y values captured when
        /// the change started.
        /// </summary>
        internal InitialPropertiesStore m_refInitialPropertiesStore = null;

        /// <summary>
        /// Gets or sets the value indicating if changing this property should impact the item content size or not.
        /// If set to true, content will not be updated on set value
        /// </summary>
        public bool DontImpactContentSize
        {
            get { return m_refDontImpactContentSize; }
            set
            {
                // Change notification is raised only when the value actually differs.
                if (m_refDontImpactContentSize != value)
                {
                    m_refDontImpactContentSize = value;

                    NotifyPropertyChanged("DontImpactContentSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the current property is resizing the owner item according to lower bound
        /// </summary>
        public bool IsResizingPerLowerBound
        {
            get { return m_refIsResizingPerLowerBound; }
            set
            {
                // Change notification is raised only when the value actually differs.
                if (m_refIsResizingPerLowerBound != value)
                {
                    m_refIsResizingPerLowerBound = value;

                    NotifyPropertyChanged("IsResizingPerLowerBound");
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the DesignPinboardHeightPropertyVM class
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refOwnerModel">Model of the property owner</param>
        /// <param name="refDefinition">Property definition</param>
        public DesignPinboardHeightPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition) :
            base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }


        /// <summary>
        /// Updates the layout properties of the composite children according to a new height value
        /// </summary>
        /// <param name="dOldHeight">Old height value</param>
        /// <param name="dNewHeight">New height value</param>
        protected void UpdateChildrenPositions(double dOldHeight, double dNewHeight)
        {
            // Children move only during a lower-edge resize with content impact suppressed and a
            // captured start state. In every other case a height change leaves the children where
            // they are.
            if (ServicesLocator != null &&
                OwnerModel != null && OwnerModel is CollectionModel &&
                (OwnerModel as CollectionModel).Providers != null &&
                DontImpactContentSize &&
                m_refInitialPropertiesStore != null &&
                IsResizingPerLowerBound)
            {
                // The difference is measured from the height at the start of the change, not from
                // the previous step, so steps within one drag do not add up. For example, with a
                // start height of 200 and a child at Y 50, a new height of 260 puts the child at
                // 110, and a later step to 240 puts it at 90.
                double dHeightDiff = dNewHeight - m_refInitialPropertiesStore.Height;
                IFWObservableCollectionEx<CollectionItemProviderModel> providers = (OwnerModel as CollectionModel).Providers;

                foreach (CollectionItemProviderModel prv in providers)
                {
                    if (prv is VisualCollectionItemProviderModel)
                    {
                        ContainableVisualModel visual = (prv as VisualCollectionItemProviderModel).Visual;

                        DesignLocalCompositeVM refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visual, "SPHP_UpdateChildrenPosition");
                        if (refDesignComposite != null)
                        {
                            DesignPropertyVM refDesignYChildProperty = refDesignComposite.GetProperty("Y");
                            if (refDesignYChildProperty != null)
                            {
                                // A child with no Y captured at the start of the change is treated
                                // as starting at 0.
                                double dInitialYChildValue = 0d;
                                if (m_refInitialPropertiesStore.ChildrenToInitialY.ContainsKey(visual))
                                {
                                    dInitialYChildValue = m_refInitialPropertiesStore.ChildrenToInitialY[visual];
                                }

                                double dYChildValue = dInitialYChildValue + dHeightDiff;
                                // Y values bound to data are never overwritten.
                                if (!(refDesignYChildProperty.Value is DesignBindingValueVM))
                                    refDesignYChildProperty.SetValue(new DesignExplicityValueVM(dYChildValue));
                            }
                            // The reference is released under the same key used to fetch the
                            // composite.
                            refDesignComposite.RemoveReference("SPHP_UpdateChildrenPosition");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current height value from runtime controller
        /// </summary>
        protected double GetCurrentHeight()
        {
            // The height is read from the running instance. The result is 0 when the owner has no
            // runtime instance or the property cannot be read.
            AbstractRuntimeControllerVM refRuntimeController = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
            object pElementIdentifier = refRuntimeController.GetRuntimeInstanceId(OwnerModel);
            if (pElementIdentifier != null)
            {
                object pValueToGet = null;
                if (refRuntimeController.GetCompositeProperty(pElementIdentifier, PartEnumType.Visual, "Height", out pValueToGet))
                {
                    return (double)pValueToGet;
                }
            }
            return 0d;
        }

        /// <summary>
        /// Forces the removing process for the property VM
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // Under the same conditions that move children, the children's Y properties are
            // removed together with this height.
            if (DontImpactContentSize &&
                m_refInitialPropertiesStore != null &&
                IsResizingPerLowerBound)
            {
                IFWObservableCollectionEx<CollectionItemProviderModel> providers = (OwnerModel as CollectionModel).Providers;

                foreach (CollectionItemProviderModel prv in providers)
                {
                    if (prv is VisualCollectionItemProviderModel)
                    {
                        ContainableVisualModel visual = (prv as VisualCollectionItemProviderModel).Visual;

                        DesignLocalCompositeVM refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visual, "DPHP_PerformPropertyRemoving");
                        if (refDesignComposite != null)
                        {
                            DesignPropertyVM refDesignYChildProperty = refDesignComposite.GetProperty("Y");
                            if (!(refDesignYChildProperty.Value is DesignBindingValueVM))
                                refDesignYChildProperty.PerformPropertyRemoving();

                            refDesignComposite.RemoveReference("DPHP_PerformPropertyRemoving");
                        }
                    }
                }
            }
            // The base removal runs after the children here, which is the reverse of the order
            // used for list items.
            base.PerformPropertyRemoving();
        }

        /// <summary>
        /// Sets the new value to the current property
        /// </summary>
        /// <param name="refPropertyValue">New property value</param>
        public override void SetValue(DesignValueVM refPropertyValue)
        {
            // An invalid value is ignored entirely: nothing is stored and no child moves.
            if (CheckValueValid(refPropertyValue))
            {
                // The height is read before the base set, so it reflects the state before this
                // change.
                double dHeight = GetCurrentHeight();

                base.SetValue(refPropertyValue);

                if (Value is DesignExplicityValueVM)
                {
                    // Non-positive heights are clamped to 1 for moving children. For example, -10
                    // moves children as if the height were 1. Only child positions use the clamped
                    // number.
                    double dNewHeight = 1d;

                    if (IFWMathHelper.TryConvertToDouble((Value as DesignExplicityValueVM).ExplicitValue, out dNewHeight, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        if (dNewHeight <= 0d)
                            dNewHeight = 1d;

                        UpdateChildrenPositions(dHeight, (double)dNewHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Gets to the default property value
        /// </summary>
        /// <returns>Default property value</returns>
        public override DesignValueVM GetDefaultValue()
        {
            // A new pinboard is 200 high.
            return new DesignExplicityValueVM(200.0);
        }

        /// <summary>
        /// Initialize a continueous property change
        /// </summary>
        public override void InitializeContinueousPropertyChange()
        {
            // The start state is captured after the base change begins, and it replaces any
            // earlier store.
            base.InitializeContinueousPropertyChange();

            m_refInitialPropertiesStore = new InitialPropertiesStore();
            m_refInitialPropertiesStore.Height = GetCurrentHeight();

            IFWObservableCollectionEx<CollectionItemProviderModel> providers = (OwnerModel as CollectionModel).Providers;

            foreach (CollectionItemProviderModel prv in providers)
            {
                if (prv is VisualCollectionItemProviderModel)
                {
                    ContainableVisualModel visual = (prv as VisualCollectionItemProviderModel).Visual;
                    
                    DesignLocalCompositeVM refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visual, "SGLWP_ICPC");
                    if (refDesignComposite != null)
                    {
                        DesignPropertyVM refDesignYChildProperty = refDesignComposite.GetProperty("Y");
                        if (refDesignYChildProperty != null)
                        {
                            // This cast requires the child's current Y to be a double.
                            double dCurrentYChildValue = (double)refDesignYChildProperty.CurrentValue;
                            m_refInitialPropertiesStore.ChildrenToInitialY[visual] = dCurrentYChildValue;

                            // The extra reference keeps the Y property held until
                            // EndContinueousPropertyChange releases it under the same key. The
                            // composite's own reference is dropped right away.
                            refDesignYChildProperty.AddReference("SGLWP_ICPC_Y");
                            refDesignYChildProperty.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenYProperties.Add(refDesignYChildProperty);
                        }
                        refDesignComposite.RemoveReference("SGLWP_ICPC");
                    }
                }
            }
        }

        /// <summary>
        /// Ends a continueous property change
        /// </summary>
        public override void EndContinueousPropertyChange()
        {
            base.EndContinueousPropertyChange();

            if (m_refInitialPropertiesStore != null)
            {
                // Each captured Y property ends its change, then releases the reference taken when
                // the change started.
                foreach (DesignPropertyVM refDesignYChildProperty in m_refInitialPropertiesStore.ChildrenYProperties)
                {
                    refDesignYChildProperty.EndContinueousPropertyChange();
                    refDesignYChildProperty.RemoveReference("SGLWP_ICPC_Y");
                }

                // Clearing the store stops UpdateChildrenPositions and the removal path from
                // moving children until a new change begins.
                m_refInitialPropertiesStore = null;
            }
        }


        #region Class InitialPropertiesStore
        /// <summary>
        /// Represents initial states for properties / values of the current widget
        /// </summary>
        internal class InitialPropertiesStore
        {
            /// <summary>
            /// Gets or sets the widget initial height
            /// </summary>
            public double Height { get; set; }
            /// <summary>
            /// Gets or sets a map assoiated with each child of the pinboard, its initial Y position
            /// </summary>
            public Dictionary<ContainableVisualModel, double> ChildrenToInitialY { get; set; }
            /// <summary>
            /// Gets or sets the list of DesignProperties corresponding to children Y positions
            /// </summary>
            public List<DesignPropertyVM> ChildrenYProperties { get; set; }


            /// <summary>
            /// Initializes a new instance of the InitialPropertiesStore class
            /// </summary>
            public InitialPropertiesStore()
            {
                ChildrenToInitialY = new Dictionary<ContainableVisualModel, double>();
                ChildrenYProperties = new List<DesignPropertyVM>();
            }
        }
        #endregion
    }
}
