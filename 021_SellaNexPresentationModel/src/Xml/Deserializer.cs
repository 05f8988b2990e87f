using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Daf.Cs.Models.Serialization;
using SellaNex.Configuration;
using SellaNex.Helpers;
using SellaNex.Presentation.Keywords;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Gadgets;
using SellaNex.Presentation.Model.Openers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Scenes;
using SellaNex.Presentation.Model.Scenes.MainSubScene;
using SellaNex.Presentation.Model.Scenes.PresentationModels.Triggers;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Sellanex.FacePlayer.Core;
using Sellanex.FacePlayer.Extensions;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Managers;
using SellaNex.Presentation.Model.Managers.PresentationModel;
using SellaNex.Presentation.Model.Editions;
using SellaNex.Presentation.Model.Scenes.PresentationModels;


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
}
