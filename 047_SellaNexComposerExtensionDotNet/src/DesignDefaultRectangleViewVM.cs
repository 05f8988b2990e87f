/*
 * Describes the rectangle part view, registered as "DefaultRectangle". It closely mirrors the
 * ellipse view and adds a CornerRadius property. A static constructor fills one shared structure
 * with a single Appearance category, and GetStructureDefinition returns it to every instance.
 * DeclareCustomEventTrigger adds a touch-gesture trigger for the part's "GestureDetected" event to
 * the base triggers, and DeclareIgnoredGeneratedTriggers only passes the call on to the base.
 * GetEditionImpactor returns the basic-shapes impactor that the ellipse view also uses.
 */
#region Using directives
using System;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Services;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Implement the <see cref="DesignDefaultRectangleViewVM"/> class.
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultRectangle")]
    public class DesignDefaultRectangleViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultRectangleViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The service locator</param>
        public DesignDefaultRectangleViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region Properties

        #region Static

        /// <summary>
        /// Gets or sets the static structure definition.
        /// </summary>
        /// <value>The structure definition.</value>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion

        #endregion

        #region Fields

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Statics the constructor.
        /// </summary>
        static DesignDefaultRectangleViewVM()
        {
            // One Appearance category with one sub-category of six properties, passed a null
            // sub-category id as in the ellipse view. Each property takes its integer id and its
            // name from the same enum member, e.g. CornerRadius gives its numeric value and
            // "CornerRadius", so the pair stays consistent when the enum changes.
            CategoryStructureDefinition[] arrDefaultRectangleViewCategoryStructureDefinitions = 
            {
                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition(null,PropertyPanelRational.TITLE_RECTANGLE,
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.BackgroundColor,
                                                                                            DesignDefaultRectangleViewVMProperties.BackgroundColor.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.BorderThickness,
                                                                                            DesignDefaultRectangleViewVMProperties.BorderThickness.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.BorderColor,
                                                                                            DesignDefaultRectangleViewVMProperties.BorderColor.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.CornerRadius,
                                                                                            DesignDefaultRectangleViewVMProperties.CornerRadius.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.Flat,
                                                                                            DesignDefaultRectangleViewVMProperties.Flat.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultRectangleViewVMProperties.IsShadowVisible,
                                                                                            DesignDefaultRectangleViewVMProperties.IsShadowVisible.ToString()))
                )
            };
            // The static constructor runs once per type, so the structure is built once and shared
            // by all instances.
            s_refStructure = new PropertiesStructureDefinition(arrDefaultRectangleViewCategoryStructureDefinitions);
        }

        #region Behavior

        #region Action

        /// <summary>
        /// Declares the ignored Generated triggers.
        /// </summary>
        /// <returns>List of string.</returns>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Only passes the call on to the base, so the ignored trigger list is exactly what the
            // base returns.
            return base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
        }

        #endregion

        #region Trigger

        /// <summary>
        /// The result is the base trigger list with one gesture trigger appended at the end.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // The base's list is modified in place and returned rather than copied.
            List<DesignTriggerDefinitionVM> result = base.DeclareCustomEventTrigger(refComposite);


            // The event is found on this view's Part by the name "GestureDetected", which must
            // match the wrapped event.
            IFWEventInfo eventGestureDetected = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            // The trigger is built with this view's own services locator.
            result.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, eventGestureDetected));
            return result;
        }

        #endregion

        #endregion
        /// <summary>
        /// Gets the structure definition of the properties.
        /// </summary>
        /// <returns>Structure of properties definition</returns>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the same shared structure object on every call.
            return s_refStructure;
        }

        /// <summary>
        /// Gets the properties edition impactor associated with the view.
        /// </summary>
        /// <returns>The Properties edition impactor.</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor is created per call. It is the same impactor type the ellipse view
            // uses, so any change to that class affects both shapes.
            return new DefaultBasicShapesViewEditionImpactor();
        }

        #endregion

        #endregion
    }
}
