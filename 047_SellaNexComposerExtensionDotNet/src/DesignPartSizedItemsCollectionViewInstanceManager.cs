/*
 * Keeps the designer's "Item width" and "Item height" settings of a local collection in step with
 * the size of the item template. Whenever a group-collection visual or master is registered
 * outside initialization, its InitialWidth and InitialHeight are copied onto the design composite.
 * For ordinary visuals this happens only when the model has exactly one provider; masters are
 * synced regardless of the provider count. The instance flag marks the moment these copies are
 * being written.
 */
using System;
using System.Globalization;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    public class DesignPartSizedItemsCollectionViewInstanceManager : DesignPartDotNetCollectionViewInstanceManager
    {
        #region attributes

        #region instance

        #region instance attributes

        /// <summary>
        /// True only while UpdateCollectionItemsSize writes the two item-size properties, and false
        /// at all other times.
        /// </summary>
        protected bool m_bIgnoreItemsSizeChanges;

        #endregion
        #endregion
        #endregion

        #region methods

        #region overridden methods

        protected override void RegisterVisual(ContainableVisualModel refVisual)
        {
            base.RegisterVisual(refVisual);

            // Skipped while initializing; also skipped when the model has zero or several
            // providers, since only a single-provider collection is resized from a newly
            // registered visual.
            if (!IsInitializing && Model.Providers.Count() == 1)
            {
                UpdateCollectionItemsSize(refVisual);
            }
        }

        protected override void UnregisterVisual(ContainableVisualModel refVisual)
        {
            base.UnregisterVisual(refVisual);
        }

        protected override void RegisterMaster(ContainableVisualModel refMaster)
        {
            base.RegisterMaster(refMaster);

            // Masters are synced on every registration after initialization, with no
            // provider-count condition.
            if (!IsInitializing)
            {
                UpdateCollectionItemsSize(refMaster);
            }
        }

        protected override void UnregisterMaster(ContainableVisualModel refMaster)
        {
            base.UnregisterMaster(refMaster);
        }

        /// <summary>
        /// Acts only on a CollectionModel whose Visual is "Group". Other visuals return without
        /// touching the design composite.
        /// </summary>
        protected void UpdateCollectionItemsSize(ContainableVisualModel refModelCollection)
        {
            if (refModelCollection is CollectionModel && refModelCollection.Visual == "Group")
            {
                // Fetches the design composite under the key "DSsItColV_UCIS". The matching
                // RemoveReference call with the same key releases it at the end of this branch.
                DesignLocalCollectionVM design = ServicesLocator.Resolve<IDesignCompositeManager>()
                    .GetDesignComposite(Model, "DSsItColV_UCIS") as DesignLocalCollectionVM;

                var refModelPropertyWidth = refModelCollection.Properties.Where(item => item.Name == "InitialWidth").FirstOrDefault();
                var refModelPropertyHeight = refModelCollection.Properties.Where(item => item.Name == "InitialHeight").FirstOrDefault();

                // If either size property is absent, nothing is written, but the reference is
                // still released below.
                if (refModelPropertyWidth != null && refModelPropertyHeight != null)
                {
                    double width = 0;
                    double height = 0;

                    if (refModelPropertyWidth.Value is ValuePropertyValueModel && refModelPropertyHeight.Value is ValuePropertyValueModel)
                    {
                        // Both values must be explicit and parse with the invariant culture. For
                        // example, "120.5" and "80" give width 120.5 and height 80, while a comma
                        // decimal such as "120,5" is not read as 120.5. If either parse fails,
                        // neither item size is set.
                        if (IFWMathHelper.TryConvertToDouble((refModelPropertyWidth.Value
                            as ValuePropertyValueModel).ExplicitValue, out width, CultureInfo.InvariantCulture, NumberStyles.Any)
                             &&
                            IFWMathHelper.TryConvertToDouble((refModelPropertyHeight.Value
                              as ValuePropertyValueModel).ExplicitValue, out height, CultureInfo.InvariantCulture, NumberStyles.Any))
                        {
                            // Raised around the two writes so code observing item-size changes can
                            // tell they come from this sync.
                            m_bIgnoreItemsSizeChanges = true;

                            design.GetProperty("Item width")
                                .SetValue(new DesignExplicityValueVM(width));

                            design.GetProperty("Item height")
                                .SetValue(new DesignExplicityValueVM(height));

                            m_bIgnoreItemsSizeChanges = false;
                        }
                    }
                }

                // Runs whether or not the sizes were written, so every GetDesignComposite call in
                // this branch is paired with a release.
                design.RemoveReference("DSsItColV_UCIS");
            }
        }

        #endregion
        #endregion
    }
}
