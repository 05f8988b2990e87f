/*
 * Describes how an ellipse part view, registered under the "DefaultEllipse" view key, lays out its
 * properties in the property panel and which extra trigger it offers. A static constructor builds
 * one PropertiesStructureDefinition, and GetStructureDefinition hands that same object to every
 * instance. DeclareCustomEventTrigger extends the base trigger list with a touch-gesture trigger
 * bound to the part's "GestureDetected" event. GetEditionImpactor returns the basic-shapes
 * impactor, which the rectangle view also uses. The class declares no instance fields of its own.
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
    /// Implement the <see cref="DesignDefaultEllipseViewVM"/> class.
    /// </summary>
    [DesignPartAssetViewDefinition(View = "DefaultEllipse")]
    public class DesignDefaultEllipseViewVM : DesignPartAssetViewDefinitionVM
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDefaultEllipseViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The service locator</param>
        public DesignDefaultEllipseViewVM(IIFWServicesLocator refServicesLocator)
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
        static DesignDefaultEllipseViewVM()
        {
            // Builds one Appearance category holding one sub-category of five shape properties.
            // Each entry takes its integer id and its display name from the same enum member, e.g.
            // BackgroundColor gives the enum's numeric value and the string "BackgroundColor", so
            // renaming or renumbering the enum keeps the two in step. The sub-category id is
            // passed as null here, while the Flash and Text views pass a sub-category enum value.
            CategoryStructureDefinition[] arrDefaultEllipseViewCategoryStructureDefinitions = 
            {
                new CategoryStructureDefinition
                (
                    PropertyPanelRational.POS_APPEARANCE,
                    PropertyPanelRational.TITLE_APPEARANCE,
                    PropertyPanelRational.ICON_APPEARANCE,
                    new SubCategoryStructureDefinition(null,PropertyPanelRational.TITLE_ELLIPSE,
                                                            new PropertyStructureDefinition((int)DesignDefaultEllipseViewVMProperties.BackgroundColor,
                                                                                             DesignDefaultEllipseViewVMProperties.BackgroundColor.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultEllipseViewVMProperties.BorderThickness,
                                                                                             DesignDefaultEllipseViewVMProperties.BorderThickness.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultEllipseViewVMProperties.BorderColor,
                                                                                            DesignDefaultEllipseViewVMProperties.BorderColor.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultEllipseViewVMProperties.Flat,
                                                                                            DesignDefaultEllipseViewVMProperties.Flat.ToString()),
                                                            new PropertyStructureDefinition((int)DesignDefaultEllipseViewVMProperties.IsShadowVisible,
                                                                                            DesignDefaultEllipseViewVMProperties.IsShadowVisible.ToString()))
                )
            };
            // The static constructor runs once per type before first use, so this structure is
            // created a single time and the same object serves every instance.
            s_refStructure = new PropertiesStructureDefinition(arrDefaultEllipseViewCategoryStructureDefinitions);
        }

        #region Behavior

        #region Action

        /// <summary>
        /// Declares the ignored Generated triggers.
        /// </summary>
        /// <returns>List of string.</returns>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Adds nothing to the base behaviour; it only passes the composite on, so the base
            // decides which generated triggers are ignored.
            return base.DeclareIgnoredGeneratedTriggers(refComposite);
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Starts from the triggers the base declares and appends one gesture trigger, so the
        /// result is the base list plus one entry.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // The list returned by the base is the one that is extended and returned; no copy is
            // made here.
            List<DesignTriggerDefinitionVM> result = base.DeclareCustomEventTrigger(refComposite);


            // The event is looked up on this view's Part by name, so the string "GestureDetected"
            // must match the event's name on the wrapped part.
            IFWEventInfo eventGestureDetected = refComposite.GetWrapperEventInfos(this.Part, "GestureDetected");
            // The trigger is created with this view's own services locator, not the composite's.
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
            // Returns the shared static structure rather than a new one, so every ellipse view
            // hands back the same instance.
            return s_refStructure;
        }

        /// <summary>
        /// Gets the properties edition impactor associated with the view.
        /// </summary>
        /// <returns>The Properties edition impactor.</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor is created on each call, and the rectangle view returns the same
            // impactor type.
            return new DefaultBasicShapesViewEditionImpactor();
        }

        #endregion

        #endregion
    }
}
