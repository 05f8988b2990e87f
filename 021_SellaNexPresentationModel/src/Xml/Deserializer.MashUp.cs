/*
 * Turns XML mashup descriptions into presentation model objects. DeserializeModelsMashup checks
 * that the root is named "Mashup", reads its header attributes, and then sends each direct child
 * element to a matching DeserializeMashupXxx method according to the child's name. Each of those
 * methods builds a wrapper model, reads a few placement attributes, and passes the wrapper's first
 * child element to an inner deserializer that builds the actual content. Null or wrongly named
 * elements are written to the log through ServicesLocator at high priority and then thrown as a
 * plain Exception. Composer extensions and their complex attributes are read recursively, and a
 * child entry that fails is skipped instead of aborting its parent.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Xml
{
    public partial class Deserializer : IIFWServicesClient
    {
        /// <summary>
        /// Builds a ModelsMashupModel from a "Mashup" element. Its Roots list gets one entry for
        /// each recognised child, in document order. Any exception raised while reading a child
        /// propagates, so one bad root aborts the whole mashup.
        /// </summary>
        public ModelsMashupModel DeserializeModelsMashup(XElement refElement, bool bDeserializeChildren = true)
        {
            // The error is logged before it is thrown, so it reaches the log even if a caller
            // catches the exception and carries on.
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeAsset] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeAsset] Error: can not parse a null element!");
            }
            // The string is implicitly converted to an XName with no namespace, so a "Mashup"
            // element that sits in an XML namespace does not match and goes to the error branch.
            if (refElement.Name == "Mashup")
            {
                ModelsMashupModel modelsMashup = new ModelsMashupModel();
                // A missing ApiNumber becomes 1 with a medium-priority warning. If the attribute
                // is present, int.Parse uses the current culture, and a non-numeric value throws
                // FormatException instead of falling back to 1.
                if (refElement.Attribute("ApiNumber") != null)
                {
                    modelsMashup.ApiNumber = int.Parse(refElement.Attribute("ApiNumber").Value);
                }
                else
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No API Number defined : assuming 1...", IFWLogPriority.Medium);
                    modelsMashup.ApiNumber = 1;
                }

                // The descriptive attributes are optional. An absent attribute leaves the property
                // at whatever value the new model already holds, and no warning is logged.
                XAttribute name = refElement.Attribute("Name");
                if (name != null)
                {
                    modelsMashup.Name = name.Value;
                }
                XAttribute description = refElement.Attribute("Description");
                if (description != null)
                {
                    modelsMashup.Description = description.Value;
                }
                XAttribute category = refElement.Attribute("Category");
                if (category != null)
                {
                    modelsMashup.Category = category.Value;
                }
                XAttribute author = refElement.Attribute("Author");
                if (author != null)
                {
                    modelsMashup.Author = author.Value;
                }
                XAttribute authorid = refElement.Attribute("AuthorId");
                if (authorid != null)
                {
                    modelsMashup.AuthorId = authorid.Value;
                }
                XAttribute icon = refElement.Attribute("Icon");
                if (icon != null)
                {
                    modelsMashup.Icon = icon.Value;
                }
                XAttribute originallocalpath = refElement.Attribute("OriginalLocalPath");
                if (originallocalpath != null)
                {
                    modelsMashup.OriginalLocalPath = originallocalpath.Value;
                }
                XAttribute originaldatapath = refElement.Attribute("OriginalDataPath");
                if (originaldatapath != null)
                {
                    modelsMashup.OriginalDataPath = originaldatapath.Value;
                }
                XAttribute originalprocessid = refElement.Attribute("OriginalProcessID");
                if (originalprocessid != null)
                {
                    // This attribute is parsed with the invariant culture. A non-integer value
                    // throws FormatException, and a value outside the Int32 range throws
                    // OverflowException.
                    modelsMashup.OriginalProcessID = Int32.Parse(originalprocessid.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                XAttribute originalxpid = refElement.Attribute("OriginalXpId");
                if (originalxpid != null)
                {
                    modelsMashup.OriginalXpId = originalxpid.Value;
                }

                // Only direct children are examined. Elements with any other name are ignored
                // without a log entry. For example, a "Comment" child between two "MashupAsset"
                // children leaves Roots with exactly two entries.
                foreach (XElement element in refElement.Elements())
                {
                    if (element.Name == "MashupAsset")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupAsset(element));
                    }
                    else if (element.Name == "MashupCollection")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupCollection(element));
                    }
                    else if (element.Name == "MashupSpace")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupSpace(element));
                    }
                    else if (element.Name == "MashupExternalAsset")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupExternalAsset(element));
                    }
                    else if (element.Name == "MashupSharedContract")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupSharedContract(element));
                    }
                    else if (element.Name == "MashupExternalConverters")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupExternalConverters(element));
                    }
                    else if (element.Name == "MashupResource")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupResource(element));
                    }
                    else if (element.Name == "MashupSequence")
                    {
                        modelsMashup.Roots.Add(DeserializeMashupSequence(element));
                    }
                }
                return modelsMashup;
            }
            else
            {
                // Reached when the element is not null but has a different name. The actual name
                // is included in the logged and thrown message.
                string message = "[Deserializer.DeserializeAsset] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads a "MashupAsset" wrapper: placement attributes on the wrapper itself and the asset
        /// content in its first child element.
        /// </summary>
        public MashupAssetModel DeserializeMashupAsset(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeAsset] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeAsset] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupAsset")
            {
                MashupAssetModel mashupAsset = new MashupAssetModel();
                XAttribute name = refElement.Attribute("Name");
                if (name != null)
                {
                    mashupAsset.Name = name.Value;
                }
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupAsset.ContextAlias = contextalias.Value;
                }
                XAttribute targetLayer = refElement.Attribute("TargetLayer");
                if (targetLayer != null)
                {
                    mashupAsset.TargetLayer = targetLayer.Value;
                }
                XAttribute createAsCollectionSibling = refElement.Attribute("CreateAsCollectionSibling");
                if (createAsCollectionSibling != null)
                {
                    // ToUpper makes the comparison case-insensitive, so "true", "True" and "TRUE"
                    // all give true. Any other text, such as "1" or "yes", gives false rather than
                    // an error. When the attribute is absent, the model keeps its own default.
                    mashupAsset.CreateAsCollectionSibling = createAsCollectionSibling.Value.ToUpper() == "TRUE";
                }
                XAttribute originalAbsoluteVisualPath = refElement.Attribute("OriginalAbsoluteVisualPath");
                if (originalAbsoluteVisualPath != null)
                {
                    // The XML attribute name and the model property name differ:
                    // OriginalAbsoluteVisualPath is stored in OriginalAbsolutePath.
                    mashupAsset.OriginalAbsolutePath = originalAbsoluteVisualPath.Value;
                }
                // Only the first child element is used, and any further children are ignored. If
                // the wrapper has no child element, FirstOrDefault yields null and that null is
                // passed to DeserializeAsset.
                mashupAsset.Composite = DeserializeAsset(refElement.Elements().FirstOrDefault());

                return mashupAsset;
            }
            else
            {
                string message = "[Deserializer.DeserializeAsset] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Mirrors DeserializeMashupAsset for collections. It reads the same five attributes and
        /// hands the first child element to DeserializeCollection.
        /// </summary>
        public MashupCollectionModel DeserializeMashupCollection(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeCollection] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeCollection] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupCollection")
            {
                MashupCollectionModel mashupCollection = new MashupCollectionModel();
                XAttribute name = refElement.Attribute("Name");
                if (name != null)
                {
                    mashupCollection.Name = name.Value;
                }
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupCollection.ContextAlias = contextalias.Value;
                }
                XAttribute targetLayer = refElement.Attribute("TargetLayer");
                if (targetLayer != null)
                {
                    mashupCollection.TargetLayer = targetLayer.Value;
                }
                XAttribute createAsCollectionSibling = refElement.Attribute("CreateAsCollectionSibling");
                if (createAsCollectionSibling != null)
                {
                    mashupCollection.CreateAsCollectionSibling = createAsCollectionSibling.Value.ToUpper() == "TRUE";
                }
                XAttribute originalAbsoluteVisualPath = refElement.Attribute("OriginalAbsoluteVisualPath");
                if (originalAbsoluteVisualPath != null)
                {
                    mashupCollection.OriginalAbsolutePath = originalAbsoluteVisualPath.Value;
                }
                // As with assets, an empty wrapper passes null to the inner deserializer, and only
                // the first child element is considered.
                mashupCollection.Composite = DeserializeCollection(refElement.Elements().FirstOrDefault());

                return mashupCollection;
            }
            else
            {
                string message = "[Deserializer.DeserializeCollection] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// A space wrapper reads only Name, ContextAlias and OriginalAbsoluteVisualPath.
        /// TargetLayer and CreateAsCollectionSibling are not read for spaces, even if they are
        /// present.
        /// </summary>
        public MashupSpaceModel DeserializeMashupSpace(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeSpace] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeSpace] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupSpace")
            {
                MashupSpaceModel mashupSpace = new MashupSpaceModel();
                XAttribute name = refElement.Attribute("Name");
                if (name != null)
                {
                    mashupSpace.Name = name.Value;
                }
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupSpace.ContextAlias = contextalias.Value;
                }
                XAttribute originalAbsoluteVisualPath = refElement.Attribute("OriginalAbsoluteVisualPath");
                if (originalAbsoluteVisualPath != null)
                {
                    mashupSpace.OriginalAbsolutePath = originalAbsoluteVisualPath.Value;
                }
                // The first child element, or null when there is none, becomes the space content
                // through DeserializeSpace.
                mashupSpace.Composite = DeserializeSpace(refElement.Elements().FirstOrDefault());

                return mashupSpace;
            }
            else
            {
                string message = "[Deserializer.DeserializeSpace] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// The external asset wrapper carries only ContextAlias. Everything else comes from the
        /// inner "ExternalAsset" element.
        /// </summary>
        public MashupExternalAssetModel DeserializeMashupExternalAsset(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeExternalAsset] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeExternalAsset] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupExternalAsset")
            {
                MashupExternalAssetModel mashupExternalAsset = new MashupExternalAssetModel();
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupExternalAsset.ContextAlias = contextalias.Value;
                }
                // DeserializeExternalAsset, defined below, rejects null. So a
                // "MashupExternalAsset" with no child element ends in a logged "null reference"
                // error and an exception that aborts the enclosing mashup.
                mashupExternalAsset.Composite = DeserializeExternalAsset(refElement.Elements().FirstOrDefault());

                return mashupExternalAsset;
            }
            else
            {
                string message = "[Deserializer.DeserializeExternalAsset] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Shared contract wrapper: reads ContextAlias only and builds its content from the first
        /// child element through DeserializeContract.
        /// </summary>
        public MashupSharedContractModel DeserializeMashupSharedContract(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeSharedContract] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeSharedContract] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupSharedContract")
            {
                MashupSharedContractModel mashupSharedContract = new MashupSharedContractModel();
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupSharedContract.ContextAlias = contextalias.Value;
                }
                mashupSharedContract.Composite = DeserializeContract(refElement.Elements().FirstOrDefault());

                return mashupSharedContract;
            }
            else
            {
                string message = "[Deserializer.DeserializeSharedContract] Error while trying to parse " +
                                 refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// External converters wrapper: reads ContextAlias only and delegates the first child
        /// element to DeserializeExternalConverters.
        /// </summary>
        public MashupExternalConvertersModel DeserializeMashupExternalConverters(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeExternalConverters] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeExternalConverters] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupExternalConverters")
            {
                MashupExternalConvertersModel mashupExternalConverters = new MashupExternalConvertersModel();
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupExternalConverters.ContextAlias = contextalias.Value;
                }
                mashupExternalConverters.Composite = DeserializeExternalConverters(refElement.Elements().FirstOrDefault());

                return mashupExternalConverters;
            }
            else
            {
                string message = "[Deserializer.DeserializeExternalConverters] Error while trying to parse " +
                                 refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Resource wrapper: reads ContextAlias only. Unlike the other wrappers, the inner result
        /// is stored in Resource rather than Composite.
        /// </summary>
        public MashupResourceModel DeserializeMashupResource(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeResource] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeResource] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupResource")
            {
                MashupResourceModel mashupResource = new MashupResourceModel();
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupResource.ContextAlias = contextalias.Value;
                }
                // The first child element, or null if there is none, is passed to
                // DeserializeResource.
                mashupResource.Resource = DeserializeResource(refElement.Elements().FirstOrDefault());

                return mashupResource;
            }
            else
            {
                string message = "[Deserializer.DeserializeResource] Error while trying to parse " +
                                 refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Sequence wrapper: reads ContextAlias only and stores the inner result in Sequence rather
        /// than Composite.
        /// </summary>
        public MashupSequenceModel DeserializeMashupSequence(XElement refElement)
        {
            if (refElement == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeSequence] Error: can not parse a null element!", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeSequence] Error: can not parse a null element!");
            }
            if (refElement.Name == "MashupSequence")
            {
                MashupSequenceModel mashupSequence = new MashupSequenceModel();
                XAttribute contextalias = refElement.Attribute("ContextAlias");
                if (contextalias != null)
                {
                    mashupSequence.ContextAlias = contextalias.Value;
                }
                mashupSequence.Sequence = DeserializeSequence(refElement.Elements().FirstOrDefault());

                return mashupSequence;
            }
            else
            {
                string message = "[Deserializer.DeserializeSequence] Error while trying to parse " +
                                 refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads one "Alternate" entry into a ResourceAlternateValueModel. Unlike the public
        /// wrappers, there is no null guard, so callers must pass an actual element or a
        /// NullReferenceException occurs on the name check.
        /// </summary>
        protected ResourceAlternateValueModel DeserializeResourceAlternate(XElement refElement)
        {
            if (refElement.Name == "Alternate")
            {
                // The service locator is handed to the new model at construction, together with
                // the rest of this deserializer's services.
                ResourceAlternateValueModel alternateValue = new ResourceAlternateValueModel { ServicesLocator = ServicesLocator };
                XAttribute value = refElement.Attribute("Value");
                if (value != null)
                {
                    // The raw Value text is not stored directly. It is converted by
                    // DeserializePropertyValue, called here with false as its second argument.
                    alternateValue.Value = DeserializePropertyValue(value.Value, false);
                }

                XAttribute length = refElement.Attribute("Length");
                if (length != null)
                {
                    // long.Parse, DateTime.Parse and the int.Parse calls below all use the current
                    // culture. A value written in a format that culture does not accept throws
                    // FormatException and aborts this alternate.
                    alternateValue.Length = long.Parse(length.Value);
                }
                XAttribute lastModificationDate = refElement.Attribute("LastModificationDate");
                if (lastModificationDate != null)
                {
                    // DateTime.Parse reads the text according to the current culture, so the same
                    // string can give different dates or fail on machines with different regional
                    // settings.
                    alternateValue.LastModificationDate = DateTime.Parse(lastModificationDate.Value);
                }
                XAttribute width = refElement.Attribute("Width");
                if (width != null)
                {
                    alternateValue.Width = int.Parse(width.Value);
                }
                XAttribute height = refElement.Attribute("Height");
                if (height != null)
                {
                    alternateValue.Height = int.Parse(height.Value);
                }
                XAttribute encoding = refElement.Attribute("Encoding");
                if (encoding != null)
                {
                    // Encoding and Archive are kept as raw strings. Their content is not checked
                    // here.
                    alternateValue.Encoding = encoding.Value;
                }
                XAttribute archive = refElement.Attribute("Archive");
                if (archive != null)
                {
                    alternateValue.Archive = archive.Value;
                }
                return alternateValue;
            }
            else
            {
                string message = "[Deserializer.DeserializeResourceAlternate] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads an "Extension" element: Name and Value attributes, plus an optional
        /// "ComplexAttributes" container whose children become the model's ComplexAttributes.
        /// </summary>
        protected ComposerExtensionModel DeserializeComposerExtension(XElement refElement)
        {
            if (refElement.Name == "Extension")
            {
                ComposerExtensionModel model = new ComposerExtensionModel { ServicesLocator = ServicesLocator };
                XAttribute name = refElement.Attribute("Name");
                if (name != null)
                {
                    model.Name = name.Value;
                }
                XAttribute value = refElement.Attribute("Value");
                if (value != null)
                {
                    model.Value = value.Value;
                }

                //<ComplexAttributes>
                if (refElement.Element("ComplexAttributes") != null)
                {
                    XElement complex = refElement.Element("ComplexAttributes");
                    if (complex != null)
                    {
                        // Each child is read independently. An exception from one child, including
                        // the one thrown for a child not named "Attribute", is caught and only
                        // that child is dropped. For example, children Attribute, Foo, Attribute
                        // give two entries, and the name error for Foo is still logged by the
                        // callee.
                        foreach (var element in complex.Elements())
                        {
                            try
                            {
                                ComplexExtensionAttributeModel complexAttribute = DeserializeComposerExtensionComplexAttribute(element);
                                model.ComplexAttributes.Add(complexAttribute);

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return model;
            }
            else
            {
                string message = "[Deserializer.DeserializeComposerExtension] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads an "Attribute" element with Key and Value. It calls itself for a nested
        /// "ComplexAttributes" container, so nesting depth is limited only by the XML.
        /// </summary>
        protected ComplexExtensionAttributeModel DeserializeComposerExtensionComplexAttribute(XElement refElement)
        {
            if (refElement.Name == "Attribute")
            {
                ComplexExtensionAttributeModel model = new ComplexExtensionAttributeModel { ServicesLocator = ServicesLocator };
                XAttribute key = refElement.Attribute("Key");
                if (key != null)
                {
                    model.Key = key.Value;
                }
                XAttribute value = refElement.Attribute("Value");
                if (value != null)
                {
                    model.Value = value.Value;
                }

                //<ComplexAttributes>
                if (refElement.Element("ComplexAttributes") != null)
                {
                    XElement complex = refElement.Element("ComplexAttributes");
                    if (complex != null)
                    {
                        foreach (var element in complex.Elements())
                        {
                            try
                            {
                                // Nested attributes are added to Infos, not to a ComplexAttributes
                                // list. Any failure in a nested child, at any depth, drops only
                                // that child and its own subtree.
                                ComplexExtensionAttributeModel complexAttribute = DeserializeComposerExtensionComplexAttribute(element);
                                model.Infos.Add(complexAttribute);

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return model;
            }
            else
            {
                string message = "[Deserializer.DeserializeComposerExtensionComplexAttribute] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads an "ExternalAsset" element. Unlike the "Mashup" wrapper methods, it checks for
        /// null here too and logs a specific "null reference" message before throwing.
        /// </summary>
        protected ExternalAssetModel DeserializeExternalAsset(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ExternalAsset")
                {
                    var externalAsset = new ExternalAssetModel { ServicesLocator = ServicesLocator };
                                        
                    // Fills the common composite information first. This runs before the Name
                    // fallback below, which reads whatever Name holds after this call.
                    FullfillCompositeInfos(externalAsset, refElement);

                    // DescriptorPath may come from an attribute or a child element, as decided by
                    // the helper. It is assigned only when the helper returns a non-null value, so
                    // an absent path keeps the model's default.
                    var descriptorPath = DeserializePropertyValueFromAttributeOrElement(refElement, "DescriptorPath");
                    if ( descriptorPath!= null)
                        externalAsset.DescriptorPath = descriptorPath;
                    
                    var externalAssetName = refElement.Attribute("ExternalAssetName");
                    if (externalAssetName != null)
                        externalAsset.ExternalAssetName = externalAssetName.Value;

                    // Falls back to ExternalAssetName when Name is null, empty or whitespace. For
                    // example, Name " " and ExternalAssetName "Chart" give Name "Chart". If
                    // ExternalAssetName is also absent, Name is set to null.
                    if (String.IsNullOrWhiteSpace(externalAsset.Name))
                    {
                        externalAsset.Name = externalAsset.ExternalAssetName;
                    }

                    XElement dependencies = refElement.Element("Dependencies");  
                    if (dependencies != null)
                    {
                        // A new collection is created only when a "Dependencies" element exists,
                        // replacing any previous one. An empty "Dependencies" element therefore
                        // yields an empty collection, while a missing one leaves the model's
                        // default in place.
                        externalAsset.Dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                        foreach (XElement element in dependencies.Elements())
                        {
                            try
                            {
                                // A dependency that fails to deserialize is caught and skipped
                                // without being logged here, so the asset still loads with the
                                // remaining dependencies.
                                ResourceDependencyModel dependency = DeserializeResourceDependency(element);
                                externalAsset.Dependencies.Add(dependency);

                            }
                            catch (Exception)
                            {                                
                            }
                        }
                    }
                    return externalAsset;
                }
                else
                {
                    // The element exists but is not named "ExternalAsset". Its actual name is put
                    // into the logged and thrown message.
                    string message = "[Deserializer.DeserializeExternalAsset] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                    throw new Exception(message);
                }
            }
            else
            {
                // Reached when a wrapper had no child element, or when a caller passes null
                // directly.
                string message = "[Deserializer.DeserializeExternalAsset] Can not deserialize a null reference !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, message, IFWLogPriority.High);
                throw new Exception(message);
            }
        }
    }
}
