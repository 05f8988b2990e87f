using System;
using System.Collections.Generic;
using System.Xml.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Model.Properties;

namespace SellaNex.Presentation.Model.Properties
{
    public class PropertyValueModelFactory
    {
        public static PropertyValueModel CreateProperty(string strPropertyValue, IIFWServicesLocator refServicesLocator, bool bResolveCompositeReferences = true)
        {
            Uri uri = null;

            // filteredString keeps the caller's text, apart from the stripped "value:" prefix.
            // strPropertyValue is rewritten only for the URI test below.
            string filteredString = strPropertyValue;

            // Don't process complex values (Points, Fonts...)
            if (filteredString.StartsWith("value:"))
                filteredString = filteredString.Remove(0, "value:".Length);
            else
            {
                try
                {
                    if (strPropertyValue.StartsWith("visuals://"))
                    {
                        strPropertyValue = strPropertyValue.Replace("visuals://", "");
                        strPropertyValue = "player://visuals/" + strPropertyValue;
                    }

                    if (strPropertyValue.StartsWith("contracts://"))
                    {
                        strPropertyValue = strPropertyValue.Replace("contracts://", "");
                        strPropertyValue = "player://contracts/" + strPropertyValue;
                    }
                    // TryCreate returns false for text that is not an absolute URI and leaves uri
                    // null. The catch also turns any other exception in this block into a plain
                    // value.
                    Uri.TryCreate(strPropertyValue, UriKind.Absolute, out uri);
                }
                catch (Exception)
                {
                    uri = null;
                }

            }

            // Every string that parses as an absolute URI ends up in CreateFromUri, including
            // schemes it does not recognise; those fall through to ExplicitUriValueModel.
            if (uri != null)
                return CreateFromUri(filteredString, refServicesLocator, bResolveCompositeReferences);

            return new ValuePropertyValueModel()
            {
                ServicesLocator = refServicesLocator,
                ValueFormat = ValuePropertyValueFormats.ePlain,
                ExplicitValue = filteredString
            };
        }

        /// <summary>
        /// The XML overload does no URI detection. The element is stored as its serialized text,
        /// tagged eXml.
        /// </summary>
        public static PropertyValueModel CreateProperty(XElement refXmlPropertyValue, IIFWServicesLocator refServicesLocator)
        {
            return new ValuePropertyValueModel()
            {
                ServicesLocator = refServicesLocator,
                ValueFormat = ValuePropertyValueFormats.eXml,
                ExplicitValue = refXmlPropertyValue.ToString()
            };
        }

