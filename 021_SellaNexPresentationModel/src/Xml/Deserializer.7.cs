using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SellaNex.Common;
using SellaNex.Cryptography;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Model.Xml
{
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
				// Only Presentation is cleared here, so a Mashup or CMS root leaves this null and
				// the method returns null. Those results are read from ModelsMashup or
				// CMSItemModel instead.
				Presentation = null;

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
						// a capital letter, falls back to Platform.Windows. If the attribute is
						// missing, the model's default is kept.
						switch (refPlatformAttribute.Value)
						{
							case "windows":
								refPresentationDataModel.Platform = Platform.Windows;
								break;
							case "android":
								refPresentationDataModel.Platform = Platform.Android;
								break;
							case "ios":
								refPresentationDataModel.Platform = Platform.iOS;
								break;
							case "sssp":
								refPresentationDataModel.Platform = Platform.Sssp;
								break;
							default:
								refPresentationDataModel.Platform = Platform.Windows;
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
}
