/*
 * Manages a pinboard's width design property and, during a continuous resize, shifts its visual
 * children horizontally by the amount the width changes. InitializeContinueousPropertyChange
 * records the current runtime width and each child's X, and opens a continuous change on each
 * child's X property. SetValue then converts each new explicit width and passes it to
 * UpdateChildrenPositions, which adds the width difference to each unbound child's starting X.
 * EndContinueousPropertyChange closes those child changes and discards the record. Repositioning
 * needs both flags true and a record present, so the initialize call must come before SetValue.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SellaNex.Composer.Services;

using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Composer.Common.Perspective;


namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Width property for a CollectionModel owner; the children it moves are the Visual of each
    /// VisualCollectionItemProviderModel in the owner's Providers.
    /// </summary>
    public class DesignPinboardWidthPropertyVM : DesignModelPropertyVM, IContentImpactingSizeProperty
    {
        #region DontImpactContentSize
        /// <summary>
        /// One of the two flags that must both be true before width changes move children; the
        /// setter notifies only when the value actually differs.
        /// </summary>
        protected bool m_refDontImpactContentSize;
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

        protected bool m_refIsResizingPerLowerBound;
        /// <summary>
        /// Second flag gating child repositioning; it also gates the removal of the children's X
        /// properties in PerformPropertyRemoving.
        /// </summary>
        public bool IsResizingPerLowerBound
        {
            get
            {
                return this.m_refIsResizingPerLowerBound;
            }
            set
            {
                if (this.m_refIsResizingPerLowerBound != value)
                {
                    this.m_refIsResizingPerLowerBound = value;
                    this.NotifyPropertyChanged("IsResizingPerLowerBound");
                }
            }
        }

        public DesignPinboardWidthPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        { }


        // Aggregato: S'occupa di modificare le posizioni dei figli
        protected void UpdateChildrenPositions(double dOldWidth, double dNewWidth)
        {
            // Each guard must pass before anything moves: a locator, a CollectionModel owner with
            // providers, DontImpactContentSize, an active record and IsResizingPerLowerBound.
            if (ServicesLocator != null && OwnerModel != null)
            {
                if (OwnerModel is CollectionModel && ((OwnerModel as CollectionModel).Providers != null))
                {
                    if (this.DontImpactContentSize && m_refInitialPropertiesStore != null)
                    {
                        if (IsResizingPerLowerBound)
                        {
                            // The width difference, used as an additive offset: with a recorded
                            // width of 200 and a new width of 250 it is 50, so a child that
                            // started at X 30 is set to 80. Offsets are measured from the recorded
                            // start, so repeated calls during one drag do not accumulate.
                            double scaleFactor = dNewWidth - m_refInitialPropertiesStore.Width;
                            IFWObservableCollectionEx<CollectionItemProviderModel> collection = (OwnerModel as CollectionModel).Providers;

                            // Ottengo le proprietà X dei figli
                            foreach (CollectionItemProviderModel item in collection)
                            {
                                if (item is VisualCollectionItemProviderModel)
                                {
                                    var model = (item as VisualCollectionItemProviderModel).Visual;
                                    // The composite is obtained under a tag and released with
                                    // RemoveReference using the same tag once its X property has
                                    // been handled.
                                    var designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(model, "SPHP_UpdateChildrenPosition");
                                    if (designComposite != null)
                                    {
                                        var designProperty = designComposite.GetProperty("X");
                                        if (designProperty != null)
                                        {
                                            double initialValue = 0.0;
                                            // A child with no recorded entry is treated as having
                                            // started at X 0.
                                            if (m_refInitialPropertiesStore.ChildrenToInitialX.ContainsKey(model))
                                            {
                                                initialValue = m_refInitialPropertiesStore.ChildrenToInitialX[model];
                                            }
                                            double finalValue = initialValue + scaleFactor;
                                            // A child whose X holds a binding value keeps its
                                            // binding and is not moved.
                                            if (!(designProperty.Value is DesignBindingValueVM))
                                            {
                                                designProperty.SetValue(new DesignExplicityValueVM(finalValue));
                                            }
                                        }
                                        designComposite.RemoveReference("SPHP_UpdateChildrenPosition");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Metodo per ottenere l'attuale larghezza a runtime (in aggregato)
        protected double GetCurrentWidth()
        {
            // Reads the width the running player reports for the owner, not the design value, so
            // it reflects the size before a pending SetValue is applied.
            AbstractRuntimeControllerVM runtimeController = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
            object runtimeId = runtimeController.GetRuntimeInstanceId(OwnerModel);
            if (runtimeId != null)
            {
                object runtimeValue = null;
                if (runtimeController.GetCompositeProperty(runtimeId, PartEnumType.Visual, "Width", out runtimeValue))
                {
                    return (double)(runtimeValue);
                }
            }
            // Returns 0 when the owner has no runtime instance or no runtime Width; a record taken
            // then makes the offset equal to the full new width.
            return 0;
        }

        //Il metodo è chiamato dal modello quando viene rimossa una proprietà.
        public override void PerformPropertyRemoving()
        {
            // Uses the same guards as repositioning: only with an active record and both flags set
            // are the children's X properties removed as well, before this property's own removal
            // in the base call.
            if (this.DontImpactContentSize && m_refInitialPropertiesStore != null)
            {
                if (IsResizingPerLowerBound)
                {
                    IFWObservableCollectionEx<CollectionItemProviderModel> collection = (OwnerModel as CollectionModel).Providers;
                    foreach (CollectionItemProviderModel item in collection)
                    {
                        if (item is VisualCollectionItemProviderModel)
                        {
                            var model = (item as VisualCollectionItemProviderModel).Visual;
                            var designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(model, "DPWP_PerformPropertyRemoving");
                            if (designComposite != null)
                            {
                                DesignPropertyVM childDesignProperty = designComposite.GetProperty("X");
                                // Bound X values are left alone, as in UpdateChildrenPositions.
                                if (!(childDesignProperty.Value is DesignBindingValueVM))
                                {
                                    childDesignProperty.PerformPropertyRemoving();
                                }
                                designComposite.RemoveReference("DPWP_PerformPropertyRemoving");
                            }
                        }
                    }
                }

            }
            base.PerformPropertyRemoving();
        }


        public override void SetValue(DesignValueVM refPropertyValue)
        {
            if (CheckValueValid(refPropertyValue))
            {
                // Captured before base.SetValue so it holds the width from before this change.
                double oldWidth = GetCurrentWidth();
                base.SetValue(refPropertyValue);

                // Only explicit values drive repositioning; a binding value is stored but the
                // children are not moved.
                if (this.Value is DesignExplicityValueVM)
                {
                    double converted = 1;
                    // Parsed with the invariant culture and any number style, so "250.5" gives
                    // 250.5 whatever the machine's locale; if parsing fails, repositioning is
                    // skipped.
                    if (Maths.IFWMathHelper.TryConvertToDouble((Value as DesignExplicityValueVM).ExplicitValue, out converted, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        // Non-positive widths are clamped to 1, so an entered -10 moves the
                        // children as though the width were 1.
                        if (converted <= 0)
                        {
                            converted = 1;
                        }
                        UpdateChildrenPositions(oldWidth, converted);
                    }
                }
            }
        }

        //Il metodo è chiamato dal modello ogni ocnvolta che devo aiungere una proprietà, in base al valore di default fornito da questo metodo la proprietà è settata.
        //In particolare la proprietà è settata solo se il valore(CurrentValue) fornito è diverso dal null.
        public override DesignValueVM GetDefaultValue()
        {
            // New pinboards get an explicit width of 200.
            return new DesignExplicityValueVM(200d);
        }


        /// <summary>
        /// Record taken when a continuous change starts: the starting runtime width, each child's
        /// starting X keyed by its visual, and the child X properties held open until the change
        /// ends.
        /// </summary>
        internal class InitialPropertiesStore
        {
            public double Width { get; set; }
            public Dictionary<ContainableVisualModel, double> ChildrenToInitialX { get; set; }
            public List<DesignPropertyVM> ChildrenXProperties { get; set; }

            public InitialPropertiesStore()
            { 
                ChildrenToInitialX = new Dictionary<ContainableVisualModel,double>();
                ChildrenXProperties = new List<DesignPropertyVM>();
            }
        }

        /// <summary>
        /// Non-null only between InitializeContinueousPropertyChange and
        /// EndContinueousPropertyChange; its presence is what enables repositioning.
        /// </summary>
        internal InitialPropertiesStore m_refInitialPropertiesStore = null;

        public override void InitializeContinueousPropertyChange()
        {
            base.InitializeContinueousPropertyChange();
            m_refInitialPropertiesStore = new InitialPropertiesStore();
            // Read from the runtime so offsets are measured against the size on screen when the
            // change began.
            m_refInitialPropertiesStore.Width = this.GetCurrentWidth();
            IFWObservableCollectionEx<CollectionItemProviderModel> collection = (OwnerModel as CollectionModel).Providers;
            foreach (CollectionItemProviderModel item in collection)
            {
                if (item is VisualCollectionItemProviderModel)
                {
                    var model = (item as VisualCollectionItemProviderModel).Visual;
                    var designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(model, "SPWP_ICPC");
                    if (designComposite != null)
                    {
                        DesignPropertyVM designProperty = designComposite.GetProperty("X");
                        if (designProperty != null)
                        {

                            // The indexer overwrites, so a visual listed twice keeps the last X
                            // read.
                            double value = (double)(designProperty.CurrentValue);
                            m_refInitialPropertiesStore.ChildrenToInitialX[model] = value;

                            // The extra reference holds the child's X property for the whole
                            // continuous change; EndContinueousPropertyChange ends each child's
                            // change and then removes this same tag.
                            designProperty.AddReference("SPWP_ICPC_X");
                            designProperty.InitializeContinueousPropertyChange();
                            m_refInitialPropertiesStore.ChildrenXProperties.Add(designProperty);
                        }
                        designComposite.RemoveReference("SPWP_ICPC");
                    }
                }
            }
        }

        public override void EndContinueousPropertyChange()
        {
            base.EndContinueousPropertyChange();
            // Does nothing more when no record exists; clearing the record afterwards stops later
            // SetValue calls from moving children.
            if (m_refInitialPropertiesStore != null)
            {
                foreach (DesignPropertyVM designProperty in m_refInitialPropertiesStore.ChildrenXProperties)
                {
                    designProperty.EndContinueousPropertyChange();
                    designProperty.RemoveReference("SPWP_ICPC_X");
                }
                m_refInitialPropertiesStore = null;
            }
        }



    }
}
