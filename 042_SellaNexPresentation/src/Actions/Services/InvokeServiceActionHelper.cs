namespace SellaNex.Presentation.Actions.Services
{
    using SellaNex.Assets.Bindings.Services;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Composites;
    using SellaNex.Helpers;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Model.Targets;
    using SellaNex.Presentation.Model.Parameters;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Parameters;
    using SellaNex.Presentation.Services;
    using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
    using SellaNex.Presentation.Visuals.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.SystemCore;
    using SellaNex.SystemCore.Reflection;
    using SellaNex.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Invoke service action helper
    /// </summary>
    public static class InvokeServiceActionHelper
    {
        /// <summary>
        /// Check if specified service exists on the right composite's part and returns the object on which the method can be called.
        /// Target property is used if set in action. In case of SetProperty set on Visual, Domain or Container, Visual with Domain/Container side effect used
        /// </summary>
        /// <param name="strMethodName">Service's name</param>
        /// <param name="refInvokeServiceModel">Invoke service action model</param>
        /// <param name="refCompositeContext">Composite context</param>
        /// <param name="eRequestedPART">Composite part on which the service is called</param>
        /// <param name="refServicesLocator">Services locator object</param>
        /// <param name="bLogEnabled">if true , log error if service is not detected. Used when we try to call service on VisualPart and DomainPart for SetProperty.</param>
        /// <returns>Tuple containing the object on which to invoke commands and method information (Tuple items null if error occured)</returns>
        public static Tuple<object, IFWMethodInfo> GetLibraryItemAndMethodToCall(string strMethodName, InvokeServiceModel refInvokeServiceModel, IIFWComposite refCompositeContext, IFWCompositePartTypes eRequestedPART, IIFWServicesLocator refServicesLocator, bool bLogEnabled = true)
        {
            // Every failure path returns this pair with both items null, so callers test Item1 and
            // Item2 rather than the tuple itself.
            Tuple<object, IFWMethodInfo> refResult = new Tuple<object, IFWMethodInfo>(null, null);

            if (eRequestedPART == IFWCompositePartTypes.VisualANDContainerPart)
            {
                // If SetProperty and SetProperty Visual without Domain side effect
                if ("SetProperty".Equals(strMethodName, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first parameter named exactly "strPropertyName" is used; the match
                    // is case sensitive, unlike the method name check above.
                    ServiceParameterModel refVisualParamProperty = refInvokeServiceModel.Parameters.Where(item => item.ParamName == "strPropertyName").FirstOrDefault();
                    string strPropertyName = null;
                    if (refVisualParamProperty != null)
                    {
                        AbstractParameterVM refParameterVM = ParameterHelper.CreateParameterVM(refVisualParamProperty.Parameter);
                        if (refParameterVM != null)
                        {
                            // The argument value gives the property name used to pick the part.
                            strPropertyName = refParameterVM.GetRuntimeArgumentValue(null, refCompositeContext, null) as string;
                        }
                    }
                    // The first part holding a settable property of that name is used; otherwise
                    // the part fallback below applies.
                    if (!String.IsNullOrEmpty(strPropertyName))
                    {
                        foreach (IFWCompositePartTypes ePart in new[] { IFWCompositePartTypes.Visual, IFWCompositePartTypes.Container, IFWCompositePartTypes.Domain })
                        {
                            if (InvokeServiceActionHelper.HasSettableProperty(refInvokeServiceModel, refCompositeContext, ePart, strPropertyName, refServicesLocator))
                            {
                                return InvokeServiceActionHelper.GetLibraryItemAndMethodToCall(strMethodName, refInvokeServiceModel, refCompositeContext, ePart, refServicesLocator, bLogEnabled);
                            }
                        }
                    }
                }

                // You can SetProperty visual or container if action is set as VisualANDContainerPart, we look for it in this order:
                // 1 - Visual Part
                // 2 - Container Part
                // 3 - Domain Part
                // refResult is set in the first one found
                refResult = InvokeServiceActionHelper.GetLibraryItemAndMethodToCall(strMethodName, refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Visual, refServicesLocator, false);
                // A result counts as found only when both the object and the method are set; a
                // half-filled pair moves on to the next part.
                if (refResult.Item1 == null || refResult.Item2 == null)
                {
                    // The recursive calls pass false for logging, so a miss on one part writes
                    // nothing and only the combined miss below is reported.
                    refResult = InvokeServiceActionHelper.GetLibraryItemAndMethodToCall(strMethodName, refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Container, refServicesLocator, false);

                    if (refResult.Item1 == null || refResult.Item2 == null)
                    {
                        refResult = InvokeServiceActionHelper.GetLibraryItemAndMethodToCall(strMethodName, refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Domain, refServicesLocator, false);
                    }
                }

                // A single error is logged after all three parts fail, and only when the caller
                // allowed logging.
                if (bLogEnabled && (refResult.Item1 == null || refResult.Item2 == null))
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "InvokeServiceActionVM.Invoke : '" + strMethodName + "' service doesn't exist in any part (Domain, Visual, Container).", IFWLogPriority.Medium);
                }
            }
            else
            {
                // By default, the composite is the one in which the action is created.
                IIFWComposite refComposite = null;
                IFWAbstractLibraryItem refLibrary = null;
                // This stays empty, so the part message below has a double space before the part
                // name.
                string strPartTypeTarget = "";

                // Only a local target reference redirects the lookup; any other target type falls
                // through to the action composite.
                if (refInvokeServiceModel != null && refInvokeServiceModel.Target != null && refInvokeServiceModel.Target is LocalTargetReferenceModel)
                {
                    // If the action is created in sub composite, then we can make a target in a parameter of action composite.
                    // This target can be for example a property of a domain part referenced by the visual part of the action composite.
                    LocalTargetReferenceModel refLocalTargetReferenceModel = refInvokeServiceModel.Target as LocalTargetReferenceModel;

                    if (refLocalTargetReferenceModel.Target != null)
                    {
                        object refVisualOrDomainPartPropertyTarget = null;

                        // The checks run in this order and at most one applies; a target of any
                        // other model type leaves the value null and ends the lookup.
                        if (refLocalTargetReferenceModel.Target is IExternalCompositePropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>().GetValueFromFullDomainComponentPropertyPath(refLocalTargetReferenceModel.Target as IExternalCompositePropertyValueModel, refCompositeContext);
                        }
                        else if (refLocalTargetReferenceModel.Target is VisualPropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = PresentationHelper.GetValueFromFullVisualPropertyPath(refLocalTargetReferenceModel.Target as VisualPropertyValueModel, refCompositeContext);
                        }
                        else if (refLocalTargetReferenceModel.Target is BindingPropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = PresentationHelper.GetValueFromRelativeVisualPropertyPath(refLocalTargetReferenceModel.Target as BindingPropertyValueModel, refCompositeContext);
                        }

                        // We are in the use case where the target is a composite
                        refComposite = refVisualOrDomainPartPropertyTarget as IIFWComposite;

                        // If the target is not a composite, we need to call the service directly on the object
                        if (refComposite == null && refVisualOrDomainPartPropertyTarget != null)
                        {
                            IFWMethodInfo refMethodInfo;

                            // Library items list their methods through their own Infos; any other
                            // object falls back to reflection on its runtime type.
                            if (refVisualOrDomainPartPropertyTarget is IFWAbstractLibraryItem)
                            {
                                refMethodInfo = (refVisualOrDomainPartPropertyTarget as IFWAbstractLibraryItem).Infos.GetMethodByName(refVisualOrDomainPartPropertyTarget as IFWAbstractLibraryItem, strMethodName, true);
                            }
                            else
                            {
                                refMethodInfo = IFWReflection.GetMethodInfo(refVisualOrDomainPartPropertyTarget, strMethodName);
                            }

                            if (refMethodInfo != null)
                            {
                                // A non-composite target returns at once with the object itself as
                                // the call target, with no part lookup.
                                refResult = new Tuple<object, IFWMethodInfo>(refVisualOrDomainPartPropertyTarget, refMethodInfo);
                                return refResult;
                            }
                            else
                            {
                                // When no method matches, this is logged even if the caller turned
                                // logging off, and the lookup then carries on against the action
                                // composite.
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "InvokeServiceActionVM.Invoke :The target for the action is not a composite !", IFWLogPriority.Medium);
                            }
                        }

                        if (refVisualOrDomainPartPropertyTarget == null)
                        {
                            // A target that resolves to null ends the lookup with the empty pair;
                            // the action composite is not tried in its place.
                            return refResult;
                        }
                    }
                }

                // No target before, try on the action composite
                if (refComposite == null)
                {
                    refComposite = refCompositeContext;
                }

                if (refComposite != null)
                {
                    IFWAbstractLibraryItem refCurrentPartLibrary = refComposite.GetPart(eRequestedPART);
                    // The property path is evaluated as a binding only when it is non-empty;
                    // otherwise the part itself is the call target.
                    if (refCurrentPartLibrary != null && refInvokeServiceModel != null && !String.IsNullOrEmpty(refInvokeServiceModel.PropertyPath))
                    {
                        // If the binding yields something that is not a library item, the cast
                        // gives null and the invalid target error below is logged.
                        refLibrary = refServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(new IFWBindingInfos(refCurrentPartLibrary, refInvokeServiceModel.PropertyPath, null, null, default(IFWBindingSourceType), refCompositeContext)) as IFWAbstractLibraryItem;
                    }
                    else
                    {
                        refLibrary = refCurrentPartLibrary;
                    }
                }

                if (refLibrary != null)
                {
                    // The same library item is passed both as Infos owner and as instance
                    // argument.
                    IFWMethodInfo refMethod = refLibrary.Infos.GetMethodByName(refLibrary, strMethodName, true);
                    if (refMethod != null)
                    {
                        refResult = new Tuple<object, IFWMethodInfo>(refLibrary, refMethod);
                    }
                    else if (bLogEnabled)
                    {
                        IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "InvokeServiceActionVM.Invoke : '" + strMethodName + "' service doesn't exist in " + strPartTypeTarget + " " + eRequestedPART.ToString() + "'s part.", IFWLogPriority.Medium);
                    }
                }
                else if (bLogEnabled)
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "InvokeServiceActionVM.Invoke :Invalid or unknown target for the action !", IFWLogPriority.Medium);
                }
            }
            return refResult;
        }

        /// <summary>
        /// Check if specified property exists on the right composite's part and can be set.
        /// Target property is used if set in action. In case of SetProperty set on Visual, Domain or Container, Visual with Domain/Container side effect used
        /// </summary>
        /// <param name="refInvokeServiceModel">Invoke service action.</param>
        /// <param name="refCompositeContext">The composite context.</param>
        /// <param name="eRequestedPART">The e requested part.</param>
        /// <param name="strPropertyName">Property name.</param>
        /// <param name="refServicesLocator">Services locator object</param>
        /// <returns>True if the service has a set property method.</returns>
        public static bool HasSettableProperty(InvokeServiceModel refInvokeServiceModel, IIFWComposite refCompositeContext, IFWCompositePartTypes eRequestedPART, string strPropertyName, IIFWServicesLocator refServicesLocator)
        {
            // False is also the result for a null composite, a missing part, a failed binding, or
            // a property without a setter.
            bool bResult = false;

            // The parts are tried one after another as in the service lookup, but this method
            // writes no log entries on any path.
            if (eRequestedPART == IFWCompositePartTypes.VisualANDContainerPart)
            {
                // for setproperties target thoses parts in this order:
                // 1 - Visual Part
                // 2 - Container Part
                // 3 - Domain Part
                // bResult is true for the first one found
                bResult = InvokeServiceActionHelper.HasSettableProperty(refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Visual, strPropertyName, refServicesLocator);
                if (!bResult)
                {
                    bResult = InvokeServiceActionHelper.HasSettableProperty(refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Container, strPropertyName, refServicesLocator);

                    if (!bResult)
                    {
                        bResult = InvokeServiceActionHelper.HasSettableProperty(refInvokeServiceModel, refCompositeContext, IFWCompositePartTypes.Domain, strPropertyName, refServicesLocator);
                    }
                }
            }
            else
            {
                // By default, the composite is the one in which the action is created.
                IIFWComposite refComposite = null;
                IFWAbstractLibraryItem refLibrary = null;

                if (refInvokeServiceModel != null && refInvokeServiceModel.Target != null && refInvokeServiceModel.Target is LocalTargetReferenceModel)
                {
                    // If the action is created in sub composite, then we can make a target in a parameter of action composite.
                    // This target can be for example a property of a domain part referenced by the visual part of the action composite.
                    LocalTargetReferenceModel refLocalTargetReferenceModel = refInvokeServiceModel.Target as LocalTargetReferenceModel;

                    if (refLocalTargetReferenceModel.Target != null)
                    {
                        object refVisualOrDomainPartPropertyTarget = null;

                        if (refLocalTargetReferenceModel.Target is IExternalCompositePropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>().GetValueFromFullDomainComponentPropertyPath(refLocalTargetReferenceModel.Target as IExternalCompositePropertyValueModel, refCompositeContext);
                        }
                        else if (refLocalTargetReferenceModel.Target is VisualPropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = PresentationHelper.GetValueFromFullVisualPropertyPath(refLocalTargetReferenceModel.Target as VisualPropertyValueModel, refCompositeContext);
                        }
                        else if (refLocalTargetReferenceModel.Target is BindingPropertyValueModel)
                        {
                            refVisualOrDomainPartPropertyTarget = PresentationHelper.GetValueFromRelativeVisualPropertyPath(refLocalTargetReferenceModel.Target as BindingPropertyValueModel, refCompositeContext);
                        }

                        // We are in the use case where the target is a composite
                        refComposite = refVisualOrDomainPartPropertyTarget as IIFWComposite;
                    }
                }

                // No target before, try on the action composite
                if (refComposite == null)
                {
                    refComposite = refCompositeContext;
                }

                if (refComposite != null)
                {
                    IFWAbstractLibraryItem refCurrentPartLibrary = refComposite.GetPart(eRequestedPART);
                    // Unlike the service lookup, the binding is evaluated here even when the
                    // property path is null or empty.
                    if (refCurrentPartLibrary != null && refInvokeServiceModel != null)
                    {
                        refLibrary = refServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(new IFWBindingInfos(refCurrentPartLibrary, refInvokeServiceModel.PropertyPath, null, null, default(IFWBindingSourceType), refCompositeContext)) as IFWAbstractLibraryItem;
                    }
                    else
                    {
                        refLibrary = refCurrentPartLibrary;
                    }
                }

                if (refLibrary != null)
                {
                    IFWPropertyInfo refProperty = refLibrary.Infos.GetPropertyByName(refLibrary, strPropertyName, true);
                    // A read-only property counts as not settable, so true needs both a match and
                    // a setter.
                    bResult = refProperty != null && refProperty.HasSetMethod;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prepares the arguments of the method. If the method uses the IFWDictionaryActionMethod attribute, all arguments are added in one dictionary
        /// </summary>
        /// <param name="lstServiceParameters">Parameters of the action</param>
        /// <param name="refActionArguments">Arguments of the action</param>
        /// <param name="refMethodInfos">Information on the method to call</param>
        /// <param name="refCompositeContext">Composite context</param>
        /// <param name="refServicesLocator">Services locator object</param>
        /// <param name="bCaseInsensitiveArgumentMatching">Whether to use case insensitive comparisons between action and method parameter names</param>
        /// <returns>Arguments by method parameter name, or null if an error occured</returns>
        internal static Dictionary<string, object> PrepareParametersArray(ObservableCollection<InvokeServiceActionParameterVM> lstServiceParameters, IActionArguments refActionArguments, IFWMethodInfo refMethodInfos, IIFWComposite refCompositeContext, IIFWServicesLocator refServicesLocator, bool bCaseInsensitiveArgumentMatching = false)
        {
            // When the dictionary attribute is present, every action parameter is packed into one
            // dictionary passed as the method's first parameter; the method needs at least one
            // parameter.
            if (refMethodInfos is IFWTypeMethodInfo && ((IFWTypeMethodInfo)refMethodInfos).SystemInfo.GetCustomAttributes(typeof(IFWDictionaryActionMethod), true).Any())
            {
                Dictionary<string, object> methodOptions = new Dictionary<string, object>();
                foreach (InvokeServiceActionParameterVM item in lstServiceParameters)
                {
                    var value = item.Parameter.GetRuntimeArgumentValue(null, refCompositeContext, refActionArguments);
                    // Duplicate action parameter names overwrite earlier entries, so the last one
                    // wins; nulls are kept here, unlike the per-parameter path.
                    methodOptions[item.ParameterName] = value;
                }

                // Exceptions thrown while evaluating a value in this branch are not caught, so
                // they reach the caller.
                return new Dictionary<string, object>
                {
                    { refMethodInfos.Parameters[0].Name, methodOptions }
                };
            }
            else
            {
                // Keys are method parameter names, so the case-insensitive option affects only
                // matching, never the keys. Example: action "Speed" matched to method "speed" is
                // stored under "speed".
                Dictionary<string, object> dicParameters = new Dictionary<string, object>(refMethodInfos.Parameters.Length);
                bool bErrorFound = false;

                // Add parameters in the correct order
                for (int i = 0; i != refMethodInfos.Parameters.Length; ++i)
                {
                    IFWParameterInfo refParameterInfo = refMethodInfos.Parameters[i];
                    var eComparisonType = bCaseInsensitiveArgumentMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                    // When several action parameters match, the first in collection order wins.
                    var refInvokeParameter = lstServiceParameters
                                .Where(item => IsParameterName(refParameterInfo, item.ParameterName, eComparisonType))
                                .FirstOrDefault();

                    if (refInvokeParameter != null && refInvokeParameter.Parameter != null)
                    {
                        try
                        {
                            var oValue = refInvokeParameter.Parameter.GetRuntimeArgumentValue(refParameterInfo, refCompositeContext, refActionArguments);
                            // A null value is left out for optional parameters so their default
                            // applies; required parameters receive an explicit null.
                            if (oValue != null || refParameterInfo.Required)
                            {
                                dicParameters[refParameterInfo.Name] = oValue;
                            }
                        }
                        catch (Exception e)
                        {
                            // can't parse parameter
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "InvokeServiceActionVM.Invoke : Error while parsing parameter '" + refParameterInfo.Name + "':" + e.Message, IFWLogPriority.Medium);
                            bErrorFound = true;
                        }
                    }
                    else
                    {
                        // Parameter not found in action parameters
                        if (refParameterInfo.Required)
                        {
                            // Try to use default value
                            if (refParameterInfo.DefaultValue != null)
                            {
                                // An optional parameter with no action value is simply left out,
                                // and no default is supplied for it.
                                dicParameters[refParameterInfo.Name] = refParameterInfo.DefaultValue;
                            }
                            else
                            {
                                // Parameter not found in action's parameters and no default value -> error
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "No action parameter found for method parameter '" + refParameterInfo.Name + "' of method '" + refMethodInfos.Name + "' !", IFWLogPriority.Medium);
                                // A required parameter with no action value and no default makes
                                // the whole result null.
                                bErrorFound = true;
                            }
                        }
                    }

                    if (bErrorFound)
                    {
                        // The first error returns null instead of a partial dictionary, so
                        // parameters after it are never evaluated or logged.
                        dicParameters = null;
                        break;
                    }
                }

                return dicParameters;
            }
        }

        private static bool IsParameterName(IFWParameterInfo refMethodParameter, string strInvokeServiceActionParameterName, StringComparison eComparison)
        {
            bool bResult = false;

            if (refMethodParameter != null)
            {
                // A null action parameter name never matches a named method parameter.
                bResult = string.Equals(refMethodParameter.Name, strInvokeServiceActionParameterName, eComparison);
            }

            return bResult;
        }
    }
}
