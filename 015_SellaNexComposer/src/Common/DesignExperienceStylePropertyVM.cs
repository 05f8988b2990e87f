/*
 * Shows a visual's experience style as a design property. The current value is the style that
 * IExperienceStylesService returns for the visual's resource-backed Templates, or a shared
 * "Custom" placeholder when no such style is found. SetValue either clears Templates (for Custom
 * or a non-style value) or calls Apply on the chosen style with the visual, then re-reads the
 * current value from the model. Removing the property clears Templates.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignExperienceStylePropertyVM : DesignCompositePropertyVM
    {
        /// <summary>
        /// Shared placeholder with no templates collection; SetValue compares it by reference, so
        /// it marks "no recognised style" rather than acting as a style to apply.
        /// </summary>
        public static readonly ExperienceStyleModel CustomExperienceStyle = new ExperienceStyleModel(null, "Custom", (TemplatesCollectionModel)null);

        public VisualModel OwnerVisualModel
        {
            get { return OwnerModel as VisualModel; }
        }

        public DesignExperienceStylePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            // Computed at construction so the property shows a value before any edit.
            UpdateCurrentValue();
        }

        protected void UpdateCurrentValue()
        {
            ExperienceStyleModel refExperienceStyle = null;
            // Only resource-backed templates can map to a named style; any other Templates value
            // falls through to Custom.
            if (OwnerVisualModel != null && OwnerVisualModel.Templates != null && OwnerVisualModel.Templates is ResourcePropertyValueModel)
            {
                refExperienceStyle = this.ServicesLocator.Resolve<IExperienceStylesService>().GetStyle((OwnerVisualModel.Templates as ResourcePropertyValueModel).Resource);
            }
            if (refExperienceStyle != null)
            {
                this.CurrentValue = refExperienceStyle;
            }
            else
            {
                this.CurrentValue = CustomExperienceStyle;
            }
        }
        public override void PerformPropertyRemoving()
        {
            if (OwnerVisualModel != null)
            {
                OwnerVisualModel.Templates = null;
            }
        }
        public override void SetValue(DesignValueVM refValue)
        {
            DesignExplicityValueVM refExplicitValueVM = refValue as DesignExplicityValueVM;
            if (refExplicitValueVM != null)
            {
                var refExperienceStyleModel = refExplicitValueVM.ExplicitValue as ExperienceStyleModel;
                // Choosing Custom, or an explicit value that is not a style, detaches the
                // templates instead of applying anything.
                if (refExperienceStyleModel == null || refExperienceStyleModel == CustomExperienceStyle)
                {
                    OwnerVisualModel.Templates = null;
                }
                else
                {
                    refExperienceStyleModel.Apply(this.OwnerVisualModel);
                }
            }

            // Re-derived from the model rather than copied from refValue, so the shown value is
            // Custom whenever GetStyle does not recognise what Apply left on the visual.
            UpdateCurrentValue();
        }
    }
}
