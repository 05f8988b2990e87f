using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Templates.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Interfaces;
using System.Globalization;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Sequences;
using System.Windows.Media;
using SellaNex.Maths;
using System.Resources;
using System.Reflection;
using SellaNex.Base;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Language;
using SellaNex.Common;
using SellaNex.Cryptography;
using SellaNex.Presentation.Common.Helpers;
#if NET_35
#endif
using SellaNex.Presentation.Common;
using System.Diagnostics;


namespace SellaNex.Presentation.Model.Xml
{
	public partial class Deserializer : IIFWServicesClient, IDisposable
	{
		#region Properties

		private const string X_NAMESPACE = "http://www.w3.org/XML/1998/namespace";

		#endregion



		#region CMS

		/// <summary>
		/// Builds a CMS model from a "CMS" element. Throws after logging when the element is null
		/// or has another name; the caller must expect an exception, not a null result.
		/// </summary>
		public CMSModel DeserializeCMSItem(XElement refElement)
		{
			if (refElement != null)
			{
				if (refElement.Name == "CMS")
				{
					//Create CMS item
					CMSModel newItem = new CMSModel() { ServicesLocator = this.ServicesLocator };
					//Attribute StructureDefinition
					XAttribute structDefAttribute = refElement.Attribute("StructureDefinition");
					//Element StructureDefinition
					XElement structDefElement = refElement.Element("StructureDefinition");

					// The attribute form wins over the element form; when both are present the
					// child element is ignored. When neither is present the structure definition
					// stays unset and the model is returned as built.
					if (structDefAttribute != null)
					{
						newItem.StructureDefinition = this.DeserializePropertyValue(structDefAttribute.Value, false);
					}
					else if (structDefElement != null)
					{
						newItem.StructureDefinition = this.DeserializeResourceDefaultValue(structDefElement);
					}

                    // Deserialize external cms resources and cms structure
                    if (newItem.StructureDefinition != null)
                    {
                        // When the property names no file, the path is empty or null and the model
                        // is returned with only its structure definition set.
                        string path = CMSHelper.GetFileFromProperty(this.ServicesLocator, newItem.StructureDefinition);

                        if (!string.IsNullOrEmpty(path))
                        {
                            Deserializer deserializer = new Deserializer { ServicesLocator = this.ServicesLocator };
                            // The nested deserializer loads the file named by the structure
                            // definition; its CMS model replaces the one built here, so nothing
                            // else read from this element survives on that path.
                            deserializer.DeserializeFile(path, true);

                            var newCms = deserializer.CMSItemModel;
                            // The structure definition is cloned onto the loaded model rather than
                            // shared, so the returned model does not hold the same property value
                            // object as the discarded one.
                            newCms.StructureDefinition = newItem.StructureDefinition.Clone(this.ServicesLocator) as PropertyValueModel;

                            return newCms;
                        }
                        else
                        {
                            return newItem;
                        }
                    }
                    else
                    {
                        return newItem;
                    }
				}
				else
				{
					string strEx = "[Deserializer.DeserializeCMSItem] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				string strEx = "[Deserializer.DeserializeCMSItem] can not deserialize a null reference!";
				//  APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
				//  APP - log unique error in file
				throw new Exception(strEx);
			}
		}

		/// <summary>
		/// Reads a CMS model stored in its own file: key, name, modification date and top-level
		/// categories. Unlike DeserializeCMSItem it does not follow a structure definition to
		/// another file.
		/// </summary>
		public CMSModel DeserializeExternalCMSItem(XElement refElement)
		{
			if (refElement != null)
			{
				if (refElement.Name == "CMS")
				{
					//Create CMS item
					CMSModel newItem = new CMSModel() { ServicesLocator = this.ServicesLocator };

					//Attribute Key
					XAttribute keyAttribute = refElement.Attribute("Key");
					if (keyAttribute != null)
					{
						newItem.Key = keyAttribute.Value;
					}
					//Attribute Name
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						newItem.Name = nameAttribute.Value;
					}
					//Attribute LastModificationDate
					XAttribute lmdAttribute = refElement.Attribute("LastModificationDate");
					if (lmdAttribute != null)
					{
						// DateTime.Parse uses the current culture, so a date written under another
						// culture may parse differently or throw; a throw here is not caught and
						// aborts the whole CMS item.
						newItem.LastModificationDate = DateTime.Parse(lmdAttribute.Value);
					}

					//CMSCategories
					IEnumerable<XElement> categoriesElements = refElement.Elements("CMSCategory");
					// Elements() never returns null, so this check always passes; an element with
					// no categories yields an empty list.
					if (categoriesElements != null)
					{
						foreach (XElement elem in categoriesElements)
						{
							// A category that fails to parse is dropped silently and the rest are
							// kept, so one bad category never rejects the CMS item. The failed
							// call has already logged its error.
							try
							{
								CMSCategoryModel cat = DeserializeCMSCategory(elem);
								newItem.Categories.Add(cat);
							}
							catch (Exception)
							{
							}
						}
					}

					return newItem;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeExternalCMSItem] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				string strEx = "[Deserializer.DeserializeExternalCMSItem] can not deserialize a null reference!";
				//  APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
				//  APP - log unique error in file
				throw new Exception(strEx);
			}
		}

		/// <summary>
		/// Categories nest: resources and subcategories are read from direct children only, and
		/// each subcategory recurses through this method. Depth is bounded only by the input
		/// nesting.
		/// </summary>
		public CMSCategoryModel DeserializeCMSCategory(XElement refElement)
		{
			if (refElement != null)
			{
				if (refElement.Name == "CMSCategory")
				{
					//Create CMSCategory
					CMSCategoryModel newItem = new CMSCategoryModel() { ServicesLocator = this.ServicesLocator };

					//Attribute CategoryName
					XAttribute catNameAttribute = refElement.Attribute("CategoryName");
					if (catNameAttribute != null)
					{
						newItem.CategoryName = catNameAttribute.Value;
					}

					//RootResources
					IEnumerable<XElement> rootResElements = refElement.Elements("CMSResource");
					if (rootResElements != null)
					{
						foreach (XElement elem in rootResElements)
						{
							// A resource that fails to parse is skipped and its siblings are kept.
							try
							{
								CMSResourceModel res = DeserializeCMSResource(elem);
								newItem.RootResources.Add(res);
							}
							catch (Exception)
							{
							}
						}
					}

					//SubCategories
					IEnumerable<XElement> subCatElements = refElement.Elements("CMSCategory");
					if (subCatElements != null)
					{
						foreach (XElement elem in subCatElements)
						{
							// A failing subcategory is skipped along with everything beneath it.
							try
							{
								CMSCategoryModel cat = DeserializeCMSCategory(elem);
								newItem.SubCategories.Add(cat);
							}
							catch (Exception)
							{
							}
						}
					}

					return newItem;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeCMSCategory] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				string strEx = "[Deserializer.DeserializeCMSCategory] can not deserialize a null reference!";
				//  APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
				//  APP - log unique error in file
				throw new Exception(strEx);
			}
		}

		/// <summary>
		/// Resource values follow the same rule as the structure definition: a Value attribute is
		/// used before a Value child element, and with neither the value stays unset.
		/// </summary>
		public CMSResourceModel DeserializeCMSResource(XElement refElement)
		{
			if (refElement != null)
			{
				if (refElement.Name == "CMSResource")
				{
					//Create CMSResource
					CMSResourceModel newItem = new CMSResourceModel() { ServicesLocator = this.ServicesLocator };

					//Fill infos
					FullfillResourceInfos(newItem, refElement);

					//Attribute Value
					XAttribute valueAttribute = refElement.Attribute("Value");
					//Element Value
					XElement valueElement = refElement.Element("Value");

					if (valueAttribute != null)
					{
						newItem.Value = this.DeserializePropertyValue(valueAttribute.Value, false);
					}
					else if (valueElement != null)
					{
						newItem.Value = this.DeserializeResourceDefaultValue(valueElement);
					}

					//Attribute ValueType
					XAttribute valueTypeAttribute = refElement.Attribute("ValueType");
					if (valueTypeAttribute != null)
					{
						newItem.ValueType = valueTypeAttribute.Value;
					}

					return newItem;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeCMSResource] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				string strEx = "[Deserializer.DeserializeCMSResource] can not deserialize a null reference!";
				//  APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
				//  APP - log unique error in file
				throw new Exception(strEx);
			}
		}

		/// <summary>
		/// Does nothing when the file does not exist, so a missing configuration file leaves the
		/// model's external resources unchanged rather than failing.
		/// </summary>
		public void DeserializeExternalCMSResources(string strXmlFileName, string lang, CMSModel refCMSModel)
		{
			if (File.Exists(strXmlFileName))
			{
				// Null settings make XmlReader use its default settings.
				XmlReaderSettings settings = null;
				XDocument xmlDoc;
				using (XmlReader xmlReader = XmlReader.Create(strXmlFileName, settings))
				{
					xmlDoc = XDocument.Load(xmlReader);
					xmlReader.Close();
				}

				DeserializeExternalCMSResourcesXML(xmlDoc.Root, lang, refCMSModel);
			}
		}

		/// <summary>
		/// Deserialisation de la liste des configurations de contenu (XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		protected void DeserializeExternalCMSResourcesXML(XElement refElement, string lang, CMSModel refCMSModel)
		{
			// Merges a "Resources" document into the model's external resources. The lang
			// parameter is not read here.
			if (refElement != null)
			{
				if (refElement.Name == "Resources")
				{
					//Attribute Key
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						refCMSModel.Configuration = nameAttribute.Value;
					}

					//Elements Resource
					IEnumerable<XElement> resourceElements = refElement.Elements("Resource");
					if (resourceElements != null)
					{
						foreach (XElement elem in resourceElements)
						{
							try
							{
								//Resource item
								String strItemKey = "";
								String strItemType = "";
								String strItemValue = "";

								//Attribute Key
								XAttribute keyAttribute = elem.Attribute("Key");
								// A missing Key leaves the key empty, so every keyless entry is
								// looked up and merged under that same empty key.
								if (keyAttribute != null)
								{
									strItemKey = keyAttribute.Value;
								}

								//Attribute Type
								XAttribute typeAttribute = elem.Attribute("Type");
								if (typeAttribute != null)
								{
									strItemType = typeAttribute.Value;
								}

								//item value
								strItemValue = elem.Value;

								//replace the old key
								ResourceModel resource = refCMSModel.GetExternalResourceByKey(strItemKey);
								// An existing resource with the same key is updated in place, so a
								// key repeated in the file keeps only its last type and value, and
								// entries loaded earlier are overwritten rather than duplicated.
								if (resource != null)
								{
									resource.Type = strItemType;
									resource.IsExternal = true;
									resource.ServicesLocator = this.ServicesLocator;
									resource.DefaultValue = this.DeserializePropertyValue(strItemValue, false);
								}
								else
								{
									resource = new ResourceModel();
									resource.Key = strItemKey;
									resource.Type = strItemType;
									resource.IsExternal = true;
									resource.ServicesLocator = this.ServicesLocator;
									resource.DefaultValue = this.DeserializePropertyValue(strItemValue, false);
									refCMSModel.ExternalCMSResources.Add(resource);
								}
							}
							catch (Exception)
							{
							}
						}
					}
				}
				else
				{
					string strEx = "Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				string strEx = "Error can not parse a null reference !";
				//  APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
				//  APP - log unique error in file
				throw new Exception(strEx);
			}
		}

		/// <summary>
		/// Loads the external resources of the current configuration into the model, then refreshes
		/// it. Loading uses the configuration name as the language.
		/// </summary>
		private void FinalizeExternalCMSResources(CMSModel refCMSModel)
		{
			var currentXmlConfiguration = CMSHelper.GetCurrentCMSConfiguration(this.ServicesLocator, false);
			var currentConfigurationFile = CMSHelper.GetConfigurationFile(this.ServicesLocator, currentXmlConfiguration, false);

			if (!String.IsNullOrEmpty(currentConfigurationFile))
			{
				DeserializeExternalCMSResources(currentConfigurationFile, currentXmlConfiguration, refCMSModel);
			}

			// The null check covers only the refresh; a null model with a configuration file
			// present fails inside the merge instead, where that failure is not caught.
			if (refCMSModel != null)
			{
				refCMSModel.RefreshCMSResources();
			}
		}


		#endregion


		#region Triggers

		/// <summary>
		/// Builds a user activity trigger. Shared trigger fields are filled first, then the delay,
		/// which may come from an attribute or a child element.
		/// </summary>
		protected UserActivityTriggerModel DeserializeUserActivityTrigger(XElement refElement)
		{
			if (refElement != null)
			{
				if (refElement.Name == "UserActivityTrigger")
				{
					UserActivityTriggerModel newItem = new UserActivityTriggerModel() { ServicesLocator = this.ServicesLocator };

					FullfillTriggerInfos(newItem, refElement);

					PropertyValueModel delayInSeconds = DeserializePropertyValueFromAttributeOrElement(refElement, "DelayInSeconds");
					// A missing delay leaves whatever the new model holds by default.
					if (delayInSeconds != null)
					{
						newItem.DelayInSeconds = delayInSeconds;
					}

					return newItem;
				}

				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeUserActivityTrigger] Presentation item is not a UserActivityTrigger !", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeUserActivityTrigger] Presentation item is not a UserActivityTrigger !");
			}

			IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeUserActivityTrigger] can not deserialize a null reference !", IFWLogPriority.Medium);
			throw new Exception("[Deserializer.DeserializeUserActivityTrigger] can not deserialize a null reference !");
		}

		#endregion


		#region References


		/// <summary>
		/// Deserialisation d'une reference composite (XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public CompositeReferenceModel DeserializeCompositeReference(XElement refElement)
		{
			// Si l'element passé en parametre n'est pas null
			if (refElement != null)
			{
				// On teste en fonction du nom de l'element
				if (refElement.Name == "AssetReference")
				{
					return DeserializeAssetReference(refElement);
				}
				else if (refElement.Name == "CollectionReference")
				{
					return DeserializeCollectionReference(refElement);
				}
				else if (refElement.Name == "SpaceReference")
				{
					return DeserializeSpaceReference(refElement);
				}
				else if (refElement.Name == "ExternalAssetReference")
				{
					return DeserializeExternalAssetReference(refElement);
				}
				else if (refElement.Name == "SharedContractReference")
				{
					return DeserializeSharedContractReference(refElement);
				}
				else
				{
					// The message names DeserializeAssetReference even though this is the
					// dispatcher, so log searches by method name will find both.
					string strEx = "[Deserializer.DeserializeAssetReference] Error while trying to parse " + refElement.Name + " item !";
					// APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					// APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeAssetReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeAssetReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference à un composant CoAxis(XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public AssetReferenceModel DeserializeAssetReference(XElement refElement)
		{
			// Si l'element passé en parametre n'est pas null
			if (refElement != null)
			{
				// On teste si l'element est bien un AssetReference
				if (refElement.Name == "AssetReference")
				{
					// On crée une nouvelle reference CoAxis
					AssetReferenceModel theReference = new AssetReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						theReference.Name = nameAttribute.Value;
					}
					XAttribute abspathAttribute = refElement.Attribute("AbsolutePath");
					if (abspathAttribute != null)
					{
						theReference.AbsolutePath = abspathAttribute.Value;
					}
					XAttribute domainAttribute = refElement.Attribute("Domain");
					if (domainAttribute != null)
					{
						theReference.Domain = domainAttribute.Value;
					}
					XAttribute containerAttribute = refElement.Attribute("Container");
					if (containerAttribute != null)
					{
						theReference.Container = containerAttribute.Value;
					}
					XAttribute visualAttribute = refElement.Attribute("Visual");
					if (visualAttribute != null)
					{
						theReference.Visual = visualAttribute.Value;
					}

					return theReference;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeAssetReference] Error while trying to parse " + refElement.Name + " item !";
					// APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					// APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeAssetReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeAssetReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference à un gadgetCollection(XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public CollectionReferenceModel DeserializeCollectionReference(XElement refElement)
		{
			// Si l'element passé en paramètre n'est pas null
			if (refElement != null)
			{
				// on teste si l'element est bien un CollectionReference
				if (refElement.Name == "CollectionReference")
				{
					// On crée une nouvelle reference de gadget collection
					CollectionReferenceModel theReference = new CollectionReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						theReference.Name = nameAttribute.Value;
					}
					XAttribute abspathAttribute = refElement.Attribute("AbsolutePath");
					if (abspathAttribute != null)
					{
						theReference.AbsolutePath = abspathAttribute.Value;
					}
					XAttribute containerAttribute = refElement.Attribute("Container");
					if (containerAttribute != null)
					{
						theReference.Container = containerAttribute.Value;
					}
					XAttribute visualAttribute = refElement.Attribute("Visual");
					if (visualAttribute != null)
					{
						theReference.Visual = visualAttribute.Value;
					}

					return theReference;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeCollectionReference] Error while trying to parse " + refElement.Name + " item !";
					// APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					// APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeCollectionReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeCollectionReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference à un spaceReference (XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public SpaceReferenceModel DeserializeSpaceReference(XElement refElement)
		{
			if (refElement != null)
			{
				// on teste si l'element est bien un SpaceReference
				if (refElement.Name == "SpaceReference")
				{
					// On crée une nouvelle reference de gadget collection
					SpaceReferenceModel theReference = new SpaceReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						theReference.Name = nameAttribute.Value;
					}
					XAttribute abspathAttribute = refElement.Attribute("AbsolutePath");
					if (abspathAttribute != null)
					{
						theReference.AbsolutePath = abspathAttribute.Value;
					}
					XAttribute visualAttribute = refElement.Attribute("Visual");
					if (visualAttribute != null)
					{
						theReference.Visual = visualAttribute.Value;
					}

					return theReference;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeSpaceReference] Error while trying to parse " + refElement.Name + " item !";
					// APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					// APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				// APP - log unique error in file
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeSpaceReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				// APP - log unique error in file
				throw new Exception("[Deserializer.DeserializeSpaceReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference à un ExternalAssetReference (XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public ExternalAssetReferenceModel DeserializeExternalAssetReference(XElement refElement)
		{
			if (refElement != null)
			{
				// on teste si l'element est bien un ExternalAssetReference
				if (refElement.Name == "ExternalAssetReference")
				{
					// On crée une nouvelle reference d'asset externe
					ExternalAssetReferenceModel theReference = new ExternalAssetReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						theReference.Name = nameAttribute.Value;
					}
					XAttribute descriptorPathAttribute = refElement.Attribute("DescriptorPath");
					if (descriptorPathAttribute != null)
					{
						// The descriptor path is read as a property value, not as a plain string,
						// so it can carry the same encoded forms as other property values.
						theReference.Descriptor = this.DeserializePropertyValue(descriptorPathAttribute.Value, false);
					}
					XAttribute assetNameAttribute = refElement.Attribute("ExternalAssetName");
					if (assetNameAttribute != null)
					{
						theReference.ExternalAssetName = assetNameAttribute.Value;
					}

					return theReference;
				}
				else
				{
					string strEx = "[Deserializer.DeserializeExternalAssetReference] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeExternalAssetReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeExternalAssetReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference a un SharedContractReference (XML string to XML Object)
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public SharedContractReferenceModel DeserializeSharedContractReference(XElement refElement)
		{
			// Si l'element passé en parametre n'est pas null
			if (refElement != null)
			{
				// on teste si l'element est bien un sharedcontract
				if (refElement.Name == "SharedContractReference")
				{
					// On crée une nouvelle reference de gadget collection
					SharedContractReferenceModel theReference = new SharedContractReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute nameAttribute = refElement.Attribute("Name");
					if (nameAttribute != null)
					{
						theReference.Name = nameAttribute.Value;
					}

					XAttribute domainAttribute = refElement.Attribute("Domain");
					if (domainAttribute != null)
					{
						theReference.Domain = domainAttribute.Value;
					}

					return theReference;
				}
				else
				{
					String strEx = "[Deserializer.DeserializeSharedContractReference] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeSharedContractReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeSharedContractReference] Error: can not parse a null element!");
			}
		}

		/// <summary>
		/// Deserialisation d'une reference a un ResourceReference
		/// </summary>
		/// <param name="refElement"></param>
		/// <returns></returns>
		public ResourceReferenceModel DeserializeResourceReference(XElement refElement)
		{
			// Si l'element passé en paramètre n'est pas null
			if (refElement != null)
			{
				// on teste si l'element est bien un ResourceReference
				if (refElement.Name == "ResourceReference")
				{
					// On crée une nouvelle reference de gadget collection
					ResourceReferenceModel theReference = new ResourceReferenceModel();

					// On parse les attributs communs a l'objet
					XAttribute keyAttribute = refElement.Attribute("Key");
					if (keyAttribute != null)
					{
						theReference.Key = keyAttribute.Value;
					}
					XAttribute typeAttribute = refElement.Attribute("Type");
					if (typeAttribute != null)
					{
						theReference.Type = typeAttribute.Value;
					}
					// The default value is taken from an attribute or a child element of that
					// name; absent, it stays unset.
					PropertyValueModel defaultValueAttribute = DeserializePropertyValueFromAttributeOrElement(refElement, "DefaultValue");
					if (defaultValueAttribute != null)
					{
						theReference.DefaultValue = defaultValueAttribute;
					}

					return theReference;
				}
				else
				{
					String strEx = "[Deserializer.DeserializeResourceReference] Error while trying to parse " + refElement.Name + " item !";
					//  APP - log unique error in file
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strEx, IFWLogPriority.Medium);
					//  APP - log unique error in file
					throw new Exception(strEx);
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeResourceReference] Error: can not parse a null element!", IFWLogPriority.Medium);
				throw new Exception("[Deserializer.DeserializeResourceReference] Error: can not parse a null element!");
			}
		}

		#endregion

		#region Mashup

		/// <summary>
		/// Returns null instead of throwing: on parse errors, on a root other than "Mashup", and on
		/// any failure in the mashup reader, each of which is logged.
		/// </summary>
		public ModelsMashupModel DeserializeMashupSummary(string strXmlString)
		{
			ModelsMashupModel mashup = null;

			try
			{
				StringReader stringReader = new StringReader(strXmlString);
				// Null settings make XmlReader use its default settings. Neither reader is
				// disposed here.
				XmlReader xmlReader = XmlReader.Create(stringReader, null);
				XDocument xmlDoc = XDocument.Load(xmlReader);
				if (xmlDoc.Root.Name == "Mashup")
					mashup = DeserializeModelsMashup(xmlDoc.Root, false);
				else
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Cannot read " + xmlDoc + " as mashup model : expected Mashup as root node");
            }
			catch (XmlSchemaValidationException e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "TelveFenPlayer deserialize string failed.\nError at line " + e.LineNumber + " position " + e.LinePosition + " : " + e.Message);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while deserializing file. Error: " + e.Message);
			}

			return mashup;
		}
		#endregion

	}

    public partial class Deserializer : SellaNex.ServicesLocator.Interfaces.IIFWServicesClient, IDisposable
    {

        #region Protected Methods

        /// <summary>
        /// Builds an ExternalConvertersModel from an &lt;ExternalAsset&gt; element. It throws,
        /// after logging, when the element is null or has a different name. Dependencies that fail
        /// to parse are dropped one by one, so one bad &lt;Dependency&gt; does not reject the whole
        /// asset.
        /// </summary>
        protected ExternalConvertersModel DeserializeExternalConverters(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ExternalAsset")
                {
                    ExternalConvertersModel refExternalConvertersModel = new ExternalConvertersModel() { ServicesLocator = ServicesLocator };

                    // The shared composite info, including Name, is read first. The fallback to
                    // ExternalAssetName below only applies when that left Name blank.
                    FullfillCompositeInfos(refExternalConvertersModel, refElement);

                    PropertyValueModel DescriptorPath = DeserializePropertyValueFromAttributeOrElement(refElement, "DescriptorPath");

                    if (DescriptorPath != null)
                    {
                        refExternalConvertersModel.DescriptorPath = DescriptorPath;
                    }

                    XAttribute ExternalAssetName = refElement.Attribute("ExternalAssetName");

                    if(ExternalAssetName != null)
                    {
                        refExternalConvertersModel.ExternalAssetName = ExternalAssetName.Value;
                    }

                    // When Name is blank, ExternalAssetName is used instead. If the
                    // ExternalAssetName attribute is also absent, Name stays blank.
                    if (String.IsNullOrWhiteSpace(refExternalConvertersModel.Name))
                    {
                        refExternalConvertersModel.Name = refExternalConvertersModel.ExternalAssetName;
                    }

                    XElement refDependencies = refElement.Element("Dependencies");
                    if (refDependencies != null)
                    {
                        // The collection is created only when a <Dependencies> element exists.
                        // Without one, the property keeps whatever value the model gave it.
                        refExternalConvertersModel.Dependencies =
                            new IFWObservableCollectionEx<ResourceDependencyModel>();
                        foreach (XElement refContentElement in refDependencies.Elements())
                        {
                            try
                            {
                                // A malformed Length or LastModificationDate, or a repeated Infos
                                // child name, makes this call throw. The catch below then skips
                                // only that dependency.
                                ResourceDependencyModel refResourceDependencyModel = DeserializeResourceDependency(refContentElement);
                                refExternalConvertersModel.Dependencies.Add(refResourceDependencyModel);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                    return refExternalConvertersModel;

                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeExternalAsset] Error while trying to parse " + refElement.Name + " item !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeExternalAsset] Can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a CollectionModel from a &lt;Collection&gt; element. Unlike most methods here it
        /// does not check for null, so a null element fails on the name check.
        /// </summary>
        public Visuals.CollectionModel DeserializeCollection(XElement refElement)
        {
            if (refElement.Name == "Collection")
            {
                Visuals.CollectionModel refCollection = new Visuals.CollectionModel() { ServicesLocator = ServicesLocator };

                FullfillContainableVisualInfos(refCollection, refElement);
                foreach (XElement refProviderElement in refElement.Elements())
                {
                    // Only these four child names are structural. Every other child is treated as
                    // an item provider, and a provider that fails to parse is skipped.
                    if (refProviderElement.Name != "Attachments" && refProviderElement.Name != "Properties" && refProviderElement.Name != "Templates" && refProviderElement.Name != "ComposerExtensions")
                    {
                        try
                        {
                            CollectionItemProviders.CollectionItemProviderModel refProvider = DeserializeCollectionItemProvider(refProviderElement);
                            refCollection.Providers.Add(refProvider);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }

                XElement refTemplates = refElement.Element("Templates");

                if (refTemplates != null)
                {
                    // Templates may already hold a value set by FullfillContainableVisualInfos.
                    // The <Templates> element then replaces it, and the warning records that.
                    if (refCollection.Templates != null)
                    {
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "The templates are defined twice in the collection " + refCollection.Name + ", the resource templates will be ignored", IFWLogPriority.Medium);
                    }

                    refCollection.Templates = new TemplatesCollectionPropertyValueModel() { TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates")) };
                }

                return refCollection;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeCollection] Error while trying to parse " + refElement.Name + " item !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }
        /// <summary>
        /// Dispatches on element name. Any name other than DataSourceProvider goes to the visual
        /// provider path, so unknown names fail there rather than here.
        /// </summary>
        protected CollectionItemProviders.CollectionItemProviderModel DeserializeCollectionItemProvider(XElement refElement)
        {
            if (refElement.Name == "DataSourceProvider")
            {
                return DeserializeDataSourceCollectionItemProvider(refElement);
            }
            else
            {
                // Else its visual provider, but we don't care which type it is
                return DeserializeVisualCollectionItemProvider(refElement);
            }
        }

        /// <summary>
        /// A data-source provider needs either a Uri attribute or a &lt;DataSource&gt; element
        /// holding exactly one &lt;Contract&gt;. If neither is present, it throws.
        /// </summary>
        protected CollectionItemProviders.DataSourceCollectionItemProviderModel DeserializeDataSourceCollectionItemProvider(XElement refElement)
        {
            if (refElement.Name == "DataSourceProvider")
            {
                CollectionItemProviders.DataSourceCollectionItemProviderModel refDataSourceCollectionItemProvider
                    = new CollectionItemProviders.DataSourceCollectionItemProviderModel() { ServicesLocator = ServicesLocator };

                XAttribute refDataSourceURIAttribute = refElement.Attribute("Uri");
                // The Uri attribute takes precedence. When it is present, any <DataSource> element
                // is not read.
                if (refDataSourceURIAttribute != null)
                {
                    // A bare Uri is wrapped in a ContractModel that carries only the Uri, so both
                    // forms give the provider the same DataSource type.
                    var uri = new ContractModel
                    {
                        ServicesLocator = ServicesLocator,
                        Uri = DeserializePropertyValue(refDataSourceURIAttribute.Value, false)
                    };

                    refDataSourceCollectionItemProvider.DataSource = uri;
                }
                else
                {
                    if (refElement.Element("DataSource") != null)
                    {
                        XElement refDataSourceElement = refElement.Element("DataSource");

                        // Exactly one child is required, and it must be named Contract. Zero
                        // children, several children or any other name all end in the error below.
                        if (refDataSourceElement.Elements().Count() == 1 &&
                            refDataSourceElement.Elements().FirstOrDefault().Name == "Contract")
                        {
                            refDataSourceCollectionItemProvider.DataSource = DeserializeContract(refDataSourceElement.Elements().FirstOrDefault());
                        }
                        else
                        {
                            string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] " + refElement.Name + " should define a Contract content!";
                            SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                            throw new Exception(strErrorMsg);
                        }
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] " + refElement.Name +
                                             " should define either the Uri property, or a Contract content!";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }
                }

                // Identifier
                if (refElement.Element("Master") != null)
                {
                    XElement refIdentifierElement = refElement.Element("Master");
                    // Master is optional. When it is absent, the property keeps its default.
                    refDataSourceCollectionItemProvider.Master = DeserializePropertyValue(refIdentifierElement, false);
                }

                return refDataSourceCollectionItemProvider;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] Error while trying to parse " + refElement.Name + " item !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }


        /// <summary>
        /// Only ValueParameter, ArgumentParameter and SourceParameter are accepted. Any other name
        /// is logged and thrown.
        /// </summary>
        protected AbstractParameterModel DeserializeParameter(XElement refElement)
        {
            if (refElement.Name == "ValueParameter")
            {
                return DeserializeValueParameter(refElement);
            }
            else if (refElement.Name == "ArgumentParameter")
            {
                return DeserializeArgumentParameter(refElement);
            }
            else if (refElement.Name == "SourceParameter")
            {
                return DeserializeSourceParameter(refElement);
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeParameter] " + refElement.Name + " item is not a valid parameter !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a ComparisonConditionModel. Operator and composer extensions are optional, and
        /// operands are read only when their wrapper elements exist.
        /// </summary>
        protected ComparisonConditionModel DeserializeComparisonCondition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ComparisonCondition")
                {
                    ComparisonConditionModel refComparisonConditionModel = new ComparisonConditionModel() { ServicesLocator = ServicesLocator };

                    // Optional parsing
                    XAttribute eltOperator = refElement.Attribute("Operator");
                    ComparisonConditionOperator refOperator;

                    // An Operator value that does not parse is ignored silently, and the model
                    // keeps its default operator. Enum.TryParse is case-sensitive here and also
                    // accepts numeric strings.
                    if (eltOperator != null && Enum.TryParse(eltOperator.Value, out refOperator))
                    {
                        refComparisonConditionModel.Operator = refOperator;
                    }

                    // Composer Extensions

                    if (refElement.Element("ComposerExtensions") != null)
                    {
                        XElement refContentsElement = refElement.Element("ComposerExtensions");

                        if (refContentsElement != null)
                        {
                            // A composer extension that fails to parse is skipped. The remaining
                            // ones are still added.
                            foreach (XElement refElt in refContentsElement.Elements())
                            {
                                try
                                {
                                    ComposerExtensions.ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refElt);
                                    refComparisonConditionModel.ComposerExtensions.Add(refComposerExtensionModel);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                        }
                    }


                    XElement refLeftOperandElement = refElement.Element("LeftOperand");
                    if (refLeftOperandElement != null)
                    {
                        foreach (XElement refContentElement in refLeftOperandElement.Elements())
                        {
                            // Each child overwrites the previous one, so with several children the
                            // last one becomes the operand. An invalid child throws out of the
                            // whole condition.
                            refComparisonConditionModel.LeftOperand = DeserializeParameter(refContentElement);
                        }
                    }

                    XElement refRightOperandElement = refElement.Element("RightOperand");
                    if (refRightOperandElement != null)
                    {
                        foreach (XElement refContentElement in refRightOperandElement.Elements())
                        {
                            // The same last-child-wins rule applies to the right operand.
                            refComparisonConditionModel.RightOperand = DeserializeParameter(refContentElement);
                        }
                    }

                    return refComparisonConditionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeComparisonCondition] " + refElement.Name + " item is not a Comparison condition !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeComparisonCondition] can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a list of conditions, recursing into nested &lt;Conditions&gt; elements, so
        /// groups can nest to any depth. A child that fails, including a nested group, is left out,
        /// and the list is returned even when it ends up empty.
        /// </summary>
        protected ConditionsListModel DeserializeConditions(XElement refElement)
        {
            ConditionsListModel refConditionsListModel = new ConditionsListModel();

            // Optional parsing
            XAttribute eltOperator = refElement.Attribute("Operator");
            ConditionsListOperator refOperator;

            // As with comparisons, an unparsable Operator leaves the default in place.
            if (eltOperator != null && Enum.TryParse(eltOperator.Value, out refOperator))
            {
                refConditionsListModel.Operator = refOperator;
            }

            // Mandatory parsing
            foreach (XElement eltEntry in refElement.Elements())
            {
                try
                {
                    if (eltEntry.Name == "ComparisonCondition")
                    {
                        ComparisonConditionModel refComparisonConditionModel = DeserializeComparisonCondition(eltEntry);
                        refConditionsListModel.Conditions.Add(refComparisonConditionModel);
                    }
                    else if (eltEntry.Name == "Conditions")
                    {
                        ConditionsListModel refInnerConditionsListModel = DeserializeConditions(eltEntry);
                        refConditionsListModel.Conditions.Add(refInnerConditionsListModel);
                    }
                    else
                    {
                        // This is thrown only to reach the catch below. The unknown child is
                        // logged and skipped, not returned to the caller.
                        string strErrorMsg = "[Deserializer.DeserializeConditions] Presentation item is not a valid condition !";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return refConditionsListModel;
        }
        
        /// <summary>
        /// A &lt;CallUrl&gt; element must yield a Url, read either from an attribute or from a
        /// child element. Without one, the action is rejected.
        /// </summary>
        protected CallUrlActionModel DeserializeCallUrlAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CallUrl")
                {
                    CallUrlActionModel refCallUrlActionModel = new CallUrlActionModel() { ServicesLocator = ServicesLocator };

                    PropertyValueModel refUrlProp = DeserializePropertyValueFromAttributeOrElement(refElement, "Url");
                    if (refUrlProp != null)
                        refCallUrlActionModel.Url = refUrlProp;

                    if (refCallUrlActionModel.Url == null)
                    {
                        string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] No language attribute for <ApplicationUri> element !";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }

                    return refCallUrlActionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] " + refElement.Name + " item is not a LaunchApplication action !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// The target path is stored in m_mapRemoteActionToTarget and not resolved here. Target
        /// stays unset until FinalizeRemoteActions runs against Presentation, so that call must
        /// come after all remote actions are read and Presentation is set.
        /// </summary>
        protected RemoteActionModel DeserializeRemoteAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "RemoteAction")
                {
                    RemoteActionModel refRemoteActionModel = new RemoteActionModel() { ServicesLocator = ServicesLocator };

                    // Target is mandatory
                    XAttribute eltTarget = refElement.Attribute("Target");
                    if (eltTarget != null)
                    {
                        // The model instance is the dictionary key. Each RemoteAction gets a new
                        // model, so entries never overwrite each other.
                        m_mapRemoteActionToTarget[refRemoteActionModel] = eltTarget.Value;
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeRemoteAction] " + refElement.Name + " item doesn't have a Target !";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }

                    // Only one action per RemoteAction
                    XElement eltChildAction = refElement.Descendants().FirstOrDefault();
                    if (eltChildAction != null)
                    {
                        var refChildAction = DeserializeAction(eltChildAction);
                        refRemoteActionModel.Action = refChildAction;
                    }

                    return refRemoteActionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeRemoteAction] " + refElement.Name + " item is not a remote action !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeRemoteAction] can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Resolves every stored target path against Presentation. A path that resolves to null is
        /// logged as a warning. A path whose lookup throws is skipped, and that action's Target
        /// stays unset.
        /// </summary>
        protected void FinalizeRemoteActions()
        {
            foreach (KeyValuePair<RemoteActionModel, string> eltPair in m_mapRemoteActionToTarget)
            {
                RemoteActionModel refRemoteActionModel = eltPair.Key;
                string strPath = eltPair.Value;

                try
                {
                    refRemoteActionModel.Target = ParseRemotePresentationName(ServicesLocator, Presentation, strPath);

                    if (refRemoteActionModel.Target == null)
                    {
                        SellaNex.Helpers.IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Deserialiazer.FinalizeRemoteActions] Unknown target '" + strPath + "' for RemoteAction.", IFWLogPriority.High);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Reads a &lt;Dependency&gt;. All attributes are optional, but a value that is present and
        /// malformed throws.
        /// </summary>
        protected ResourceDependencyModel DeserializeResourceDependency(XElement refElement)
        {
            if (refElement.Name == "Dependency")
            {
                ResourceDependencyModel refResourceDependencyModel = new ResourceDependencyModel() { ServicesLocator = ServicesLocator };

                //get the URI
                XAttribute refURIAttribute = refElement.Attribute("URI");
                if (refURIAttribute != null)
                {
                    // Spaces are escaped before parsing. For example, "img/my pic.png" becomes
                    // "img/my%20pic.png".
                    refResourceDependencyModel.URI = DeserializePropertyValue(refURIAttribute.Value.Replace(" ", "%20"), false);
                }
                XAttribute refLengthAttribute = refElement.Attribute("Length");
                if (refLengthAttribute != null)
                {
                    // long.Parse throws on empty, non-numeric or out-of-range text.
                    refResourceDependencyModel.Length = long.Parse(refLengthAttribute.Value);
                }
                XAttribute refLastModificationDateAttribute = refElement.Attribute("LastModificationDate");
                if (refLastModificationDateAttribute != null)
                {
                    // DateTime.Parse reads the text using the current thread culture, so the same
                    // text can be read as a different date on a machine with a different culture.
                    refResourceDependencyModel.LastModificationDate= DateTime.Parse(refLastModificationDateAttribute.Value);
                }

                XAttribute refArchiveAttribute = refElement.Attribute("Archive");
                if (refArchiveAttribute != null)
                {
                    refResourceDependencyModel.Archive = refArchiveAttribute.Value;
                }

                XElement eltInfos = refElement.Element("Infos");
                if (eltInfos != null)
                {
                    Dictionary<string, string> refInfos = new Dictionary<string, string>();
                    foreach (var infoElement in eltInfos.Elements())
                    {
                        // Keys are local names. Two Infos children with the same name make Add
                        // throw, and that rejects the whole dependency.
                        refInfos.Add(infoElement.Name.LocalName, infoElement.Value);
                    }
                    refResourceDependencyModel.Infos = refInfos;
                }
                return refResourceDependencyModel;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeResourceDependency] Error while trying to parse " + refElement.Name + " item !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }
        /// <summary>
        /// The ArgumentName attribute is required. The same element is then read again as an
        /// argument parameter.
        /// </summary>
        protected ServiceParameterModel DeserializeServiceArgumentParameter(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ServiceArgumentParameter")
                {
                    ServiceParameterModel refServiceArgumentParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                    // Common service-parameter info is filled in before the inner parameter is
                    // built from the same element.
                    FullfillServiceParameterInfos(refServiceArgumentParameter, refElement);

                    XAttribute refArgumentName = refElement.Attribute("ArgumentName");
                    if (refArgumentName != null)
                    {
                        refServiceArgumentParameter.Parameter = DeserializeArgumentParameter(refElement);
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] " + refElement.Name + " does not own the 'ArgumentName' attribute !";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }

                    return refServiceArgumentParameter;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] " + refElement.Name + " item is not an argument parameter !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// No null check is made here. A null element fails on the name check.
        /// </summary>
        protected ServiceParameterModel DeserializeServiceSourceParameter(XElement refElement)
        {
            if (refElement.Name == "ServiceSourceParameter")
            {
                ServiceParameterModel refServiceSourceParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                FullfillServiceParameterInfos(refServiceSourceParameter, refElement);
                refServiceSourceParameter.Parameter = DeserializeSourceParameter(refElement);

                return refServiceSourceParameter;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceSourceParameter] " + refElement.Name + " item is not an source parameter !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        protected ServiceParameterModel DeserializeServiceValueParameter(XElement refElement)
        {
            if (refElement != null)
            {
                // "Parameter" is accepted as an alternative name for ServiceValueParameter.
                if ((refElement.Name == "ServiceValueParameter") || (refElement.Name == "Parameter"))
                {
                    ServiceParameterModel refServiceValueParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                    FullfillServiceParameterInfos(refServiceValueParameter, refElement);

                    XAttribute refValueAttribute = refElement.Attribute("Value");
                    // The value may come from a Value attribute or from child content. An element
                    // with neither is rejected.
                    if ((refValueAttribute != null) || refElement.HasElements)
                    {
                        refServiceValueParameter.Parameter = DeserializeValueParameter(refElement);
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] " + refElement.Name + " does not own the 'Value' attribute nor content !";
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                        throw new Exception(strErrorMsg);
                    }

                    return refServiceValueParameter;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] " + refElement.Name + " item is not a value parameter !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] can not deserialize a null reference !";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Only the name is checked here. Everything else is read by
        /// FullfillContainableVisualTemplateInfos.
        /// </summary>
        protected AssetTemplateModel DeserializeAssetTemplate(XElement eltElement)
        {
            if (eltElement != null)
            {
                if (eltElement.Name == "AssetTemplate")
                {
                    AssetTemplateModel refAssetTemplateModel = new AssetTemplateModel() { ServicesLocator = ServicesLocator };

                    FullfillContainableVisualTemplateInfos(refAssetTemplateModel, eltElement);
                    return refAssetTemplateModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeAssetTemplate] " + eltElement.Name + " item is not an Item !";
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeAssetTemplate] Error: can not parse a null Element!";
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }
        }
        
        /// <summary>
        /// Allows the deserialization of a base template into a refined one, with the parser handling the named properties
        /// </summary>
        protected void FullfillContainableVisualTemplateInfos<T>(Templates.Generic.ContainableVisualTemplateModel<T> refVisualTemplateModel, XElement eltElement)  where T : ContainableVisualModel
        {
            if (eltElement != null)
            {
                // The base visual template info is read first. Container and ContainerStyle are
                // optional, and when they are absent they keep their defaults.
                FullfillVisualTemplateInfos(refVisualTemplateModel, eltElement);

                // Container
                XAttribute refContainerAttribute = eltElement.Attribute("Container");
                if (refContainerAttribute != null)
                {
                    refVisualTemplateModel.Container = refContainerAttribute.Value;
                }
                // CSS container
                XAttribute refContainerStyleAttribute = eltElement.Attribute("ContainerStyle");
                if (refContainerStyleAttribute != null)
                {
                    refVisualTemplateModel. ContainerStyle = refContainerStyleAttribute.Value;
                }
            }
        }

        /// <summary>
        /// Only AssetModel templates are supported. For any other T this returns null instead of
        /// throwing.
        /// </summary>
        protected Templates.Generic.Actions.TemplateActionModel<T> DeserializeTemplateAction<T>(XElement eltElement) where T : VisualModel
        {
            if (typeof (T) == typeof (AssetModel))
            {
                // The cast through "as" succeeds because T is AssetModel on this branch.
                return DeserializeAssetTemplateAction(eltElement) as Templates.Generic.Actions.TemplateActionModel<T>;
            }
            return null;
        }

        protected Templates.Generic.Actions.TemplateActionModel<AssetModel> DeserializeAssetTemplateAction(XElement eltElement)
        {
            // Only <Property> children are valid asset template actions. Anything else is logged
            // and thrown.
            if (eltElement.Name == "Property")
            {
                return new AssetTemplateSetPropertyActionModel
                {
                    NestedProperty = DeserializeProperty(eltElement)
                };
            }

            string strErrorMsg = "[Deserializer.DeserializeAssetTemplateAction] " + eltElement.Name + " item is not an AssetTemplate's action !";
            SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// As with actions, only AssetModel is handled, and any other T yields null.
        /// </summary>
        protected Templates.Generic.Conditions.TemplateConditionModel<T> DeserializeTemplateCondition<T>(XElement eltElement) where T : VisualModel
        {
            if (typeof (T) == typeof (AssetModel))
            {
                return DeserializeAssetTemplateCondition(eltElement) as Templates.Generic.Conditions.TemplateConditionModel<T>;
            }
            return null;
        }

        #endregion Protected Methods
        
    }

    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Template deserialization methods

        protected TemplateConditionModel<AssetModel> DeserializeAssetTemplateCondition(XElement eltElement)
        {
            // Conditions
            if (eltElement.Name == "ConditionOnContractType")
            {
                // A missing Contract attribute leaves the awaited type at its default rather than
                // failing.
                AssetTemplateContractTypeConditionModel c = new AssetTemplateContractTypeConditionModel();

                var att = eltElement.Attribute("Contract");
                if (att != null)
                {
                    c.AwaitedContractType = att.Value;
                }

                return c;
            }
            else if (eltElement.Name == "ConditionOnPropertyValue")
            {
                // Either attribute may be missing; the condition is still returned with that field
                // unset.
                AssetTemplatePropertyValueConditionModel c = new AssetTemplatePropertyValueConditionModel();

                var att = eltElement.Attribute("PropertyPath");
                if (att != null)
                {
                    c.PropertyPath = att.Value;
                }

                att = eltElement.Attribute("Value");
                if (att != null)
                {
                    c.AwaitedValue = att.Value;
                }

                return c;
            }

            // Any other element name is logged and thrown; callers that loop over conditions catch
            // this and drop the element.
            string strErrorMsg = "[Deserializer.DeserializeAssetTemplateCondition] " + eltElement.Name
                                + " item is not an AssetTemplate's condition !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        public TemplatesCollectionModel DeserializeAssetTemplates(XElement refElement)
        {
            if (refElement.Name == "Templates")
            {
                TemplatesCollectionModel model = new TemplatesCollectionModel
                {
                    ServicesLocator = ServicesLocator
                };

                // An empty Templates element yields an empty collection rather than an error.
                if (refElement.HasElements)
                {
                    // A template that fails to parse is dropped silently and the rest are still
                    // read; elements other than AssetTemplate are skipped.
                    foreach (XElement eltElement in refElement.Elements())
                    {
                        try
                        {
                            // Assets
                            if (eltElement.Name == "AssetTemplate")
                            {
                                AssetTemplateModel assetModel = this.DeserializeAssetTemplate(eltElement);

                                model.Templates.Add(assetModel);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeAssetTemplates] Error while trying to parse " + refElement.Name
                                        + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        protected ExitModel DeserializeExitAction(XElement refElement)
        {
            // Exit carries no attributes; only the name is checked.
            if (refElement.Name == "Exit")
            {
                ExitModel c = new ExitModel
                {
                    ServicesLocator = ServicesLocator
                };

                return c;
            }

            string strErrorMsg = "[Deserializer.DeserializeExitAction] " + refElement.Name + " item is not an Exit action !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        protected FlipPresentationModel DeserializeFlipPresentationAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "FlipPresentation")
                {
                    FlipPresentationModel model = new FlipPresentationModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    XAttribute attribute = refElement.Attribute("Duration");
                    if (attribute != null)
                    {
                        // Parsed with the invariant culture, so "00:00:01.5" gives 1.5 seconds on
                        // any machine; a bad format throws.
                        model.Duration = TimeSpan.Parse(attribute.Value, CultureInfo.InvariantCulture);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeFlipPresentationAction] " + refElement.Name
                    + " item is not a FlipPresentation action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeFlipPresentationAction] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.High);
            throw new Exception(errorMsg);
        }

        protected ListPropertyValueModel DeserializeList(XElement refElement)
        {
            if (refElement.Name == "List")
            {
                ListPropertyValueModel model = new ListPropertyValueModel
                {
                    ServicesLocator = ServicesLocator
                };

                if (refElement.HasElements)
                {
                    // An item that fails to parse is dropped without a log here, so the list can
                    // be shorter than the XML.
                    foreach (XElement eltElement in refElement.Elements())
                    {
                        try
                        {
                            // DeserializeItem throws for any child that is not a ListItem, so such
                            // children are skipped by the catch below.
                            var feature = DeserializeItem(eltElement);
                            model.Items.Add(feature);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeList] Error while trying to parse " + refElement.Name + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        protected ListPropertyValueItemModel DeserializeItem(XElement refElement)
        {
            if (refElement.Name == "ListItem")
            {
                ListPropertyValueItemModel model = new ListPropertyValueItemModel
                {
                    ServicesLocator = ServicesLocator
                };

                // The ListItem element itself is read as the value.
                model.Value = DeserializePropertyValue(refElement, false);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeItem] Presentation item is not an Item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// Does nothing for a null element.
        /// </summary>
        protected void FullfillVisualTemplateInfos<T>(VisualTemplateModel<T> refVisualTemplateModel, XElement eltElement)
            where T : VisualModel
        {
            if (eltElement != null)
            {
                var att = eltElement.Attribute("Visual");
                if (att != null)
                {
                    refVisualTemplateModel.Visual = att.Value;
                }

                att = eltElement.Attribute("Style");
                if (att != null)
                {
                    refVisualTemplateModel.Style = att.Value;
                }

                att = eltElement.Attribute("Propagate");
                if (att != null)
                {
                    // Boolean.Parse accepts only "True" or "False" in any case; other text throws
                    // from this method, since it sits outside the try.
                    refVisualTemplateModel.PropagateTemplate = Boolean.Parse(att.Value);
                }

                // Each child is either a Conditions group or an action; one bad child is dropped
                // without stopping the others.
                if (eltElement.HasElements)
                {
                    // Templates
                    foreach (XElement eltTemplatesElement in eltElement.Elements())
                    {
                        try
                        {
                            if (eltTemplatesElement.Name == "Conditions")
                            {
                                // Conditions
                                foreach (XElement eltConditionElement in eltTemplatesElement.Elements())
                                {
                                    // Inside a Conditions group, a failed condition ends that
                                    // group: later conditions in it are lost through the outer
                                    // catch.
                                    var condition = DeserializeTemplateCondition<T>(eltConditionElement);
                                    if (condition != null)
                                        refVisualTemplateModel.Conditions.Add(condition);
                                }
                            }
                            else
                            {
                                // Actions
                                var action = DeserializeTemplateAction<T>(eltTemplatesElement);
                                if (action != null)
                                    refVisualTemplateModel.Actions.Add(action);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        #endregion // Template deserialization methods

        protected VisualCollectionItemProviderModel DeserializeVisualCollectionItemProvider(XElement refElement)
        {
            // DeserializeContainableVisual throws for unknown names, so in practice the error
            // below is reached only if it returns null.
            var visual = this.DeserializeContainableVisual(refElement);

            if (visual != null)
            {
                VisualCollectionItemProviderModel model = new VisualCollectionItemProviderModel
                {
                    ServicesLocator = ServicesLocator
                };
                model.Visual = visual;

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeCollectionItemProvider] " + refElement.Name
                                 + " item is not a valid containable visual or datasource !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        protected WipeTransitionModel DeserializeWipeTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "WipeTransition")
                {
                    WipeTransitionModel model = new WipeTransitionModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Shared transition settings are read before the direction.
                    this.FullfillTransitionInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Direction");
                    if (attribute != null)
                    {
                        // Enum.Parse is case sensitive here, and an unknown name throws to the
                        // caller rather than being logged.
                        model.Direction = (DirectionEnumType)Enum.Parse(typeof(DirectionEnumType), attribute.Value);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeWipeTransition] " + refElement.Name + " item is not a Wipe transition!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeWipeTransition] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.High);
            throw new Exception(errorMsg);
        }

        protected CircularTransitionModel DeserializeCircularTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CircularTransition")
                {
                    CircularTransitionModel model = new CircularTransitionModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    FullfillTransitionInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Direction");
                    if (attribute != null)
                    {
                        // Same rule as the wipe direction: the value must match an enum name
                        // exactly.
                        model.Direction = (CircularDirectionEnumType)Enum.Parse(typeof(CircularDirectionEnumType), attribute.Value);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeCircularTransition] " + refElement.Name
                    + " item is not a Circular transition!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeCircularTransition] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.High);
            throw new Exception(errorMsg);
        }

        protected BlackFadeTransitionModel DeserializeBlackFadeTransition(XElement refElement)
        {
            // No null check here, unlike the wipe and circular readers: a null element throws a
            // NullReferenceException before logging.
            if (refElement.Name == "BlackFadeTransition")
            {
                BlackFadeTransitionModel model = new BlackFadeTransitionModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillTransitionInfos(model, refElement);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeBlackFadeTransition] " + refElement.Name
                    + " item is not a Black fade transition!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        protected ZoomOutTransitionModel DeserializeZoomOutTransition(XElement refElement)
        {
            if (refElement.Name == "ZoomOutTransition")
            {
                ZoomOutTransitionModel model = new ZoomOutTransitionModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillTransitionInfos(model, refElement);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeZoomOutTransition] " + refElement.Name
                    + " item is not a Zoom out transition!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }


        protected EventTriggerModel DeserializeGestureTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "GestureTrigger")
                {
                    // Unlike the other readers, this model gets no ServicesLocator here.
                    EventTriggerModel model = new EventTriggerModel();
                    model.EventType = PartEnumType.Visual;
                    FullfillTriggerInfos(model, refElement);

                    // FullfillTriggerInfos may have set a conditions list; it is kept here and
                    // nested as the last entry of a new And list, so any gesture checks added
                    // below must hold as well as the authored conditions.
                    var originalConditions = model.ConditionsList;
                    // The replacement list always uses And, whatever operator the authored list
                    // had; that operator still applies inside the nested list.
                    var newConditions = new ConditionsListModel();
                    newConditions.Operator = ConditionsListOperator.And;
                    model.ConditionsList = newConditions;

                    var gestureName = refElement.Attribute("GestureName");
                    if (gestureName != null)
                    {
                        string eventName;
                        // The gesture name is lowered before lookup, so c_GestureToEvent keys must
                        // be lower case for a match.
                        if (!c_GestureToEvent.TryGetValue(gestureName.Value.ToLower(), out eventName))
                        {
                            // An unmapped gesture falls back to the generic event and adds a check
                            // on the GestureName argument, which compares against the name exactly
                            // as written, not lowered.
                            eventName = "GestureDetected";
                            var comparison = new ComparisonConditionModel();
                            // Each generated comparison is flagged with the AutoTriggerCondition
                            // extension value, which sets it apart from conditions written in the
                            // XML.
                            comparison.SetExtensionValue("AutoTriggerCondition", "true");
                            comparison.Operator = ComparisonConditionOperator.Equal;
                            comparison.LeftOperand =
                                new ArgumentParameterModel() { ArgumentName = "GestureName" };
                            comparison.RightOperand =
                                new ValueParameterModel()
                                {
                                    Value = new ValuePropertyValueModel() { ExplicitValue = gestureName.Value }
                                };
                            model.ConditionsList.Conditions.Add(comparison);
                        }
                        // When GestureName is absent, EventName is left as set by
                        // FullfillTriggerInfos.
                        model.EventName = eventName;
                    }

                    var gestureSpec = refElement.Attribute("GestureSpec");
                    // GestureSpec adds a check on the TagId argument; it applies whether or not
                    // GestureName was given or mapped.
                    if (gestureSpec != null)
                    {
                        var comparison = new ComparisonConditionModel();
                        comparison.SetExtensionValue("AutoTriggerCondition", "true");
                        comparison.Operator = ComparisonConditionOperator.Equal;
                        comparison.LeftOperand =
                            new ArgumentParameterModel() { ArgumentName = "TagId" };
                        comparison.RightOperand =
                            new ValueParameterModel()
                            {
                                Value = new ValuePropertyValueModel() { ExplicitValue = gestureSpec.Value }
                            };
                        model.ConditionsList.Conditions.Add(comparison);
                    }

                    // The authored list is added last, after the generated checks; with no
                    // authored conditions the new list may end up empty.
                    if (originalConditions != null)
                    {
                        model.ConditionsList.Conditions.Add(originalConditions);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeGestureTrigger] Presentation item is not an GestureTrigger !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeGestureTrigger] can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.High);
            throw new Exception(errorMsg);
        }

        public AssetModel DeserializeAsset(XElement refElement)
        {
            if (refElement != null)
            {
                // BackgroundAsset is read like Asset, but DeserializeContainableVisual only
                // forwards Asset.
                if (refElement.Name == "Asset" || refElement.Name == "BackgroundAsset")
                {
                    AssetModel model = new AssetModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    this.FullfillContainableVisualInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Type");
                    if (attribute != null)
                    {
                        model.Type = attribute.Value;
                    }

                    // The domain may come from an attribute or a child element.
                    var domain = DeserializePropertyValueFromAttributeOrElement(refElement, "Domain");
                    if (domain != null)
                    {
                        model.Domain = domain;
                    }

                    var uri = DeserializePropertyValueFromAttributeOrElement(refElement, "Uri");
                    if (uri != null)
                    {
                        model.Uri = uri;
                    }

                    // A Templates attribute is read as a property value, such as a reference to
                    // shared templates.
                    attribute = refElement.Attribute("Templates");
                    if (attribute != null)
                    {
                        model.Templates = DeserializePropertyValue(attribute.Value, false);
                    }

                    // Inline templates take precedence: when both forms are present, a warning is
                    // logged and the attribute's value is replaced.
                    var elementTemplates = refElement.Element("Templates");
                    if (elementTemplates != null)
                    {
                        if (model.Templates != null)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                                            "The templates are defined twice in the asset " + model.Name + ", the resource templates will be ignored",
                                                            IFWLogPriority.Medium);
                        }
                        model.Templates = new TemplatesCollectionPropertyValueModel()
                        {
                            TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates"))
                        };

                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeAsset] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                            "[Deserializer.DeserializeAsset] Error: can not parse a null element!",
                                            IFWLogPriority.High);
            throw new Exception("[Deserializer.DeserializeAsset] Error: can not parse a null element!");
        }

        protected ContainableVisualModel DeserializeContainableVisual(XElement refElement)
        {
            // Only Asset and Collection can be containable; BackgroundAsset is not accepted here.
            if (refElement.Name == "Asset")
            {
                return DeserializeAsset(refElement);
            }
            else if (refElement.Name == "Collection")
            {
                return DeserializeCollection(refElement);
            }

            string strErrorMsg = "[Deserializer.DeserializeContainableVisual] " + refElement.Name
                                    + " item is not a valid containable visual !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// Does nothing for a null element.
        /// </summary>
        protected void FullfillContainableVisualInfos(ContainableVisualModel refContainableVisualModel, XElement refElement)
        {
            if (refElement != null)
            {
                // Common visual settings are filled first, then the container ones on top.
                this.FullfillVisualInfos(refContainableVisualModel, refElement);

                XAttribute attribute = refElement.Attribute("Container");
                if (attribute != null)
                {
                    refContainableVisualModel.Container = attribute.Value;
                }

                attribute = refElement.Attribute("ContainerStyle");
                if (attribute != null)
                {
                    refContainableVisualModel.ContainerStyle = attribute.Value;
                }
            }
        }

        protected ContractModel DeserializeContract(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Contract")
                {
                    ContractModel model = new ContractModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Composite settings are filled before the contract's own attributes.
                    FullfillCompositeInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Type");
                    if (attribute != null)
                    {
                        model.Type = attribute.Value;
                    }

                    // Unlike the asset, a contract's domain is read only from the attribute, as
                    // plain text.
                    attribute = refElement.Attribute("Domain");
                    if (attribute != null)
                    {
                        model.Domain = attribute.Value;
                    }

                    var uri = DeserializePropertyValueFromAttributeOrElement(refElement, "Uri");
                    if (uri != null)
                    {
                        model.Uri = uri;
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeContract] Error while trying to parse " + refElement.Name
                                                    + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string strError = "[Deserializer.DeserializeContract] Can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.High);
            throw new Exception(strError);
        }

        protected LaunchApplicationModel DeserializeLaunchApplicationAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "LaunchApplication")
                {
                    LaunchApplicationModel model = new LaunchApplicationModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    PropertyValueModel appUri = DeserializePropertyValueFromAttributeOrElement(refElement, "ApplicationUri");

                    // ApplicationUri is required; without it the action is rejected, though
                    // Parameters is optional.
                    if (appUri != null)
                    {
                        model.ApplicationUri = appUri;
                    }
                    else
                    {
                        string strErrorMsg2 = "[Deserializer.DeserializeChangeLaunchApplicationAction] No Uri for <ApplicationUri> element !";
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg2, IFWLogPriority.High);
                        throw new Exception(strErrorMsg2);
                    }

                    XAttribute attribute = refElement.Attribute("Parameters");
                    if (attribute != null)
                    {
                        model.Parameters = attribute.Value;
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeLaunchApplicationAction] " + refElement.Name
                                                                        + " item is not a LaunchApplication action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeLaunchApplicationAction] can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.High);
            throw new Exception(errorMsg);
        }

        protected LayerModel DeserializeLayer(XElement refElement)
        {
            // No null check: a null element throws a NullReferenceException before logging.
            if (refElement.Name == "Layer")
            {
                LayerModel model = new LayerModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillVisualInfos(model, refElement);

                // Children
                foreach (XElement eltElement in refElement.Elements())
                {
                    // These children are settings of the layer and are not providers; every other
                    // child is tried as a provider.
                    if (eltElement.Name != "Attachments" && eltElement.Name != "Properties"
                        && eltElement.Name != "Templates" && eltElement.Name != "ComposerExtensions")
                    {
                        // A child that cannot become a provider is dropped silently, so unknown
                        // elements do not fail the layer.
                        try
                        {
                            var provider = DeserializeCollectionItemProvider(eltElement);
                            model.Providers.Add(provider);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Same precedence as in the asset: an inline Templates element overrides the
                // attribute, with a warning.
                var attribute = refElement.Attribute("Templates");
                if (attribute != null)
                {
                    model.Templates = DeserializePropertyValue(attribute.Value, false);
                }

                var elementTemplates = refElement.Element("Templates");
                if (elementTemplates != null)
                {
                    if (model.Templates != null)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                                        "The templates are defined twice in the layer " + model.Name + ", the resource templates will be ignored",
                                                        IFWLogPriority.Medium);
                    }
                    model.Templates = new TemplatesCollectionPropertyValueModel()
                    {
                        TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates"))
                    };

                }

                // Missing visual type is considered as Pinboard
                if (String.IsNullOrEmpty(model.Visual))
                {
                    model.Visual = "Pinboard";
                }

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeLayer] Error while trying to parse " + refElement.Name + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.High);
            throw new Exception(strErrorMsg);
        }
    }

    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Protected methods

        protected RemoteCompositeModel FindRemoteTargetForInvokeServiceActionTargetName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, List<string> lstPath, bool bIsAmbiguous)
        {
            // A strict path begins with "device/presentation", which takes two segments. An
            // ambiguous path begins with a single device-or-presentation segment.
            if ((!bIsAmbiguous && lstPath.Count() >= 2) || (bIsAmbiguous && lstPath.Count() >= 1))
            {
                string strTargetName;
                Dictionary<string, string> mapParameterValues;
                // The target description is parsed before the leading segments are removed. After
                // the removal, the last element is still the target segment, so the counts below
                // include it.
                RetrieveTargetDefinition(refServicesLocator, refPresentationModel, lstPath.Last(), out strTargetName, out mapParameterValues);

                string strRemoteActionTarget;
                if (bIsAmbiguous)
                {
                    strRemoteActionTarget = lstPath[0];
                    lstPath.RemoveRange(0, 1);
                }
                else
                {
                    // Rejoined with "/" so that ParseRemotePresentationName takes its strict
                    // two-part branch. The ambiguous form has no slash and therefore takes the
                    // single-name branch.
                    strRemoteActionTarget = lstPath[0] + "/" + lstPath[1];
                    lstPath.RemoveRange(0, 2);
                }

                RemotePresentationModel refTargetedPresentation = ParseRemotePresentationName(refServicesLocator, refPresentationModel, strRemoteActionTarget);

                string strExceptionDescription;
                // RetrieveTargetDefinition lower-cases every key, so only the lower-case lookup
                // can match. The value is lower-cased here too, so "Asset", "asset" and "ASSET"
                // all select the same branch.
                if (mapParameterValues.ContainsKey("Type".ToLower()))
                {
                    string strTargetType = mapParameterValues["type"].ToLower();
                    if (strTargetType == "Asset".ToLower())
                    {
                        string strAssetSpaceName = null;
                        string strAssetLayerName;
                        // The remaining path includes the target segment. Three elements are
                        // space/layer/target, for example "Main/Top/Button?type=asset". Two
                        // elements are layer/target, and the space is then left null.
                        if (lstPath.Count() == 3)
                        {
                            strAssetSpaceName = lstPath[0];
                            strAssetLayerName = lstPath[1];
                        }
                        else if (lstPath.Count() == 2)
                        {
                            strAssetLayerName = lstPath[0];
                        }
                        else
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid asset path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        // An absent expectation is stored as null. Null only equals null, so an
                        // action that omits a key conflicts with an earlier action that set it.
                        string strExpectedDomain = mapParameterValues.ContainsKey("domain") ? mapParameterValues["domain"] : null;
                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;
                        string strExpectedParentCollection = mapParameterValues.ContainsKey("parentcollection") ? mapParameterValues["parentcollection"] : null;
                        string strExpectedContainer = mapParameterValues.ContainsKey("container") ? mapParameterValues["container"] : null;

                        // The lookup key is name, space and layer. The expectations are not part
                        // of the key, so they are checked against the existing entry below.
                        RemoteAssetModel refRemoteAsset = refTargetedPresentation.GetRemoteAsset(strTargetName, strAssetSpaceName, strAssetLayerName);
                        if (refRemoteAsset == null)
                        {
                            refRemoteAsset = new RemoteAssetModel
                            {
                                Name = strTargetName,
                                Space = strAssetSpaceName,
                                Layer = strAssetLayerName,
                                ExpectedDomain = strExpectedDomain,
                                ExpectedVisual = strExpectedVisual,
                                ExpectedParentCollection = strExpectedParentCollection,
                                ExpectedContainer = strExpectedContainer
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteAsset);
                        }
                        else
                        {
                            // Two actions naming the same asset must agree on every expectation.
                            // Otherwise loading stops, because one shared reference cannot carry
                            // two different expectations.
                            if (strExpectedDomain != refRemoteAsset.ExpectedDomain ||
                                strExpectedVisual != refRemoteAsset.ExpectedVisual ||
                                strExpectedParentCollection != refRemoteAsset.ExpectedParentCollection ||
                                strExpectedContainer != refRemoteAsset.ExpectedContainer)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteAsset;
                    }

                    if (strTargetType == "Group".ToLower())
                    {
                        string strCollectionSpaceName = null;
                        string strCollectionLayerName;
                        // Same path shape as for assets: space/layer/target or layer/target.
                        if (lstPath.Count() == 3)
                        {
                            strCollectionSpaceName = lstPath[0];
                            strCollectionLayerName = lstPath[1];
                        }
                        else if (lstPath.Count() == 2)
                        {
                            strCollectionLayerName = lstPath[0];
                        }
                        else
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid group path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;
                        string strExpectedParentCollection = mapParameterValues.ContainsKey("parentcollection") ? mapParameterValues["parentcollection"] : null;
                        string strExpectedContainer = mapParameterValues.ContainsKey("container") ? mapParameterValues["container"] : null;

                        RemoteCollectionModel refRemoteCollection = refTargetedPresentation.GetRemoteCollection(strTargetName, strCollectionSpaceName, strCollectionLayerName);
                        if (refRemoteCollection == null)
                        {
                            refRemoteCollection = new RemoteCollectionModel
                            {
                                Name = strTargetName,
                                Space = strCollectionSpaceName,
                                Layer = strCollectionLayerName,
                                ExpectedVisual = strExpectedVisual,
                                ExpectedParentCollection = strExpectedParentCollection,
                                ExpectedContainer = strExpectedContainer
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteCollection);
                        }
                        else
                        {
                            // For an existing group, only the visual and container expectations
                            // are compared here.
                            if (strExpectedVisual != refRemoteCollection.ExpectedVisual ||
                                strExpectedContainer != refRemoteCollection.ExpectedContainer)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteCollection;
                    }

                    if (strTargetType == "Layer".ToLower())
                    {
                        string strSpaceName = null;
                        // Two elements are space/target. One element is the target alone, and the
                        // space stays null.
                        if (lstPath.Count() == 2)
                            strSpaceName = lstPath[0];
                        else if (lstPath.Count() != 1)
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid layer path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;

                        RemoteLayerModel refRemoteLayer = refTargetedPresentation.GetRemoteLayer(strTargetName, strSpaceName);
                        if (refRemoteLayer == null)
                        {
                            refRemoteLayer = new RemoteLayerModel
                            {
                                Name = strTargetName,
                                Space = strSpaceName,
                                ExpectedVisual = strExpectedVisual
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteLayer);
                        }
                        else
                        {
                            if (strExpectedVisual != refRemoteLayer.ExpectedVisual)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteLayer;
                    }

                    if (strTargetType == "Space".ToLower())
                    {
                        // A space is addressed by its own segment only, so exactly one element
                        // must remain.
                        if (lstPath.Count() != 1)
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid space path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;

                        RemoteSpaceModel refRemoteSpace = refTargetedPresentation.GetRemoteSpace(strTargetName);
                        if (refRemoteSpace == null)
                        {
                            refRemoteSpace = new RemoteSpaceModel
                            {
                                Name = strTargetName,
                                ExpectedVisual = strExpectedVisual
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteSpace);
                        }
                        else
                        {
                            if (strExpectedVisual != refRemoteSpace.ExpectedVisual)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteSpace;
                    }

                    strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid target type !";
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }

                // The description had parameters but no "type" key, so the kind of remote target
                // cannot be chosen.
                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Target type not set !";
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }

            return null;
        }

        /// <summary>
        /// Splits a target description such as "Button1?type=Asset&amp;visual=Round" into the name
        /// "Button1" and the map {type: Asset, visual: Round}. Keys are stored in lower case and
        /// values keep their case. A repeated key keeps its last value.
        /// </summary>
        protected void RetrieveTargetDefinition(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strFullTarget,
            out string strTargetName, out Dictionary<string, string> mapParameterValues)
        {
            string[] arrFullTargetSeparated = strFullTarget.Split('?');
            // Exactly one '?' is required. "Button1" (no query) and "a?b?c" are both rejected.
            if (arrFullTargetSeparated.Count() != 2)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.RetrieveTargetDefinition] Invalid target description", IFWLogPriority.High);
                throw new Exception("[Deserializer.RetrieveTargetDefinition] Invalid target description");
            }
            strTargetName = arrFullTargetSeparated[0];

            mapParameterValues = new Dictionary<string, string>();
            // An empty query such as "Button1?" yields a single empty pair. That pair fails the
            // check below, so at least one parameter is always required.
            string[] arrParameterValues = arrFullTargetSeparated[1].Split('&');
            foreach (string strParameterValue in arrParameterValues)
            {
                string[] arrParameterValueSeparated = strParameterValue.Split('=');
                // Each pair needs exactly one '=' and a non-blank key. An empty value, as in
                // "visual=", is accepted and stored as an empty string.
                if (arrParameterValueSeparated.Count() != 2 || string.IsNullOrWhiteSpace(arrParameterValueSeparated[0]))
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.RetrieveTargetDefinition] Invalid target description", IFWLogPriority.High);
                    throw new Exception("[Deserializer.RetrieveTargetDefinition] Invalid target description");
                }
                string strParameter = arrParameterValueSeparated[0];
                string strValue = arrParameterValueSeparated[1];

                mapParameterValues[strParameter.ToLower()] = strValue;
            }
        }

        /// <summary>
        /// Backslashes become slashes first, so both separators are accepted in remote paths. The
        /// prefix test that follows is case-sensitive. Anything without a remote prefix is treated
        /// as a local property value reference.
        /// </summary>
        protected TargetReferenceModel ParseInvokeServiceActionTargetName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strCompositeName)
        {
            strCompositeName = strCompositeName.Replace('\\', '/');
            if (strCompositeName.StartsWith("remote://"))
            {
                string strRemoteActionTarget = strCompositeName.Substring("remote://".Length);
                List<string> lstPath = strRemoteActionTarget.Split('/').ToList();
                RemoteCompositeModel refRemoteTarget = FindRemoteTargetForInvokeServiceActionTargetName(refServicesLocator, refPresentationModel, lstPath, false);
                return new RemoteTargetReferenceModel { Target = refRemoteTarget };
            }
            if (strCompositeName.StartsWith("remote_ambiguous://"))
            {
                string strRemoteActionTarget = strCompositeName.Substring("remote_ambiguous://".Length);
                List<string> lstPath = strRemoteActionTarget.Split('/').ToList();
                RemoteCompositeModel refRemoteTarget = FindRemoteTargetForInvokeServiceActionTargetName(refServicesLocator, refPresentationModel, lstPath, true);
                return new RemoteTargetReferenceModel { Target = refRemoteTarget };
            }
            else
            {
                PropertyValueModel refPropertyValueModel = DeserializePropertyValue(strCompositeName);
                return new LocalTargetReferenceModel { Target = refPropertyValueModel, ServicesLocator = refServicesLocator };
            }
        }

        /// <summary>
        /// Maps the presentation part of a remote path to a registered RemotePresentationModel and
        /// creates one when needed. A blank name or "[All]" (in any case) becomes null, meaning no
        /// restriction on that part. For example, "[All]/Menu" targets the presentation Menu on any
        /// device.
        /// </summary>
        protected RemotePresentationModel ParseRemotePresentationName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strRemoteActionTarget)
        {
            RemotePresentationModel refRemotePresentationModel;

            if (strRemoteActionTarget.Contains('/'))
            {
                string[] arrTargetName = strRemoteActionTarget.Split('/');
                // Exactly two parts are accepted. A name with more slashes, such as "a/b/c", fails
                // with the error below.
                if (arrTargetName.Count() == 2)
                {
                    string strDeviceName = null;
                    string strPresentationName = null;

                    if (!string.IsNullOrWhiteSpace(arrTargetName[0]))
                        strDeviceName = arrTargetName[0].ToLower() == "[All]".ToLower() ? null : arrTargetName[0];

                    if (!string.IsNullOrWhiteSpace(arrTargetName[1]))
                        strPresentationName = arrTargetName[1].ToLower() == "[All]".ToLower() ? null : arrTargetName[1];

                    // Lookup is by the (device, presentation) pair after the "[All]" mapping. Two
                    // paths that differ only by blank versus "[All]" therefore share one entry.
                    refRemotePresentationModel = refPresentationModel.GetRemoteStrictPresentation(strDeviceName, strPresentationName);
                    if (refRemotePresentationModel == null)
                    {
                        refRemotePresentationModel = new RemotePresentationModel
                        {
                            RemotePresentationTargeting = new RemotePresentationStrictTargetingModel
                            {
                                PresentationName = strPresentationName,
                                DeviceName = strDeviceName
                            }
                        };
                        refPresentationModel.RemotePresentations.Add(refRemotePresentationModel);
                    }

                    return refRemotePresentationModel;
                }

                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.CreateOrGetRemotePresentationModel] Invalid remote naming !", IFWLogPriority.High);
                throw new Exception("[Deserializer.CreateOrGetRemotePresentationModel] Invalid remote naming !");
            }

            {
                // The single-name form cannot tell a device from a presentation, so it is stored
                // as an ambiguous targeting keyed by that one name.
                string strPresentationOrDeviceName = null;
                if (!string.IsNullOrWhiteSpace(strRemoteActionTarget))
                    strPresentationOrDeviceName = strRemoteActionTarget.ToLower() == "[All]".ToLower() ? null : strRemoteActionTarget;

                refRemotePresentationModel = refPresentationModel.GetRemoteAmbiguousPresentation(strPresentationOrDeviceName);
                if (refRemotePresentationModel == null)
                {
                    refRemotePresentationModel = new RemotePresentationModel
                    {
                        RemotePresentationTargeting = new RemotePresentationAmbiguousTargetingModel
                        {
                            PresentationOrDeviceName = strPresentationOrDeviceName
                        }
                    };
                    refPresentationModel.RemotePresentations.Add(refRemotePresentationModel);
                }

                return refRemotePresentationModel;
            }
        }

        /// <summary>
        /// Builds a PropertyModel from a "Property" element. The element must have non-blank text
        /// or child elements. A null element, a wrong element name and an empty value each log and
        /// throw.
        /// </summary>
        protected PropertyModel DeserializeProperty(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Property")
                {
                    if (!string.IsNullOrWhiteSpace(refElement.Value) || refElement.HasElements)
                    {
                        PropertyModel refPropertyModel = new PropertyModel() {ServicesLocator = ServicesLocator};

                        XAttribute refAttribute;

                        refAttribute = refElement.Attribute("Type");
                        if (refAttribute != null)
                        {
                            // Enum.Parse here is case-sensitive and throws on any name not in
                            // PartEnumType.
                            refPropertyModel.Type = (PartEnumType) Enum.Parse(typeof (PartEnumType), refAttribute.Value);
                        }

                        refAttribute = refElement.Attribute("Name");
                        if (refAttribute != null)
                        {
                            refPropertyModel.Name = refAttribute.Value;
                        }

                        refPropertyModel.Value = DeserializePropertyValue(refElement);

                        return refPropertyModel;
                    }

                    string strExceptionDescription = "[Deserializer.DeserializeProperty] Property item doesn't have a value !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }

                {
                    string strExceptionDescription = "[Deserializer.DeserializeProperty] Presentation item is not an Property !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }
            }

            {
                string strExceptionDescription = "[Deserializer.DeserializeProperty] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }
        }
        
        /// <summary>
        /// An element with no children is parsed from its text. An element with exactly one child
        /// is dispatched on that child's name. Two or more children are rejected as invalid
        /// content.
        /// </summary>
        public PropertyValueModel DeserializePropertyValue(XElement refElement, bool bResolveCompositeReferences = false)
        {
            if (!refElement.HasElements)
            {
                return DeserializePropertyValue(refElement.Value, bResolveCompositeReferences);
            }
            else
            {
                if (refElement.Elements().Count() == 1)
                {
                    XElement refElementChild = refElement.Elements().First();
                    if (refElementChild.Name == ("ConvertedValue"))
                    {
                        #region ConvertedValueModel

                        ConvertedPropertyValueModel refConvertedPropertyValueModel = new ConvertedPropertyValueModel();

                        // Each of these may be given as an attribute or as a child element. The
                        // attribute wins when both exist.
                        refConvertedPropertyValueModel.ConverterName = DeserializePropertyValueFromAttributeOrElement(refElementChild, "ConverterName");
                        refConvertedPropertyValueModel.ConverterInstance = DeserializePropertyValueFromAttributeOrElement(refElementChild, "ConverterInstance");

                        IEnumerable<XElement> refParameters = refElementChild.Elements();
                        ServiceParameterModel refServiceParameterModel;
                        // Every child element is offered as a parameter. Children that
                        // DeserializeServiceParameter returns null for are left out.
                        foreach (XElement refParameter in refParameters)
                        {
                            refServiceParameterModel = DeserializeServiceParameter(refParameter);
                            if (refServiceParameterModel != null)
                            {
                                refConvertedPropertyValueModel.Parameters.Add(refServiceParameterModel);
                            }
                        }

                        return refConvertedPropertyValueModel;

                        #endregion ConvertedValueModel
                    }
                    else if (refElementChild.Name == "ReferenceResourceValue")
                    {
                        #region ResourceReferencedValueModel

                        ResourceReferencePropertyValueModel refResourceReferencePropertyValueModel = new ResourceReferencePropertyValueModel
                        {
                            Resource = DeserializeResourceReference(refElementChild.Elements().First())
                        };

                        return refResourceReferencePropertyValueModel;

                        #endregion ResourceReferencedValueModel
                    }
                    else if (refElementChild.Name == "ReferenceBindingValue")
                    {
                        #region BindingValueModel

                        XElement refBindingElement = refElementChild;

                        XAttribute refAttributeExternalPathReference = refBindingElement.Attribute("PropertyPath");
                        // A missing PropertyPath becomes the empty string, not null.
                        string strExternalPathReference = "";
                        if (refAttributeExternalPathReference != null)
                        {
                            strExternalPathReference = refAttributeExternalPathReference.Value;
                        }

                        PropertyValueModel refFallbackPropertyValueModel = DeserializePropertyValueFromAttributeOrElement(refBindingElement, "FallbackValue");

                        // First() throws unless a "Reference" child exists and that child has its
                        // own child element.
                        XElement refReferenceElement = refBindingElement.Elements("Reference").First();

                        CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValueModel = new CompositeReferenceBindingPropertyValueModel
                        {
                            PropertyPath = strExternalPathReference,
                            FallbackValue = refFallbackPropertyValueModel as ValuePropertyValueModel,
                            Composite = DeserializeCompositeReference(refReferenceElement.Elements().First())
                        };

                        return refCompositeReferenceBindingPropertyValueModel;

                        #endregion BindingValueModel
                    }
                    else if (refElementChild.Name == "Contract")
                    {
                        #region SharedContractValueModel

                        ContractPropertyValueModel refContractPropertyValueModel = new ContractPropertyValueModel
                        {
                            ServicesLocator = ServicesLocator,
                            Composite = DeserializeContract(refElementChild),
                            IsBinding = false
                        };

                        return refContractPropertyValueModel;

                        #endregion SharedContractValueModel
                    }
                    else if (refElementChild.Name == "Asset" || refElementChild.Name == "Collection")
                    {
                        #region ContainableVisualValueModel

                        VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel
                        {
                            ServicesLocator = ServicesLocator,
                            Composite = DeserializeContainableVisual(refElementChild),
                            IsBinding = false
                        };

                        return refVisualPropertyValueModel;

                        #endregion ContainableVisualValueModel
                    }
                    else if (refElementChild.Name == "List")
                    {
                        #region ListValueModel

                        return DeserializeList(refElementChild);

                        #endregion ListValueModel
                    }
                    else if (refElementChild.Name == "Templates")
                    {
                        #region TemplatesValueModel

                        TemplatesCollectionModel refTemplatesCollectionModel = DeserializeAssetTemplates(refElementChild);

                        if (refTemplatesCollectionModel != null)
                        {
                            TemplatesCollectionPropertyValueModel refTemplatesValueModel =
                                new TemplatesCollectionPropertyValueModel
                                {
                                    TemplatesCollection = refTemplatesCollectionModel
                                };

                            return refTemplatesValueModel;
                        }

                        string strExceptionDescription =
                            "[Deserializer.DeserializePropertyValue] Error while deserializing asset template's value !!";
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                        throw new Exception(strExceptionDescription);

                        #endregion TemplatesValueModel
                    }

                    // Any other single child name is handed to the factory, which decides its
                    // kind.
                    return PropertyValueModelFactory.CreateProperty(refElementChild, ServicesLocator);
                }
            }

            string strExceptionDescriptionEnd = "[Deserializer.DeserializePropertyValue] Invalid property content !!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescriptionEnd, IFWLogPriority.High);
            throw new Exception(strExceptionDescriptionEnd);
        }

        /// <summary>
        /// Parses a value from text. Factory results whose target is not yet resolved are recorded
        /// in the member maps, keyed by the model instance, so those targets can be looked up
        /// later.
        /// </summary>
        public PropertyValueModel DeserializePropertyValue(string strPropertyValue, bool bResolveCompositeReferences = false)
        {
            #region Repair binding prefixs

            string propertyCurrentContract;
            if ((strPropertyValue.StartsWith("current://")))
            {
                //view
                propertyCurrentContract = "current://".ToLowerInvariant() + "View".ToLowerInvariant();
                if (strPropertyValue.ToLowerInvariant().StartsWith(propertyCurrentContract))
                {
                    strPropertyValue = strPropertyValue.Remove(0, propertyCurrentContract.Length);
                    strPropertyValue = "current://View" + strPropertyValue;
                }
                //BC
                propertyCurrentContract = "current://".ToLowerInvariant() + "DomainComponent".ToLowerInvariant();
                if (strPropertyValue.ToLowerInvariant().StartsWith(propertyCurrentContract))
                {
                    strPropertyValue = strPropertyValue.Remove(0, propertyCurrentContract.Length);
                    strPropertyValue = "current://DomainComponent" + strPropertyValue;
                }
            }

            #endregion Repair binding prefixs

            PropertyValueModel refPropertyValueModel = PropertyValueModelFactory.CreateProperty(strPropertyValue, ServicesLocator, bResolveCompositeReferences);

            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel refResourcePropertyValueModel = refPropertyValueModel as ResourcePropertyValueModel;
                if (refResourcePropertyValueModel.Resource == null)
                {
                    // Only resources the factory left unresolved are recorded, keyed by name.
                    // Already resolved ones need no later step.
                    m_mapResourcePropertyValueToResourceKey[refResourcePropertyValueModel] = refResourcePropertyValueModel.ResourceName;
                }
            }
            else if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                SharedContractPropertyValueModel refSharedContractPropertyModel = refPropertyValueModel as SharedContractPropertyValueModel;
                if (refSharedContractPropertyModel.Composite == null)
                {
                    // The full (repaired) text is stored, not only the contract name.
                    m_mapSharedContractPropertyToContractName[refSharedContractPropertyModel] = strPropertyValue;
                }
            }
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel = refPropertyValueModel as ExternalAssetPropertyValueModel;
                if (refExternalAssetPropertyValueModel.Composite == null)
                {
                    m_mapExternalPropertyToExternalAssetName[refExternalAssetPropertyValueModel] = strPropertyValue;
                }
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                VisualPropertyValueModel refVisualPropertyValueModel = refPropertyValueModel as VisualPropertyValueModel;
                if (refVisualPropertyValueModel.Composite == null)
                {
                    m_mapVisualPropertyToVisualPath[refVisualPropertyValueModel] = strPropertyValue;
                }
            }

            return refPropertyValueModel;
        }

        /// <summary>
        /// Reads a value given either as an attribute (parsed as text) or as a child element
        /// (parsed as element content). The attribute takes precedence. Returns null when neither
        /// exists, so callers must accept an absent value.
        /// </summary>
        public PropertyValueModel DeserializePropertyValueFromAttributeOrElement(XElement refElement, string strPropertyToken)
        {
            XAttribute refAttributeValue = refElement.Attribute(strPropertyToken);
            if (refAttributeValue != null)
            {
                return DeserializePropertyValue(refAttributeValue.Value);
            }

            XElement refElementValue = refElement.Element(strPropertyToken);
            if (refElementValue != null)
            {
                return DeserializePropertyValue(refElementValue);
            }

            return null;
        }

        /// <summary>
        /// Only a "Resource" element is accepted. Its fields are filled by FullfillResourceInfos. A
        /// null element or any other element name logs and throws.
        /// </summary>
        protected ResourceModel DeserializeResource(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Resource")
                {
                    ResourceModel refResourceModel = new ResourceModel() {ServicesLocator = ServicesLocator};

                    FullfillResourceInfos(refResourceModel, refElement);

                    return refResourceModel;
                }
                else
                {
                    string strExceptionDescription = "[Deserializer.DeserializeResource] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }
            }

            {
                string strExceptionDescription = "[Deserializer.DeserializeResource] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }
        }
        #endregion Protected methods
    }

    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Methods

        #region Resources

        /// <summary>
        /// Fullfil the given resource
        /// </summary>
        /// <param name="refResourceModel">Resource ModelRef</param>
        /// <param name="refElement">XML Element to deserialize</param>
        protected void FullfillResourceInfos(ResourceModel refResourceModel, XElement refElement)
        {
            //FirstLevel Elements --------------------------------------------------------------
            #region FirstLevel Elements
            XAttribute refKeyAttribute = refElement.Attribute("Key");
            if (refKeyAttribute != null)
            {
                refResourceModel.Key = refKeyAttribute.Value;
            }

            XAttribute refNameAttribute = refElement.Attribute("Name");
            if (refNameAttribute != null)
            {
                refResourceModel.Name = refNameAttribute.Value;
            }

            XAttribute refTypeAttribute = refElement.Attribute("Type");
            if (refTypeAttribute != null)
            {
                refResourceModel.Type = refTypeAttribute.Value;
            }

            XAttribute refLengthAttribute = refElement.Attribute("Length");
            if (refLengthAttribute != null)
            {
                // long.Parse is culture-sensitive and throws on a missing or non-numeric value,
                // which aborts the whole resource, unlike Width and Height which fail silently.
                refResourceModel.Length = long.Parse(refLengthAttribute.Value);
            }

            XAttribute refWidthAttribute = refElement.Attribute("Width");
            double dWidth;
            if (refWidthAttribute != null && IFWMathHelper.TryConvertToDouble(refWidthAttribute.Value, out dWidth, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
            {
                refResourceModel.Width = dWidth;
            }

            XAttribute refHeightAttribute = refElement.Attribute("Height");
            double dHeight;
            if (refHeightAttribute != null && IFWMathHelper.TryConvertToDouble(refHeightAttribute.Value, out dHeight, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
            {
                refResourceModel.Height = dHeight;
            }

            XAttribute refLastModificationDateAttribute = refElement.Attribute("LastModificationDate");
            if (refLastModificationDateAttribute != null)
            {
                // DateTime.Parse uses the current culture, so the same file can yield a different
                // date or throw on a machine with another regional setting.
                refResourceModel.LastModificationDate = DateTime.Parse(refLastModificationDateAttribute.Value);
            }

            XAttribute refArchiveAttribute = refElement.Attribute("Archive");
            if (refArchiveAttribute != null)
            {
                refResourceModel.Archive = refArchiveAttribute.Value;
            }

            XAttribute refDefaultValueAttribute = refElement.Attribute("DefaultValue");
            // template-dependent default value
            XElement refDefaultValueElement = refElement.Element("DefaultValue");
            if (refDefaultValueAttribute != null)
            {
                refResourceModel.DefaultValue = DeserializePropertyValue(refDefaultValueAttribute.Value, false);
            }
            else if (refDefaultValueElement != null)
            {
                refResourceModel.DefaultValue = DeserializeResourceDefaultValue(refDefaultValueElement);
            }
            // Captured after both default-value sources are read: when neither the attribute nor
            // the element produced a value, the first successfully parsed Language value below
            // becomes the default.
            bool bSetDefaultValue = (refResourceModel.DefaultValue == null);

            XElement refInfosElement = refElement.Element("Infos");
            if (refInfosElement != null)
            {
                Dictionary<string, string> dico = new Dictionary<string, string>();
                // Dictionary.Add throws on a repeated child name, so two Infos children with the
                // same local name abort the resource.
                foreach (XElement ele in refInfosElement.Elements()) {
                    dico.Add(ele.Name.LocalName, ele.Value);
                }
                refResourceModel.Infos = dico;
            }
            #endregion

            // Languages
            foreach (XElement refLanguageElement in refElement.Elements("Language"))
            {
                try
                {
                    ResourceLanguageValueModel refValue = DeserializeResourceLanguageValue(refLanguageElement);
                    refResourceModel.AddLanguageValue(refValue.Name, refValue);
                    // by default, if there isn't any default value for the resource -> used the first found language value
                    if (bSetDefaultValue)
                    {
                        // Only the first successful language fills the default; bSetDefaultValue
                        // is cleared so later languages never overwrite it.
                        refResourceModel.DefaultValue = refValue.Value;
                        bSetDefaultValue = false;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Dependencies
            {
                XElement refDepElement = refElement.Element("Dependencies");
                if (refDepElement != null)
                {
                    foreach (XElement refDependencyElement in refDepElement.Elements())
                    {
                        try
                        {
                            ResourceDependencyModel refDependencyModel = DeserializeResourceDependency(refDependencyElement);
                            refResourceModel.Dependencies.Add(refDependencyModel);

                            // Manage embedded fonts
                            if (refResourceModel.Type == "font")
                            {
                                Uri dependencyUri = (refDependencyModel.URI.Data as Uri);
                                if (dependencyUri != null)
                                {
                                    IFWFontHelper.ExtractEmbeddedFont(dependencyUri.LocalPath);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Composer Extensions
            {
                if (refElement.Element("ComposerExtensions") != null)
                {
                    XElement refComposerExtensionsElement = refElement.Element("ComposerExtensions");
                    if (refComposerExtensionsElement != null)
                    {
                        foreach (XElement refComposerExtensionElement in refComposerExtensionsElement.Elements())
                        {
                            try
                            {
                                ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refComposerExtensionElement);
                                refResourceModel.ComposerExtensions.Add(refComposerExtensionModel);
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }

            }

            // Alternate Values
            {
                IEnumerable<XElement> refAlternateValues = refElement.Elements("Alternate");
                // Elements() never returns null, so with no Alternate children the loop simply
                // runs zero times.
                if (refAlternateValues != null)
                {
                    foreach (XElement refAlternatevalue in refAlternateValues)
                    {
                        try
                        {

                            ResourceAlternateValueModel refResourceAlternateValue = DeserializeResourceAlternate(refAlternatevalue);
                            refResourceModel.AddAlternateValue(refResourceAlternateValue);
                        }
                        catch (Exception )
                        {

                        }
                    }
                }
                

                // Templates associated to the resource model
                if (refElement.Element("Templates") != null)
                {
                    XElement refResourceTemplateElement = refElement.Element("Templates");
                    refResourceModel.Templates = DeserializeAssetTemplates(refResourceTemplateElement);
                }
            }
            
        }

        /// <summary>
        /// Look for defaul values in the resource
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        protected PropertyValueModel DeserializeResourceDefaultValue(XElement refElement)
        {
            // The DefaultValue element either wraps a Templates child or carries the value as
            // plain text; the text form is passed through DeserializePropertyValue.
            XElement refValueElement = refElement.Element("Templates");
            if (refValueElement != null)
            {
                // Element("Templates") already guarantees this name, so the logging branch below
                // cannot be reached from here; a null template collection falls through and
                // returns null.
                if (refValueElement.Name == "Templates")
                {
                    // Templates
                    TemplatesCollectionModel refModel = DeserializeAssetTemplates(refValueElement);

                    if (refModel != null)
                    {
                        TemplatesCollectionPropertyValueModel refValue = new TemplatesCollectionPropertyValueModel();
                        refValue.TemplatesCollection = refModel;

                        // Base
                        XNamespace xn = X_NAMESPACE;
                        // An xml:base-style attribute in X_NAMESPACE marks the templates as coming
                        // from an external file; without it they are treated as inline.
                        XAttribute refBaseAttribute = refValueElement.Attribute(xn + "base");
                        if (refBaseAttribute != null)
                        {
                            refValue.Base = refBaseAttribute.Value;
                            refValue.IsExternal = true;
                        }
                        else
                        {
                            refValue.IsExternal = false;
                        }

                        return refValue;
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(
                            ServicesLocator,
                            "[Deserializer.DeserializeResourceDefaultValue] Error while trying to parse " + refElement.Name + " item !"
                            , IFWLogPriority.High);
                }
            }
            else
            {
                return DeserializePropertyValue(refElement.Value, false);
            }

            return null;
        }

        /// <summary>
        /// Deserialize the given resourceLanguageValue
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ResourceLanguageValueModel object</returns>
        protected ResourceLanguageValueModel DeserializeResourceLanguageValue(XElement refElement)
        {
            // Only Language elements are accepted; any other name is logged as critical and
            // thrown, which FullfillResourceInfos swallows per element.
            if (refElement.Name == "Language")
            {
                ResourceLanguageValueModel refResourceLanguageValue = new ResourceLanguageValueModel()
                {
                    ServicesLocator = ServicesLocator
                };

                XElement refValueElement = refElement.Element("Templates");
                if (refValueElement != null)
                {
                    // Templates
                    TemplatesCollectionModel refModel = DeserializeAssetTemplates(refValueElement);

                    if (refModel != null)
                    {
                        TemplatesCollectionPropertyValueModel refValue = new TemplatesCollectionPropertyValueModel();
                        refValue.TemplatesCollection = refModel;

                        // Base
                        XNamespace xn = X_NAMESPACE;
                        XAttribute refBaseAttribute = refValueElement.Attribute(xn + "base");
                        if (refBaseAttribute != null)
                        {
                            refValue.Base = refBaseAttribute.Value;
                            refValue.IsExternal = true;
                        }
                        else
                        {
                            refValue.IsExternal = false;
                        }

                        refResourceLanguageValue.Value = refValue;
                    }
                }
                else
                {
                    // Without a Templates child the whole element text is the value, so nested
                    // text from any other child elements is concatenated into it.
                    refResourceLanguageValue.Value = DeserializePropertyValue(refElement.Value, false);
                }

                // Name
                XAttribute refNameAttribute = refElement.Attribute("Name");
                if (refNameAttribute != null)
                {
                    refResourceLanguageValue.Name = refNameAttribute.Value;

                    // Every language name met on any resource is recorded once in m_lstLanguages,
                    // which FinalizeResourceLanguageValue later turns into the available language
                    // list.
                    if (!m_lstLanguages.Contains(refResourceLanguageValue.Name))
                    {
                        m_lstLanguages.Add(refResourceLanguageValue.Name);
                    }
                }
                else
                {
                    string strError = "[Deserializer.DeserializeResourceLanguageValue] Missing 'Name' attribute !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    // The value is built before the Name check, so a nameless element is discarded
                    // after the work of parsing it.
                    throw new Exception(strError);
                }

                return refResourceLanguageValue;
            }
            else
            {
                string strError = "[Deserializer.DeserializeResourceLanguageValue] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Must run after all resources are read: it rebuilds AvailableLanguages from scratch,
        /// first the presentation language, then languages seen on resources, then one per external
        /// language file, so a language found in several places is added once in that order.
        /// </summary>
        protected void FinalizeResourceLanguageValue(bool mergeLanguageResources)
        {
            //------------------------------------
            // Finalisation langues
            //------------------------------------
            this.Presentation.AvailableLanguages = new Dictionary<string, LanguageModel>();

            if (!string.IsNullOrEmpty(this.Presentation.Language))
            {
                AddAvailableLanguage(this.Presentation.Language);
            }

            foreach (string strLanguage in m_lstLanguages)
            {
                AddAvailableLanguage(strLanguage);
            }

            // Get type.res files
            FileInfo[] arrrefLangFiles = ResourceLanguageHelper.GetLanguageFiles(this.ServicesLocator);
            if (arrrefLangFiles != null)
            {
                // External resources
                foreach (FileInfo refLangFile in arrrefLangFiles)
                {
                    string strLang = ResourceLanguageHelper.GetAssociatedLanguage(refLangFile);
                    AddAvailableLanguage(strLang);
                    // The language is registered before its file is read, so even a missing or
                    // empty file still appears as an available language.
                    DeserializeExternalResources(refLangFile.FullName, strLang);
                }
            }

            // Merge language resfiles
            if (mergeLanguageResources && this.Presentation.AvailableLanguages != null && this.Presentation.AvailableLanguages.Count == 1)
            {
                ReplaceLanguageResources();
            }
        }

        /// <summary>
        /// Deserialize resources files
        /// </summary>
        /// <param name="strXmlFileName">the resources file's name</param>
        /// <param name="lang">the language</param>
        public void DeserializeExternalResources(string strXmlFileName, string lang)
        {
            // A nonexistent file is skipped silently rather than reported.
            if (File.Exists(strXmlFileName))
            {
                // A null settings object makes XmlReader.Create use its defaults.
                XmlReaderSettings refXmlReaderSettings = null; // Have to set it to null for CAS 

                // Load the presentation
                XDocument refXDocument;
                using (XmlReader refXmlReader = XmlReader.Create(strXmlFileName, refXmlReaderSettings))
                {
                    refXDocument = XDocument.Load(refXmlReader);
                    refXmlReader.Close();
                }

                // Deserialize
                DeserializeExternalResourcesXML(refXDocument.Root, lang);
            }
        }

        /// <summary>
        /// Deserialize the given External Resource
        /// </summary>
        /// <param name="refElement">The XML element to deserialize</param>
        /// <param name="lang">the language</param>
        protected void DeserializeExternalResourcesXML(XElement refElement, string lang)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Resources")
                {
                    // Resources
                    foreach (XElement refResourceElement in refElement.Elements("Resource"))
                    {
                        try
                        {
                            // Key and Type default to empty strings, so a Resource without a Key
                            // is looked up and, if not found, created under the empty key.
                            string key = "";
                            string type = "";
                            string value = "";

                            XAttribute refResourceKeyAttribute = refResourceElement.Attribute("Key");
                            if (refResourceKeyAttribute != null)
                            {
                                key = refResourceKeyAttribute.Value;
                            }

                            XAttribute refResourceTypeAttribute = refResourceElement.Attribute("Type");
                            if (refResourceTypeAttribute != null)
                            {
                                type = refResourceTypeAttribute.Value;
                            }

                            value = refResourceElement.Value;

                            // Search for the resource
                            ResourceModel refResource = this.Presentation.GetResourceByKey(key);
                            if (refResource != null)
                            {
                                // The value from the main presentation file wins: an external
                                // value for a language the resource already has is only logged as
                                // a warning and discarded.
                                if (refResource.LanguageValues.Where(res => res.Name == lang).Count() == 0)
                                {
                                    // Set type
                                    refResource.Type = type;

                                    // Add external value
                                    refResource.AddLanguageValue(lang, new ResourceLanguageValueModel()
                                    {
                                        Name = lang,
                                        Value = DeserializePropertyValue(value, false),
                                        IsExternal = true,
                                        ServicesLocator = this.ServicesLocator
                                    });
                                }
                                else
                                {
                                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "The resource \"" + key + "\" already contains a value for the language \"" + lang + "\", the new value (" + value + ") will be ignored", IFWLogPriority.Medium);
                                }
                            }
                            else
                            {
                                // Create new resource
                                refResource = new ResourceModel();
                                refResource.Key = key;
                                refResource.Type = type;
                                refResource.IsExternal = true;

                                refResource.ServicesLocator = this.ServicesLocator;

                                // The text is deserialized twice so the default and the language
                                // value are separate objects and never share an instance.
                                refResource.DefaultValue = DeserializePropertyValue(value, false);

                                // Add new resource
                                refResource.AddLanguageValue(lang, new ResourceLanguageValueModel()
                                {
                                    Name = lang,
                                    Value = DeserializePropertyValue(value, false),
                                    IsExternal = true,
                                    ServicesLocator = this.ServicesLocator
                                });

                                this.Presentation.Resources.Add(refResource);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    string strError = "Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "Error can not parse a null reference !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }

        }


        /// <summary>
        /// Add language in the collection of available languages
        /// </summary>
        /// <param name="language"></param>
        protected void AddAvailableLanguage(string language)
        {
            // Repeated calls for the same language are no-ops, which keeps each language once
            // however many sources mention it.
            if (!Presentation.AvailableLanguages.ContainsKey(language))
            {
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Supported language " + language, IFWLogPriority.Medium);

                // External res models
                ResourceModel refResourceModel = new ResourceModel();
                refResourceModel.IsExternal = true;
                refResourceModel.Key = language;
                refResourceModel.Type = "string";
                refResourceModel.ServicesLocator = this.ServicesLocator;
                refResourceModel.DefaultValue = new ValuePropertyValueModel()
                {
                    ExplicitValue = language
                };
                Presentation.Resources.Add(refResourceModel);

                // In memory language model
                LanguageModel refLanguageModel = new LanguageModel();
                refLanguageModel.Name = refResourceModel;
                // LanguageModel.Name holds the resource itself, not the string, so labels follow
                // the resource mechanism.
                refLanguageModel.Flag = ResourceLanguageHelper.GetLanguageFlagUri(this.ServicesLocator, language);

                Presentation.AvailableLanguages.Add(language, refLanguageModel);
            }
        }

        /// <summary>
        /// Replace language resources
        /// </summary>
        protected void ReplaceLanguageResources()
        {
            // Layers
            if (Presentation.Layers != null)
            {
                foreach (var refChildren in this.Presentation.Layers)
                {
                    ReplaceLanguageResources(refChildren);
                }
            }

            // Spaces
            if (Presentation.Spaces != null)
            {
                foreach (SpaceModel refSpaceModel in this.Presentation.Spaces)
                {
                    foreach (var refChildren in refSpaceModel.Layers)
                    {
                        ReplaceLanguageResources(refChildren);
                    }
                }
            }
        }

        /// <summary>
        /// Replace language resources
        /// </summary>
        /// <param name="layer">A <see cref="CollectionModel"/> collection model</param>
        protected void ReplaceLanguageResources(CollectionModel layer)
        {
            // Children is only checked for null; Providers is what is iterated, so a null
            // Providers with non-null Children would throw.
            if (layer.Children != null)
            {
                foreach (var provider in layer.Providers)
                {
                    var providerVisual = provider as VisualCollectionItemProviderModel;
                    if (providerVisual != null)
                    {
                        var visual = providerVisual.Visual as AssetModel;
                        if (visual != null && visual.Properties != null)
                        {
                            foreach (var prop in visual.Properties)
                            {
                                // Only properties named exactly "Text" that reference a resource
                                // are replaced; other properties keep their resource reference.
                                if ("Text".Equals(prop.Name) && prop.Value is ResourcePropertyValueModel)
                                {
                                    var propRes = prop.Value as ResourcePropertyValueModel;
                                    // Each Text reference is replaced by a clone of the resource's
                                    // default value so assets no longer share one value instance;
                                    // a key with no matching resource, or a resource with no
                                    // default, throws here.
                                    var mainRes = this.Presentation.GetResourceByKey(propRes.ResourceName);

                                    prop.Value = mainRes.DefaultValue.Clone(ServicesLocator) as PropertyValueModel;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Sequences
        /// <summary>
        /// Deserialize the given sequence model
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        public SequenceModel DeserializeSequence(XElement refElement)
        {
            if(refElement != null)
            {
                if (refElement.Name == "Sequence")
                {
                    SequenceModel refSequenceModel = new SequenceModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // NameAttribute (optional)
                    XAttribute refNameAttribute = refElement.Attribute("Name");
                    if (refNameAttribute != null)
                    {
                        refSequenceModel.Name = refNameAttribute.Value;
                    }

                    // ComposerExtensions 
                    {
                        if (refElement.Element("ComposerExtensions") != null)
                        {
                            XElement refComposerExtensionsElement = refElement.Element("ComposerExtensions");
                            if (refComposerExtensionsElement != null)
                            {
                                foreach (XElement refComposerExtensionElement in refComposerExtensionsElement.Elements())
                                {
                                    try
                                    {
                                        ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refComposerExtensionElement);
                                        refSequenceModel.ComposerExtensions.Add(refComposerExtensionModel);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                        }

                    }

                    // Children
                    foreach (XElement refSequenceItemElement in refElement.Elements())
                    {
                        // ComposerExtensions was consumed above, so it is excluded here; any other
                        // child must be a Sequence or SpaceRef or loading fails.
                        if(refSequenceItemElement.Name != "ComposerExtensions")
                        {
                            // Unlike extensions, item errors are not caught, so one invalid child
                            // aborts the whole sequence and its callers.
                            SequenceItemModel refSequenceItemModel = DeserializeSequenceItem(refSequenceItemElement);
                            refSequenceModel.Items.Add(refSequenceItemModel);
                        }
                    }

                    return refSequenceModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeSequence] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeSequence] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }

            
         }

        /// <summary>
        /// Deserialize the given sequence item
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        private SequenceItemModel DeserializeSequenceItem(XElement refElement)
        {
            if (refElement.Name == "Sequence")
            {
                // Nested Sequence elements recurse, so sequences can nest to any depth the XML
                // gives.
                return DeserializeSequence(refElement);
            }
            else if (refElement.Name == "SpaceRef")
            {
                return DeserializeSpaceSequenceItem(refElement);
            }
            else
            {
                string strError = "[Deserializer.DeserializeSequenceItem] " + refElement.Name + " item is not a valid Sequence Item !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }
            
        }

        #endregion

        #region Parameters
        /// <summary>
        /// Deserialize the given Argument Parameters
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ArgumentParameterModel</returns>
        protected ArgumentParameterModel DeserializeArgumentParameter(XElement refElement)
        {
            XAttribute refAttribute = refElement.Attribute("ArgumentName");
            if (refAttribute != null)
            {
                return new ArgumentParameterModel()
                {
                    ArgumentName = refAttribute.Value
                };
            }
            else
            {
                string strError = "[Deserializer.DeserializeArgumentParameter] " + refElement.Name + " does not own the 'ArgumentName' attribute !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Deserialize the given Service Parameters
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ServiceParameterModel object</returns>
        protected ServiceParameterModel DeserializeServiceParameter(XElement refElement)
        {
            // "Parameter" is accepted as another name for ServiceValueParameter.
            if (refElement.Name == "ServiceValueParameter" || refElement.Name == "Parameter")
            {
                return DeserializeServiceValueParameter(refElement);
            }
            else if (refElement.Name == "ServiceArgumentParameter")
            {
                return DeserializeServiceArgumentParameter(refElement);
            }
            else if (refElement.Name == "ServiceSourceParameter")
            {
                return DeserializeServiceSourceParameter(refElement);
            }
            else
            {
                string strError = "[Deserializer.DeserializeServiceParameter] " + refElement.Name + " item is not a valid service parameter !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Fullfil the given service parameter
        /// </summary>
        /// <param name="refServiceParameterModel">A ParameterServiceModelRef</param>
        /// <param name="refElement">An XML Element to deserialize</param>
        protected void FullfillServiceParameterInfos(ServiceParameterModel refServiceParameterModel, XElement refElement)
        {
            if (refElement != null)
            {
                XAttribute refAttribute = refElement.Attribute("ParamName");
                if (refAttribute != null)
                {
                    refServiceParameterModel.ParamName = refAttribute.Value;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeServiceParameter] " + refElement.Name + " item has not ParamName attribute !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    throw new Exception(strError);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeServiceParameter] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeServiceParameter] can not deserialize a null reference !");
            }
        }

        /// <summary>
        /// Deserialize the given source parameter
        /// </summary>
        /// <param name="refElement">XML Element to derialize</param>
        /// <returns>A SourceParameterModel object</returns>
        protected SourceParameterModel DeserializeSourceParameter(XElement refElement)
        {
            // The element content is not read; every source parameter comes out empty.
            return new SourceParameterModel();
        }

        /// <summary>
        /// Deserialize the given Value Parameter
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ValueParameterModel object</returns>
        protected ValueParameterModel DeserializeValueParameter(XElement refElement)
        {
            XAttribute refAttribut = refElement.Attribute("Value");
            // The Value attribute takes precedence over child elements; an element with neither is
            // an error, and text content without child elements is not used.
            if (refAttribut != null)
            {
                return new ValueParameterModel()
                {
                    Value = DeserializePropertyValue(refAttribut.Value, false)
                };
            }
            else if (refElement.HasElements)
            {
                return new ValueParameterModel()
                {
                    Value = DeserializePropertyValue(refElement, false)
                };
            }
            else
            {
                string strError = "[Deserializer.DeserializeValueParameter] " + refElement.Name + " does not own the 'Value' attribute !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }
        }
        #endregion

        #region Layers Transitions

        /// <summary>
        /// Deserialize the given slide transition
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A SlideTransitionModel object</returns>
        protected SlideTransitionModel DeserializeSlideTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "SlideTransition")
                {
                    SlideTransitionModel refSlideTransitionModel = new SlideTransitionModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Shared transition attributes are filled first, then the slide-specific
                    // Direction.
                    FullfillTransitionInfos(refSlideTransitionModel, refElement);

                    // Direction (optional)
                    XAttribute refDirectionAttribute = refElement.Attribute("Direction");
                    if (refDirectionAttribute != null)
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown direction
                        // name instead of falling back to a default.
                        refSlideTransitionModel.Direction =
                            (DirectionEnumType)Enum.Parse(typeof(DirectionEnumType), refDirectionAttribute.Value)
                            ;
                    }

                    return refSlideTransitionModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeSlideTransition] " + refElement.Name + " item is not a Slide transition!";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeSlideTransition] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }

        }

        /// <summary>
        /// Deserialize the given change language action
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ChangeLanguageModel object</returns>
        protected ChangeLanguageModel DeserializeChangeLanguageAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ChangeLanguage")
                {
                    ChangeLanguageModel refChangeLanguageModel = new ChangeLanguageModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // LanguageAttribute (optional)
                    XAttribute refLanguageAttribute = refElement.Attribute("Language");
                    // Although labelled optional, a ChangeLanguage without a Language attribute is
                    // logged and thrown.
                    if (refLanguageAttribute != null)
                    {
                        // The language name is stored as written; it is not checked against
                        // AvailableLanguages here.
                        refChangeLanguageModel.Language = refLanguageAttribute.Value;
                    }
                    else
                    {
                        string strError = "[Deserializer.DeserializeChangeLanguageAction] No language attribute for <Language> element !";
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                        throw new Exception(strError);
                    }

                    return refChangeLanguageModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeChangeLanguageAction] " + refElement.Name + " item is not a ChangeLanguage action !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeChangeLanguageAction] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.High);
                throw new Exception(strError);
            }

        }
        #endregion

        #endregion
    }

    [CLSCompliant(false)]
    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region CrossFade

        protected CrossFadeTransitionModel DeserializeCrossFadeTransition(XElement refElement)
        {
            // Callers dispatch on the element name, so reaching the else branch means this method
            // was called directly with the wrong element.
            if (refElement.Name == "CrossFadeTransition")
            {
                CrossFadeTransitionModel crossFadeTransition = new CrossFadeTransitionModel() { ServicesLocator = this.ServicesLocator };
                FullfillTransitionInfos(crossFadeTransition, refElement);
                return crossFadeTransition;
            }
            else
            {
                string sError = "[Deserializer.DeserializeCrossFadeTransition] " + refElement.Name + " item is not a Cross fade transition!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        #endregion

        #region InvokeServiceAction

        /// <summary>
        /// Deserialize an InvokeService action (-> InvokeServiceModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <InvokeService Type="Order" Target="ProgramRef1">                      *
        /// *      <Parameters>                               *
        /// *          ...                                        *
        /// *      </Parameters>                                  *
        /// * </InvokeService>                                   *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of InvokeServiceModel.
        /// </returns>
        protected InvokeServiceModel DeserializeInvokeServiceAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "InvokeService")
                {
                    InvokeServiceModel invokeService = new InvokeServiceModel() { ServicesLocator = this.ServicesLocator };
                    // Target
                    XAttribute targetAttr = refElement.Attribute("Target");
                    if (targetAttr != null)
                    {
                        // Keep the raw name here as well as the XObject below. Only the XObject
                        // map is read when targets are resolved, after the whole presentation has
                        // been read.
                        m_mapInvokeServiceModelToTarget[invokeService] = targetAttr.Value;
                        // The attribute form is resolved later by name, through
                        // ParseInvokeServiceActionTargetName, because the target may be declared
                        // further down the document.
                        m_mapInvokeServiceModelToTargetXObject[invokeService] = targetAttr;
                    }
                    else
                    {
                        // When there is no Target attribute, a Target child element may hold a
                        // property value instead. With neither, the action is left without a
                        // target and is never revisited later.
                        var targetElement = refElement.Element("Target");
                        if (targetElement != null)
                        {
                            // No entry is made in the name map for the element form.
                            // FinalizeInvokeServiceActions tells the two forms apart by the
                            // XObject type.
                            m_mapInvokeServiceModelToTargetXObject[invokeService] = targetElement;
                        }
                    }
                    // PropertyPath
                    XAttribute propertyPathAttr = refElement.Attribute("PropertyPath");
                    if (propertyPathAttr != null)
                    {
                        invokeService.PropertyPath = propertyPathAttr.Value;
                    }
                    // Type
                    XAttribute typeAttr = refElement.Attribute("Type");
                    if (typeAttr != null)
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown value. That
                        // exception leaves this method without the error being logged.
                        invokeService.Type = (PartEnumType)Enum.Parse(typeof(PartEnumType), typeAttr.Value);
                    }
                    // Name
                    XAttribute nameAttr = refElement.Attribute("Name");
                    if (nameAttr != null)
                    {
                        invokeService.Name = nameAttr.Value;
                    }
                    // Parameters
                    foreach (XElement parameterXmlToken in refElement.Elements())
                    {
                        // Every child except Target is taken as a service parameter. This includes
                        // a Parameters wrapper element if one is present.
                        if (parameterXmlToken.Name != "Target")
                        {
                            // A parameter that fails to deserialize is skipped without logging, so
                            // one bad parameter does not lose the whole action.
                            try
                            {
                                ServiceParameterModel serviceParameter = DeserializeServiceParameter(parameterXmlToken);
                                invokeService.Parameters.Add(serviceParameter);
                            }
                            catch (Exception) { }
                        }
                    }

                    return invokeService;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeInvokeServiceAction] " + refElement.Name + " item is not a InvokeService action !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            // Reached only when refElement is null. Both typed branches above either return or
            // throw.
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeInvokeServiceAction] can not deserialize a null reference !", IFWLogPriority.High);
            throw new Exception("[Deserializer.DeserializeInvokeServiceAction] can not deserialize a null reference !");
        }

        /// <summary>
        /// Set the Target property for all referenced assets 
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeInvokeServiceActions()
        {
            // Runs after all screens and assets exist, so that name lookups can find things
            // declared after the action that refers to them.
            foreach (KeyValuePair<InvokeServiceModel, XObject> pair in m_mapInvokeServiceModelToTargetXObject)
            {
                InvokeServiceModel invokeServiceModel = pair.Key;
                XObject xObject = pair.Value;
                try
                {
                    // An attribute holds a name resolved against the presentation. An element
                    // holds a property value wrapped in a local target reference.
                    if (xObject is XAttribute)
                    {
                        invokeServiceModel.Target = ParseInvokeServiceActionTargetName(ServicesLocator, Presentation, (xObject as XAttribute).Value);
                    }
                    else if (xObject is XElement)
                    {
                        var targetProperty = DeserializePropertyValue(xObject as XElement, false);
                        invokeServiceModel.Target = new LocalTargetReferenceModel() { Target = targetProperty, ServicesLocator = ServicesLocator };
                    }
                    // An unresolved target is only a warning. The action is kept with a null
                    // Target.
                    if (invokeServiceModel.Target == null)
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Deserialiazer.FinalizeInvokeServiceActions] Unknown target '" + xObject.ToString() + "' for InvokeService action.", IFWLogPriority.High);
                    }
                }
                catch (Exception) { }
            }
        }

        #endregion

        #region NavigateAction

        /// <summary>
        /// Deserialize a Navigate action (-> NavigateModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Navigate Target="ProgramRef1"/>                      *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of NavigateModel.
        /// </returns>
        protected NavigateModel DeserializeNavigateAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Navigate")
                {
                    NavigateModel navigateModel = new NavigateModel() { ServicesLocator = this.ServicesLocator };

                    XAttribute typeAttr = refElement.Attribute("Type");
                    if (typeAttr != null)
                    {
                        navigateModel.Type = (NavigationType)Enum.Parse(typeof(NavigationType), typeAttr.Value);
                    }

                    // Target may be given either as an attribute or as a child element. A plain
                    // value is taken as a screen name, and any other property kind is used
                    // directly as the target.
                    var targetProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Target");

                    XAttribute remoteTarget = refElement.Attribute("RemoteTarget");

                    if (targetProperty != null)
                    {
                        // A Target is meaningful only for SpecificScreen navigation. For other
                        // types it is ignored with a warning rather than rejected.
                        if (navigateModel.Type == NavigationType.Normal)
                        {
                            // A literal screen name cannot be resolved yet, because the screen may
                            // appear later in the document. It is stored and resolved in
                            // FinalizeNavigateActions.
                            if (targetProperty is ValuePropertyValueModel)
                            {
                                //Target screen will be set when all screens have been deserialized
                                //To avoid case : an action is deserialized, and then referenced screen
                                this.m_mapNavigateModelToRequestedSpace[navigateModel] = (targetProperty as ValuePropertyValueModel).ExplicitValue;
                            }
                            else
                            {
                                navigateModel.Target = targetProperty;
                            }
                        }
                        else
                        {
                            var sMsg = "[Deserializer.DeserializeNavigateAction] Navigate action with Type '" + navigateModel.Type + "' shouldn't have a Target !";
                            IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, sMsg, IFWLogPriority.High);
                        }
                    }
                    else if (navigateModel.Type == NavigationType.Normal)
                    {
                        // A SpecificScreen navigation must have either a Target or a RemoteTarget.
                        // A RemoteTarget alone is enough.
                        if (remoteTarget == null || remoteTarget.Value == null)
                        {
                            var sError = "[Deserializer.DeserializeNavigateAction] Navigate action doesn't have any target !";
                            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                            throw new Exception(sError);
                        }
                    }
                    
                    if( remoteTarget != null)
                    {
                        navigateModel.RemoteTarget = remoteTarget.Value;
                    }
                    
                    // A Transition is used only when it wraps exactly one child element. With zero
                    // children or more than one, the transition is silently ignored.
                    if (refElement.Element("Transition") != null)
                    {
                        XElement transition = refElement.Element("Transition");
                        if (transition != null && transition.Elements().Count() == 1)
                        {
                            XElement transitionXmlToken = transition.Elements().First();

                            navigateModel.Transition = DeserializeTransition(transitionXmlToken);
                        }
                    }

                    return navigateModel;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeNavigateAction] " + refElement.Name + " item is not a Navigate action !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                var sError = "[Deserializer.DeserializeNavigateAction] can not deserialize a null reference !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Set the Target for all Navigate Actions 
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeNavigateActions()
        {
            foreach (KeyValuePair<NavigateModel, string> pair in m_mapNavigateModelToRequestedSpace)
            {
                NavigateModel navigateModel = pair.Key;
                string sRequestedSpaceKey = pair.Value;

                // Runs after all spaces are read. GetSpaceByName may find no match, which is
                // checked just below.
                navigateModel.SetTargetSpace(Presentation.GetSpaceByName(sRequestedSpaceKey));

                // An unknown screen name leaves Target null and only logs a warning. Compare
                // FinalizeSpaceSequenceItems, which throws in the same case.
                if (navigateModel.Target == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "[Deserialiazer.FinalizeNavigateActions] Unknown target '" + sRequestedSpaceKey + "' for Navigate action.", IFWLogPriority.High);
                }
            }
        }

        #endregion

        #region Action
        /// <summary>
        /// Deserialize an action (NavigateModel/InvokeServiceModel/ChangeLanguageModel/ExitModel/LaunchApplicationModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Navigate Target="ProgramRef1"/>                      *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of ActionModel.
        /// </returns>
        protected ActionModel DeserializeAction(XElement refElement)
        {
            // Dispatch is by element name. Each branch throws on a wrong name or a null element,
            // so action is non-null after the chain unless a branch returns null.
            ActionModel action = null;
            if (refElement.Name == "ActionsGroup")
                action = DeserializeActionsGroup(refElement);
            else if (refElement.Name == "Navigate")
                action = DeserializeNavigateAction(refElement);
            else if (refElement.Name == "InvokeService")
                action = DeserializeInvokeServiceAction(refElement);
            else if (refElement.Name == "ChangeLanguage")
                action = DeserializeChangeLanguageAction(refElement);
            else if (refElement.Name == "CreateAsset")
                action = DeserializeCreateAssetAction(refElement);
            else if (refElement.Name == "LaunchApplication")
                action = DeserializeLaunchApplicationAction(refElement);
            else if (refElement.Name == "CallUrl")
                action = DeserializeCallUrlAction(refElement);
            else if (refElement.Name == "FlipPresentation")
                action = DeserializeFlipPresentationAction(refElement);
            else if (refElement.Name == "Exit")
                action = DeserializeExitAction(refElement);
            else if (refElement.Name == "RemoteAction")
                action = DeserializeRemoteAction(refElement);
            else
            {
                // The unknown element name is not included in this message, unlike the other
                // errors in this class.
                string sError = "[Deserializer.DeserializeAction] Presentation item is not a valid action !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }

            // The delay is applied after the type-specific parsing, so it is read from the same
            // element whatever the action kind is.
            if (action != null) DeserializeActionDelay(refElement, action);
            
            return action;
        }

        protected ActionModel DeserializeActionsGroup(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ActionsGroup")
                {
                    ActionsGroupModel actionsGroup = new ActionsGroupModel();
                    actionsGroup.ServicesLocator = ServicesLocator;
                    // Every child must be an action. Unlike properties and attachments, a bad
                    // child here is not caught, so it makes the whole group fail.
                    foreach (XElement actionsXmlToken in refElement.Elements())
                    {
                        ActionModel action = DeserializeAction(actionsXmlToken);
                        actionsGroup.Actions.Add(action);
                    }
                    return actionsGroup;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeActionsGroup] " + refElement.Name + " token is not an actions group!";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializeActionsGroup] Error: can not parse a null element!", IFWLogPriority.High);
            throw new Exception("[Deserializer.DeserializeActionsGroup] Error: can not parse a null element!");
        }

        /// <summary>
        /// Deserialize the delay of the action (delay specified after the space animation) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// </param>
        protected void DeserializeActionDelay(XElement refElement,ActionModel action)
        {
            if (refElement != null && action !=null)
            {
                //DELAY
                PropertyValueModel delayProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Delay");
                // Delay is wrapped as a parameter so that it can hold any property value kind, not
                // only a literal.
                if (delayProperty != null) action.Delay = new ValueParameterModel()
                {
                    Value = delayProperty
                };
            }
        }

        #endregion

        #region Attachment
        /// <summary>
        /// Deserialize an attachment (EventTrigger/TimerTrigger/InactivityTrigger/UserActivityTrigger/GestureTrigger) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// </param>
        /// <returns>
        /// The corresponding instance of AttachmentModel.
        /// </returns>
        protected AttachmentModel DeserializeAttachment(XElement refElement)
        {
            // Triggers are the only attachment kinds. Any other element name throws, and
            // FullfillCompositeInfos catches that and skips the element.
            if (refElement.Name == "EventTrigger")
                return DeserializeEventTrigger(refElement);
            if (refElement.Name == "TimerTrigger")
                return DeserializeTimerTrigger(refElement);
            if (refElement.Name == "InactivityTrigger")
                return DeserializeInactivityTrigger(refElement);
            if (refElement.Name == "UserActivityTrigger")
                return DeserializeUserActivityTrigger(refElement);
            if (refElement.Name == "GestureTrigger")
                return DeserializeGestureTrigger(refElement);
            else
            {
                string sError = "[Deserializer.DeserializeAttachment] Presentation item is not a valid attachment !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        #endregion

        #region Composite
        /// <summary>
        /// Fullfill name and properties information on a composite (helper method used
        /// by the deserialization methods that are concerned by a composite structure).
        /// </summary>
        /// <param name="refCompositeModel">The CompositeModel instance to fullfill.</param>
        /// <param name="refElement">
        /// An XML element that holds the information about name and properties to aggregate.
        ///
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <CompositeToken Name="token1">   *
        /// *    <Properties>                  *
        /// * ...                              *
        /// *    </Properties>                 *
        /// * </CompositeToken>                *
        /// *..................................*
        /// </param>
        protected void FullfillCompositeInfos(CompositeModel refCompositeModel, XElement refElement)
        {
            if (refElement != null)
            {
                XAttribute nameAttr = refElement.Attribute("Name");
                if (nameAttr != null)
                {
                    refCompositeModel.Name = nameAttr.Value;
                }
                // Extensions, properties and attachments are each parsed item by item. A failing
                // item is dropped without logging, and the rest of the composite is still filled.
                if (refElement.Element("ComposerExtensions") != null)
                {
                    var extensions = refElement.Element("ComposerExtensions");
                    if (extensions != null)
                    {
                        foreach (var extension in extensions.Elements())
                        {
                            try
                            {
                                ComposerExtensionModel composerExtension = this.DeserializeComposerExtension(extension);
                                refCompositeModel.ComposerExtensions.Add(composerExtension);
                            }
                            catch (Exception) { }
                        }
                    }
                }
                XElement properties = refElement.Element("Properties");
                if (properties != null)
                {
                    foreach (XElement propertyXmlToken in properties.Elements())
                    {
                        try
                        {
                            PropertyModel property = DeserializeProperty(propertyXmlToken);
                            refCompositeModel.Properties.Add(property);
                        }
                        catch (Exception) { }
                    }
                }
                if (refElement.Element("Attachments") != null)
                {
                    var attachements = refElement.Element("Attachments");
                    if (attachements != null)
                    {
                        foreach (var attachment in attachements.Elements())
                        {
                            try
                            {
                                AttachmentModel att = this.DeserializeAttachment(attachment);
                                refCompositeModel.Attachments.Add(att);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }

        #endregion

        #region EventTrigger
        /// <summary>
        /// Deserialize an EventTrigger (-> EventTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <EventTrigger Source="Program2" EventType="Common" EventName="Selected" />   *
        /// * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of EventTriggerModel.
        /// </returns>
        protected EventTriggerModel DeserializeEventTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "EventTrigger")
                {
                    EventTriggerModel eventTrigger = new EventTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(eventTrigger, refElement);

                    // Source
                    var sourceProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Source");
                    // Source is optional. Without it, the trigger keeps whatever default Source
                    // the model has.
                    if( sourceProperty != null ) eventTrigger.Source = sourceProperty;
                    // EventType
                    XAttribute eventTypeAttr = refElement.Attribute("EventType");
                    if (eventTypeAttr != null)
                    {
                        eventTrigger.EventType = (PartEnumType)Enum.Parse(typeof(PartEnumType), eventTypeAttr.Value);
                    }
                    // EventName
                    XAttribute eventNameAttr = refElement.Attribute("EventName");
                    if (eventNameAttr != null)
                    {
                        eventTrigger.EventName = eventNameAttr.Value;
                    }

                    return eventTrigger;
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeEventTrigger] Presentation item is not an EventTrigger !", IFWLogPriority.High);
                    throw new Exception("[Deserializer.DeserializeEventTrigger] Presentation item is not an EventTrigger !");
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeEventTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeEventTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region InactivityTrigger
        /// <summary>
        /// Deserialize an InactivityTrigger (-> InactivityTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <InactivityTrigger TimeoutInSeconds="30" RepeatTimer="False" />   *
        /// * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of InactivityTriggerModel.
        /// </returns>
        protected InactivityTriggerModel DeserializeInactivityTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "InactivityTrigger")
                {
                    InactivityTriggerModel inactivityTrigger = new InactivityTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(inactivityTrigger, refElement);

                    // TimeoutInSeconds
                    var timeoutProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "TimeoutInSeconds");
                    if (timeoutProperty != null) inactivityTrigger.TimeoutInSeconds = timeoutProperty;
                    // RepeatTimer
                    XAttribute repeatTimerAttr = refElement.Attribute("RepeatTimer");
                    if (repeatTimerAttr != null)
                    {
                        // Boolean.Parse accepts only "True" or "False", in any case. Any other
                        // text throws, and the error is not logged here.
                        inactivityTrigger.RepeatTimer = Boolean.Parse(repeatTimerAttr.Value);
                    }

                    return inactivityTrigger;
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeInactivityTrigger] Presentation item is not a InactivityTrigger !", IFWLogPriority.High);
                    throw new Exception("[Deserializer.DeserializeInactivityTrigger] Presentation item is not a InactivityTrigger !");
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeInactivityTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeInactivityTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region Space
        /// <summary>
        /// Deserialize a space (-> SpaceModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Space Name="Space" AutoReset="False" BackgroundColor="#FFFFFFFF">   *
        /// *      <BackgroundAsset>                            *
        /// *        ...                                        *
        /// *      </BackgroundAsset>                           *
        /// *      <Layer>                                      *
        /// *        ...                                        *
        /// *      </Layer>                                     *
        /// *      <Templates>                                  *
        /// *        ...                                        *
        /// *      </Templates>                                 *
        /// * </Space>                                          *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of SpaceModel.
        /// </returns>
        public SpaceModel DeserializeSpace(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Space")
                {
                    SpaceModel space = new SpaceModel() { ServicesLocator = this.ServicesLocator };

                    // Visual info is filled first, so space.Name is available for the
                    // duplicate-templates message further down.
                    FullfillVisualInfos(space, refElement);
                   
                    // AutoReset
                    XAttribute autoResetAttr = refElement.Attribute("AutoReset");
                    if (autoResetAttr != null)
                    {
                        space.IsAutoResetEnabled = Boolean.Parse(autoResetAttr.Value);
                    }
                    // BackgroundColor
                    XAttribute backColorAttr = refElement.Attribute("BackgroundColor");
                    if (backColorAttr != null)
                    {
                        space.BackgroundColor = new IFWColor(backColorAttr.Value);
                    }
                    // BackgroundAsset
                    XElement backgroundAssetRef = refElement.Element("BackgroundAsset");
                    if (backgroundAssetRef != null)
                    {
                        AssetModel backgroundAsset = this.DeserializeAsset(backgroundAssetRef);
                        space.BackgroundAsset = backgroundAsset;
                    }
                    //LAYERS
                    foreach (var layerRef in refElement.Elements("Layer"))
                    {
                        // A layer that fails is dropped without logging, and the screen is still
                        // built with its other layers.
                        try
                        {
                            LayerModel layer = this.DeserializeLayer(layerRef);
                            space.Layers.Add(layer);
                        }
                        catch (Exception) { }
                    }
                    
                    
                    // Templates
                    XAttribute templatesAttr = refElement.Attribute("Templates");
                    // Templates may come from an attribute as a property value, from a child
                    // element, or from both.
                    if (templatesAttr != null)
                    {
                        space.Templates = DeserializePropertyValue(templatesAttr.Value, false);
                    }
                    XElement templates = refElement.Element("Templates");
                    if (templates != null)
                    {
                        // When both forms are present, the Templates element wins and overwrites
                        // the value taken from the attribute. This is logged at Medium priority.
                        if (space.Templates != null)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "The templates are defined twice in the screen " + space.Name + ", the resource templates will be ignored", IFWLogPriority.Medium);
                        }
                        space.Templates = new TemplatesCollectionPropertyValueModel() { TemplatesCollection = this.DeserializeAssetTemplates(refElement.Element("Templates")) };
                    }

                    return space;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeSpace] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                string sError = "[Deserializer.DeserializeSpace] Can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Deserialize an SpaceSequenceItem (-> SpaceSequenceItemModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <SpaceRef Name="Space1" />                        *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of SpaceSequenceItemModel.
        /// </returns>
        public SpaceSequenceItemModel DeserializeSpaceSequenceItem(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "SpaceRef")
                {
                    SpaceSequenceItemModel spaceSequenceItem = new SpaceSequenceItemModel() { ServicesLocator = this.ServicesLocator };

                    XAttribute SpaceNameRefAttr = refElement.Attribute("Name");
                    if (SpaceNameRefAttr != null)
                    {
                        // A Name reference is resolved after the whole presentation has been read,
                        // because the referenced space may come later in the document. The raw
                        // name is also kept on the item.
                        m_mapSpaceSequenceItemToReferencedSpace[spaceSequenceItem] = SpaceNameRefAttr.Value;
                        spaceSequenceItem.SpaceNameReference = SpaceNameRefAttr.Value;
                    }
                    else
                    {
                        // Without a Name attribute, the space is taken from a Space property
                        // value. Such an item is not revisited during finalization.
                        var refSpaceProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Space");
                        if (refSpaceProperty != null)
                        {
                            spaceSequenceItem.Space = refSpaceProperty;
                        }
                    }

                    return spaceSequenceItem;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeSpaceSequenceItem] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                string sError = "[Deserializer.DeserializeSpaceSequenceItem] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Set the Space for all SpaceSequenceItems
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeSpaceSequenceItems()
        {
            foreach (KeyValuePair<SpaceSequenceItemModel, string> pair in m_mapSpaceSequenceItemToReferencedSpace)
            {
                SpaceSequenceItemModel spaceSequenceItem = pair.Key;
                string spaceName = pair.Value;

                // Runs once all spaces exist. An unresolved name is fatal here, unlike a Navigate
                // target, which only gives a warning.
                spaceSequenceItem.SetSpace(Presentation.GetSpaceByName(spaceName));

                if (spaceSequenceItem.Space == null)
                {
                    string sError = "[Deserializer.FinalizeSpaceSequenceItems] Error while referencing a space in sequence. No space called '" + spaceName + "' was found !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
        }

        #endregion

        #region TimerTrigger
        /// <summary>
        /// Deserialize an TimerTrigger (-> TimerTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <TimerTrigger Interval="1000" NumberOfTicks="3">   *
        /// *      <Action>                                  *
        /// *          <Actions>                             *
        /// *            ...                                 *
        /// *          </Action>                             *
        /// * </TimerTrigger>                                *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of TimerTriggerModel.
        /// </returns>
        protected TimerTriggerModel DeserializeTimerTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "TimerTrigger")
                {
                    TimerTriggerModel timerTrigger = new TimerTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(timerTrigger, refElement);

                    // Interval
                    var intervalProperty = DeserializePropertyValueFromAttributeOrElement(refElement,"Interval");
                    if (intervalProperty != null)
                    {
                        timerTrigger.Interval = intervalProperty;
                    }                   
                    // NumberOfTicks
                    XAttribute numberOfTicksAttr = refElement.Attribute("NumberOfTicks");
                    if (numberOfTicksAttr != null)
                    {
                        // Int16.Parse throws on text that is not a number or is outside
                        // -32768..32767. The error propagates to the caller.
                        timerTrigger.NumberOfTicks = Int16.Parse(numberOfTicksAttr.Value);
                    }
                   

                    return timerTrigger;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeTimerTrigger] " + refElement.Name + " item is not a TimerTrigger !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeTimerTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeTimerTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region Transition
        protected TransitionModel DeserializeTransition(XElement refElement)
        {
            // Transition kinds are matched by exact element name. Any other name is logged and
            // then throws.
            if (refElement.Name == "SlideTransition")
            {
                return DeserializeSlideTransition(refElement);
            }
            else if (refElement.Name == "CrossFadeTransition")
            {
                return DeserializeCrossFadeTransition(refElement);
            }
            else if (refElement.Name == "BlackFadeTransition")
            {
                return DeserializeBlackFadeTransition(refElement);
            }
            else if (refElement.Name == "ZoomInTransition")
            {
                return DeserializeZoomInTransition(refElement);
            }
            else if (refElement.Name == "ZoomOutTransition")
            {
                return DeserializeZoomOutTransition(refElement);
            }
            else if (refElement.Name == "WipeTransition")
            {
                return DeserializeWipeTransition(refElement);
            }
            else if (refElement.Name == "CircularTransition")
            {
                return DeserializeCircularTransition(refElement);
            }
            else
            {
                string sError = "[Deserializer.DeserializeTransition] " + refElement.Name + " item is not a valid transition !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        protected void FullfillTransitionInfos(TransitionModel refTransitionModel, XElement refElement)
        {
            
            if (refElement != null)
            {
                XAttribute durationAttr = refElement.Attribute("Duration");
                if (durationAttr != null)
                {
                    // The Duration value is parsed as a TimeSpan using the invariant culture, so
                    // "00:00:01.5" is read as 1.5 seconds whatever the machine locale is. A plain
                    // "1000" would be read as 1000 days.
                    refTransitionModel.Duration = TimeSpan.Parse(durationAttr.Value, CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion
    }

	/// <summary>
	/// Desérialisation d'une pièce TelveFen dans un ensemble de modèle de données
	/// </summary>
	public partial class Deserializer : IIFWServicesClient, IDisposable
	{
		#region Properties

		public IIFWServicesLocator ServicesLocator { get; set; }

		public PresentationModel Presentation { get; protected set; }

		public ModelsMashupModel ModelsMashup { get; protected set; }

		public CMSModel CMSItemModel { get; protected set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Méthode de désérialisation d'un fichier en une pièce TelveFen
		/// </summary>
		/// <param name="strFileName">Chemin d'accès au fichier à désérialiser</param>
		/// <param name="mergeLanguageResources">Si le parser doit merger les langues des templates pour qu'il n'y ait qu'une seule langue,
		/// ce qui est requis par le player. C'est false dans le deltaphone pour garder les languages pour la desérialisation</param>
		/// <returns></returns>
		public PresentationModel DeserializeFile(String strFileName, bool mergeLanguageResources = true)
		{
			try
			{
				// The results and pending links of an earlier call are dropped. A Mashup or CMS root
				// leaves Presentation null and the method returns null. Those results are read
				// from ModelsMashup or CMSItemModel instead.
				Presentation = null;
				ModelsMashup = null;
				CMSItemModel = null;
				m_lstLanguages.Clear();
				m_mapRemoteActionToTarget.Clear();
				m_mapInvokeServiceModelToTarget.Clear();
				m_mapInvokeServiceModelToTargetXObject.Clear();
				m_mapNavigateModelToRequestedSpace.Clear();
				m_mapSpaceSequenceItemToReferencedSpace.Clear();
				m_mapResourcePropertyValueToResourceKey.Clear();
				m_mapSharedContractPropertyToContractName.Clear();
				m_mapExternalPropertyToExternalAssetName.Clear();
				m_mapVisualPropertyToVisualPath.Clear();
				m_mapCreateAssetModelToTarget.Clear();

				XmlReaderSettings xmlReaderSettings = GetXmlReaderSettings();
				XDocument document;

				using (XmlReader reader = XmlReader.Create(strFileName, xmlReaderSettings))
				{
					document = XDocument.Load(reader);
					reader.Close();
				}

				// The root element name picks the model to build. Any other root name builds
				// nothing, FinalizeDeserialisation then does nothing, and null is returned.
				if (document.Root.Name == "Presentation")
				{
					// The runtime service gets the project's folder and full path before parsing,
					// so anything resolved during parsing can see them. Without a locator or that
					// service, this step is skipped.
					if (ServicesLocator != null)
					{
						string strFilePath = Path.GetDirectoryName(strFileName);

						if (ServicesLocator.HasService<IIFWRuntimeService>())
						{
							IIFWRuntimeService runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
							runtimeService.RuntimeLocalPath = strFilePath;
							runtimeService.RuntimeFilePath = strFileName;
						}
					}

					Presentation = DeserializePresentation(document.Root);
					Presentation.ServicesLocator = ServicesLocator;
				}
				else if (document.Root.Name == "Mashup")
				{
					ModelsMashup = DeserializeModelsMashup(document.Root, true);
				}
				//External Media
				else if (document.Root.Name == "CMS")
				{
					CMSItemModel = DeserializeExternalCMSItem(document.Root);
				}

				// Links are resolved only after the whole tree is parsed, because a property value
				// may name a resource, contract or visual that appears later in the file.
				FinalizeDeserialisation(mergeLanguageResources);
			}
			catch (XmlSchemaValidationException xmlSchemaValidationException)
			{
				// Schema errors report the line and position, then the exception is rethrown so
				// the caller still sees the failure.
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
					"TelveFenPlayer file '" + strFileName + "' is invalid.\nError at line " + xmlSchemaValidationException.LineNumber +
					" position " + xmlSchemaValidationException.LinePosition + " : " + xmlSchemaValidationException.Message);

				throw;
			}
			catch (XmlException xmlException)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
				  "TelveFenPlayer file '" + strFileName + "' is invalid.\nError at line " + xmlException.LineNumber + " position " +
				  xmlException.LinePosition + " : " + xmlException.Message);

				throw;
			}
			catch (Exception e)
			{
				// Any other failure, including the old ApiNumber rejection and bad numeric or
				// boolean attributes, is logged and rethrown.
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while deserializing file. Error: " + e.Message, e);

				throw;
			}

			return Presentation;
		}

		/// <summary>
		/// This is the same flow as the file overload, but the XDocument comes already loaded from
		/// the signed project, and the path comes from its FilePath.
		/// </summary>
		public PresentationModel DeserializeFile(IFWSignedXml signedProject, bool mergeLanguageResources = true)
		{
			try
			{
				Presentation = null;
				ModelsMashup = null;
				CMSItemModel = null;
				m_lstLanguages.Clear();
				m_mapRemoteActionToTarget.Clear();
				m_mapInvokeServiceModelToTarget.Clear();
				m_mapInvokeServiceModelToTargetXObject.Clear();
				m_mapNavigateModelToRequestedSpace.Clear();
				m_mapSpaceSequenceItemToReferencedSpace.Clear();
				m_mapResourcePropertyValueToResourceKey.Clear();
				m_mapSharedContractPropertyToContractName.Clear();
				m_mapExternalPropertyToExternalAssetName.Clear();
				m_mapVisualPropertyToVisualPath.Clear();
				m_mapCreateAssetModelToTarget.Clear();

				GetXmlReaderSettings();

				XDocument document = signedProject.Document;

				if (document.Root.Name == "Presentation")
				{
					if (ServicesLocator != null)
					{
						string strFilePath = Path.GetDirectoryName(signedProject.FilePath);

						if (ServicesLocator.HasService<IIFWRuntimeService>())
						{
							IIFWRuntimeService runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
							runtimeService.RuntimeLocalPath = strFilePath;
							runtimeService.RuntimeFilePath = signedProject.FilePath;
						}
					}

					Presentation = DeserializePresentation(document.Root);
					Presentation.ServicesLocator = ServicesLocator;
				}
				else if (document.Root.Name == "Mashup")
				{
					ModelsMashup = DeserializeModelsMashup(document.Root, true);
				}
				//External Media
				else if (document.Root.Name == "CMS")
				{
					CMSItemModel = DeserializeExternalCMSItem(document.Root);
				}

				FinalizeDeserialisation(mergeLanguageResources);
			}
			catch (XmlSchemaValidationException xmlSchemaValidationException)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
					"TelveFenPlayer file '" + signedProject.FilePath + "' is invalid.\nError at line " + xmlSchemaValidationException.LineNumber +
					" position " + xmlSchemaValidationException.LinePosition + " : " + xmlSchemaValidationException.Message);

				throw;
			}
			catch (XmlException xmlException)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
				  "TelveFenPlayer file '" + signedProject.FilePath + "' is invalid.\nError at line " + xmlException.LineNumber + " position " +
				  xmlException.LinePosition + " : " + xmlException.Message);

				throw;
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while deserializing file. Error: " + e.Message, e);

				throw;
			}

			return Presentation;
		}

		/// <summary>
		/// Unlike the file overloads, errors here are logged and swallowed, so a caller only sees
		/// null or a partly filled model. The result is the first non-null of Presentation,
		/// ModelsMashup and CMSItemModel, in that order.
		/// </summary>
		public AbstractModel DeserializeString(String strXmlString, bool mergeLanguageResources = true)
		{
			try
			{
				// A reused deserializer drops the results and pending links of an earlier call, so
				// they are neither finalized again against this document nor returned.
				Presentation = null;
				ModelsMashup = null;
				CMSItemModel = null;
				m_lstLanguages.Clear();
				m_mapRemoteActionToTarget.Clear();
				m_mapInvokeServiceModelToTarget.Clear();
				m_mapInvokeServiceModelToTargetXObject.Clear();
				m_mapNavigateModelToRequestedSpace.Clear();
				m_mapSpaceSequenceItemToReferencedSpace.Clear();
				m_mapResourcePropertyValueToResourceKey.Clear();
				m_mapSharedContractPropertyToContractName.Clear();
				m_mapExternalPropertyToExternalAssetName.Clear();
				m_mapVisualPropertyToVisualPath.Clear();
				m_mapCreateAssetModelToTarget.Clear();

				var stringReader = new StringReader(strXmlString);

				GetXmlReaderSettings();
				var xmlReader = XmlReader.Create(stringReader);

				XDocument document = XDocument.Load(xmlReader);

				// No runtime paths are set here, because a string has no file location.
				if (document.Root.Name == "Presentation")
				{
					Presentation = DeserializePresentation(document.Root);
					Presentation.ServicesLocator = ServicesLocator;
				}
				else if (document.Root.Name == "Mashup")
				{
					ModelsMashup = DeserializeModelsMashup(document.Root, true);
				}
				//External Media
				else if (document.Root.Name == "CMS")
				{
					CMSItemModel = DeserializeExternalCMSItem(document.Root);
				}

				FinalizeDeserialisation(mergeLanguageResources);
			}
			catch (XmlSchemaValidationException xmlSchemaValidationException)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
				  "TelveFenPlayer deserialize string failed.\nError at line " + xmlSchemaValidationException.LineNumber + " position " +
				  xmlSchemaValidationException.LinePosition + " : " + xmlSchemaValidationException.Message);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while deserializing file. Error: " + e.Message);
			}

			if (Presentation != null)
			{
				return Presentation;
			}
			if (ModelsMashup != null)
			{
				return ModelsMashup;
			}
			if (CMSItemModel != null)
			{
				return CMSItemModel;
			}
			return null;
		}

		#endregion

		#region IDispose implementation

		/// <summary>
		/// Dispose only drops the Presentation reference. ModelsMashup and CMSItemModel are kept.
		/// </summary>
		public void Dispose()
		{
			Presentation = null;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The schema is read from a manifest resource embedded in this assembly. If that resource
		/// is missing, default reader settings are returned.
		/// </summary>
		public virtual XmlReaderSettings GetXmlReaderSettings()
		{
			var xmlReaderSettings = new XmlReaderSettings();

			Stream xsdFileStream =
				typeof(Deserializer).Assembly.GetManifestResourceStream("SellaNex.Presentation.Model.Xsd.TelveFenPlayer.xsd");

			if (xsdFileStream != null)
			{
				XmlReader schemaReader = XmlReader.Create(xsdFileStream);

				xmlReaderSettings.Schemas.Add(null, schemaReader);
				xmlReaderSettings.ValidationType = ValidationType.None;
			}

			return xmlReaderSettings;
		}

		/// <summary>
		/// The steps run in a fixed order, and property values are linked last. Resource language
		/// merging applies only to a Presentation root. A CMS root only finalizes its external
		/// resources.
		/// </summary>
		protected void FinalizeDeserialisation(bool mergeLanguageResources)
		{
			if (Presentation != null)
			{
				// When mergeLanguageResources is false, template languages are kept separate
				// instead of being merged into a single language.
				FinalizeResourceLanguageValue(mergeLanguageResources);
				FinalizeNavigateActions();
				FinalizeSpaceSequenceItems();
				FinalizeInvokeServiceActions();
				FinalizeCreateAssetAction();
				FinalizeRemoteActions();
				// Resources, contracts, external assets and visuals must all be in the model
				// before these links are resolved.
				FinalizePropertyValues();
			}
			else if (ModelsMashup != null)
			{
				FinalizeNavigateActions();
				FinalizeSpaceSequenceItems();
				FinalizeInvokeServiceActions();
				FinalizeCreateAssetAction();
				FinalizeRemoteActions();
				FinalizePropertyValues();
			}
			//External Media
			else if (CMSItemModel != null)
			{
				FinalizeExternalCMSResources(CMSItemModel);
			}
		}

		/// <summary>
		/// Méthode de désérialisation de fichier ffl présentation.ffl
		/// </summary>
		/// <param name="refElement">Le noeud de départ de la pièce</param>
		/// <returns>Le PiecePresentationDataModel correspondant à la pièce désérialisée</returns>
		protected PresentationModel DeserializePresentation(XElement refElement)
		{
			// A null element or a root with the wrong name is logged and then thrown, never
			// returned as null.
			if (refElement != null)
			{
				if (refElement.Name == "Presentation")
				{
					var refPresentationDataModel = new PresentationModel { ServicesLocator = ServicesLocator };

					if (refElement.Attribute("ApiNumber") != null)
					{
						// int.Parse throws on a non-numeric value, which aborts the whole load.
						// Values below 5 are rejected on purpose, with a message telling the user
						// how to upgrade the file. A missing attribute is treated as 5 and logged
						// as a low-priority warning.
						refPresentationDataModel.ApiNumber = int.Parse(refElement.Attribute("ApiNumber").Value);

						if (refPresentationDataModel.ApiNumber < 5)
						{
							throw new Exception("IFX File not valid anymore. Before you can load in in this version of TelveFen Composer,Please download and use TelveFen 4.8, load your file to update it, and save it.");
						}
					}
					else
					{
						IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "No API Number defined : assuming 5...", IFWLogPriority.Low);
						refPresentationDataModel.ApiNumber = 5;
					}

					// on appelle la désérialisation du composite visuel de base
					FullfillVisualInfos(refPresentationDataModel, refElement);

					XAttribute refXAttributeId = refElement.Attribute("Id");

					if (refXAttributeId != null)
					{
						refPresentationDataModel.Id = refXAttributeId.Value;
					}

					XAttribute refXAttributeOriginalId = refElement.Attribute("OriginalId");

					if (refXAttributeOriginalId != null)
					{
						refPresentationDataModel.OriginalId = refXAttributeOriginalId.Value;
					}

					XAttribute refXAttributeDataPath = refElement.Attribute("DataPath");

					if (refXAttributeDataPath != null)
					{
						refPresentationDataModel.DataPath = refXAttributeDataPath.Value;
					}

					XAttribute refXAttributeKeyboardLanguage = refElement.Attribute("KeyboardLanguage");

					IFWKeyboardLanguage keyboardLanguage;

					// An unknown keyboard language value is ignored, and the model keeps its
					// default.
					if (refXAttributeKeyboardLanguage != null && Enum.TryParse(refXAttributeKeyboardLanguage.Value, out keyboardLanguage))
					{
						refPresentationDataModel.KeyboardLanguage = keyboardLanguage;
					}

					XAttribute refXAttributeLanguage = refElement.Attribute("Language");

					if (refXAttributeLanguage != null)
					{
						refPresentationDataModel.Language = refXAttributeLanguage.Value;
					}

					XAttribute refXAttributeWidth = refElement.Attribute("Width");

					if (refXAttributeWidth != null)
					{
						// Width and Height use int.Parse, so a malformed value throws and fails
						// the whole load rather than only this field.
						refPresentationDataModel.Width = int.Parse(refXAttributeWidth.Value);
					}

					XAttribute refXAttributeHeight = refElement.Attribute("Height");

					if (refXAttributeHeight != null)
					{
						refPresentationDataModel.Height = int.Parse(refXAttributeHeight.Value);
					}

					XAttribute dataSetsFileRef = refElement.Attribute("DataSetsFile");

					if (dataSetsFileRef != null)
					{
						refPresentationDataModel.DataSetsFile = dataSetsFileRef.Value;
					}

					var showLoadingIndicatorRef = refElement.Attribute("ShowLoadingIndicator");
					if (showLoadingIndicatorRef != null)
					{
						// bool.Parse accepts only "true" or "false", in any letter case. Any other
						// text throws and aborts loading.
						refPresentationDataModel.ShowLoadingIndicator = bool.Parse(showLoadingIndicatorRef.Value);
					}

					var loadingIndicatorStyleRef = refElement.Attribute("LoadingIndicatorStyle");
					if (loadingIndicatorStyleRef != null)
					{
						refPresentationDataModel.LoadingIndicatorStyle = loadingIndicatorStyleRef.Value;
					}

					XAttribute navigateWithKeyboardEnabledRef = refElement.Attribute("NavigateWithKeyboardEnabled");
					if (navigateWithKeyboardEnabledRef != null)
					{
						refPresentationDataModel.NavigateWithKeyboardEnabled = bool.Parse(navigateWithKeyboardEnabledRef.Value);
					}


					// récupération ciblage Plateforme
					var refPlatformAttribute = refElement.Attribute("Platform");
					if (refPlatformAttribute != null)
					{
						// Matching is case-sensitive. Any unlisted value, including "Windows" with
						// a capital letter, falls back to Platform.windows. If the attribute is
						// missing, the model's default is kept.
						switch (refPlatformAttribute.Value)
						{
							case "windows":
								refPresentationDataModel.Platform = Platform.windows;
								break;
							case "android":
								refPresentationDataModel.Platform = Platform.android;
								break;
							case "ios":
								refPresentationDataModel.Platform = Platform.ios;
								break;
							case "sssp":
								refPresentationDataModel.Platform = Platform.sssp;
								break;
							default:
								refPresentationDataModel.Platform = Platform.windows;
								break;
						}
					}


					IEnumerable<XElement> refCMSList = refElement.Elements("CMS");
					if (refCMSList != null)
					{
						foreach (XElement refXmlCms in refCMSList)
						{
							// Each item is parsed in its own try block, so a broken item is
							// silently dropped and the rest still load. The same rule applies to
							// layers, spaces, contracts, converters, external assets and resources
							// below.
							try
							{
								CMSModel cmsModel = DeserializeCMSItem(refXmlCms);
								refPresentationDataModel.CMSItems.Add(cmsModel);
							}
							catch (Exception)
							{

							}
						}
					}

					// Récupération des layers
					XElement refLayers = refElement.Element("Layers");

					if (refLayers != null)
					{
						foreach (XElement refXmlLayer in refLayers.Elements())
						{
							try
							{
								LayerModel refLayerDataModel = DeserializeLayer(refXmlLayer);
								refPresentationDataModel.Layers.Add(refLayerDataModel);
							}
							catch (Exception)
							{
							}
						}
					}

					// Récupération des espaces
					XElement refSpaces = refElement.Element("Spaces");

					if (refSpaces != null)
					{
						foreach (XElement refXmlSpace in refSpaces.Elements())
						{
							try
							{
								SpaceModel spaceModel = DeserializeSpace(refXmlSpace);
								refPresentationDataModel.Spaces.Add(spaceModel);
							}
							catch (Exception)
							{
							}
						}
					}

					// Récupération des contrats
					XElement refContracts = refElement.Element("SharedContracts");

					if (refContracts != null)
					{
						foreach (XElement refXmlContract in refContracts.Elements())
						{
							try
							{
								ContractModel refContractModel = DeserializeContract(refXmlContract);
								refPresentationDataModel.Contracts.Add(refContractModel);
							}
							catch (Exception)
							{
							}
						}
					}

					// External Converters
					XElement refConverters = refElement.Element("Converters");
					if (refConverters != null)
					{
						foreach (XElement refXmlConverters in refConverters.Elements())
						{
							try
							{
								ExternalConvertersModel refExternalConvertersModel =
									DeserializeExternalConverters(refXmlConverters);
								refPresentationDataModel.Converters.Add(refExternalConvertersModel);
							}
							catch (Exception)
							{
							}
						}
					}

					// External Assets
					XElement refExternalAssets = refElement.Element("ExternalAssets");
					if (refExternalAssets != null)
					{
						foreach (XElement refXmlExternalAsset in refExternalAssets.Elements())
						{
							try
							{
								ExternalAssetModel refExternalAssetModel = DeserializeExternalAsset(refXmlExternalAsset);
								refPresentationDataModel.ExternalAssets.Add(refExternalAssetModel);
							}
							catch (Exception)
							{
							}
						}
					}

					// Récupération des resources
					XElement refResources = refElement.Element("Resources");
					// The font session must be opened before resources are parsed, because font
					// resources are collected during that pass. It is finalized right after them,
					// and the number of available fonts is logged.
					IFWFontHelper.InitializeNewFontSession();
					if (refResources != null)
					{
						foreach (XElement refXmlResource in refResources.Elements())
						{
							try
							{
								ResourceModel refResourceModel = DeserializeResource(refXmlResource);
								refPresentationDataModel.Resources.Add(refResourceModel);
							}
							catch (Exception)
							{
							}
						}
					}
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Finalize fonts extraction.");
					IFWFontHelper.FinalizeFontsExtraction();
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, IFWFontHelper.AvailableFonts.Count + " available fonts");
					// Default CMS resources are refreshed only once both CMS items and resources
					// are loaded.
					refPresentationDataModel.RefreshDefaultCMSResources();

					// Récupération du Sequence
					XElement refXmlSequence = refElement.Element("Sequence");
					if (refXmlSequence != null)
					{
						// The sequence is read after spaces, so it can refer to them.
						refPresentationDataModel.Sequence = DeserializeSequence(refElement.Element("Sequence"));
					}

					//Récupération des AssetTemplates
					XAttribute templatesXmlAttribute = refElement.Attribute("Templates");
					if (templatesXmlAttribute != null)
					{
						// Templates can come from a property value in an attribute or from a
						// Templates element. When both exist, the element wins and a low-priority
						// error is logged.
						refPresentationDataModel.Templates = DeserializePropertyValue(templatesXmlAttribute.Value, false);
					}

					XElement templatesCollectionElement = refElement.Element("Templates");
					if (templatesCollectionElement != null)
					{
						if (refPresentationDataModel.Templates != null)
						{
							IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
								"The templates are defined twice in the presentation, the resource templates will be ignored", IFWLogPriority.Low);
						}

						refPresentationDataModel.Templates = new TemplatesCollectionPropertyValueModel
						{
							TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates"))
						};
					}

					// récupération du StartUpSpace
					if (refElement.Attribute("StartUpSpaceName") != null)
					{
						String startUpSpaceName = refElement.Attribute("StartUpSpaceName").Value;
						// The start-up space is looked up by name after all spaces are loaded. A
						// space that failed to parse cannot be found here.
						refPresentationDataModel.StartUpSpace = refPresentationDataModel.GetSpaceByName(startUpSpaceName);
					}

					// récupération de la date de publication
					XAttribute lastModificationDateXmlAttribute = refElement.Attribute("LastModificationDate");
					if (lastModificationDateXmlAttribute != null)
					{
						// DateTime.Parse uses the current culture, so the accepted formats depend
						// on the machine running the load. A malformed value throws.
						refPresentationDataModel.LastModificationDate = DateTime.Parse(lastModificationDateXmlAttribute.Value);
					}

					// récupération de l'emplacement du snapshot
					XAttribute snapshotPathXmlAttribute = refElement.Attribute("SnapshotPath");
					if (snapshotPathXmlAttribute != null)
					{
						refPresentationDataModel.SnapshotPath = snapshotPathXmlAttribute.Value;
					}

					return refPresentationDataModel;
				}
				else
				{
					var strError = "[Deserializer.DeserializePresentation] Error while trying to parse " + refElement.Name + " item !";
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
					throw new Exception(strError);
				}
			}
			IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "[Deserializer.DeserializePresentation] Can not deserialize a null reference !");
			throw new Exception("[Deserializer.DeserializePresentation] Can not deserialize a null reference !");
		}


		/// <summary>
		/// Méthode de désérialisation d'un ZoomInTransitionModel
		/// </summary>
		/// <param name="refElement">Noeud xml à désérialiser</param>
		/// <returns>ZoomInTransitionModel correspondant</returns>
		protected ZoomInTransitionModel DeserializeZoomInTransition(XElement refElement)
		{
			// Any other element name is logged and thrown instead of being converted.
			if (refElement.Name == "ZoomInTransition")
			{
				var refZoomInTransitionModel = new ZoomInTransitionModel { ServicesLocator = ServicesLocator };
				FullfillTransitionInfos(refZoomInTransitionModel, refElement);

				return refZoomInTransitionModel;
			}

			var strError = "[Deserializer.DeserializeZoomInTransition] " + refElement.Name + " item is not a Zoom in transition!";
			IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
			throw new Exception(strError);
		}

		/// <summary>
		/// The four maps are filled while parsing. Each entry pairs a property value with the key
		/// or path it refers to. When both a Presentation and a ModelsMashup are set, the
		/// Presentation is the one searched. An unresolved link is logged, not thrown, and its
		/// Resource or Composite stays null.
		/// </summary>
		protected void FinalizePropertyValues()
		{
			foreach (KeyValuePair<ResourcePropertyValueModel, string> pair in m_mapResourcePropertyValueToResourceKey)
			{
				ResourcePropertyValueModel resValue = pair.Key;
				string resKey = pair.Value;

				if (Presentation != null)
				{
					resValue.Resource = Presentation.GetResourceByKey(resKey);
				}
				else if (ModelsMashup != null)
				{
					resValue.Resource = ModelsMashup.GetResourceByKey(resKey);
				}

				if (resValue.Resource == null)
				{
					string strError = "[Deserializer.FinalizePropertyValues] " + resKey + " is not a known resource !";
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
				}

			}

			foreach (KeyValuePair<SharedContractPropertyValueModel, string> pair in m_mapSharedContractPropertyToContractName)
			{
				SharedContractPropertyValueModel contractValue = pair.Key;
				string contractName = pair.Value;

				string remainingPath;

				if (Presentation != null)
				{
					// The path is split into the composite it reaches and the part left over,
					// which becomes the property path inside that composite. The "as" cast leaves
					// Composite null when the path reaches something that is not a contract, and
					// that case is logged like an unknown name.
					contractValue.Composite = Presentation.GetCompositeByPath(contractName, out remainingPath) as ContractModel;
					contractValue.PropertyPath = remainingPath;
				}
				else if (ModelsMashup != null)
				{
					contractValue.Composite = ModelsMashup.GetCompositeByPath(contractName, out remainingPath) as ContractModel;
					contractValue.PropertyPath = remainingPath;
				}
				if (contractValue.Composite == null)
				{
					string strError = "[Deserializer.FinalizePropertyValues] " + contractName + " is not a known SharedContract !";
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
				}
			}

			foreach (KeyValuePair<ExternalAssetPropertyValueModel, string> pair in m_mapExternalPropertyToExternalAssetName)
			{
				ExternalAssetPropertyValueModel eaValue = pair.Key;
				string eaName = pair.Value;

				string remainingPath;
				if (Presentation != null)
				{
					// As with contracts, a path that reaches a composite which is not an external
					// asset counts as unknown.
					eaValue.Composite = Presentation.GetCompositeByPath(eaName, out remainingPath) as ExternalAssetModel;
					eaValue.PropertyPath = remainingPath;
				}
				else if (ModelsMashup != null)
				{
					eaValue.Composite = ModelsMashup.GetCompositeByPath(eaName, out remainingPath) as ExternalAssetModel;
					eaValue.PropertyPath = remainingPath;
				}

				if (eaValue.Composite == null)
				{
					string strError = "[Deserializer.FinalizePropertyValues] " + eaName + " is not a known ExternalAsset !";
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
				}
			}

			foreach (KeyValuePair<VisualPropertyValueModel, string> pair in m_mapVisualPropertyToVisualPath)
			{
				VisualPropertyValueModel eaValue = pair.Key;
				string eaName = pair.Value;

				string remainingPath;

				if (Presentation != null)
				{
					// As with contracts, a path that reaches a composite which is not a visual
					// counts as unknown.
					eaValue.Composite = Presentation.GetCompositeByPath(eaName, out remainingPath) as VisualModel;
					eaValue.PropertyPath = remainingPath;
				}
				else if (ModelsMashup != null)
				{
					eaValue.Composite = ModelsMashup.GetCompositeByPath(eaName, out remainingPath) as VisualModel;
					eaValue.PropertyPath = remainingPath;
				}

				if (eaValue.Composite == null)
				{
					string strError = "[Deserializer.FinalizePropertyValues] " + eaName + " is not a known Visual !";
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError);
				}
			}
		}

		/// <summary>
		/// Composer extensions are read first. In the child loop, every element except Conditions
		/// and ComposerExtensions is treated as an action, in document order. Children that fail to
		/// parse are skipped.
		/// </summary>
		protected void FullfillTriggerInfos(TriggerModel refTriggerModel, XElement refElement)
		{
			if (refElement != null)
			{
				XAttribute refName = refElement.Attribute("Name");

				if (refName != null)
				{
					refTriggerModel.Name = refName.Value;
				}

				if (refElement.Element("ComposerExtensions") != null)
				{
					XElement refXElementComposerExtensions = refElement.Element("ComposerExtensions");
					if (refXElementComposerExtensions != null)
						foreach (XElement refXElementComposerExtension in refXElementComposerExtensions.Elements())
						{
							try
							{
								var composerExtension = DeserializeComposerExtension(refXElementComposerExtension);

								refTriggerModel.ComposerExtensions.Add(composerExtension);
							}
							catch (Exception)
							{
							}
						}
				}

				// on parcourt les enfants
				foreach (XElement refChildElement in refElement.Elements())
				{
					try
					{
						if (refChildElement.Name == "Conditions")
						{
							// If several Conditions elements exist, the last one replaces the
							// earlier ones.
							refTriggerModel.ConditionsList = DeserializeConditions(refChildElement);
						}
						else if (refChildElement.Name != "ComposerExtensions")
						{
							var actionModel = DeserializeAction(refChildElement);
							refTriggerModel.Actions.Add(actionModel);
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// The composite fields are filled before Visual and Style, so those two attributes take
		/// their values from this element as given. A null element leaves the model unchanged.
		/// </summary>
		protected void FullfillVisualInfos(VisualModel refVisualModel, XElement refElement)
		{
			if (refElement != null)
			{
				// on appelle la désérialisation du composite visuel de base
				FullfillCompositeInfos(refVisualModel, refElement);

				XAttribute refXAttributeVisual = refElement.Attribute("Visual");

				if (refXAttributeVisual != null)
				{
					refVisualModel.Visual = refXAttributeVisual.Value;
				}

				XAttribute refXAttributeStyle = refElement.Attribute("Style");

				if (refXAttributeStyle != null)
				{
					refVisualModel.Style = refXAttributeStyle.Value;
				}
			}
		}

		#endregion
	}

    /// <summary>
    /// Process definition deserialization
    /// </summary>
    public partial class Deserializer : IIFWServicesClient, System.IDisposable
    {
        #region Instance variables

        protected Dictionary<RemoteActionModel, string> m_mapRemoteActionToTarget = new Dictionary<RemoteActionModel, string>();
        protected List<string> m_lstLanguages = new List<string>();
        protected Dictionary<InvokeServiceModel, string> m_mapInvokeServiceModelToTarget = new Dictionary<InvokeServiceModel, string>();
        protected Dictionary<InvokeServiceModel, XObject> m_mapInvokeServiceModelToTargetXObject = new Dictionary<InvokeServiceModel, XObject>();
        protected Dictionary<NavigateModel, string> m_mapNavigateModelToRequestedSpace = new Dictionary<NavigateModel, string>();
        protected Dictionary<SpaceSequenceItemModel, string> m_mapSpaceSequenceItemToReferencedSpace = new Dictionary<SpaceSequenceItemModel, string>();
        protected Dictionary<ResourcePropertyValueModel, string> m_mapResourcePropertyValueToResourceKey = new Dictionary<ResourcePropertyValueModel, string>();
        protected Dictionary<SharedContractPropertyValueModel, string> m_mapSharedContractPropertyToContractName = new Dictionary<SharedContractPropertyValueModel, string>();
        protected Dictionary<ExternalAssetPropertyValueModel, string> m_mapExternalPropertyToExternalAssetName = new Dictionary<ExternalAssetPropertyValueModel, string>();
        protected Dictionary<VisualPropertyValueModel, string> m_mapVisualPropertyToVisualPath = new Dictionary<VisualPropertyValueModel, string>();
        protected Dictionary<CreateAssetModel, string> m_mapCreateAssetModelToTarget = new Dictionary<CreateAssetModel, string>();

        private static readonly Dictionary<string, string> c_GestureToEvent = new Dictionary<string, string>()
        {
            { "rfidtagdetected", "RFIDTagDetected" },
            { "rfidtaglost", "RFIDTagLost" },
            { "visualtagdown", "VisualTagDown" },
            { "visualtagmove", "VisualTagMove" },
            { "visualtagup", "VisualTagUp" }
        };
        #endregion

        #region Instance methods

        protected CreateAssetModel DeserializeCreateAssetAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CreateAsset")
                {
                    CreateAssetModel refModel = new CreateAssetModel() { ServicesLocator = ServicesLocator };
                    XAttribute targetAttribute = refElement.Attribute("Target");
                    if (targetAttribute != null) m_mapCreateAssetModelToTarget[refModel] = targetAttribute.Value;
                    return refModel;
                }
                string strError = "[Deserializer.DeserializeCreateAssetAction] " + refElement.Name + " item is not a CreateAsset action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.Medium);
                throw new Exception(strError);
            }
            else
            {
                string strError = "[Deserializer.DeserializeCreateAssetAction] can not deserialize a null reference !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.Medium);
                throw new Exception(strError);
            }
        }

        protected void FinalizeCreateAssetAction()
        {
            foreach (KeyValuePair<CreateAssetModel, string> refPair in m_mapCreateAssetModelToTarget)
            {
                CreateAssetModel refAction = refPair.Key;
                string strTarget = refPair.Value;
                PropertyValueModel refTarget = DeserializePropertyValue(strTarget, true);
                refAction.Target = refTarget;
                if (refAction.Target == null) IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Deserialiazer.FinalizeCreateAssetAction] Unknown target '" + strTarget + "' for CreateAsset action.", IFWLogPriority.Medium);
            }
        }

        #endregion
    }

    /// <summary>
    /// Display language related utility methods
    /// </summary>
    public class ResourceLanguageHelper
    {
        private const string OLD_LANGUAGES_DIRECTORY = "\\Language\\";
        private const string LANGUAGE_FILE_ROOT = "Language_";
        public const string TEXT_PROPERTY = "Text";

        /// <summary>
        /// Return the list of language file paths that were found in the
        /// language directory.
        /// </summary>
        /// <returns>List of language file paths</returns>
        public static FileInfo[] GetLanguageFiles(IIFWServicesLocator refServicesLocator)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get text language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    if (Directory.Exists(strPath))
                    {
                        DirectoryInfo refDataDirectoryInfo = new DirectoryInfo(strPath);
                        FileInfo[] arrLanguageFiles = refDataDirectoryInfo.GetFiles(LANGUAGE_FILE_ROOT + "*.xml");
                        if (arrLanguageFiles != null && arrLanguageFiles.Length > 0) return arrLanguageFiles;
                    }
                }
            }
            DirectoryInfo refLanguageDirectoryInfo = new DirectoryInfo(ConfigurationParser.ConfigurationDirectoryPath + OLD_LANGUAGES_DIRECTORY);
            if (refLanguageDirectoryInfo.Exists)
            {
                FileInfo[] arrLanguageFiles = refLanguageDirectoryInfo.GetFiles("*.xml");
                if (arrLanguageFiles != null && arrLanguageFiles.Length > 0) return arrLanguageFiles;
            }
            return null;
        }

        public static string GetAssociatedLanguage(FileInfo languageFile)
        {
            string strLanguage = Path.GetFileNameWithoutExtension(languageFile.FullName);
            if (strLanguage.StartsWith(LANGUAGE_FILE_ROOT))
                return strLanguage.Substring(LANGUAGE_FILE_ROOT.Length);
            return strLanguage;
        }

        public static Uri GetLanguageFlagUri(IIFWServicesLocator refServicesLocator, string language)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get image language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    FileInfo refLanguageFileInfo = new FileInfo(strPath + "\\" + "Language_" + language + ".png");
                    if (refLanguageFileInfo.Exists) return new Uri(refLanguageFileInfo.FullName, UriKind.RelativeOrAbsolute);
                }
            }
            DirectoryInfo refLanguageDirectoryInfo = new DirectoryInfo(ConfigurationParser.ConfigurationDirectoryPath + OLD_LANGUAGES_DIRECTORY);
            if (refLanguageDirectoryInfo.Exists)
            {
                FileInfo refLanguageFileInfo = new FileInfo(refLanguageDirectoryInfo.FullName + "\\" + language + ".png");
                if (refLanguageFileInfo.Exists) return new Uri(refLanguageFileInfo.FullName, UriKind.RelativeOrAbsolute);
            }
            return null;
        }

        public static FileInfo GetLanguageFile(IIFWServicesLocator refServicesLocator, string language)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                string strPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                if (strPath == null)
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get language files !", IFWLogPriority.Low);
                else
                {
                    if (!Path.IsPathRooted(strPath)) 
                        strPath = ConfigurationParser.ConfigurationDirectoryPath + "\\" + strPath;
                    return new FileInfo(strPath + "\\" + "Language_" + language + ".xml");
                }
            }
            return null;
        }
    }
}