        /// <summary>
        /// Prefixes are checked in order and the first match wins. If nothing matches, the string
        /// goes to the Uri constructor, which throws for text that is not an absolute URI. The
        /// UnescapeDataString calls below are each wrapped so that any exception is logged through
        /// the locator and the method returns null.
        /// </summary>
        public static PropertyValueModel CreateFromUri(string strUri, IIFWServicesLocator refServicesLocator, bool bResolveCompositeReferences = true)
        {
            // Try to retrieve a resource representing something (visual, texture, font...)
            if (strUri.StartsWith("player://resources/"))
            {
                ResourcePropertyValueModel ret = new ResourcePropertyValueModel() { ServicesLocator = refServicesLocator };

                String resourceName = "";
                try { resourceName = Uri.UnescapeDataString(strUri.Substring("player://resources/".Length)); }
                catch(Exception ex)
                {
                    string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                    return null;
                }
                ret.ResourceName = resourceName;

                // Without the naming service or a current presentation model, the model keeps only
                // the name and no Resource.
                if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
                {
                    PresentationModel presModel = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                    if (presModel != null)
                        ret.Resource = presModel.GetResourceByKey(resourceName);
                }

                return ret;
            }

            // CMS resource property
            if (strUri.StartsWith("player://cms/"))
            {
                // Follows the same pattern as resources: the key is the unescaped remainder.
                // CMSResource is only assigned when the lookup finds an entry, so an unknown key
                // leaves it unset.
                CMSResourcePropertyValueModel ret = new CMSResourcePropertyValueModel { ServicesLocator = refServicesLocator };

                String resourceKey = "";
                try { resourceKey = Uri.UnescapeDataString(strUri.Substring("player://cms/".Length)); }
                catch (Exception ex)
                {
                    string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                    return null;
                }
                ret.ResourceKey = resourceKey;

                if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
                {
                    PresentationModel presModel = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                    CMSResourceModel cmsResourceModel = presModel != null ? presModel.GetCMSResourceByKey(resourceKey) : null;
                    if (presModel != null && cmsResourceModel != null)
                        ret.CMSResource = cmsResourceModel;
                }

                return ret;
            }

            // Try to retrieve a composite (visual or contract) (player scheme)
            if (strUri.StartsWith("player://visuals/") || strUri.StartsWith("visuals://")) // player
            {
                // Unlike the resource branch, the whole unescaped URI, prefix included, goes to
                // GetCompositeByPath. That call also hands back the remaining property path. The
                // "as VisualModel" cast gives a null Composite when the path finds a composite of
                // another type.
                VisualPropertyValueModel result = new VisualPropertyValueModel() { ServicesLocator = refServicesLocator };

                // This can be switched off to avoid circular references if the tree model is manipulated at a low level (eg: migration)
                if (bResolveCompositeReferences)
                {
                    string filteredUri = null;

                    try { filteredUri = Uri.UnescapeDataString(strUri); }
                    catch (Exception ex)
                    {
                        string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                        IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                        return null;
                    }

                    if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
                    {
                        PresentationModel pres = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                        if (pres != null)
                        {
                            string strPropertyPath;
                            result.Composite = pres.GetCompositeByPath(filteredUri, out strPropertyPath) as VisualModel;
                            result.PropertyPath = strPropertyPath;
                        }
                    }
                }
                return result;
            }
            // The mashup schemes yield bare models; nothing from the URI after the prefix is kept.
            if (strUri.StartsWith("mashup://visuals/"))
            {
                return new VisualPropertyValueModel() { ServicesLocator = refServicesLocator };
            }

            if (strUri.StartsWith("mashup://externals/"))
            {
                return new ExternalAssetPropertyValueModel() { ServicesLocator = refServicesLocator };
            }

            if (strUri.StartsWith("mashup://sharedcontracts/"))
            {
                return new SharedContractPropertyValueModel() { ServicesLocator = refServicesLocator };
            }

            if (strUri.StartsWith("mashup://converters/"))
            {
                return new ExternalConvertersPropertyValueModel() { ServicesLocator = refServicesLocator };
            }

            // Try to retrieve a composite (visual or contract) (player scheme)
            if (strUri.StartsWith("player://contracts/") || strUri.StartsWith("contracts://")) // player
            {
                // Works the same way as the visuals branch, but the composite is cast to
                // ContractModel.
                SharedContractPropertyValueModel result = new SharedContractPropertyValueModel() { ServicesLocator = refServicesLocator };

                // This can be switched off to avoid circular references if the tree model is manipulated at a low level (eg: migration)
                if (bResolveCompositeReferences)
                {
                    string filteredUri = null;

                    try { filteredUri = Uri.UnescapeDataString(strUri); }
                    catch (Exception ex)
                    {
                        string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                        IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                        return null;
                    }

                    if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
                    {
                        PresentationModel pres = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                        if (pres != null)
                        {
                            string strPropertyPath;
                            result.Composite = pres.GetCompositeByPath(filteredUri, out strPropertyPath) as ContractModel;
                            result.PropertyPath = strPropertyPath;
                        }
                    }
                }
                return result;
            }

            if (strUri.StartsWith("player://externals/") || strUri.StartsWith("player://converters/"))
            {
                // ExternalConvertersPropertyValueModel is assignable to this variable, so both
                // schemes share the resolution code below. The cast is to ExternalAssetModel.
                ExternalAssetPropertyValueModel result = null;
                if (strUri.StartsWith("player://externals/"))
                {
                    result = new ExternalAssetPropertyValueModel() { ServicesLocator = refServicesLocator };
                }
                else
                {
                    result = new ExternalConvertersPropertyValueModel() { ServicesLocator = refServicesLocator };
                }

                // This can be switched off to avoid circular references if the tree model is manipulated at a low level (eg: migration)
                if (bResolveCompositeReferences)
                {
                    string filteredUri = null;

                    try { filteredUri = Uri.UnescapeDataString(strUri); }
                    catch (Exception ex)
                    {
                        string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                        IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                        return null;
                    }

                    if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
                    {
                        PresentationModel pres = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                        if (pres != null)
                        {
                            string strPropertyPath;
                            result.Composite = pres.GetCompositeByPath(filteredUri, out strPropertyPath) as ExternalAssetModel;
                            result.PropertyPath = strPropertyPath;
                        }
                    }
                }
                return result;
            }

            if (strUri.StartsWith("player://data/"))
            {
                String dataRelativePath = null;
                try { dataRelativePath = Uri.UnescapeDataString(strUri.Substring("player://data/".Length)); }
                catch (Exception ex)
                {
                    string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                    return null;
                }

                DataUriValueModel ret = new DataUriValueModel()
                {
                    ServicesLocator = refServicesLocator,
                    DataRelativePath = dataRelativePath
                };

                return ret;
            }

            if (strUri.StartsWith("player://local/"))
            {
                String localRelativePath = null;
                try { localRelativePath = Uri.UnescapeDataString(strUri.Substring("player://local/".Length)); }
                catch (Exception ex)
                {
                    string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                    return null;
                }

                LocalUriValueModel ret = new LocalUriValueModel()
                {
                    ServicesLocator = refServicesLocator,
                    LocalRelativePath = localRelativePath
                };

                return ret;
            }

            // Try to retrieve a binding (current scheme)
            if (strUri.StartsWith("current://"))
            {
                String uriPropertyPath = null;
                try { uriPropertyPath = Uri.UnescapeDataString(strUri.Substring("current://".Length)); }
                catch (Exception ex)
                {
                    string errorMsg = "[PropertyValueModel.CreateFromUri] Invalid Uri " + strUri + ": " + ex.Message;
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, errorMsg);
                    return null;
                }

                return new BindingPropertyValueModel()
                {
                    ServicesLocator = refServicesLocator,
                    BindingOriginalString = strUri,
                    PropertyPath = uriPropertyPath
                };
            }

            // Any other scheme is kept as an explicit URI.
            return new ExplicitUriValueModel()
            {
                ServicesLocator = refServicesLocator,
                ExplicitUri = new Uri(strUri)
            };
        }

    }
}
