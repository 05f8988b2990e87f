/*
 * Design-time definition for the "TextToSpeech" external asset, giving the composer a fixed
 * property layout and a Voice property that carries help info. The constructor builds one
 * structure listing Voice, Volume, Speed, IsReading and InstalledVoices, and
 * GetStructureDefinition hands it back. DeclareCustomProperties adds its own Voice entry, and
 * DeclareIgnoredGeneratedProperties lists Voice among the generated properties to ignore, so the
 * two overrides act as a pair.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Extension.Common.DesignInfos.PartDefinitions.TextToSpeech
{
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "TextToSpeech")]
    public class DesignTextToSpeech : DesignPartExternalAssetDefinitionVM
    {
        /// <summary>
        /// Static, so all instances share it; each constructor call replaces it with a newly built
        /// structure.
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure;


        public DesignTextToSpeech(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // One category and one subcategory, both with empty names, hold the five property
            // names.
            CategoryStructureDefinition[] refCategories = new CategoryStructureDefinition[]{
                new CategoryStructureDefinition(0, "", "",
                    new SubCategoryStructureDefinition[]{
                        new SubCategoryStructureDefinition(null, "", // No name
                            new PropertyStructureDefinition[]{ new PropertyStructureDefinition(0, "Voice"),
                            new PropertyStructureDefinition(1, "Volume"),
                            new PropertyStructureDefinition(2, "Speed"),
                            new PropertyStructureDefinition(3, "IsReading"),
                            new PropertyStructureDefinition(4, "InstalledVoices") }
                        )
                    })};
            s_refStructure = new PropertiesStructureDefinition(refCategories);
        }

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Extends the base list rather than replacing it, so the base class's custom
            // properties are kept.
            var refList = base.DeclareCustomProperties(refCompositeDefinition);
            // Null when the wrapper exposes no Voice property; in that case no custom Voice entry
            // is added.
            var refVoicePropertyInfo = refCompositeDefinition.GetWrapperPropertyInfos(Part, "Voice");
            if (refVoicePropertyInfo != null)
            {
                refList.Add(new DesignModelPropertyDefinitionVM(this.ServicesLocator, Part, refVoicePropertyInfo) { HelpInfos = "https://msdn.microsoft.com/en-us/library/windows.media.speechsynthesis.speechsynthesizer.voice.aspx" });
            }

            return refList;
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            var refGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            // Voice is added here even when the wrapper has no Voice property, so no generated
            // Voice entry can appear in either case.
            refGeneratedProperties.Add("Voice");

            return refGeneratedProperties;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }
    }
}
