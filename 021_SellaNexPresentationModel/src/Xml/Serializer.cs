using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Json;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Templates.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Model.Xml
{
    /// <summary>
    /// Holds per-run state, so one instance serves one serialization at a time; the entry points
    /// reset ipQual, and most also reset Presentation, before each run. Unknown model types are
    /// mostly logged through the services locator and then thrown rather than skipped. The
    /// exceptions are the mashup and reference dispatchers, which throw without logging, and the
    /// template action and condition writers, which return null and are silently dropped.
    /// </summary>
    public class Serializer : IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Inside the presentation document a CMS item is only a pointer. The sole attribute
        /// written is the structure definition, flattened to its URI or value string. The
        /// categories and resources go to the separate structure file built by
        /// SerializeCMSItemStructure.
        /// </summary>
        protected XElement SerializeCMSItem(CMSModel refCMSModel)
        {
            var xmlCMSItem = new XElement(ipQual + "CMS");
            if (refCMSModel.StructureDefinition != null)
            {
                xmlCMSItem.SetAttributeValue("StructureDefinition", PropertyValueToString(refCMSModel.StructureDefinition));
            }
            return xmlCMSItem;
        }

        /// <summary>
        /// Builds the root of a standalone CMS structure file. The model is changed as a side
        /// effect: a missing key is replaced by a new GUID string and stored back on the model, so
        /// later saves find a key and keep it, and the modification date is set to the current UTC
        /// time before it is written.
        /// </summary>
        protected XElement SerializeCMSItemStructure(CMSModel refCMSModel)
        {
            var xmlCMSItem = new XElement(ipQual + "CMS");
            // Null and empty keys both count as missing.
            if (string.IsNullOrEmpty(refCMSModel.Key))
            {
                refCMSModel.Key = Guid.NewGuid().ToString();
            }
            xmlCMSItem.SetAttributeValue("Key", refCMSModel.Key);
            if (!string.IsNullOrEmpty(refCMSModel.Name))
            {
                xmlCMSItem.SetAttributeValue("Name", refCMSModel.Name);
            }
            refCMSModel.LastModificationDate = DateTime.UtcNow;
            // LINQ to XML writes the DateTime in round-trip XML date format, so the stored text
            // keeps its UTC kind.
            xmlCMSItem.SetAttributeValue("LastModificationDate", refCMSModel.LastModificationDate);
            // Categories are written in list order, and each one carries its own resources and
            // subcategories.
            foreach (CMSCategoryModel category in refCMSModel.Categories)
            {
                var cmsCategory = SerializeCMSCategory(category);
                xmlCMSItem.Add(cmsCategory);
            }

            return xmlCMSItem;
        }

        /// <summary>
        /// Recursive: inside each category element the root resources come first, then the
        /// subcategories, so the XML depth follows the category tree.
        /// </summary>
        protected XElement SerializeCMSCategory(CMSCategoryModel refCMSCategoryModel)
        {
            var xmlCMSCategory = new XElement(ipQual + "CMSCategory");
            if (!string.IsNullOrEmpty(refCMSCategoryModel.CategoryName))
            {
                xmlCMSCategory.SetAttributeValue("CategoryName", refCMSCategoryModel.CategoryName);
            }
            foreach (CMSResourceModel cmsResource in refCMSCategoryModel.RootResources)
            {
                var cmsResourceModel = SerializeCMSResourceModel(cmsResource);
                xmlCMSCategory.Add(cmsResourceModel);
            }
            foreach (CMSCategoryModel subCategory in refCMSCategoryModel.SubCategories)
            {
                var cmsSubCategory = SerializeCMSCategory(subCategory);
                xmlCMSCategory.Add(cmsSubCategory);
            }

            return xmlCMSCategory;
        }

        /// <summary>
        /// Shares the attribute logic of plain resources through FullfillResourceInfos, then adds
        /// the resource value. A templates collection becomes an unqualified Value child holding
        /// either the templates markup or an include reference. Any other value is flattened to a
        /// string attribute, so an explicit value Hello becomes Value="value:Hello".
        /// </summary>
        protected XElement SerializeCMSResourceModel(CMSResourceModel refCMSResourceModel)
        {
            var xmlResource = new XElement(ipQual + "CMSResource");
            FullfillResourceInfos(refCMSResourceModel, xmlResource);
            if (refCMSResourceModel.Value != null)
            {
                var propertyXmlValue = new XElement("Value");
                if(refCMSResourceModel.Value is TemplatesCollectionPropertyValueModel)
                {
                    propertyXmlValue.Add(SerializeTemplates((refCMSResourceModel.Value) as TemplatesCollectionPropertyValueModel));
                    xmlResource.Add(propertyXmlValue);
                }
                else
                {
                    xmlResource.SetAttributeValue("Value",PropertyValueToString(refCMSResourceModel.Value));
                }

            }
            // ValueType is skipped when it is null or empty.
            if (!string.IsNullOrEmpty(refCMSResourceModel.ValueType))
            {
                xmlResource.SetAttributeValue("ValueType", refCMSResourceModel.ValueType);
            }

            return xmlResource;
        }

        /// <summary>
        /// Writes each CMS item of the presentation to its structure definition file and then, when
        /// a configuration file can be found, to that file. Nothing happens when the presentation
        /// or its CMS list is null.
        /// </summary>
        public void SerializeCMS(PresentationModel refPresentationModel)
        {
            if (refPresentationModel != null && refPresentationModel.CMSItems != null)
            {
                foreach (CMSModel cmsItem in refPresentationModel.CMSItems)
                {
                    // A missing definition is created first and assigned back to the model, so the
                    // item has a file path to save to.
                    if (cmsItem.StructureDefinition == null)
                    {
                        cmsItem.StructureDefinition = CMSHelper.CreateEmptyCMSDictionary(ServicesLocator);
                    }
                    var dicPath = CMSHelper.GetFileFromProperty(ServicesLocator, cmsItem.StructureDefinition);
                    // A fresh Serializer builds the structure, so the state of this instance
                    // (current composite, current space, text table) is left untouched.
                    var serializer = new Serializer();
                    var cmsXmlStructure = serializer.SerializeCMSItemStructure(cmsItem);
                    var xmlDocument = new XDocument();
                    xmlDocument.Add(cmsXmlStructure);
                    // XDocument.Save overwrites any existing file at the resolved path.
                    xmlDocument.Save(dicPath);
                    SerializeCMSConfiguration(cmsItem);
                }
            }
        }

        /// <summary>
        /// The configuration id and its file are looked up through CMSHelper with the second
        /// argument true. When no file path comes back, nothing is written.
        /// </summary>
        private void SerializeCMSConfiguration(CMSModel refCMSModel)
        {
            var configurationId = CMSHelper.GetCurrentCMSConfiguration(ServicesLocator, true);
            var configurationFile = CMSHelper.GetConfigurationFile(ServicesLocator, configurationId, true);
            if (!string.IsNullOrEmpty(configurationFile))
            {
                var serializer = new Serializer();
                var cmsXmlStructure = serializer.SerializeExternalCMSResources(refCMSModel, configurationId);
                var xmlDocument = new XDocument();
                xmlDocument.Add(cmsXmlStructure);
                xmlDocument.Save(configurationFile);
            }
        }

        /// <summary>
        /// The Name attribute prefers the item's Configuration and falls back to its Name. Key and
        /// LastModificationDate are written only when there is at least one external resource, so
        /// an item without any gives a Resources element carrying at most a name.
        /// </summary>
        private XElement SerializeExternalCMSResources(CMSModel refCMSModel, string strConfigID)
        {
            var xmlResources = new XElement(ipQual + "Resources");
            if (!string.IsNullOrEmpty(refCMSModel.Configuration))
            {
                xmlResources.SetAttributeValue("Name", refCMSModel.Configuration);
            }
            else
            {
                xmlResources.SetAttributeValue("Name", refCMSModel.Name);
            }
            if (refCMSModel.ExternalCMSResources != null && refCMSModel.ExternalCMSResources.Any())
            {
                if (!string.IsNullOrEmpty(strConfigID))
                {
                    xmlResources.SetAttributeValue("Key", strConfigID);
                }
                xmlResources.SetAttributeValue("LastModificationDate", DateTime.UtcNow);
                foreach (ResourceModel resource in refCMSModel.ExternalCMSResources)
                {
                    var serializedResource = SerializeResource(resource);
                    xmlResources.Add(serializedResource);
                }
            }

            return xmlResources;
        }

        /// <summary>
        /// The shared trigger content (name, extensions, conditions, actions) comes from
        /// FullfillTriggerInfos. The delay is then added as an attribute or a child element
        /// depending on how its value serializes, and it is left out when null.
        /// </summary>
        protected XElement SerializeUserActivityTrigger(UserActivityTriggerModel refUserActivityTriggerModel)
        {
            var ret = new XElement(ipQual + "UserActivityTrigger");
            FullfillTriggerInfos(refUserActivityTriggerModel, ret);
            var propertyContent = SerializePropertyValueToAttributeOrElement(refUserActivityTriggerModel.DelayInSeconds, "DelayInSeconds");
            if (propertyContent != null)
            {
                ret.Add(propertyContent);
            }
            return ret;
        }

        /// <summary>
        /// Writes a mashup root. ApiNumber is always set, every other descriptive attribute only
        /// when it is not null, and then each root item in list order through the type dispatch in
        /// SerializeMashupItemModel.
        /// </summary>
        public XElement SerializeModelsMashupModel(ModelsMashupModel refModelsMashup)
        {
             XElement xml_mashup = new XElement(ipQual + "Mashup");

            xml_mashup.SetAttributeValue("ApiNumber", refModelsMashup.ApiNumber);

            if(refModelsMashup.Name != null)
                xml_mashup.SetAttributeValue("Name", refModelsMashup.Name);

            if(refModelsMashup.Description != null)
               xml_mashup.SetAttributeValue("Description", refModelsMashup.Description);

            if(refModelsMashup.Category != null)
               xml_mashup.SetAttributeValue("Category", refModelsMashup.Category);

            if(refModelsMashup.Author != null)
               xml_mashup.SetAttributeValue("Author", refModelsMashup.Author);

            if(refModelsMashup.AuthorId != null)
               xml_mashup.SetAttributeValue("AuthorId", refModelsMashup.AuthorId);

            if(refModelsMashup.Icon != null)
               xml_mashup.SetAttributeValue("Icon", refModelsMashup.Icon);

            if(refModelsMashup.OriginalLocalPath != null)
               xml_mashup.SetAttributeValue("OriginalLocalPath", refModelsMashup.OriginalLocalPath);

            if(refModelsMashup.OriginalDataPath != null)
               xml_mashup.SetAttributeValue("OriginalDataPath", refModelsMashup.OriginalDataPath);


            // The process id is formatted with the invariant culture, so the text does not depend
            // on the machine's regional settings.
            if(refModelsMashup.OriginalProcessID!= null)
               xml_mashup.SetAttributeValue("OriginalProcessID", refModelsMashup.OriginalProcessID.ToString(CultureInfo.InvariantCulture));

            if(refModelsMashup.OriginalXpId != null)
               xml_mashup.SetAttributeValue("OriginalXpId", refModelsMashup.OriginalXpId);

            foreach(MashupItemModel item in refModelsMashup.Roots)
                xml_mashup.Add(SerializeMashupItemModel(item));

            return xml_mashup;
        }

        /// <summary>
        /// Picks the writer by runtime type, and the first matching check wins, so a model deriving
        /// from an earlier type in the chain is written as that type. Any other type throws without
        /// logging.
        /// </summary>
        public XElement SerializeMashupItemModel(MashupItemModel refMashupItemModel)
        {
            if(refMashupItemModel is MashupAssetModel)
                return SerializeMashupAssetModel(refMashupItemModel as MashupAssetModel);
            else if(refMashupItemModel is MashupCollectionModel)
                return SerializeMashupCollectionModel(refMashupItemModel as MashupCollectionModel);
            else if(refMashupItemModel is MashupSpaceModel)
                return SerializeMashupSpaceModel(refMashupItemModel as MashupSpaceModel);
            else if(refMashupItemModel is MashupExternalAssetModel)
                return SerializeMashupExternalAssetModel(refMashupItemModel as MashupExternalAssetModel);
            else if(refMashupItemModel is MashupSharedContractModel)
                return SerializeMashupSharedContractModel(refMashupItemModel as MashupSharedContractModel);
            else if(refMashupItemModel is MashupExternalConvertersModel)
                return SerializeMashupExternalConvertersModel(refMashupItemModel as MashupExternalConvertersModel);
            else if(refMashupItemModel is MashupResourceModel)
                return SerializeMashupResourceModel(refMashupItemModel as MashupResourceModel);
            else if(refMashupItemModel is MashupSequenceModel)
                return SerializeMashupSequenceModel(refMashupItemModel as MashupSequenceModel);

            throw new Exception("Unknow Mashup model type !");
        }

        /// <summary>
        /// Assets and collections share FullfillMashupContainableVisualInfos, which also appends
        /// the wrapped containable visual as a child element.
        /// </summary>
        public XElement SerializeMashupAssetModel(MashupAssetModel refMashupAssetModel)
        {
            XElement xml_asset_mashup = new XElement(ipQual + "MashupAsset");

            FullfillMashupContainableVisualInfos(refMashupAssetModel, xml_asset_mashup);

            return xml_asset_mashup;
        }

        public XElement SerializeMashupCollectionModel(MashupCollectionModel refMashupCollectionModel)
        {
            XElement xml_collection_mashup =new XElement(ipQual + "MashupCollection");

            FullfillMashupContainableVisualInfos(refMashupCollectionModel, xml_collection_mashup);

            return xml_collection_mashup;
        }

        /// <summary>
        /// Spaces stop one level lower in the Fullfill chain, so they get no TargetLayer or sibling
        /// flag. They embed the full space markup from SerializeSpace, which also makes that space
        /// the current one for text keys.
        /// </summary>
        public XElement SerializeMashupSpaceModel(MashupSpaceModel refMashupSpaceModel)
        {
            XElement xml_space_mashup = new XElement(ipQual + "MashupSpace");

            FullfillMashupVisualInfos(refMashupSpaceModel, xml_space_mashup);

            var xml_Space = SerializeSpace(refMashupSpaceModel.Composite as SpaceModel);

            xml_space_mashup.Add(xml_Space);

            return xml_space_mashup;
        }

        /// <summary>
        /// External assets, shared contracts, converters, resources and sequences get only
        /// ContextAlias from the mashup chain, followed by their embedded definition.
        /// </summary>
        public XElement SerializeMashupExternalAssetModel(MashupExternalAssetModel refMashupExternalAssetModel)
        {
            XElement xml_exAsset_mashup = new XElement(ipQual + "MashupExternalAsset");

            FullfillMashupItemInfos(refMashupExternalAssetModel, xml_exAsset_mashup);

            var xml_external_asset = SerializeExternalAsset(refMashupExternalAssetModel.Composite as ExternalAssetModel);

            xml_exAsset_mashup.Add(xml_external_asset);

            return xml_exAsset_mashup;
        }

        public XElement SerializeMashupSharedContractModel(MashupSharedContractModel refMashupSharedContractModel)
        {
            XElement xml_sharedContract_mashup = new XElement(ipQual + "MashupSharedContract");

            FullfillMashupItemInfos(refMashupSharedContractModel, xml_sharedContract_mashup);

            var xml_contract = SerializeContract(refMashupSharedContractModel.Composite as ContractModel);

            xml_sharedContract_mashup.Add(xml_contract);

            return xml_sharedContract_mashup;
        }

        public XElement SerializeMashupExternalConvertersModel(MashupExternalConvertersModel refMashupExternalConvertersModel)
        {
            XElement xml_extConvertor_mashup = new XElement(ipQual + "MashupExternalConverters");

            FullfillMashupItemInfos(refMashupExternalConvertersModel, xml_extConvertor_mashup);

            // Converters go through the external-asset writer, so their markup is an ExternalAsset
            // element inside the MashupExternalConverters wrapper.
            var xml_extConvertor = SerializeExternalAsset(refMashupExternalConvertersModel.Composite as ExternalConvertersModel);

            xml_extConvertor_mashup.Add(xml_extConvertor);

            return xml_extConvertor_mashup;
        }

        public XElement SerializeMashupResourceModel(MashupResourceModel refMashupResourceModel)
        {
            XElement xml_resource_mashup = new XElement(ipQual + "MashupResource");

            FullfillMashupItemInfos(refMashupResourceModel, xml_resource_mashup);

            var xml_resource = SerializeResource(refMashupResourceModel.Resource);

            xml_resource_mashup.Add(xml_resource);

            return xml_resource_mashup;
        }

        public XElement SerializeMashupSequenceModel(MashupSequenceModel refMashupSequenceModel)
        {
            XElement xml_sequence_mashup = new XElement(ipQual + "MashupSequence");

            FullfillMashupItemInfos(refMashupSequenceModel, xml_sequence_mashup);

            var xml_sequence = SerializeSequence(refMashupSequenceModel.Sequence);
            xml_sequence_mashup.Add(xml_sequence);

            return xml_sequence_mashup;
        }

        /// <summary>
        /// Top of the mashup attribute chain: item info, then visual info, then these
        /// containable-visual attributes, then the embedded composite element. Each level adds
        /// XAttribute objects with Add, and Add throws InvalidOperationException on a duplicate
        /// attribute name, so the levels must never write the same name twice.
        /// </summary>
        protected void FullfillMashupContainableVisualInfos(MashupContainableVisualModel refMashupContainableVisualModel, XElement refElement)
        {
            FullfillMashupVisualInfos(refMashupContainableVisualModel, refElement);

            if (refMashupContainableVisualModel.TargetLayer != null)
                refElement.Add(new XAttribute("TargetLayer", refMashupContainableVisualModel.TargetLayer));

            // Only a true flag is written; false writes nothing.
            if (refMashupContainableVisualModel.CreateAsCollectionSibling != false)
                refElement.Add(new XAttribute("CreateAsCollectionSibling", "true"));

            XElement xml_relation = SerializeContainableVisual(refMashupContainableVisualModel.Composite as ContainableVisualModel);

            refElement.Add(xml_relation);
        }

        protected void FullfillMashupVisualInfos(MashupVisualModel refMashupVisualModel, XElement refElement)
        {
            FullfillMashupItemInfos(refMashupVisualModel, refElement);

            if (refMashupVisualModel.Name != null)
                refElement.Add(new XAttribute("Name", refMashupVisualModel.Name));

            if (refMashupVisualModel.OriginalAbsolutePath != null)
                refElement.Add(new XAttribute("OriginalAbsoluteVisualPath", refMashupVisualModel.OriginalAbsolutePath));
        }

        protected void FullfillMashupItemInfos(MashupItemModel refMashupItemModel, XElement refElement)
        {
            if (refMashupItemModel.ContextAlias != null)
                refElement.Add(new XAttribute("ContextAlias", refMashupItemModel.ContextAlias));
        }

        /// <summary>
        /// Dispatches a composite reference to its writer by runtime type. The checks run in order,
        /// and anything unmatched throws without logging.
        /// </summary>
        public XNode SerializeCompositeReferenceModel(CompositeReferenceModel refCompositeReferenceModel)
        {
            if(refCompositeReferenceModel is AssetReferenceModel)
                return SerializeAssetReferenceModel(refCompositeReferenceModel as AssetReferenceModel);
            else if(refCompositeReferenceModel is CollectionReferenceModel)
                return SerializeCollectionReferenceModel(refCompositeReferenceModel as CollectionReferenceModel);
            else if (refCompositeReferenceModel is SpaceReferenceModel)
                return SerializeSpaceReferenceModel(refCompositeReferenceModel as SpaceReferenceModel);
            else if(refCompositeReferenceModel is ExternalAssetReferenceModel)
                return SerializeExternalAssetReferenceModel(refCompositeReferenceModel as ExternalAssetReferenceModel);
            else if(refCompositeReferenceModel is SharedContractReferenceModel)
                return SerializeSharedContractReferenceModel(refCompositeReferenceModel as SharedContractReferenceModel);

            throw new Exception("Unknow reference model type !");

        }

        /// <summary>
        /// Writes a resource reference with its key, its type and an optional default value. The
        /// default becomes an attribute for text values or a DefaultValue child for structured
        /// ones.
        /// </summary>
        public XNode SerializeResourceReferenceModel(ResourceReferenceModel refResourceReferenceModel)
        {
            var xml_resRef = new XElement(ipQual + "ResourceReference");

            if (refResourceReferenceModel.Key != null)
                xml_resRef.SetAttributeValue("Key", refResourceReferenceModel.Key);

            if (refResourceReferenceModel.Type != null)
                xml_resRef.SetAttributeValue("Type", refResourceReferenceModel.Type);

            var xmlDefaultValue = SerializePropertyValueToAttributeOrElement(refResourceReferenceModel.DefaultValue, "DefaultValue");
            if (xmlDefaultValue != null)
                xml_resRef.Add(xmlDefaultValue);

            return xml_resRef;
        }
        
        public XNode SerializeAssetReferenceModel(AssetReferenceModel refAssetReferenceModel)
        {
            XElement xml_asset_reference = new XElement(ipQual + "AssetReference");

            FullfillContainableVisualReferenceInfos(refAssetReferenceModel, xml_asset_reference);

            if (refAssetReferenceModel.Domain != null)
                xml_asset_reference.SetAttributeValue("Domain", refAssetReferenceModel.Domain);

            return xml_asset_reference;
        }

        public XNode SerializeCollectionReferenceModel(CollectionReferenceModel refCollectionReferenceModel)
        {
            XElement xml_collection_reference = new XElement(ipQual + "CollectionReference");

            FullfillContainableVisualReferenceInfos(refCollectionReferenceModel, xml_collection_reference);

            return xml_collection_reference;
        }

        public XNode SerializeSpaceReferenceModel(SpaceReferenceModel refSpaceReferenceModel)
        {
            XElement xml_space_reference = new XElement(ipQual + "SpaceReference");

            FullfillVisualReferenceInfos(refSpaceReferenceModel, xml_space_reference);

            return xml_space_reference;
        }

        public XNode SerializeExternalAssetReferenceModel(ExternalAssetReferenceModel refExternalAssetReferenceModel)
        {
            XElement xml_externalAsset_reference = new XElement(ipQual + "ExternalAssetReference");

            FullfillCompositeReferenceInfos(refExternalAssetReferenceModel, xml_externalAsset_reference);

            // The descriptor is flattened to its string form, so an explicit value lib.dll becomes
            // DescriptorPath="value:lib.dll".
            if (refExternalAssetReferenceModel.Descriptor != null)
                xml_externalAsset_reference.SetAttributeValue("DescriptorPath", PropertyValueToString(refExternalAssetReferenceModel.Descriptor));

            if (refExternalAssetReferenceModel.ExternalAssetName != null)
                xml_externalAsset_reference.SetAttributeValue("ExternalAssetName", refExternalAssetReferenceModel.ExternalAssetName);

            return xml_externalAsset_reference;
        }

        public XNode SerializeSharedContractReferenceModel(SharedContractReferenceModel refSharedContractReferenceModel)
        {
            XElement xml_sharedContract_reference = new XElement(ipQual + "SharedContractReference");

             FullfillCompositeReferenceInfos(refSharedContractReferenceModel, xml_sharedContract_reference);

             if(refSharedContractReferenceModel.Domain != null)
                 xml_sharedContract_reference.SetAttributeValue("Domain", refSharedContractReferenceModel.Domain);

            return xml_sharedContract_reference;
        }

        /// <summary>
        /// Reference attributes build up in layers: name, then visual and absolute path, then
        /// container. SetAttributeValue replaces an existing attribute instead of adding a second
        /// one, so a later layer may set a name an earlier one already wrote without error.
        /// </summary>
        protected void FullfillContainableVisualReferenceInfos(ContainableVisualReferenceModel refContainableVisualReferenceModel,XElement refElement)
        {
            FullfillVisualReferenceInfos(refContainableVisualReferenceModel, refElement);
            if (refContainableVisualReferenceModel.Container != null)
                refElement.SetAttributeValue("Container", refContainableVisualReferenceModel.Container);
        }

        protected void FullfillVisualReferenceInfos(VisualReferenceModel refVisualReferenceModel, XElement refElement)
        {
            FullfillCompositeReferenceInfos(refVisualReferenceModel, refElement);

            if (refVisualReferenceModel.Visual != null)
                refElement.SetAttributeValue("Visual", refVisualReferenceModel.Visual);

            if (refVisualReferenceModel.AbsolutePath != null)
                refElement.SetAttributeValue("AbsolutePath", refVisualReferenceModel.AbsolutePath);
        }

        protected void FullfillCompositeReferenceInfos(CompositeReferenceModel refCompositeReferenceModel, XElement refElement)
        {
            if (refCompositeReferenceModel.Name != null)
                refElement.SetAttributeValue("Name", refCompositeReferenceModel.Name);
        }

        /// <summary>
        /// Writes one alternate form of a resource. Width and Height appear only when positive,
        /// Length whenever it differs from -1, and Encoding only when it holds non-whitespace text.
        /// An archive name is looked up only when the length is non-negative and a value exists,
        /// using the value's string form and that length.
        /// </summary>
        protected XElement SerializeResourceAlternate(ResourceAlternateValueModel refAlternateValue)
        {
            XElement xmlAlternateValue = new XElement(ipQual + "Alternate");

            if (refAlternateValue.Value != null)
                xmlAlternateValue.SetAttributeValue("Value", PropertyValueToString(refAlternateValue.Value));

            if (refAlternateValue.Width > 0)
                xmlAlternateValue.SetAttributeValue("Width", refAlternateValue.Width);

            if (refAlternateValue.Height > 0)
                xmlAlternateValue.SetAttributeValue("Height", refAlternateValue.Height);
            
            if (!string.IsNullOrWhiteSpace(refAlternateValue.Encoding))
                xmlAlternateValue.SetAttributeValue("Encoding", refAlternateValue.Encoding);

            if (refAlternateValue.Length != -1L)
                xmlAlternateValue.SetAttributeValue("Length", refAlternateValue.Length);

            if (refAlternateValue.LastModificationDate.HasValue)
                xmlAlternateValue.SetAttributeValue("LastModificationDate", refAlternateValue.LastModificationDate);

            if (refAlternateValue.Length >= 0 && refAlternateValue.Value != null)
            {
                string strUri = PropertyValueToString(refAlternateValue.Value);
                string archiveKey = LandeRa.IfxHelper.GetZipFileName(strUri, refAlternateValue.Length);
                // A null or empty archive name leaves the Archive attribute off.
                if(!string.IsNullOrEmpty(archiveKey))
                    xmlAlternateValue.SetAttributeValue("Archive", archiveKey);
            }

            return xmlAlternateValue;
        }

        /// <summary>
        /// Writes a named extension with an optional value. Only when the model has complex
        /// attributes does it add a ComplexAttributes wrapper, which holds those attributes written
        /// recursively.
        /// </summary>
        protected XElement SerializeComposerExtension(ComposerExtensionModel refComposerExtensionModel)
        {
            XElement xmlComposerExtension = new XElement(ipQual + "Extension");


            if(refComposerExtensionModel.Name != null)
                xmlComposerExtension.SetAttributeValue("Name", refComposerExtensionModel.Name);

            if(refComposerExtensionModel.Value != null)
                xmlComposerExtension.SetAttributeValue("Value", refComposerExtensionModel.Value);

            if(refComposerExtensionModel.ComplexAttributes.Count != 0)
            {
                var complexAttributes = new XElement(ipQual + "ComplexAttributes");
                xmlComposerExtension.Add(complexAttributes);

                foreach(var childAttribute in refComposerExtensionModel.ComplexAttributes)
                {
                    complexAttributes.Add(SerializeComposerExtensionComplexAttribute(childAttribute));
                }
            }

            return xmlComposerExtension;
        }

        /// <summary>
        /// Recursive: each attribute's Infos become another ComplexAttributes level, so the XML
        /// depth mirrors the model tree.
        /// </summary>
        protected XElement SerializeComposerExtensionComplexAttribute(ComplexExtensionAttributeModel refComposerExtensionComplexAttributeModel)
        {
            XElement xmlComplexAttribute = new XElement(ipQual + "Attribute");

            if(refComposerExtensionComplexAttributeModel.Key != null)
                xmlComplexAttribute.SetAttributeValue("Key", refComposerExtensionComplexAttributeModel.Key);
            if(refComposerExtensionComplexAttributeModel.Value != null)
                xmlComplexAttribute.SetAttributeValue("Value", refComposerExtensionComplexAttributeModel.Value);

            if(refComposerExtensionComplexAttributeModel.Infos.Count != 0)
            {
                var childAttributes = new XElement(ipQual + "ComplexAttributes");
                xmlComplexAttribute.Add(childAttributes);

                foreach(var child in refComposerExtensionComplexAttributeModel.Infos)
                {
                    childAttributes.Add(SerializeComposerExtensionComplexAttribute(child));
                }
            }

            return xmlComplexAttribute;
        }

        /// <summary>
        /// Writes an external asset definition: composite content first, then the descriptor, the
        /// name and a Dependencies list. Before each dependency is written, its length and
        /// modification date are refreshed from disk through GetInfoFromUri and stored on the
        /// model.
        /// </summary>
        protected XElement SerializeExternalAsset(ExternalAssetModel refExternalAssetModel)
        {
            XElement xml_externalAsset = new XElement(ipQual + "ExternalAsset");

            FullfillCompositeInfos(refExternalAssetModel, xml_externalAsset);

            var xml_descriptor = SerializePropertyValueToAttributeOrElement(refExternalAssetModel.DescriptorPath, "DescriptorPath");
            if (xml_descriptor != null)
                xml_externalAsset.Add(xml_descriptor);

            if (refExternalAssetModel.ExternalAssetName != null)
                xml_externalAsset.SetAttributeValue("ExternalAssetName", refExternalAssetModel.ExternalAssetName);

            //serialize dependencies
            if (refExternalAssetModel.Dependencies!= null)
            {
                XElement xml_dependencies = new XElement(ipQual + "Dependencies");
                xml_externalAsset.Add(xml_dependencies);

                foreach(ResourceDependencyModel rdm in refExternalAssetModel.Dependencies)
                {
                    // Any failure to read the file, such as FileInfo.Length throwing for a missing
                    // file, is logged at debug level. The dependency then keeps its previous
                    // length and date.
                    try
                    {

                        FileInfo fi = GetInfoFromUri(rdm.URI);
                        rdm.Length = fi.Length;
                        rdm.LastModificationDate = fi.LastWriteTimeUtc;

                    }
                    catch(Exception e)
                    {
                        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Unable to get file info for " + rdm.URI + " : " + e.StackTrace, IFWLogPriority.Low);
                    }

                    // Dependencies without a URI, or whose length is still -1 after the refresh,
                    // are dropped from the output.
                    if(rdm.URI != null && rdm.Length != -1)
                    {
                        var xml_dependency = SerializeResourceDependencyModel(rdm);
                        xml_dependencies.Add(xml_dependency);
                    }

                    
                }
            }

            return xml_externalAsset;
        }

        /// <summary>
        /// Maps a dependency URI to a local file. A data URI is resolved under the runtime
        /// service's local and data paths by plain string concatenation, so those paths must
        /// already end with a separator: local C:\App\, data Data\ and relative img\a.png give
        /// C:\App\Data\img\a.png. Any other URI kind leaves the path empty, and new FileInfo then
        /// throws ArgumentException, which the caller catches and logs.
        /// </summary>
        private FileInfo GetInfoFromUri(PropertyValueModel url)
        {
            string strFilePath = "";
            if(url is DataUriValueModel)
            {
                var runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
                strFilePath = runtimeService.RuntimeLocalPath + runtimeService.RuntimeDataPath + (url as DataUriValueModel).DataRelativePath;
            }
            else if(url is ExplicitUriValueModel)
            {
                // Uri.LocalPath is the unescaped path, so characters such as spaces are
                // restored in the file name passed to FileInfo.
                strFilePath = (url as ExplicitUriValueModel).ExplicitUri.LocalPath;
            }
            return new FileInfo(strFilePath);
        }

        /// <summary>
        /// Writes a collection: containable visual content followed by one child per item provider,
        /// in list order.
        /// </summary>
        protected XElement SerializeCollection(CollectionModel refCollectionModel)
        {
            XElement xml_collection = new XElement(ipQual + "Collection");

            FullfillContainableVisualInfos(refCollectionModel, xml_collection);

            foreach (CollectionItemProviderModel collectionItemProviderModel in refCollectionModel.Providers)
                xml_collection.Add(SerializeCollectionItemProvider(collectionItemProviderModel));

            return xml_collection;
        }

        /// <summary>
        /// A provider is either a single visual or a data source. Any other provider type is logged
        /// at high priority and thrown.
        /// </summary>
        protected XElement SerializeCollectionItemProvider(CollectionItemProviderModel refCollectionItemProviderModel)
        {
            if (refCollectionItemProviderModel is VisualCollectionItemProviderModel)
                return SerializeVisualCollectionItemProvider((VisualCollectionItemProviderModel)refCollectionItemProviderModel);
            else if (refCollectionItemProviderModel is DataSourceCollectionItemProviderModel)
                return SerializeDataSourceCollectionItemProvider((DataSourceCollectionItemProviderModel)refCollectionItemProviderModel);
            else
            {
                string strErrMsg = "[Serializer.SerializeCollectionItemProvider] " + refCollectionItemProviderModel.GetType().Name + " item is not a known collection item provider !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// A data source is mandatory; without one the error is logged and thrown. The contract is
        /// wrapped in DataSource and the optional master value in Master, both under
        /// DataSourceProvider.
        /// </summary>
        protected XElement SerializeDataSourceCollectionItemProvider(DataSourceCollectionItemProviderModel refCollectionItemProviderModel)
        {
            if (refCollectionItemProviderModel.DataSource != null)
            {
                XElement xml_dataSourceProvider = new XElement(ipQual + "DataSourceProvider");

                XElement xml_dataSource = new XElement(ipQual + "DataSource");
                XElement xml_Contract = SerializeContract(refCollectionItemProviderModel.DataSource);

                xml_dataSource.Add(xml_Contract);
                xml_dataSourceProvider.Add(xml_dataSource);

                if (refCollectionItemProviderModel.Master != null)
                {
                    XElement xml_master = new XElement(ipQual + "Master");

                    // A text master becomes CDATA content of the Master element rather than an
                    // attribute.
                    XNode xmlMaster = SerializePropertyValue(refCollectionItemProviderModel.Master);
                    xml_master.Add(xmlMaster);
                    xml_dataSourceProvider.Add(xml_master);
                }

                return xml_dataSourceProvider;
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeDataSourceCollectionItemProvider] " + refCollectionItemProviderModel.GetType().Name + " doesn't define any datasource !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// Writes a resource dependency. The URI goes to an attribute only when it serializes as
        /// text, so structured URIs are not written. Infos become child elements named by their
        /// keys, so each key must be a valid XML name. For an absolute local file URI the length
        /// and date are refreshed from disk; for a directory only the date is updated.
        /// </summary>
        protected XElement SerializeResourceDependencyModel(ResourceDependencyModel refResourceDependencyModel)
        {
            var ret = new XElement(ipQual + "Dependency");

            if (refResourceDependencyModel.URI != null)
            {
                var uriData = SerializePropertyValue(refResourceDependencyModel.URI);
                if (uriData is XCData)
                {
                    // Escaped spaces are restored, so img/My%20Photo.png is written as img/My
                    // Photo.png; other escapes stay as they are.
                    ret.SetAttributeValue("URI", (uriData as XCData).Value.Replace("%20", " "));
                }
                if (refResourceDependencyModel.Infos != null)
                {
                    var infos = new XElement(ipQual + "Infos");
                    foreach (var info in refResourceDependencyModel.Infos)
                    {
                        var xml_info = new XElement(info.Key);

                        xml_info.Value = info.Value;

                        infos.Add(xml_info);
                    }
                    ret.Add(infos);
                }
                try
                {
                    //Refresh file information for local file resources.
                    var uriResource = refResourceDependencyModel.URI.Data as Uri;
                    if (uriResource != null && uriResource.IsAbsoluteUri && uriResource.IsFile)
                    {
                        if(File.Exists(uriResource.LocalPath))
                        {
                            var fi = new FileInfo(uriResource.LocalPath);
                            refResourceDependencyModel.Length = fi.Length;
                            refResourceDependencyModel.LastModificationDate = fi.LastWriteTimeUtc;
                        }
                        else if(Directory.Exists(uriResource.LocalPath))
                        {
                            var di = new DirectoryInfo(uriResource.LocalPath);
                            refResourceDependencyModel.LastModificationDate = di.LastWriteTimeUtc;
                        }
                    }
                }
                catch(Exception e)
                {
                    IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Unable to get file info for " + refResourceDependencyModel.URI.Data + " : " + e.StackTrace, IFWLogPriority.Low);
                }
            }

            // Length is written unconditionally, including -1, while the date is written only when
            // it is known.
            ret.SetAttributeValue("Length", refResourceDependencyModel.Length);
            if (refResourceDependencyModel.LastModificationDate.HasValue)
                ret.SetAttributeValue("LastModificationDate", refResourceDependencyModel.LastModificationDate);

            // As for alternates, an archive name is looked up only for a non-negative length with
            // a URI, and it is written only when the lookup returns text.
            if (refResourceDependencyModel.Length >= 0 && refResourceDependencyModel.URI != null)
            {
                string strUri = PropertyValueToString(refResourceDependencyModel.URI);
                string archiveKey = LandeRa.IfxHelper.GetZipFileName(strUri, refResourceDependencyModel.Length);
                if(!string.IsNullOrEmpty(archiveKey))
                    ret.SetAttributeValue("Archive", archiveKey);
            }

            return ret;
        }

        /// <summary>
        /// Source parameters carry no attributes of their own, so the element is returned unchanged
        /// and callers use it the same way as the other two parameter kinds.
        /// </summary>
        protected XElement SerializeSourceParameterAttributes(XElement refElement, SourceParameterModel refSourceParameterModel)
        {
            return refElement;
        }

        /// <summary>
        /// An argument parameter must name its argument. A null model or a null name is logged and
        /// thrown, and the message names the element.
        /// </summary>
        protected XElement SerializeArgumentParameterAttributes(XElement refElement, ArgumentParameterModel refArgumentParameterModel)
        {
            if (refArgumentParameterModel != null && refArgumentParameterModel.ArgumentName != null)
            {
                refElement.SetAttributeValue("ArgumentName", refArgumentParameterModel.ArgumentName);
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeArgumentParameterAttributes] " + refElement.Name +
                                   " does not own the 'ArgumentName' attribute !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }

            return refElement;
        }

        /// <summary>
        /// A value parameter must have a value. A text value becomes a Value attribute, a
        /// structured value a child element, and any other node kind is logged and thrown.
        /// </summary>
        protected XElement SerializeValueParameterAttributes(XElement refElement, ValueParameterModel refValueParameterModel)
        {
            if (refValueParameterModel != null && refValueParameterModel.Value != null)
            {
                XNode xnode = SerializePropertyValue(refValueParameterModel.Value);
                if (xnode is XCData)
                {
                    refElement.SetAttributeValue("Value", (xnode as XCData).Value);
                }
                else if (xnode is XElement)
                {
                    refElement.Add(xnode);
                }
                else
                {
                    string strErrMsg = "[Serializer.SerializeValueParameterAttributes] Cannot serialiaze attribute value !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                    throw new Exception(strErrMsg);
                }
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeValueParameterAttributes] " + refElement.Name + " does not own the 'Value' attribute !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
            return refElement;
        }

        /// <summary>
        /// Writes a comparison: the operator as its enum name, extensions only when there are any,
        /// then the left and right operands, each in its own wrapper and skipped when null.
        /// </summary>
        protected XElement SerializeComparisonCondition(ComparisonConditionModel refComparisonConditionModel)
        {
            XElement xmlComparisonCondition = new XElement(ipQual + "ComparisonCondition");
            xmlComparisonCondition.SetAttributeValue("Operator", refComparisonConditionModel.Operator.ToString());

            if(refComparisonConditionModel.ComposerExtensions.Count != 0)
            {
                XElement xmlComposerExtensions = new XElement(ipQual + "ComposerExtensions");
                xmlComparisonCondition.Add(xmlComposerExtensions);

                foreach(ComposerExtensionModel extension in refComparisonConditionModel.ComposerExtensions)
                {
                    xmlComposerExtensions.Add(SerializeComposerExtension(extension));
                }
            }
            

            if (refComparisonConditionModel.LeftOperand != null)
            {
                XElement xmlLeftOperand = new XElement(ipQual + "LeftOperand");
                xmlComparisonCondition.Add(xmlLeftOperand);
                xmlLeftOperand.Add(SerializeComparisonConditionOperand(refComparisonConditionModel.LeftOperand));
            }
            if (refComparisonConditionModel.RightOperand != null)
            {
                XElement xmlRightOperand = new XElement(ipQual + "RightOperand");
                xmlComparisonCondition.Add(xmlRightOperand);
                xmlRightOperand.Add(SerializeComparisonConditionOperand(refComparisonConditionModel.RightOperand));
            }
            return xmlComparisonCondition;
        }

        /// <summary>
        /// Builds the operand element from the parameter kind. An unrecognized kind leaves the
        /// element null, and that case is logged and thrown.
        /// </summary>
        protected XElement SerializeComparisonConditionOperand(AbstractParameterModel refOperandModel)
        {
            XElement xmlOperand = null;
            if (refOperandModel is ArgumentParameterModel)
            {
                ArgumentParameterModel argumentParameterModel = refOperandModel as ArgumentParameterModel;
                xmlOperand = new XElement(ipQual + "ArgumentParameter");
                xmlOperand = SerializeArgumentParameterAttributes(xmlOperand, argumentParameterModel);
            }
            else if (refOperandModel is ValueParameterModel)
            {
                ValueParameterModel valueParameterModel = refOperandModel as ValueParameterModel;
                xmlOperand = new XElement(ipQual + "ValueParameter");
                xmlOperand = SerializeValueParameterAttributes(xmlOperand, valueParameterModel);
            }
            else if (refOperandModel is SourceParameterModel)
            {
                SourceParameterModel sourceParameterModel = refOperandModel as SourceParameterModel;
                xmlOperand = new XElement(ipQual + "SourceParameter");
                xmlOperand = SerializeSourceParameterAttributes(xmlOperand, sourceParameterModel);
            }

            if (xmlOperand == null)
            {
                string strErrMsg = "[Serializer.SerializeComparisonConditionOperand] " + refOperandModel.GetType().Name +
                                   " item is not a known parameter !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }

            return xmlOperand;
        }

        /// <summary>
        /// Conditions nest: a list writes its operator and recurses into each child. A null or
        /// empty list returns null instead of an element. XContainer.Add ignores null, so empty
        /// sublists disappear from their parent, and top-level callers must check for null.
        /// </summary>
        protected XElement SerializeConditions(ConditionModel refConditionModel)
        {
            if (refConditionModel is ComparisonConditionModel)
            {
                return SerializeComparisonCondition((ComparisonConditionModel)refConditionModel);
            }
            else if (refConditionModel is ConditionsListModel)
            {
                ConditionsListModel conditionsListModel = refConditionModel as ConditionsListModel;

                if (conditionsListModel.Conditions != null && conditionsListModel.Conditions.Count != 0)
                {
                    XElement xmlConditions = new XElement(ipQual + "Conditions");
                    xmlConditions.SetAttributeValue("Operator", conditionsListModel.Operator.ToString());

                    foreach (var item in conditionsListModel.Conditions)
                    {
                        xmlConditions.Add(SerializeConditions(item));
                    }

                    return xmlConditions;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeConditions] " + refConditionModel.GetType().Name + " item is not a known condition !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// The URL follows the attribute-or-element rule and is left out when null.
        /// </summary>
        protected XElement SerializeCallUrlAction(CallUrlActionModel refCallUrlActionModel)
        {
            var ret = new XElement(ipQual + "CallUrl");

            var url = SerializePropertyValueToAttributeOrElement(refCallUrlActionModel.Url, "Url");
            if (url != null)
                ret.Add(url);

            return ret;
        }

        /// <summary>
        /// The remote target is rendered as device and presentation text by
        /// UnParseRemotePresentationName. The inner action is serialized recursively, including its
        /// own delay.
        /// </summary>
        protected XElement SerializeRemoteAction(RemoteActionModel refRemoteActionModel)
        {
            var ret = new XElement(ipQual + "RemoteAction");

            if (refRemoteActionModel.Target != null)
                ret.SetAttributeValue("Target",UnParseRemotePresentationName(refRemoteActionModel.Target));

            if (refRemoteActionModel.Action != null)
                ret.Add(SerializeAction(refRemoteActionModel.Action));

            return ret;
        }

        /// <summary>
        /// Asset templates carry only the shared containable-visual template content.
        /// </summary>
        protected XElement SerializeAssetTemplate(AssetTemplateModel refAssetTemplateModel)
        {
            XElement xmlAssetTemplate = new XElement(ipQual + "AssetTemplate");

            FullfillContainableVisualTemplateInfos(refAssetTemplateModel, xmlAssetTemplate);

            return xmlAssetTemplate;
        }

        /// <summary>
        /// Adds Container and ContainerStyle after the shared visual template content; empty
        /// strings are treated like null.
        /// </summary>
        protected void FullfillContainableVisualTemplateInfos<T>(ContainableVisualTemplateModel<T> refVisualTemplateModel,
                                                                 XElement refElement)
            where T : ContainableVisualModel
        {
            FullfillVisualTemplateInfos(refVisualTemplateModel, refElement);

            if (!string.IsNullOrEmpty(refVisualTemplateModel.Container))
                refElement.Add(new XAttribute("Container", refVisualTemplateModel.Container));

            if (!string.IsNullOrEmpty(refVisualTemplateModel.ContainerStyle))
                refElement.Add(new XAttribute("ContainerStyle", refVisualTemplateModel.ContainerStyle));
        }

        /// <summary>
        /// Writes the shared part of a visual template. Propagate is always written, as true or
        /// false. Conditions get an unqualified wrapper, while actions are added directly to the
        /// template element. Actions or conditions of unsupported kinds serialize to null and are
        /// ignored by Add.
        /// </summary>
        protected void FullfillVisualTemplateInfos<T>(VisualTemplateModel<T> refVisualTemplateModel, XElement refElement)
            where T : VisualModel
        {
            if (!string.IsNullOrEmpty(refVisualTemplateModel.Visual))
                refElement.Add(new XAttribute("Visual", refVisualTemplateModel.Visual));

            if (!string.IsNullOrEmpty(refVisualTemplateModel.Style))
                refElement.Add(new XAttribute("Style", refVisualTemplateModel.Style));

            refElement.Add(new XAttribute("Propagate", refVisualTemplateModel.PropagateTemplate));

            if (refVisualTemplateModel.Conditions != null)
            {
                XElement xmlConditions = new XElement("Conditions");
                refElement.Add(xmlConditions);

                foreach (TemplateConditionModel<T> condition in refVisualTemplateModel.Conditions)
                {
                    xmlConditions.Add(SerializeAssetTemplateCondition(condition));
                }
            }

            if (refVisualTemplateModel.Actions.Count != 0)
            {
                foreach (var action in refVisualTemplateModel.Actions)
                {
                    refElement.Add(SerializeAssetTemplateAction(action));
                }
            }
        }

        /// <summary>
        /// Only set-property actions produce output, namely the nested property element; every
        /// other kind returns null.
        /// </summary>
        protected XElement SerializeAssetTemplateAction<T>(TemplateActionModel<T> refAssetTemplateActionModel) where T : VisualModel
        {
            if (refAssetTemplateActionModel is TemplateSetPropertyActionModel<T>)
            {
                return SerializeProperty((refAssetTemplateActionModel as TemplateSetPropertyActionModel<T>).NestedProperty);
            }
            return null;
        }

        /// <summary>
        /// Two condition kinds are supported, contract type and property value. The XAttribute
        /// constructor rejects null values, so AwaitedContractType, PropertyPath and AwaitedValue
        /// must be set, or an ArgumentNullException is raised.
        /// </summary>
        protected XElement SerializeAssetTemplateCondition<T>(TemplateConditionModel<T> refTemplateConditionModel) where T : VisualModel
        {
            if (refTemplateConditionModel is AssetTemplateContractTypeConditionModel)
            {
                AssetTemplateContractTypeConditionModel contractTypeConditionModel =
                    refTemplateConditionModel as AssetTemplateContractTypeConditionModel;

                XElement xmlConditionOnContractType = new XElement("ConditionOnContractType");
                xmlConditionOnContractType.Add(new XAttribute("Contract", contractTypeConditionModel.AwaitedContractType));

                return xmlConditionOnContractType;
            }
            else if (refTemplateConditionModel is AssetTemplatePropertyValueConditionModel)
            {
                AssetTemplatePropertyValueConditionModel valueConditionModel =
                    refTemplateConditionModel as AssetTemplatePropertyValueConditionModel;

                XElement xmlConditionOnPropertyValue = new XElement("ConditionOnPropertyValue");

                xmlConditionOnPropertyValue.Add(new XAttribute("PropertyPath", valueConditionModel.PropertyPath));
                xmlConditionOnPropertyValue.Add(new XAttribute("Value", valueConditionModel.AwaitedValue));

                return xmlConditionOnPropertyValue;
            }
            return null;
        }

        /// <summary>
        /// Writes the Templates wrapper. Only asset templates are emitted and other template kinds
        /// are skipped, so an empty collection, or one without asset templates, gives an empty
        /// wrapper.
        /// </summary>
        protected XElement SerializeTemplatesCollection(TemplatesCollectionModel refTemplatesCollectionModel)
        {
            XElement xmlTemplatesCollection = new XElement(ipQual + "Templates");
            if (refTemplatesCollectionModel.Templates.Count != 0)
            {
                foreach (var template in refTemplatesCollectionModel.Templates)
                {
                    if (template is AssetTemplateModel)
                    {
                        xmlTemplatesCollection.Add(SerializeAssetTemplate(template as AssetTemplateModel));
                    }
                }
            }

            return xmlTemplatesCollection;
        }

        /// <summary>
        /// Duration uses the invariant culture, so 0.5 is written as 0.5 on every machine, not as
        /// 0,5 under a locale with a decimal comma.
        /// </summary>
        protected XElement SerializeFlipPresentationAction(FlipPresentationModel refFlipPresentationModel)
        {
            XElement xml_flipPresentation = new XElement("FlipPresentation");

            xml_flipPresentation.SetAttributeValue("Duration", refFlipPresentationModel.Duration.ToString(null, CultureInfo.InvariantCulture));

            return xml_flipPresentation;
        }

        /// <summary>
        /// Exit carries no data; its element holds only its name and any delay that SerializeAction
        /// appends.
        /// </summary>
        protected XElement SerializeExitAction(ExitModel refExitModel)
        {
            return new XElement("Exit");
        }

        /// <summary>
        /// List items keep their order, and each ListItem holds either CDATA text or a nested
        /// element.
        /// </summary>
        protected XElement SerializeList(ListPropertyValueModel refListModel)
        {
            var ret = new XElement(ipQual + "List");

            foreach (ListPropertyValueItemModel item in refListModel.Items)
            {
                var xml_item = SerializeItem(item);
                ret.Add(xml_item);
            }

            return ret;
        }

        /// <summary>
        /// A null item value gives an empty ListItem.
        /// </summary>
        protected XElement SerializeItem(ListPropertyValueItemModel refListItemModel)
        {
            var ret = new XElement(ipQual + "ListItem");

            if (refListItemModel.Value != null)
            {
                ret.Add(SerializePropertyValue(refListItemModel.Value));
            }

            return ret;
        }

        /// <summary>
        /// A visual provider is written as the containable visual itself, with no wrapper. A
        /// provider without a visual is logged and thrown.
        /// </summary>
        protected XElement SerializeVisualCollectionItemProvider(VisualCollectionItemProviderModel refCollectionItemProviderModel)
        {
            if (refCollectionItemProviderModel.Visual != null)
                return SerializeContainableVisual(refCollectionItemProviderModel.Visual);
            else
            {
                string strErrMsg = "[Serializer.SerializeVisualCollectionItemProvider] " + refCollectionItemProviderModel.GetType().Name + " doesn't own any containable visual !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// Transitions share the Duration attribute from FullfillTransitionInfos, and directional
        /// ones add the direction as its enum name.
        /// </summary>
        protected XElement SerializeWipeTransition(WipeTransitionModel refWipeTransitionModel)
        {
            XElement xml_wipeTransition = new XElement(ipQual + "WipeTransition");

            FullfillTransitionInfos(refWipeTransitionModel, xml_wipeTransition);
            xml_wipeTransition.SetAttributeValue("Direction", refWipeTransitionModel.Direction.ToString());

            return xml_wipeTransition;
        }

        protected XElement SerializeCircularTransition(CircularTransitionModel refCircularTransitionModel)
        {
            XElement xml_circularTransition = new XElement(ipQual + "CircularTransition");

            FullfillTransitionInfos(refCircularTransitionModel, xml_circularTransition);
            xml_circularTransition.SetAttributeValue("Direction", refCircularTransitionModel.Direction.ToString());

            return xml_circularTransition;
        }

        protected XElement SerializeBlackFadeTransition(BlackFadeTransitionModel refBlackFadeTransitionModel)
        {
            XElement xml_blackFade = new XElement(ipQual + "BlackFadeTransition");

            FullfillTransitionInfos(refBlackFadeTransitionModel, xml_blackFade);

            return xml_blackFade;
        }

        protected XElement SerializeZoomOutTransition(ZoomOutTransitionModel refZoomOutTransitionModel)
        {
            XElement xml_zoomOut = new XElement(ipQual + "ZoomOutTransition");

            FullfillTransitionInfos(refZoomOutTransitionModel, xml_zoomOut);

            return xml_zoomOut;
        }

        /// <summary>
        /// Central action dispatch by runtime type, in which the first match wins and unknown
        /// actions are logged and thrown. Every recognized action then gets its delay appended
        /// here, so the individual writers do not handle delays.
        /// </summary>
        protected XElement SerializeAction(ActionModel refActionModel)
        {
            XElement xmlAction = null;

            if (refActionModel is ActionsGroupModel)
                xmlAction = SerializeActionsGroup((ActionsGroupModel)refActionModel);
            else if (refActionModel is NavigateModel)
                xmlAction = SerializeNavigateAction((NavigateModel)refActionModel);
            else if (refActionModel is InvokeServiceModel)
                xmlAction = SerializeInvokeServiceAction((InvokeServiceModel)refActionModel);
            else if (refActionModel is ChangeLanguageModel)
                xmlAction = SerializeChangeLanguageAction((ChangeLanguageModel)refActionModel);
            else if (refActionModel is CreateAssetModel)
                xmlAction = SerializeCreateAssetAction((CreateAssetModel)refActionModel);
            else if (refActionModel is LaunchApplicationModel)
                xmlAction = SerializeLaunchApplicationAction((LaunchApplicationModel)refActionModel);
            else if (refActionModel is ExitModel)
                xmlAction = SerializeExitAction((ExitModel)refActionModel);
            else if (refActionModel is FlipPresentationModel)
                xmlAction = SerializeFlipPresentationAction((FlipPresentationModel)refActionModel);
            else if (refActionModel is RemoteActionModel)
                xmlAction = SerializeRemoteAction((RemoteActionModel)refActionModel);
            else if (refActionModel is CallUrlActionModel)
                xmlAction = SerializeCallUrlAction((CallUrlActionModel)refActionModel);
            else
            {
                string strErrMsg = "[Serializer.SerializeAction] " + refActionModel.GetType().Name + " item is not a known action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }

            if (xmlAction != null)
            {
                SerializeActionDelay(xmlAction, refActionModel);
            }

            return xmlAction;
        }

        /// <summary>
        /// Groups recurse through SerializeAction, so nested groups and per-action delays keep
        /// their order.
        /// </summary>
        protected XElement SerializeActionsGroup(ActionsGroupModel refActionsGroupModel)
        {
            XElement xmlActionsGroup = new XElement(ipQual + "ActionsGroup");
            if (refActionsGroupModel.Name != null)
                xmlActionsGroup.SetAttributeValue("Name", refActionsGroupModel.Name);

            foreach (ActionModel actionModel in refActionsGroupModel.Actions)
            {
                var xml_action = SerializeAction(actionModel);
                xmlActionsGroup.Add(xml_action);
            }

            return xmlActionsGroup;
        }

        /// <summary>
        /// Only a value-type delay is written, as a Delay attribute or element; argument and source
        /// delays produce nothing. A delay value 2 gives Delay="value:2".
        /// </summary>
        protected void SerializeActionDelay(XElement actionElmt, ActionModel refActionModel)
        {
            if (refActionModel.Delay is ValueParameterModel)
            {
                var url = SerializePropertyValueToAttributeOrElement(((ValueParameterModel)refActionModel.Delay).Value, "Delay");
                if (url != null)
                {
                    actionElmt.Add(url);
                }
            }
        }

        /// <summary>
        /// Writes an asset: containable visual content, then Type, Domain and Uri. Domain and Uri
        /// become attributes when they flatten to text and child elements otherwise.
        /// </summary>
        public XElement SerializeAsset(AssetModel refAssetModel)
        {
            XElement xml_asset = new XElement(ipQual + "Asset");

            FullfillContainableVisualInfos(refAssetModel, xml_asset);

            if (refAssetModel.Type != null)
                xml_asset.SetAttributeValue("Type", refAssetModel.Type);


            var xml_domain = SerializePropertyValueToAttributeOrElement(refAssetModel.Domain, "Domain");
            if (xml_domain != null)
                xml_asset.Add(xml_domain);

            var xml_uri = SerializePropertyValueToAttributeOrElement(refAssetModel.Uri, "Uri");
            if (xml_uri != null)
                xml_asset.Add(xml_uri);

            return xml_asset;
        }

        /// <summary>
        /// Attachments are triggers of four kinds, dispatched by runtime type. Any other attachment
        /// is logged and thrown.
        /// </summary>
        protected XElement SerializeAttachment(AttachmentModel refAttachmentModel)
        {
            if (refAttachmentModel is EventTriggerModel)
            {
                return SerializeEventTrigger((EventTriggerModel)refAttachmentModel);
            }
            else if (refAttachmentModel is TimerTriggerModel)
            {
                return SerializeTimerTrigger((TimerTriggerModel)refAttachmentModel);
            }
            else if (refAttachmentModel is InactivityTriggerModel)
            {
                return SerializeInactivityTrigger((InactivityTriggerModel)refAttachmentModel);
            }
            else if (refAttachmentModel is UserActivityTriggerModel)
            {
                return SerializeUserActivityTrigger((UserActivityTriggerModel)refAttachmentModel);
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeAttachment] " + refAttachmentModel.GetType().Name + " is not a known attachment !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// A language is mandatory; without one the error is logged and thrown.
        /// </summary>
        protected XElement SerializeChangeLanguageAction(ChangeLanguageModel refChangeLanguageModel)
        {
            XElement ret = new XElement(ipQual + "ChangeLanguage");
            if (refChangeLanguageModel.Language != null)
            {
                ret.SetAttributeValue("Language", refChangeLanguageModel.Language);
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeChangeLanguageAction] No language attribute for ChangeLanguageModel object !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }

            return ret;
        }

        /// <summary>
        /// Shared content of every composite. The composite is recorded as current first, because
        /// text keys built while its properties are serialized read that field. Children follow in
        /// a fixed order (extensions, attachments, properties), each wrapper written only when its
        /// list is non-empty. A nested composite met along the way replaces the current composite.
        /// </summary>
        protected void FullfillCompositeInfos(CompositeModel refCompositeModel, XElement refElement)
        {
            m_refCurrentComposite = refCompositeModel;
            // Only the exact empty string is skipped; a null name makes SetAttributeValue write
            // nothing.
            if (refCompositeModel.Name != "")
                refElement.SetAttributeValue("Name", refCompositeModel.Name);

            if (refCompositeModel.ComposerExtensions.Count != 0)
            {
                XElement xml_composerExtensionModels = new XElement(ipQual + "ComposerExtensions");
                refElement.Add(xml_composerExtensionModels);

                foreach (var composerExtensionModel in refCompositeModel.ComposerExtensions)
                {
                    xml_composerExtensionModels.Add(SerializeComposerExtension(composerExtensionModel));
                }
            }

            if (refCompositeModel.Attachments.Count != 0)
            {
                XElement xml_attachments = new XElement(ipQual + "Attachments");
                refElement.Add(xml_attachments);

                foreach (AttachmentModel attachmentModel in refCompositeModel.Attachments)
                    xml_attachments.Add(SerializeAttachment(attachmentModel));
            }

            if (refCompositeModel.Properties.Count != 0)
            {
                XElement xml_properties = new XElement(ipQual + "Properties");
                refElement.Add(xml_properties);

                foreach (PropertyModel propertyModel in refCompositeModel.Properties)
                    xml_properties.Add(SerializeProperty(propertyModel));
            }

        }

        /// <summary>
        /// Only assets and collections count as containable visuals; anything else is logged and
        /// thrown.
        /// </summary>
        protected XElement SerializeContainableVisual(ContainableVisualModel refContainableVisualModel)
        {
            if (refContainableVisualModel is AssetModel)
                return SerializeAsset((AssetModel)refContainableVisualModel);
            else if (refContainableVisualModel is CollectionModel)
                return SerializeCollection((CollectionModel)refContainableVisualModel);
            else
            {
                string strErrMsg = "[Serializer.SerializeContainableVisual] " + refContainableVisualModel.GetType().Name + " item is not a known containable visual !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// Adds Container and ContainerStyle on top of the visual content, each only when not null.
        /// </summary>
        protected void FullfillContainableVisualInfos(ContainableVisualModel refContainableVisualModel, XElement refElement)
        {
            FullfillVisualInfos(refContainableVisualModel, refElement);

            if (refContainableVisualModel.Container != null)
                refElement.SetAttributeValue("Container", refContainableVisualModel.Container);

            if (refContainableVisualModel.ContainerStyle != null)
                refElement.SetAttributeValue("ContainerStyle", refContainableVisualModel.ContainerStyle);
        }

        /// <summary>
        /// Contracts write composite content, Type and Domain, then the Uri as an attribute or an
        /// element. Shared contracts, data sources and contract property values all use this
        /// writer.
        /// </summary>
        protected XElement SerializeContract(ContractModel refContractModel)
        {
            XElement xml_ServiceProvider = new XElement(ipQual + "Contract");

            FullfillCompositeInfos(refContractModel, xml_ServiceProvider);

            if(refContractModel.Type != null)
                xml_ServiceProvider.SetAttributeValue("Type", refContractModel.Type);

            if (refContractModel.Domain != null)
                xml_ServiceProvider.SetAttributeValue("Domain", refContractModel.Domain);

            var xml_uri = SerializePropertyValueToAttributeOrElement(refContractModel.Uri, "Uri");
            if (xml_uri != null)
                xml_ServiceProvider.Add(xml_uri);

            return xml_ServiceProvider;
        }

        /// <summary>
        /// The target follows the attribute-or-element rule. The element name is unqualified, and
        /// while ipQual is empty it matches the qualified names used elsewhere.
        /// </summary>
        protected XElement SerializeCreateAssetAction(CreateAssetModel refCreateAssetModel)
        {
            XElement xml_createAsset = new XElement("CreateAsset");

            var xml_target = SerializePropertyValueToAttributeOrElement(refCreateAssetModel.Target, "Target");
            if (xml_target != null)
                xml_createAsset.Add(xml_target);

            return xml_createAsset;
        }

        protected XElement SerializeCrossFadeTransition(CrossFadeTransitionModel refCrossFadeTransitionModel)
        {
            XElement xml_crossFade = new XElement(ipQual + "CrossFadeTransition");

            FullfillTransitionInfos(refCrossFadeTransitionModel, xml_crossFade);

            return xml_crossFade;
        }

        /// <summary>
        /// Used for logging and for resolving the runtime service. It must be set before language
        /// files are written, because FinalizeResourceLanguageValue queries it directly.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// The presentation being written; its Language selects the table that receives
        /// externalized texts.
        /// </summary>
        public PresentationModel Presentation { get; protected set; }
        /// <summary>
        /// Namespace put in front of most element names. The constructor and the entry points set
        /// it to the empty string, which converts to XNamespace.None, so the names come out
        /// unqualified.
        /// </summary>
        public XNamespace ipQual { get; protected set; }
        /// <summary>
        /// Externalized texts, keyed first by language and then by text key. Null means texts stay
        /// inline; SerializeFile creates the table when externalization is requested.
        /// </summary>
        private IDictionary<string, IDictionary<string, PropertyValueModel>> m_refLanguageResources;
        /// <summary>
        /// The composite most recently entered through FullfillCompositeInfos; it supplies the
        /// second half of each text key.
        /// </summary>
        private CompositeModel m_refCurrentComposite;
        /// <summary>
        /// The space most recently entered through SerializeSpace; it supplies the first half of
        /// each text key. It is not cleared after a space, so content serialized later still uses
        /// the last space's name.
        /// </summary>
        private SpaceModel m_refCurrentSpace;

        public Serializer()
        {
            ipQual = string.Empty;
        }

        public XElement SerializeToXElement(PresentationModel refPresentation)
        {
            // Each entry point resets the namespace, so a reused instance starts with unqualified
            // names.
            ipQual = string.Empty;
            Presentation = refPresentation;
            return SerializePresentation(refPresentation);
        }

        /// <summary>
        /// Full save to a file. With externalization, a fresh text table is created so that Text
        /// properties are replaced by resource references. The JSON branch hands the work to
        /// JsonSerializer. The XML branch writes the document to a temporary file, writes the
        /// language files, and only then copies over the target, so an exception before the copy
        /// leaves the target file unchanged.
        /// </summary>
        public void SerializeFile(PresentationModel refPresentation, string strFileName, bool externalizeResources = false, bool jsonFormat = false)
        {
            ipQual = string.Empty;
            Presentation = refPresentation;
            if (externalizeResources)
            {
                // A new table for each save, so texts from an earlier save on the same instance
                // are not written again.
                m_refLanguageResources = new Dictionary<string, IDictionary<string, PropertyValueModel>>();
            }
            else
            {
                m_refLanguageResources = null;
            }
            if (jsonFormat)
            {
                var jsonSerializer = new JsonSerializer
                {
                    ServicesLocator = ServicesLocator
                };
                jsonSerializer.SerializeFile(refPresentation, strFileName);
            }
            else
            {
                // Path.GetTempFileName creates an empty file and returns its path.
                var strTempFile = Path.GetTempFileName();
                {
                    var xml = SerializePresentation(refPresentation);
                    var xmlDocument = new XDocument();
                    xmlDocument.Add(xml);
                    xmlDocument.Save(strTempFile);

                    // Must run after SerializePresentation, because the text table is filled only
                    // while the document is built.
                    FinalizeSerialisation();

                    File.Copy(strTempFile, strFileName, true);
                
                    // A failed delete is only logged, because the target has already been replaced
                    // at this point.
                    try
                    {
                        File.Delete(strTempFile);
                    }
                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot delete serial temp file: " + strTempFile, IFWLogPriority.Low);
                    }
                }
                
            }

            
        }

        /// <summary>
        /// Overwrites the target with the temporary file and then removes the temporary file. A
        /// failed delete is logged and not raised.
        /// </summary>
        public void ReplaceFileFromTemp(string strFileName, string strTempFile)
        {
            File.Copy(strTempFile, strFileName, true);

            try
            {
                File.Delete(strTempFile);
            }
            catch (Exception)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot delete serial temp file: " + strTempFile, IFWLogPriority.Low);
            }
        }

        /// <summary>
        /// Returns the presentation element as indented XML text without a declaration. Unlike
        /// SerializeToXElement, it does not assign Presentation.
        /// </summary>
        public string SerializeToString(PresentationModel refPresentation)
        {
            ipQual = string.Empty;
            var xml = SerializePresentation(refPresentation);
            return xml.ToString();
        }

        /// <summary>
        /// Only drops the presentation reference; the text table and the current space and
        /// composite keep their values.
        /// </summary>
        public void Dispose()
        {
            Presentation = null;
        }

        protected void FinalizeSerialisation()
        {
            FinalizeResourceLanguageValue();
        }

        /// <summary>
        /// Language files are written only when externalization is on. Without a runtime service,
        /// the collected texts are not written and an error is logged.
        /// </summary>
        private void FinalizeResourceLanguageValue()
        {
            if (m_refLanguageResources == null)
                return;
            if(ServicesLocator.HasService<IIFWRuntimeService>())
                WriteExternalResources(ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath);
            else
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot write Languages resources : IIFWRuntimeService is not defined !", IFWLogPriority.Low);
        }

        /// <summary>
        /// The source follows the attribute-or-element rule, EventType is written as its enum name,
        /// and EventName only when it is non-empty.
        /// </summary>
        protected XElement SerializeEventTrigger(EventTriggerModel refEventTriggerModel)
        {
            XElement xmlEventTrigger = new XElement(ipQual + "EventTrigger");
            FullfillTriggerInfos(refEventTriggerModel, xmlEventTrigger);

            var xml_source = SerializePropertyValueToAttributeOrElement(refEventTriggerModel.Source, "Source");
            if(xml_source != null)
                xmlEventTrigger.Add(xml_source);

            xmlEventTrigger.SetAttributeValue("EventType", refEventTriggerModel.EventType.ToString());
            if (!string.IsNullOrEmpty(refEventTriggerModel.EventName))
                xmlEventTrigger.SetAttributeValue("EventName", refEventTriggerModel.EventName);

            return xmlEventTrigger;
        }

        /// <summary>
        /// The timeout follows the attribute-or-element rule, and RepeatTimer is written as
        /// lowercase true or false.
        /// </summary>
        protected XElement SerializeInactivityTrigger(InactivityTriggerModel refInactivityTriggerModel)
        {
            XElement xmlInactivityTrigger = new XElement(ipQual + "InactivityTrigger");
            FullfillTriggerInfos(refInactivityTriggerModel, xmlInactivityTrigger);

            var xmlTimeout = SerializePropertyValueToAttributeOrElement(refInactivityTriggerModel.TimeoutInSeconds, "TimeoutInSeconds");
            if (xmlTimeout != null)
                xmlInactivityTrigger.Add(xmlTimeout);


            xmlInactivityTrigger.SetAttributeValue("RepeatTimer", refInactivityTriggerModel.RepeatTimer);

            return xmlInactivityTrigger;
        }

        /// <summary>
        /// The target comes from UnParseInvokeServiceActionTargetName, which returns a string for
        /// remote targets and an XML node for local ones. Strings and CDATA become a Target
        /// attribute, elements are wrapped in a Target child, and a null result writes nothing. The
        /// parameters follow in list order.
        /// </summary>
        public XElement SerializeInvokeServiceAction(InvokeServiceModel refInvokeServiceModel)
        {
            XElement xml_invokeService = new XElement(ipQual + "InvokeService");

            if (refInvokeServiceModel.Target != null)
            {
                var target = UnParseInvokeServiceActionTargetName(refInvokeServiceModel.Target);
                if (target is string)
                    xml_invokeService.SetAttributeValue("Target", (string)target);
                else if (target is XCData)
                    xml_invokeService.SetAttributeValue("Target", ((XCData)target).Value);
                else if (target is XElement)
                {
                    XElement xml_target = new XElement(ipQual + "Target");
                    xml_target.Add(target);
                    xml_invokeService.Add(xml_target);
                }
            }

            xml_invokeService.SetAttributeValue("Type", refInvokeServiceModel.Type.ToString());

            if (refInvokeServiceModel.Name != null)
                xml_invokeService.SetAttributeValue("Name", refInvokeServiceModel.Name);

            if (refInvokeServiceModel.PropertyPath != null)
                xml_invokeService.SetAttributeValue("PropertyPath", refInvokeServiceModel.PropertyPath);

            foreach (ServiceParameterModel serviceParameterModel in refInvokeServiceModel.Parameters)
            {
                var xml_serviceParameter = SerializeServiceParameter(serviceParameterModel);
                xml_invokeService.Add(xml_serviceParameter);
            }
            return xml_invokeService;
        }

        /// <summary>
        /// An application URI that serializes to nothing still produces an empty ApplicationUri
        /// attribute.
        /// </summary>
        protected XElement SerializeLaunchApplicationAction(LaunchApplicationModel refLaunchApplicationModel)
        {
            XElement xmlLaunchApplication = new XElement(ipQual + "LaunchApplication");

            var xmlUri = SerializePropertyValueToAttributeOrElement(refLaunchApplicationModel.ApplicationUri, "ApplicationUri");
            if (xmlUri != null)
                xmlLaunchApplication.Add(xmlUri);
            else
                xmlLaunchApplication.SetAttributeValue("ApplicationUri", string.Empty);

            if (refLaunchApplicationModel.Parameters != null)
                xmlLaunchApplication.SetAttributeValue("Parameters", refLaunchApplicationModel.Parameters);

            return xmlLaunchApplication;
        }

        /// <summary>
        /// A layer is visual content followed by its item providers, written in the same way as a
        /// collection's.
        /// </summary>
        protected XElement SerializeLayer(LayerModel refLayerModel)
        {
            XElement xml_layer = new XElement(ipQual + "Layer");

            FullfillVisualInfos(refLayerModel, xml_layer);

            foreach (CollectionItemProviderModel itemProviderModel in refLayerModel.Providers)
            {
                xml_layer.Add(SerializeCollectionItemProvider(itemProviderModel));
            }

            return xml_layer;
        }

        /// <summary>
        /// Builds the path part of a remote invoke-service target as path segments plus a query
        /// string. Optional expectations are appended only when set, and no value is escaped. An
        /// asset with Space Main, Layer Top, Name Btn and ExpectedVisual Round gives
        /// Main/Top/Btn?Type=Asset&amp;Visual=Round. Collections use Type=Group, layers leave out
        /// the layer segment, and spaces use only their own name. Other target types throw.
        /// </summary>
        protected string BuildVisualPathForInvokeServiceActionTarget(RemoteCompositeModel refRemoteCompositeModel)
        {
            //Remote asset
            if (refRemoteCompositeModel is RemoteAssetModel)
            {
                var remoteAsset = refRemoteCompositeModel as RemoteAssetModel;
                string strExpectedDomain = remoteAsset.ExpectedDomain != null
                                               ? "&Domain=" + remoteAsset.ExpectedDomain
                                               : "";
                string strExpectedVisual = remoteAsset.ExpectedVisual != null
                                               ? "&Visual=" + remoteAsset.ExpectedVisual
                                               : "";
                string strExpectedParentCollection = remoteAsset.ExpectedParentCollection != null
                                                         ? "&ParentCollection=" + remoteAsset.ExpectedParentCollection
                                                         : "";
                string strExpectedContainer = remoteAsset.ExpectedContainer != null
                                                  ? "&Container=" + remoteAsset.ExpectedContainer
                                                  : "";


                // Without a space the path starts at the layer, as in Top/Btn?Type=Asset.
                return (remoteAsset.Space != null ? (remoteAsset.Space + "/") : "") +
                       (remoteAsset.Layer + "/" +
                        (remoteAsset.Name + "?Type=Asset" + strExpectedDomain + strExpectedVisual +
                         strExpectedParentCollection + strExpectedContainer));
            }
            //Remote collection
            else if (refRemoteCompositeModel is RemoteCollectionModel)
            {
                var remoteCollection = refRemoteCompositeModel as RemoteCollectionModel;
                string strExpectedVisual = remoteCollection.ExpectedVisual != null
                                               ? "&Visual=" + remoteCollection.ExpectedVisual
                                               : "";
                string strExpectedParentCollection = remoteCollection.ExpectedParentCollection != null
                                                         ? "&ParentCollection=" + remoteCollection.ExpectedParentCollection
                                                         : "";
                string strExpectedContainer = remoteCollection.ExpectedContainer != null
                                                  ? "&Container=" + remoteCollection.ExpectedContainer
                                                  : "";


                return (remoteCollection.Space != null ? (remoteCollection.Space + "/") : "") +
                       (remoteCollection.Layer + "/" +
                        (remoteCollection.Name + "?Type=Group" + strExpectedVisual + strExpectedParentCollection +
                         strExpectedContainer));
            }
            //Remote layer
            else if (refRemoteCompositeModel is RemoteLayerModel)
            {
                var remoteLayer = refRemoteCompositeModel as RemoteLayerModel;
                string strExpectedVisual = remoteLayer.ExpectedVisual != null
                                               ? "&Visual=" + remoteLayer.ExpectedVisual
                                               : "";

                return (remoteLayer.Space != null ? (remoteLayer.Space + "/") : "") +
                       (remoteLayer.Name + "?Type=Layer" + strExpectedVisual);
            }
            //Remote space
            else if (refRemoteCompositeModel is RemoteSpaceModel)
            {
                var remoteSpace = refRemoteCompositeModel as RemoteSpaceModel;
                string strExpectedVisual = remoteSpace.ExpectedVisual != null
                                               ? "&Visual=" + remoteSpace.ExpectedVisual
                                               : "";

                return (remoteSpace.Name + "?Type=Space" + strExpectedVisual);
            }
            else
            {
                throw new Exception("Invalid remote target type");
            }
        }

        /// <summary>
        /// A composite target uses the model's full path unchanged.
        /// </summary>
        protected string UnParseInvokeServiceActionTargetName(CompositeModel refCompositeModel)
        {
            return refCompositeModel.GetFullPath();
        }

        protected object UnParseInvokeServiceActionTargetName(TargetReferenceModel refTargetModel)
        {
            if (refTargetModel is LocalTargetReferenceModel)
            {
                return SerializePropertyValue((refTargetModel as LocalTargetReferenceModel).Target);
            }
            else if (refTargetModel is RemoteTargetReferenceModel)
            {
                if ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting is
                    RemotePresentationStrictTargetingModel)
                {
                    var remoteTarget =
                        (refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting as
                        RemotePresentationStrictTargetingModel;
                    if (remoteTarget != null)
                    {
                        //Build path for remote strict presentation targeting
                        string strDeviceName = String.IsNullOrWhiteSpace(remoteTarget.DeviceName)
                                                   ? "[All]"
                                                   : remoteTarget.DeviceName;
                        string strPresentationName = String.IsNullOrWhiteSpace(remoteTarget.PresentationName)
                                                         ? "[All]"
                                                         : remoteTarget.PresentationName;
                        return "remote://" + strDeviceName + "/" + strPresentationName + "/" +
                               BuildVisualPathForInvokeServiceActionTarget(
                                   (refTargetModel as RemoteTargetReferenceModel).Target);
                    }
                }
                else if ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting is
                         RemotePresentationAmbiguousTargetingModel)
                {
                    var remoteTarget =
                        (refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting as
                        RemotePresentationAmbiguousTargetingModel;
                    if (remoteTarget != null)
                    {
                        //Build path for remote ambiguous presentation targeting
                        string strPresentationOrDeviceName = String.IsNullOrWhiteSpace(remoteTarget.PresentationOrDeviceName)
                                                                 ? "[All]"
                                                                 : remoteTarget.PresentationOrDeviceName;
                        return "remote_ambiguous://" + strPresentationOrDeviceName + "/" +
                               BuildVisualPathForInvokeServiceActionTarget(
                                   (refTargetModel as RemoteTargetReferenceModel).Target);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Renders only the presentation part of a remote target. Strict targeting gives
        /// device/presentation, ambiguous targeting a single name, and blank parts become [All], so
        /// device Lobby with no presentation gives Lobby/[All]. Other targeting returns null, and
        /// the Target attribute is then not set.
        /// </summary>
        protected string UnParseRemotePresentationName(RemotePresentationModel refRemotePresentation)
        {
            if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
            {
                string remotePresOrDevice = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName;
             
                return String.IsNullOrWhiteSpace(remotePresOrDevice) ? "[All]": remotePresOrDevice;
            }
            else if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
            {
                string remoteDevice = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName;
                string remotePresentation = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).PresentationName;

                return (!String.IsNullOrWhiteSpace(remoteDevice) ? remoteDevice : "[All]") +
                       "/" +
                       (!String.IsNullOrWhiteSpace(remotePresentation) ? remotePresentation : "[All]");

            }

            return null;
        }

        /// <summary>
        /// The target follows the attribute-or-element rule, Type is written as its enum name, and
        /// an optional transition is wrapped in a Transition element.
        /// </summary>
        protected XElement SerializeNavigateAction(NavigateModel refNavigateModel)
        {
            XElement xmlNavigateAction = new XElement(ipQual + "Navigate");

            var xml_target = SerializePropertyValueToAttributeOrElement(refNavigateModel.Target, "Target");
            if (xml_target != null)
                xmlNavigateAction.Add(xml_target);

            if (refNavigateModel.RemoteTarget != null)
                xmlNavigateAction.SetAttributeValue("RemoteTarget", refNavigateModel.RemoteTarget);

            xmlNavigateAction.SetAttributeValue("Type", refNavigateModel.Type.ToString());

            if (refNavigateModel.Transition != null)
            {
                XElement xml_transition = new XElement(ipQual + "Transition");
                xmlNavigateAction.Add(xml_transition);

                xml_transition.Add(SerializeTransition(refNavigateModel.Transition));
            }

            return xmlNavigateAction;
        }

        /// <summary>
        /// Builds the root element. The namespace declarations and the schema location come first,
        /// then composite and visual content; Name is then set again, replacing any earlier value.
        /// Children follow in a fixed order: layers, spaces, shared contracts, converters, external
        /// assets, inline resources, one element per CMS item, and the sequence. Some attributes
        /// are set after the children, and the model is changed: its modification date is stamped
        /// and a missing snapshot path is given a default.
        /// </summary>
        protected XElement SerializePresentation(PresentationModel refPresentationModel)
        {
            XElement xml_presentation = new XElement(ipQual + "Presentation");                
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            XNamespace ip = "http://schemas.example/telvefen/api5/ip.xsd";
            XNamespace xi = "http://www.w3.org/2001/XInclude";

            xml_presentation.SetAttributeValue(XNamespace.Xmlns + "xsi", xsi.NamespaceName);
            xml_presentation.SetAttributeValue(XNamespace.Xmlns + "xi", xi);
            // The schema location is declared without a target namespace, which matches the
            // unqualified element names produced while ipQual is empty.
            xml_presentation.SetAttributeValue(xsi + "noNamespaceSchemaLocation", ip.NamespaceName);
            FullfillVisualInfos(refPresentationModel, xml_presentation);

            xml_presentation.SetAttributeValue("Name", refPresentationModel.Name);
            xml_presentation.SetAttributeValue("Id", refPresentationModel.Id);
            if (!string.IsNullOrEmpty(refPresentationModel.OriginalId))
                xml_presentation.SetAttributeValue("OriginalId", refPresentationModel.OriginalId);
            xml_presentation.SetAttributeValue("DataPath", refPresentationModel.DataPath);
            xml_presentation.SetAttributeValue("KeyboardLanguage", refPresentationModel.KeyboardLanguage);
            xml_presentation.SetAttributeValue("Language", refPresentationModel.Language);
            xml_presentation.SetAttributeValue("Width", refPresentationModel.Width);
            xml_presentation.SetAttributeValue("Height", refPresentationModel.Height);
            // Only the exact empty string is skipped; a null value writes nothing anyway.
            if (refPresentationModel.DataSetsFile != "")
                xml_presentation.SetAttributeValue("DataSetsFile", refPresentationModel.DataSetsFile);
            xml_presentation.SetAttributeValue("ShowLoadingIndicator", refPresentationModel.ShowLoadingIndicator);
            if (!string.IsNullOrEmpty(refPresentationModel.LoadingIndicatorStyle))
                xml_presentation.SetAttributeValue("LoadingIndicatorStyle", refPresentationModel.LoadingIndicatorStyle);
            xml_presentation.SetAttributeValue(
                "NavigateWithKeyboardEnabled", refPresentationModel.NavigateWithKeyboardEnabled);
            xml_presentation.SetAttributeValue("Platform", refPresentationModel.Platform);

            XElement xml_layers = new XElement(ipQual + "Layers");
            xml_presentation.Add(xml_layers);

            foreach (LayerModel layer in refPresentationModel.Layers)
            {
                var xmlLayer = SerializeLayer(layer);
                xml_layers.Add(xmlLayer);
            }

            XElement xml_spaces = new XElement(ipQual + "Spaces");
            xml_presentation.Add(xml_spaces);

            foreach (SpaceModel space in refPresentationModel.Spaces)
            {
                XElement xmlSpace = SerializeSpace(space);
                xml_spaces.Add(xmlSpace);
            }

            XElement xmlSharedContracts = new XElement(ipQual + "SharedContracts");
            xml_presentation.Add(xmlSharedContracts);
            foreach (ContractModel contract in refPresentationModel.Contracts)
            {
                XElement xmlcontract = SerializeContract(contract);
                xmlSharedContracts.Add(xmlcontract);
            }

            XElement xmlConverters = new XElement(ipQual + "Converters");
            xml_presentation.Add(xmlConverters);
            foreach (ExternalConvertersModel externalAsset in refPresentationModel.Converters)
            {
                XElement xmlexternalAsset = SerializeExternalAsset(externalAsset);
                xmlConverters.Add(xmlexternalAsset);
            }

            XElement xmlExternalAssets = new XElement(ipQual + "ExternalAssets");
            xml_presentation.Add(xmlExternalAssets);
            foreach (ExternalAssetModel externalAsset in refPresentationModel.ExternalAssets)
            {
                XElement externalAssetXml = SerializeExternalAsset(externalAsset);
                xmlExternalAssets.Add(externalAssetXml);
            }
            XElement xmlResources = new XElement(ipQual + "Resources");
            xml_presentation.Add(xmlResources);
            foreach (ResourceModel resource in refPresentationModel.Resources)
            {
                // External resources are left out of the document.
                if (!resource.IsExternal)
                {
                    XElement resourceXml = SerializeResource(resource);
                    xmlResources.Add(resourceXml);
                }
            }

            foreach (CMSModel cmsItem in refPresentationModel.CMSItems)
            {
                XElement cmsItemXml = SerializeCMSItem(cmsItem);
                xml_presentation.Add(cmsItemXml);
            }

            XElement xmlSequence = SerializeSequence(refPresentationModel.Sequence);
            xml_presentation.Add(xmlSequence);

            if (refPresentationModel.StartUpSpace != null)
                xml_presentation.SetAttributeValue("StartUpSpaceName", refPresentationModel.StartUpSpace.Name);

            xml_presentation.SetAttributeValue("ApiNumber", refPresentationModel.ApiNumber);
            // The time is stored on the model too, so callers see when the last save ran.
            refPresentationModel.LastModificationDate = DateTime.UtcNow;
            xml_presentation.SetAttributeValue("LastModificationDate", refPresentationModel.LastModificationDate);
            if(string.IsNullOrEmpty(refPresentationModel.SnapshotPath))
                refPresentationModel.SnapshotPath = "player://data/Snapshots/default.jpg";
            xml_presentation.SetAttributeValue("SnapshotPath", refPresentationModel.SnapshotPath);
            return xml_presentation;
        }

        /// <summary>
        /// The property type is written as its enum name. When texts are externalized, a
        /// value-typed property named exactly Text is replaced by a resource reference and its
        /// value moves to the language table; every other value goes through
        /// SerializePropertyValue.
        /// </summary>
        protected XElement SerializeProperty(PropertyModel refPropertyModel)
        {
            XElement xml_property = new XElement(ipQual + "Property");
            xml_property.SetAttributeValue("Type", refPropertyModel.Type.ToString());
            xml_property.SetAttributeValue("Name", refPropertyModel.Name);

            if (refPropertyModel.Value != null)
            {
                if (m_refLanguageResources != null && refPropertyModel.Name == "Text" && refPropertyModel.Value is ValuePropertyValueModel)
                    xml_property.Add(SerializeExernalTextPropertyValue(refPropertyModel.Value));
                else
                    xml_property.Add(SerializePropertyValue(refPropertyModel.Value));
            }

            return xml_property;
        }

        /// <summary>
        /// Central value dispatch. Composite-carrying values that are not bindings are embedded as
        /// full markup, while their binding variants fall through to the final branch and become
        /// URI text. XML-format values are parsed into elements. Everything else becomes CDATA
        /// holding its string form, which callers may turn into an attribute.
        /// </summary>
        public XNode SerializePropertyValue(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ResourceReferencePropertyValueModel)
                return SerializeResourceReferencePropertyValue((ResourceReferencePropertyValueModel)refPropertyValueModel);
            else if (refPropertyValueModel is CompositeReferenceBindingPropertyValueModel)
                return SerializeCompositeReferenceBindingPropertyValue((CompositeReferenceBindingPropertyValueModel)refPropertyValueModel);
            else if (refPropertyValueModel is ContractPropertyValueModel)
                return SerializeContract(((ContractPropertyValueModel)refPropertyValueModel).Composite);
            else if (refPropertyValueModel is SharedContractPropertyValueModel && !((SharedContractPropertyValueModel)refPropertyValueModel).IsBinding)
                return SerializeContract(((SharedContractPropertyValueModel)refPropertyValueModel).Composite);
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel && !((ExternalAssetPropertyValueModel)refPropertyValueModel).IsBinding)
                return SerializeExternalAsset(((ExternalAssetPropertyValueModel)refPropertyValueModel).Composite);
            else if (refPropertyValueModel is VisualPropertyValueModel && !((VisualPropertyValueModel)refPropertyValueModel).IsBinding)
                return SerializeContainableVisual((((VisualPropertyValueModel)refPropertyValueModel).Composite as ContainableVisualModel));
            else if (refPropertyValueModel is ConvertedPropertyValueModel)
                return SerializeConvertedPropertyValue((ConvertedPropertyValueModel)refPropertyValueModel);
            else if (refPropertyValueModel is ListPropertyValueModel)
                return SerializeList((ListPropertyValueModel)refPropertyValueModel);
            else if(refPropertyValueModel is TemplatesCollectionPropertyValueModel)
                return SerializeTemplatesCollection(((TemplatesCollectionPropertyValueModel)refPropertyValueModel).TemplatesCollection);
            else if (refPropertyValueModel is ValuePropertyValueModel && (((ValuePropertyValueModel)refPropertyValueModel).ValueFormat == ValuePropertyValueFormats.eXml))
                return SerializeXmlPropertyValue(refPropertyValueModel as ValuePropertyValueModel);
            else 
                return new XCData(PropertyValueToString(refPropertyValueModel));
        }

        /// <summary>
        /// Writes a binding to a referenced composite: the property path, an optional fallback, and
        /// the reference markup inside a Reference child.
        /// </summary>
        public XElement SerializeCompositeReferenceBindingPropertyValue(CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValueModel)
        {
            // Passing an element to the XElement constructor copies it, so the result is a new
            // ReferenceBindingValue element.
            XElement xml_referenceBindingValue = new XElement(new XElement(ipQual + "ReferenceBindingValue"));
            if (refCompositeReferenceBindingPropertyValueModel.PropertyPath != null)
                xml_referenceBindingValue.Add(new XAttribute(ipQual + "PropertyPath", refCompositeReferenceBindingPropertyValueModel.PropertyPath));

            var xml_fallback = SerializePropertyValueToAttributeOrElement(refCompositeReferenceBindingPropertyValueModel.FallbackValue, "FallbackValue");
            if (xml_fallback != null)
                xml_referenceBindingValue.Add(xml_fallback);

            XElement xml_reference = new XElement(ipQual + "Reference");
            xml_reference.Add(SerializeCompositeReferenceModel(refCompositeReferenceBindingPropertyValueModel.Composite));

            xml_referenceBindingValue.Add(xml_reference);

            return xml_referenceBindingValue;
        }

        public XElement SerializeResourceReferencePropertyValue(ResourceReferencePropertyValueModel refResourceReferencePropertyValueModel)
        {
            XElement xml_referenceResourceValue = new XElement(new XElement(ipQual + "ReferenceResourceValue"));

            xml_referenceResourceValue.Add(SerializeResourceReferenceModel(refResourceReferencePropertyValueModel.Resource));

            return xml_referenceResourceValue;
        }

        /// <summary>
        /// Moves a text out of the document. It is stored under a key built from the current space
        /// and composite names, in the table for the presentation's language, and a resource URI
        /// carrying the escaped key is returned in its place. With space Home and composite Title
        /// the key is Home_Title. Dictionary.Add throws on a repeated key, so two texts under the
        /// same names in one run raise an ArgumentException.
        /// </summary>
        public XNode SerializeExernalTextPropertyValue(PropertyValueModel refPropertyValueModel)
        {
            string key = GenerateTextKey();
            AddExternalText(Presentation.Language, key, refPropertyValueModel);
            return new XCData("player://resources/" + Uri.EscapeDataString(key));
        }

        /// <summary>
        /// ConverterName and ConverterInstance are optional, because XContainer.Add ignores their
        /// null results. The parameters follow in list order.
        /// </summary>
        public XElement SerializeConvertedPropertyValue(ConvertedPropertyValueModel refConvertedPropertyValueModel)
        {
            XElement xmlConvertedValue = new XElement(new XElement(ipQual + "ConvertedValue"));

            xmlConvertedValue.Add(SerializePropertyValueToAttributeOrElement(refConvertedPropertyValueModel.ConverterName, "ConverterName"));
            xmlConvertedValue.Add(SerializePropertyValueToAttributeOrElement(refConvertedPropertyValueModel.ConverterInstance, "ConverterInstance"));
            foreach (ServiceParameterModel serviceParameterModel in refConvertedPropertyValueModel.Parameters)
            {
                XElement xml_serviceParameter = SerializeServiceParameter(serviceParameterModel);
                xmlConvertedValue.Add(xml_serviceParameter);
            }
            return xmlConvertedValue;
        }

        /// <summary>
        /// ExplicitValue must hold a single well-formed root element, or XElement.Parse throws an
        /// XmlException.
        /// </summary>
        public XNode SerializeXmlPropertyValue(ValuePropertyValueModel refValuePropertyValueModel)
        {
            return XElement.Parse(refValuePropertyValueModel.ExplicitValue);
        }

        /// <summary>
        /// Flattens a value to text. Explicit values get a value: prefix, so 42 becomes value:42;
        /// anything else is turned into a URI by SerializeUri.
        /// </summary>
        public string PropertyValueToString(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ValuePropertyValueModel)
            {
                ValuePropertyValueModel convertedPropertyValueModel = (ValuePropertyValueModel)refPropertyValueModel;
                return "value:" + convertedPropertyValueModel.ExplicitValue;
            }
            else
            {
                return SerializeUri(refPropertyValueModel);
            }
        }

        /// <summary>
        /// A null or empty language falls back to en. The inner table for a language is created on
        /// first use.
        /// </summary>
        private void AddExternalText(string language, string assetKey, PropertyValueModel value)
        {
            if (string.IsNullOrEmpty(language))
            {
                language = "en";
            }
            if (!m_refLanguageResources.ContainsKey(language))
            {
                m_refLanguageResources.Add(language, new Dictionary<string, PropertyValueModel>());
            }

            IDictionary<string, PropertyValueModel> resources = m_refLanguageResources[language];
            resources.Add(assetKey, value);
        }

        /// <summary>
        /// The key is the space name, an underscore, then the composite name. A missing part leaves
        /// its side empty, so with no current space the key is _Title. The names are used as they
        /// are, so composites with equal names in equal spaces produce equal keys.
        /// </summary>
        private string GenerateTextKey()
        {
            string key = string.Empty;

            if (m_refCurrentSpace != null)
            {
                key += m_refCurrentSpace.Name;
            }
            key += "_";
            if (m_refCurrentComposite != null)
            {
                key += m_refCurrentComposite.Name;
            }

            return key;
        }

        /// <summary>
        /// Decides the XML shape of a value. A structured value is wrapped in an element named by
        /// the token, a text value becomes an unqualified attribute named by the token, and null
        /// input or any other node kind returns null. A value 5 with token Delay gives
        /// Delay="value:5".
        /// </summary>
        public XObject SerializePropertyValueToAttributeOrElement(PropertyValueModel refPropertyValueModel, string strPropertyToken)
        {
            if (refPropertyValueModel != null)
            {
                XNode xmlPropertyValue = SerializePropertyValue(refPropertyValueModel);
                if (xmlPropertyValue != null)
                {
                    if (xmlPropertyValue is XElement)
                    {
                        XElement ret = new XElement(ipQual + strPropertyToken);
                        ret.Add((XElement)(xmlPropertyValue));
                        return ret;
                    }
                    else if (xmlPropertyValue is XCData)
                    {
                        return new XAttribute(strPropertyToken, ((XCData)(xmlPropertyValue)).Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An external collection is written as an XInclude element whose href is Base, in place of
        /// the inline markup; otherwise the serialized collection is returned.
        /// </summary>
        protected XElement SerializeTemplates(TemplatesCollectionPropertyValueModel refTemplatesCollectionPropertyValueModel)
        {
            var serializedTemplates = SerializeTemplatesCollection(refTemplatesCollectionPropertyValueModel.TemplatesCollection);
            if (refTemplatesCollectionPropertyValueModel.IsExternal)
            {
                XElement ret;
                XNamespace xi = "http://www.w3.org/2001/XInclude";

                // The element is in the XInclude namespace, which the presentation root declares
                // with the xi prefix.
                ret = new XElement(xi + "include");
                ret.SetAttributeValue("href", refTemplatesCollectionPropertyValueModel.Base);
                return ret;
            }
            return serializedTemplates;
        }

        /// <summary>
        /// A resource element holds only the shared resource content from FullfillResourceInfos.
        /// </summary>
        public XElement SerializeResource(ResourceModel refResourceModel)
        {
            XElement xml_resource = new XElement(ipQual + "Resource");

            FullfillResourceInfos(refResourceModel, xml_resource);

            return xml_resource;
        }

        /// <summary>
        /// Shared resource content. Length, Width and Height are written only when non-negative, so
        /// -1 leaves them out. For an absolute local file URI in RuntimeData, the length and date
        /// are first refreshed from disk and stored on the model. The default value becomes an
        /// attribute, or a DefaultValue child when it is a templates collection. Then come infos,
        /// inline language values, dependencies, extensions, alternates and templates.
        /// </summary>
        protected void FullfillResourceInfos(ResourceModel refResourceModel, XElement refElement)
        {
            if (refResourceModel.Key != null)
                refElement.SetAttributeValue("Key", refResourceModel.Key);

            if (refResourceModel.Type != null)
                refElement.SetAttributeValue("Type", refResourceModel.Type);

            if (!String.IsNullOrEmpty(refResourceModel.Name))
                refElement.SetAttributeValue("Name", refResourceModel.Name);

            // File system errors are logged at debug level, and the stored length and date stay as
            // they were.
            try
            {
                //Refresh file information for local file resources.
                var uriResource = refResourceModel.RuntimeData as Uri;
                if (uriResource != null && uriResource.IsAbsoluteUri && uriResource.IsFile)
                {
                    if(File.Exists(uriResource.LocalPath))
                    {
                        var fi = new FileInfo(uriResource.LocalPath);
                        refResourceModel.Length = fi.Length;
                        refResourceModel.LastModificationDate = fi.LastWriteTimeUtc;
                    }
                    else if(Directory.Exists(uriResource.LocalPath))
                    {
                        var di = new DirectoryInfo(uriResource.LocalPath);
                        refResourceModel.LastModificationDate = di.LastWriteTimeUtc;
                    }
                }
            }
            catch(Exception e)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Unable to get file info for " + refResourceModel.RuntimeData + " : " + e.StackTrace, IFWLogPriority.Low);
            }

            if (refResourceModel.Length >= 0)
                refElement.SetAttributeValue("Length", refResourceModel.Length);

            if (refResourceModel.Width >= 0)
                refElement.SetAttributeValue("Width", refResourceModel.Width);

            if (refResourceModel.Height >= 0)
                refElement.SetAttributeValue("Height", refResourceModel.Height);

            // The date is converted to UTC before writing; ToUniversalTime treats a value of
            // unspecified kind as local time.
            if (refResourceModel.LastModificationDate != null)
                refElement.SetAttributeValue("LastModificationDate", refResourceModel.LastModificationDate.Value.ToUniversalTime());

            if (refResourceModel.Length >= 0 && refResourceModel.DefaultValue != null)
            {
                string strUri = PropertyValueToString(refResourceModel.DefaultValue);
                if(!string.IsNullOrEmpty(strUri))
                {
                    // Receives the length refreshed from disk above, and an empty result leaves
                    // Archive off.
                    string archiveKey = LandeRa.IfxHelper.GetZipFileName(strUri, refResourceModel.Length);
                    if(!string.IsNullOrEmpty(archiveKey))
                        refElement.SetAttributeValue("Archive", archiveKey);
                }
            }

            if (refResourceModel.DefaultValue != null)
            {
                var uriData = new XElement("DefaultValue");
                if(refResourceModel.DefaultValue is TemplatesCollectionPropertyValueModel)
                {
                    uriData.Add(SerializeTemplates((refResourceModel.DefaultValue) as TemplatesCollectionPropertyValueModel));
                    refElement.Add(uriData);
                }
                else
                {
                    refElement.SetAttributeValue("DefaultValue", PropertyValueToString(refResourceModel.DefaultValue));
                }
            }
            if (refResourceModel.Infos != null)
            {
                var infos = new XElement(ipQual + "Infos");
                foreach (var info in refResourceModel.Infos)
                {
                    // Each info key becomes an element name and must be a valid XML name; its
                    // value becomes the element's text.
                    var xml_info = new XElement(info.Key);

                    xml_info.Value = info.Value;

                    infos.Add(xml_info);
                }
                refElement.Add(infos);
            }
            foreach (ResourceLanguageValueModel languageX in refResourceModel.LanguageValues)
            {
                // External language values are not written into the document.
                if (!languageX.IsExternal)
                {
                    var resLanguageValue = SerializeResourceLanguageValue(languageX);
                    refElement.Add(resLanguageValue);
                }
            }

            if (refResourceModel.Dependencies != null && refResourceModel.Dependencies.Any())
            {
                var dependencies = new XElement(ipQual + "Dependencies");
                refElement.Add(dependencies);

                foreach (var dependModel in refResourceModel.Dependencies)
                {
                    var modelSerialized = SerializeResourceDependencyModel(dependModel);
                    dependencies.Add(modelSerialized);
                }
            }

            if (refResourceModel.ComposerExtensions != null && refResourceModel.ComposerExtensions.Count != 0)
            {
                var xml_composerExtensions = new XElement(ipQual + "ComposerExtensions");
                refElement.Add(xml_composerExtensions);

                foreach (var composerExtension in refResourceModel.ComposerExtensions)
                {
                    xml_composerExtensions.Add(SerializeComposerExtension(composerExtension));
                }
            }

            if (refResourceModel.AlternateValues != null)
            {
                foreach (ResourceAlternateValueModel altVal in refResourceModel.AlternateValues)
                {
                    XElement resAlternate = SerializeResourceAlternate(altVal);
                    refElement.Add(resAlternate);
                }
            }

            if(refResourceModel.Templates != null)
            {
                var templates = SerializeTemplatesCollection(refResourceModel.Templates);
                refElement.Add(templates);
            }
        }

        /// <summary>
        /// A templates value goes through SerializeTemplates and may become an include; any other
        /// value becomes CDATA or an element. Name is added last.
        /// </summary>
        protected XElement SerializeResourceLanguageValue(ResourceLanguageValueModel refResourceLanguageValueModel)
        {
            var ret = new XElement(ipQual + "Language");

            if (refResourceLanguageValueModel.Value is TemplatesCollectionPropertyValueModel)
            {
                ret.Add(SerializeTemplates((refResourceLanguageValueModel.Value) as TemplatesCollectionPropertyValueModel));
            }
            else if (refResourceLanguageValueModel.Value != null)
            {
                ret.Add(SerializePropertyValue(refResourceLanguageValueModel.Value));
            }

            if (refResourceLanguageValueModel.Name != null)
            {
                ret.SetAttributeValue("Name", refResourceLanguageValueModel.Name);
            }

            return ret;
        }

        /// <summary>
        /// Writes one XML file per language in the text table, at the path given by
        /// ResourceLanguageHelper. The folder is created when missing, and existing files are
        /// overwritten by XDocument.Save.
        /// </summary>
        protected void WriteExternalResources(string dataPath)
        {
            if (m_refLanguageResources == null)
                return;
            foreach (string language in m_refLanguageResources.Keys)
            {
                XElement xml = SerializeLanguageResources(language, m_refLanguageResources[language]);
                FileInfo langFile = ResourceLanguageHelper.GetLanguageFile(ServicesLocator, language);
                var xmlDocument = new XDocument();
                xmlDocument.Add(xml);

                if (!langFile.Directory.Exists)
                {
                    Directory.CreateDirectory(langFile.Directory.FullName);
                }

                xmlDocument.Save(langFile.FullName);
            }
        }

        /// <summary>
        /// The root and its children use unqualified names, with one Resource child per key in the
        /// table.
        /// </summary>
        protected XElement SerializeLanguageResources(string language, IDictionary<string, PropertyValueModel> resources)
        {
            XElement ret = new XElement("Resources");

            ret.SetAttributeValue("Language", language);

            foreach (string key in resources.Keys)
            {
                ret.Add(SerializeLanguageResource(key, resources[key]));
            }

            return ret;
        }

        /// <summary>
        /// Every externalized text is typed String and stored as CDATA with the value: prefix; a
        /// null Data gives value: alone.
        /// </summary>
        protected XElement SerializeLanguageResource(string key, PropertyValueModel value)
        {
            XElement ret = new XElement("Resource");
            ret.SetAttributeValue("Key", key);
            ret.SetAttributeValue("Type", "String");
            string strValue = value.Data != null ? value.Data.ToString() : "";

            ret.Add(new XCData("value:" + strValue));

            return ret;
        }

        /// <summary>
        /// Sequences nest: an item is either a subsequence, written recursively, or a space
        /// reference. Extensions come before the items.
        /// </summary>
        protected XElement SerializeSequence(SequenceModel refSequenceModel)
        {
            XElement ret = new XElement(ipQual + "Sequence");
            if (refSequenceModel.Name != null)
                ret.SetAttributeValue("Name", refSequenceModel.Name);

            if (refSequenceModel.ComposerExtensions.Count != 0)
            {
                XElement xml_composerExtensionModels = new XElement(ipQual + "ComposerExtensions");
                ret.Add(xml_composerExtensionModels);

                foreach (var refComposerExtensionModel in refSequenceModel.ComposerExtensions)
                {
                    xml_composerExtensionModels.Add(SerializeComposerExtension(refComposerExtensionModel));
                }
            }

            foreach (var refSequenceItemModel in refSequenceModel.Items)
            {
                var serializedItem = SerializeSequenceItem(refSequenceItemModel);
                ret.Add(serializedItem);
            }

            return ret;
        }

        /// <summary>
        /// An unknown item type is logged and thrown.
        /// </summary>
        private XElement SerializeSequenceItem(SequenceItemModel refSequenceItemModel)
        {
            if (refSequenceItemModel is SequenceModel)
                return SerializeSequence((SequenceModel)refSequenceItemModel);
            else if (refSequenceItemModel is SpaceSequenceItemModel)
                return SerializeSpaceSequenceItem((SpaceSequenceItemModel)refSequenceItemModel);
            else
            {
                string strErrMsg = "[Serializer.SerializeSequenceItem] " + refSequenceItemModel.GetType().Name +
                                   " item is unknown Sequence Item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// The argument name is required here too, so a parameter that is not an argument, or has
        /// no name, is logged and thrown by SerializeArgumentParameterAttributes.
        /// </summary>
        protected XElement SerializeServiceArgumentParameter(ServiceParameterModel refServiceParameterModel)
        {
            XElement ret = new XElement(ipQual + "ServiceArgumentParameter");

            FullfillServiceParameterInfos(refServiceParameterModel, ret);

            ArgumentParameterModel argParam = refServiceParameterModel.Parameter as ArgumentParameterModel;
            ret = SerializeArgumentParameterAttributes(ret, argParam);

            return ret;
        }

        /// <summary>
        /// A null parameter returns null, which callers that add it to an element ignore. Otherwise
        /// the kind of the inner parameter picks the writer, and unknown kinds are logged and
        /// thrown.
        /// </summary>
        protected XElement SerializeServiceParameter(ServiceParameterModel refServiceParameterModel)
        {
            if (refServiceParameterModel == null)
            {
                return null;
            }
            else if (refServiceParameterModel.Parameter is ValueParameterModel)
            {
                return SerializeServiceValueParameter(refServiceParameterModel);
            }
            else if (refServiceParameterModel.Parameter is ArgumentParameterModel)
            {
                return SerializeServiceArgumentParameter(refServiceParameterModel);
            }
            else if (refServiceParameterModel.Parameter is SourceParameterModel)
            {
                return SerializeServiceSourceParameter(refServiceParameterModel);
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeServiceParameter] " + refServiceParameterModel.GetType().Name +
                                   " item is not a known service parameter !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        protected void FullfillServiceParameterInfos(ServiceParameterModel refServiceParameterModel, XElement refElement)
        {
            if (refServiceParameterModel.ParamName != null)
                refElement.SetAttributeValue("ParamName", refServiceParameterModel.ParamName);
        }

        protected XElement SerializeServiceSourceParameter(ServiceParameterModel refServiceParameterModel)
        {
            XElement ret = new XElement(ipQual + "ServiceSourceParameter");

            FullfillServiceParameterInfos(refServiceParameterModel, ret);

            SourceParameterModel argParam = refServiceParameterModel.Parameter as SourceParameterModel;
            ret = SerializeSourceParameterAttributes(ret, argParam);

            return ret;
        }

        /// <summary>
        /// The wrapped value is required; SerializeValueParameterAttributes writes it as an
        /// attribute or a child, or throws.
        /// </summary>
        protected XElement SerializeServiceValueParameter(ServiceParameterModel refServiceParameterModel)
        {
            XElement ret = new XElement(ipQual + "ServiceValueParameter");

            FullfillServiceParameterInfos(refServiceParameterModel, ret);

            ValueParameterModel argParam = refServiceParameterModel.Parameter as ValueParameterModel;
            ret = SerializeValueParameterAttributes(ret, argParam);

            return ret;
        }

        protected XElement SerializeSlideTransition(SlideTransitionModel refSlideTransitionModel)
        {
            XElement xml_slideTransition = new XElement(ipQual + "SlideTransition");

            FullfillTransitionInfos(refSlideTransitionModel, xml_slideTransition);
            xml_slideTransition.SetAttributeValue("Direction", refSlideTransitionModel.Direction.ToString());

            return xml_slideTransition;
        }

        /// <summary>
        /// Formats a color as # followed by alpha, red, green and blue in two-digit uppercase hex,
        /// so A=255, R=0, G=128, B=255 gives #FF0080FF.
        /// </summary>
        private string IFWColorToString(IFWColor c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Writes a space and makes it the current space for text keys before anything inside it is
        /// serialized. The background asset is written as an ordinary asset and then renamed, so it
        /// keeps the full asset content under the BackgroundAsset name.
        /// </summary>
        public XElement SerializeSpace(SpaceModel refSpaceModel)
        {
            m_refCurrentSpace = refSpaceModel;
            XElement xml_space = new XElement(ipQual + "Space");

            FullfillVisualInfos(refSpaceModel, xml_space);

            // AutoReset is written as lowercase true or false.
            xml_space.SetAttributeValue("AutoReset", refSpaceModel.IsAutoResetEnabled);

            if (refSpaceModel.BackgroundColor != null)
                xml_space.SetAttributeValue("BackgroundColor", IFWColorToString(refSpaceModel.BackgroundColor));

            if (refSpaceModel.BackgroundAsset != null)
            {
                XElement xml_bgAsset = SerializeAsset(refSpaceModel.BackgroundAsset);
                xml_bgAsset.Name = ipQual + "BackgroundAsset";
                xml_space.Add(xml_bgAsset);
            }

            foreach (LayerModel layerModel in refSpaceModel.Layers)
            {
                var xml_layer = SerializeLayer(layerModel);
                xml_space.Add(xml_layer);
            }



            return xml_space;
        }

        /// <summary>
        /// The space reference follows the attribute-or-element rule, and an empty SpaceRef element
        /// results when it serializes to nothing.
        /// </summary>
        protected XElement SerializeSpaceSequenceItem(SpaceSequenceItemModel refSpaceSequenceItemModel)
        {
            XElement xml_spaceSequenceItem = new XElement(ipQual + "SpaceRef");

            var xml_space = SerializePropertyValueToAttributeOrElement(refSpaceSequenceItemModel.Space, "Space");

            if (xml_space != null)
                xml_spaceSequenceItem.Add(xml_space);

            return xml_spaceSequenceItem;
        }

        /// <summary>
        /// The interval follows the attribute-or-element rule, and NumberOfTicks is formatted with
        /// the invariant culture.
        /// </summary>
        protected XElement SerializeTimerTrigger(TimerTriggerModel refTimerTriggerModel)
        {
            XElement xml_timerTrigger = new XElement(ipQual + "TimerTrigger");

            FullfillTriggerInfos(refTimerTriggerModel, xml_timerTrigger);

            var xml_interval = SerializePropertyValueToAttributeOrElement(refTimerTriggerModel.Interval, "Interval");
            if (xml_interval != null)
                xml_timerTrigger.Add(xml_interval);

            xml_timerTrigger.SetAttributeValue("NumberOfTicks", refTimerTriggerModel.NumberOfTicks.ToString(CultureInfo.InvariantCulture));

            return xml_timerTrigger;
        }

        /// <summary>
        /// Transitions are dispatched by runtime type; unknown kinds are logged and thrown.
        /// </summary>
        protected XElement SerializeTransition(TransitionModel refTransitionModel)
        {
            if (refTransitionModel is SlideTransitionModel)
                return SerializeSlideTransition((SlideTransitionModel)refTransitionModel);
            else if (refTransitionModel is CrossFadeTransitionModel)
                return SerializeCrossFadeTransition((CrossFadeTransitionModel)refTransitionModel);
            else if (refTransitionModel is BlackFadeTransitionModel)
                return SerializeBlackFadeTransition((BlackFadeTransitionModel)refTransitionModel);
            else if (refTransitionModel is ZoomInTransitionModel)
                return SerializeZoomInTransition((ZoomInTransitionModel)refTransitionModel);
            else if (refTransitionModel is ZoomOutTransitionModel)
                return SerializeZoomOutTransition((ZoomOutTransitionModel)refTransitionModel);
            else if (refTransitionModel is WipeTransitionModel)
                return SerializeWipeTransition((WipeTransitionModel)refTransitionModel);
            else if (refTransitionModel is CircularTransitionModel)
                return SerializeCircularTransition((CircularTransitionModel)refTransitionModel);
            else
            {
                string strErrMsg = "[Serializer.SerializeTransition] " + refTransitionModel.GetType().Name + " is not a known transition !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        protected void FullfillTransitionInfos(TransitionModel refTransitionModel, XElement refElement)
        {
            refElement.SetAttributeValue("Duration", refTransitionModel.Duration.ToString(null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Shared trigger content in a fixed order: the name when non-empty, extensions,
        /// conditions, then actions. An empty condition list serializes to null and is skipped.
        /// </summary>
        protected void FullfillTriggerInfos(TriggerModel refTriggerModel, XElement refElement)
        {
            if (!string.IsNullOrEmpty(refTriggerModel.Name))
                refElement.SetAttributeValue("Name", refTriggerModel.Name);

            if (refTriggerModel.ComposerExtensions.Count != 0)
            {
                XElement xmlComposerExtensions = new XElement(ipQual + "ComposerExtensions");
                refElement.Add(xmlComposerExtensions);

                foreach (ComposerExtensionModel composerExtension in refTriggerModel.ComposerExtensions)
                {
                    xmlComposerExtensions.Add(SerializeComposerExtension(composerExtension));
                }
            }

            if (refTriggerModel.ConditionsList != null)
            {
                var xml_conditions = SerializeConditions(refTriggerModel.ConditionsList);
                if (xml_conditions != null)
                    refElement.Add(xml_conditions);
            }

            foreach (ActionModel actionModel in refTriggerModel.Actions)
            {
                var xml_action = SerializeAction(actionModel);
                refElement.Add(xml_action);
            }
        }

        /// <summary>
        /// Turns a non-explicit value into URI text. Resource and CMS values use their key escaped
        /// with Uri.EscapeDataString, so a key My Logo becomes My%20Logo, and a missing target is
        /// logged as a warning and gives an empty string. Contract and external-asset values join
        /// the composite path and the property path, which must form an absolute URI, or the Uri
        /// constructor throws. Bindings return their original text unchanged, and unknown kinds are
        /// logged and thrown.
        /// </summary>
        private string SerializeUri(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel resourcePropertyValueModel = (ResourcePropertyValueModel)refPropertyValueModel;
                if (resourcePropertyValueModel.Resource == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No resource for "+ resourcePropertyValueModel.ResourceName, IFWLogPriority.Low);
                    return string.Empty;
                }
                else
                    return "player://resources/" + Uri.EscapeDataString(resourcePropertyValueModel.Resource.Key);
            }
            else if (refPropertyValueModel is CMSResourcePropertyValueModel)
            {
                CMSResourcePropertyValueModel cmsResourcePropertyValueModel = (CMSResourcePropertyValueModel)refPropertyValueModel;
                if (cmsResourcePropertyValueModel.CMSResource == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No resource for "+ cmsResourcePropertyValueModel.ResourceKey, IFWLogPriority.Low);
                    return string.Empty;
                }
                else
                    return "player://cms/" + Uri.EscapeDataString(cmsResourcePropertyValueModel.CMSResource.Key);
            }
            else if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                SharedContractPropertyValueModel SharedContractPropertyValueModel = (SharedContractPropertyValueModel)refPropertyValueModel;

                string strUri = SharedContractPropertyValueModel.Composite.GetFullPath() + "/" + SharedContractPropertyValueModel.PropertyPath;
                return new Uri(strUri).AbsoluteUri;
            }
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel externalAssetPropertyValueModel = (ExternalAssetPropertyValueModel)refPropertyValueModel;

                string strUri = externalAssetPropertyValueModel.Composite.GetFullPath() + "/" +
                                externalAssetPropertyValueModel.PropertyPath;
                return new Uri(strUri).AbsoluteUri;
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                VisualPropertyValueModel reference = (VisualPropertyValueModel)refPropertyValueModel;
                string absolutePath = reference.Composite.GetFullPath();
                string strDataPath = absolutePath;
                if (strDataPath.StartsWith("player://visuals/"))
                {
                    strDataPath = strDataPath.Substring("player://visuals/".Length);
                }
                if (strDataPath.StartsWith("visuals://"))
                {
                    strDataPath = strDataPath.Substring("visuals://".Length);
                }
                string strUri = strDataPath + "/" + reference.PropertyPath;
                return new Uri(new Uri("player://visuals/"), strUri).AbsoluteUri;
            }
            else if (refPropertyValueModel is DataUriValueModel)
            {
                DataUriValueModel uriReference = (DataUriValueModel)refPropertyValueModel;
                // Data and local values resolve their relative path against a fixed root and
                // return the escaped absolute form.
                return new Uri(new Uri("player://data/"), uriReference.DataRelativePath).AbsoluteUri;
            }
            else if (refPropertyValueModel is LocalUriValueModel)
            {
                LocalUriValueModel uriReference = (LocalUriValueModel)refPropertyValueModel;
                return new Uri(new Uri("player://local/"), uriReference.LocalRelativePath).AbsoluteUri;
            }
            else if (refPropertyValueModel is BindingPropertyValueModel)
            {
                return ((BindingPropertyValueModel)refPropertyValueModel).BindingOriginalString;
            }
            else if (refPropertyValueModel is ExplicitUriValueModel)
            {
                ExplicitUriValueModel uriReference = (ExplicitUriValueModel)refPropertyValueModel;
                // ExplicitUri.ToString returns the unescaped form, unlike the AbsoluteUri used in
                // the branches above.
                return uriReference.ExplicitUri.ToString();
            }
            else
            {
                string strErrMsg = "[Serializer.SerializeUri] " + refPropertyValueModel.GetType().Name + " is not a known PropertyValueModel !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrMsg, IFWLogPriority.High);
                throw new Exception(strErrMsg);
            }
        }

        /// <summary>
        /// Shared visual content, added after the composite content. Templates referenced as a
        /// resource become a Templates URI attribute, templates held directly as a collection are
        /// embedded inline, and any other template value writes nothing.
        /// </summary>
        protected void FullfillVisualInfos(VisualModel refVisualModel, XElement refElement)
        {
            FullfillCompositeInfos(refVisualModel, refElement);

            if (refVisualModel.Templates is ResourcePropertyValueModel)
            {
                refElement.SetAttributeValue("Templates", SerializeUri(refVisualModel.Templates));
            }
            else if (refVisualModel.Templates != null && refVisualModel.Templates.Data is TemplatesCollectionModel)
            {
                var templatesCollection = SerializeTemplatesCollection(refVisualModel.Templates.Data as TemplatesCollectionModel);
                refElement.Add(templatesCollection);
            }

            if (refVisualModel.Visual != null)
                refElement.SetAttributeValue("Visual", refVisualModel.Visual);

            if (refVisualModel.Style != null)
                refElement.SetAttributeValue("Style", refVisualModel.Style);
        }

        protected XElement SerializeZoomInTransition(ZoomInTransitionModel refZoomInTransitionModel)
        {
            XElement xml_zoomIn = new XElement(ipQual + "ZoomInTransition");

            FullfillTransitionInfos(refZoomInTransitionModel, xml_zoomIn);

            return xml_zoomIn;
        }
    }
}
