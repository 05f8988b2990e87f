/*
 * Provides the shared design-time definition for group layout containers: a property panel layout
 * with a 2D position and size section and a 3D section, custom definitions for size, depth and
 * view angles, and an edition impactor. The panel layout is built once in the static constructor
 * and returned to every instance. The names declared as custom properties are the same ones
 * excluded from generated properties. When the definition is attached to a composite, the base
 * attachment runs first, and then any minimum or maximum size properties found in the composite's
 * model are removed.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Abstract, so only derived classes are instantiated; they inherit the panel layout, property
    /// declarations and attachment behaviour defined here.
    /// </summary>
    public abstract class DesignGroupLayoutContainerVM : DesignPartContainerDefinitionVM
    {
        #region staticField

        /// <summary>
        /// Panel layout shared by this class and its subclasses; the static constructor assigns it
        /// and GetStructureDefinition returns it unchanged.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;

        #endregion staticField

        #region staticConstructor

        /// <summary>
        /// Runs once, before the type is first used. Z appears in both categories: at position 2 of
        /// the general position section and at position 0 of the 3D section, ahead of the two view
        /// angles.
        /// </summary>
        static DesignGroupLayoutContainerVM()
        {
            CategoryStructureDefinition[] arrRefCategories = new CategoryStructureDefinition[]
            {
                new CategoryStructureDefinition(PropertyPanelRational.POS_POSITION_SIZE_ORIENTATION, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION, PropertyPanelRational.ICON_POSITION_SIZE_ORIENTATION,
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION,
                            new PropertyStructureDefinition(0, "X"),
                            new PropertyStructureDefinition(1, "Y"),
                            new PropertyStructureDefinition(2, "Z"),
                            new PropertyStructureDefinition(3, "Width"),
                            new PropertyStructureDefinition(4, "Height"),
                            new PropertyStructureDefinition(5, "Orientation")
                        )
                    ),

                new CategoryStructureDefinition(PropertyPanelRational.POS_POSITION_SIZE_ORIENTATION_3D, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION_3D, PropertyPanelRational.ICON_POSITION_SIZE_ORIENTATION,
                        new SubCategoryStructureDefinition(0, PropertyPanelRational.TITLE_POSITION_SIZE_ORIENTATION_3D,
                            new PropertyStructureDefinition(0, "Z"),
                            new PropertyStructureDefinition(1, "VerticalViewAngle"),
                            new PropertyStructureDefinition(2, "HorizontalViewAngle")
                        )
                    )
            };


            s_refStructure = new PropertiesStructureDefinition(arrRefCategories);
        }

        #endregion staticContructor

        public DesignGroupLayoutContainerVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { }

        /// <summary>
        /// Override this method, if you want to add custom properties to trigger.
        /// </summary>
        /// <param name="refCompositeDefinition"></param>
        /// <returns></returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Builds a new list on every call. Width and Height use the ordinary model property
            // definition, while Z and the two view angles use the 3D-only definition. Each of
            // these five names is also added in DeclareIgnoredGeneratedProperties, so edit both
            // lists together.
            return new List<DesignPropertyDefinitionVM>()
            {
                new DesignModelPropertyDefinitionVM(base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "Width")),
                new DesignModelPropertyDefinitionVM(base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "Height")),
                new Design3DOnlyPropertyDefinitionVM(base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "Z")),
                new Design3DOnlyPropertyDefinitionVM(base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "VerticalViewAngle")),
                new Design3DOnlyPropertyDefinitionVM(base.ServicesLocator, this.Part, refCompositeDefinition.GetWrapperPropertyInfos(Part, "HorizontalViewAngle"))
            };
        }

        /// <summary>
        /// Override this method, if you want to declare properties that are not part of the default design definition.
        /// (view definition, triggers ,model definition) All the properties contained in the return List will be private properties.
        /// </summary>
        /// <returns></returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from the base list so inherited exclusions are kept, then appends the five
            // names declared in DeclareCustomProperties, so those properties come only from the
            // custom declarations.
            List<string> lstIgonredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);
            lstIgonredProperties.Add("Width");
            lstIgonredProperties.Add("Height");
            lstIgonredProperties.Add("Z");
            lstIgonredProperties.Add("VerticalViewAngle");
            lstIgonredProperties.Add("HorizontalViewAngle");
            return lstIgonredProperties;
        }

        /// <summary>
        /// Returns the shared static layout rather than a copy, so every instance receives the same
        /// object.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Creates a new impactor on every call; nothing is cached between calls.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new GroupContainerEditionImpactor();
        }

        public override void AttachedToDefinition(DesignLocalCompositeDefinitionVM refCompositeDefinition)
        {
            // The base attachment runs first, so whatever it does to the model is already done
            // before the removals below.
            base.AttachedToDefinition(refCompositeDefinition);
            // Only the keys of this dictionary drive the loop below: they are the four size-limit
            // names to look up in the composite's model.
            Dictionary<string, PropertyValueModel> dicStd = new Dictionary<string, PropertyValueModel>{
                { "MinWidth", new ValuePropertyValueModel(){ ExplicitValue = "0" } },
                { "MinHeight", new ValuePropertyValueModel(){ ExplicitValue = "0" } },
                { "MaxWidth", new ValuePropertyValueModel(){ ExplicitValue = double.MaxValue.ToString() } },
                { "MaxHeight", new ValuePropertyValueModel(){ ExplicitValue = double.MaxValue.ToString() } }
            };
            // Removing from Properties inside this loop does not disturb the enumeration, because
            // the loop walks dicStd and not the model's list.
            foreach (KeyValuePair<string, PropertyValueModel> dicPropertySrc in dicStd)
            {
                // FirstOrDefault takes the first property with a matching name. If the model holds
                // two properties with the same name, only one of them is removed on each attach.
                PropertyModel propertyDst = refCompositeDefinition.Model.Properties.Where(property => property.Name == dicPropertySrc.Key).FirstOrDefault();
                // A name that is not in the model is skipped, so a model without size limits is
                // left unchanged here.
                if (propertyDst != null)
                {
                    propertyDst.Value = dicPropertySrc.Value;
                    propertyDst.Value = null;
                    refCompositeDefinition.Model.Properties.Remove(propertyDst);
                }
            }
            Dictionary<string, PropertyValueModel> trueDicAdditional = new Dictionary<string, PropertyValueModel>();
            foreach (PropertyModel baseValueDefinition in refCompositeDefinition.Model.Properties)
            {
                if (trueDicAdditional.ContainsKey(baseValueDefinition.Name))
                {
                    trueDicAdditional.Remove(baseValueDefinition.Name);
                }
            }
            foreach (KeyValuePair<string, PropertyValueModel> pair in trueDicAdditional)
            {
                PropertyModel refValueDefinition = new PropertyModel()
                {
                    Name = pair.Key,
                    Type = PartEnumType.Style
                };
                refCompositeDefinition.Model.Properties.Add(refValueDefinition);
                refValueDefinition.Value = pair.Value;
            }
        }
    }
}
