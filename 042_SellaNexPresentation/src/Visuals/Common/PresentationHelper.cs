/*
 * Static helpers that turn presentation property-value models into values on view-models. Each
 * kind of value model (shared contract, external asset, visual, relative binding, converter, plain
 * value, URI, resource) is sent either to a one-shot evaluation through GetRuntimeValue or to a
 * live binding whose current value is returned. CreateBinding is the shared path into the binding
 * service, which is resolved from the value model's own services locator. Named external assets
 * and shared contracts are found through the current presentation view-model, obtained from the
 * naming service and the model-to-view-model mapping. The same helpers also attach top, middle and
 * bottom layers, copy composite property models onto view-model parts, build domain components,
 * turn template models into runtime asset templates and set requestor URIs.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Requestors;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Asset;
using SellaNex.Assets.Templates.Asset.Actions;
using SellaNex.Assets.Templates.Asset.Conditions;
using SellaNex.Assets.Visuals;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Templates.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.ViewModel.Visuals.Properties;
using SellaNex.Presentation.Visuals.Layer;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using NaturalReflection = System.Reflection;

namespace SellaNex.Presentation.Visuals.Common
{
    public static partial class PresentationHelper
    {
        #region Compositional datas creations

        #region External

        /// <summary>
        /// Reads a value once from an external composite through the player domain components
        /// library. It returns null when the value model points at no composite or when no library
        /// can be resolved. The library receives the whole value model and the context composite,
        /// not the composite fetched here.
        /// </summary>
        public static object GetValueFromFullDomainComponentPropertyPath(IIFWServicesLocator refServicesLocator, IExternalCompositePropertyValueModel refExternalCompositePropertyValueModel, IIFWComposite refCompositeContext)
        {
            // The composite is fetched only to confirm that the reference points at something. It
            // is not passed on.
            var refReferencedObject = refExternalCompositePropertyValueModel.GetComposite();

            if (refReferencedObject == null)
            {
                return null;
            }

            // A null library is treated like a missing one, and the method returns null.
            var refPlayerDomainComponentsLibrary = refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();

            if (refPlayerDomainComponentsLibrary != null)
            {
                return refPlayerDomainComponentsLibrary.GetValueFromFullDomainComponentPropertyPath(refExternalCompositePropertyValueModel, refCompositeContext);
            }

            return null;
        }

        /// <summary>
        /// Binding counterpart of GetValueFromFullDomainComponentPropertyPath. The library links
        /// the external source to strTargetPropertyPath on refTargetObject and returns the
        /// resulting value. CreateDomainComponentFromPropertyValueModel and
        /// UpdateRequestorUriFromPropertyModel cast that value to a domain component view-model.
        /// </summary>
        public static object BindValueToFullDomainComponentPropertyPath(IIFWServicesLocator refServicesLocator, IExternalCompositePropertyValueModel refExternalCompositePropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            // Only the existence of the referenced composite is checked. A value model with no
            // composite returns null before any service lookup.
            var refReferencedObject = refExternalCompositePropertyValueModel.GetComposite();

            if (refReferencedObject == null)
            {
                return null;
            }

            var refPlayerDomainComponentsLibrary = refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>();

            if (refPlayerDomainComponentsLibrary != null)
            {
                return refPlayerDomainComponentsLibrary.BindValueToFullDomainComponentPropertyPath(refExternalCompositePropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetedComposite);
            }

            return null;
        }

        #endregion

        #region External Asset

        /// <summary>
        /// Binds a target property to a property of a named external asset's domain component. The
        /// asset view-model is looked up by the composite's name, and the property path is forced
        /// under "DomainComponent". CreateBinding then links it with the default absolute source
        /// type. It returns null when there is no composite or no asset of that name.
        /// </summary>
        public static object BindValueToFullExternalAsset(ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            if (refExternalAssetPropertyValueModel.Composite == null)
            {
                return null;
            }

            // The services locator comes from the value model itself. A null locator makes
            // GetExternalAssetByName return null, and then this method returns null.
            IFWResolvableVM refExternalAssetVM = PresentationHelper.GetExternalAssetByName(refExternalAssetPropertyValueModel.ServicesLocator, refExternalAssetPropertyValueModel.Composite.Name);

            if (refExternalAssetVM == null)
            {
                return null;
            }

            // PropertyPath is dereferenced by StartsWith without a null check, so it must be set
            // whenever an asset is found.
            string strExternalAssetPropertyPath = refExternalAssetPropertyValueModel.PropertyPath;
            // The prefix test is case-sensitive. "Title" becomes "DomainComponent\Title",
            // "DomainComponent\Title" is left as it is, and "domainComponent\Title" would get a
            // second prefix.
            if (strExternalAssetPropertyPath.StartsWith("DomainComponent") == false)
            {
                strExternalAssetPropertyPath = @"DomainComponent\" + strExternalAssetPropertyPath;
            }

            return CreateBinding(refExternalAssetPropertyValueModel, refExternalAssetVM, strExternalAssetPropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite);
        }

        /// <summary>
        /// Finds an external asset view-model by name in the presentation that is currently shown.
        /// The naming service supplies CurrentPresentationModel, the mapping helper turns it into
        /// its view-model, and the lookup is delegated to that PresentationVM. It returns null when
        /// the locator is null, the naming service is not registered, or the mapped object is not a
        /// PresentationVM.
        /// </summary>
        public static ExternalAssetVM GetExternalAssetByName(IIFWServicesLocator refServicesLocator, string strExternalAssetName)
        {
            if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
            {
                var refPresentationModel = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                // The as-cast yields null when the current model has no mapped view-model or maps
                // to another type. Both cases end in the null return below.
                var refPresentationVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(refServicesLocator, refPresentationModel) as PresentationVM;

                if (refPresentationVM != null)
                {
                    return refPresentationVM.GetExternalAssetByName(strExternalAssetName);
                } 
            }

            return null;
        }

        #endregion

        #region Shared contract

        /// <summary>
        /// Binds a target property to a property of a named shared contract. It follows the
        /// external-asset path, except that the property path is passed unchanged with no
        /// "DomainComponent" prefix. The source object is the shared-contract view-model returned
        /// by GetSharedContractByName.
        /// </summary>
        public static object BindValueToFullSharedContract(IExternalCompositePropertyValueModel refExternalCompositePropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            CompositeModel refComposite = refExternalCompositePropertyValueModel.GetComposite();

            if (refComposite == null)
            {
                return null;
            }

            // The services locator is taken from the value model, as in
            // BindValueToFullExternalAsset.
            var refSharedContractVM = GetSharedContractByName(refExternalCompositePropertyValueModel.ServicesLocator, refComposite.Name);

            if (refSharedContractVM == null)
            {
                return null;
            }

            string strDomainComponentPropertyPath = refExternalCompositePropertyValueModel.PropertyPath;

            // The interface is handed to CreateBinding through an as-cast to PropertyValueModel.
            // The object passed in is therefore expected to derive from that class.
            return CreateBinding(refExternalCompositePropertyValueModel as PropertyValueModel, refSharedContractVM, strDomainComponentPropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite);
        }

        /// <summary>
        /// Same lookup chain as GetExternalAssetByName (naming service, current presentation model,
        /// mapped PresentationVM), but it asks the presentation for a shared contract.
        /// </summary>
        public static IFWResolvableVM GetSharedContractByName(IIFWServicesLocator refServicesLocator, string strSharedContractName)
        {
            if (refServicesLocator != null && refServicesLocator.HasService<IPlayerNamingService>())
            {
                var refPresentationModel = refServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel;
                var refPresentationVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(refServicesLocator, refPresentationModel) as PresentationVM;

                if (refPresentationVM != null)
                {
                    return refPresentationVM.GetSharedContractByName(strSharedContractName);
                }
            }

            return null;
        }

        #endregion

        #region Visual
        
        /// <summary>
        /// Evaluates a visual property once, without a target. After three guards it picks one of
        /// two sources. The first applies when the context composite is a visual inside the same
        /// TemplateContext as the referenced composite: the path is rebuilt relative to the binding
        /// context. In every other case the referenced composite's mapped view-model is the
        /// absolute source, once the first path segment has been checked. Both branches return
        /// whatever the binding service's EvaluateBinding yields.
        /// </summary>
        public static object GetValueFromFullVisualPropertyPath(VisualPropertyValueModel refVisualPropertyValueModel, IIFWComposite refCompositeContext)
        {
            if (refVisualPropertyValueModel.Composite == null)
            {
                return null;
            }

            if (refVisualPropertyValueModel.ServicesLocator == null)
            {
                return null;
            }      

            // The binding service is checked before any mapping work, so a locator without it
            // returns null early.
            if (refVisualPropertyValueModel.ServicesLocator.HasServiceForInterface<IIFWBindingService>() == false)
            {
                return null;
            }

            ContainableVisualModel refContainableVisual = null;

            // Only composites that implement IModelConsumer can expose their model. For any other
            // context composite, refContainableVisual stays null and the absolute-source branch is
            // used.
            if (refCompositeContext is IModelConsumer)
            {
                refContainableVisual = (refCompositeContext as IModelConsumer).GetModel() as ContainableVisualModel;
            }

            PlayerBindingInfos refPlayerBindingInfos;

            // The template branch needs the context visual's VisualContext to be a TemplateContext
            // and to equal, by ==, the VisualContext of the composite being referenced.
            if (refContainableVisual != null                                                           //le composite contexuel est un visual contenu dans un template
                && refContainableVisual != null
                && refContainableVisual.VisualContext is TemplateContext
                && refContainableVisual.VisualContext == refVisualPropertyValueModel.Composite.VisualContext)  //le composite de départ est le meme que le composite contenant le visual bindant 
                                                                                                             //bouclage de binding : on s'accroche a sa source
            {
                string strBindingSourcePropertyPath = refVisualPropertyValueModel.Composite.GetFullPath().Substring("current://".Length) + "/" + refVisualPropertyValueModel.PropertyPath;

                // No source object and no target are given. With BindingContext as the source
                // type, the service resolves the path from refCompositeContext.
                refPlayerBindingInfos = new PlayerBindingInfos(refVisualPropertyValueModel, null, strBindingSourcePropertyPath, null, null, IFWBindingSourceType.BindingContext, refCompositeContext);

                return refVisualPropertyValueModel.ServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(refPlayerBindingInfos);
            }
            else  //autre cas : visual standard, ou bien bindChild
            {
                // When no view-model has been mapped for the composite yet, the read returns null.
                // The bind variant registers a mapping observer in this case instead.
                var refVisualVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(refVisualPropertyValueModel.ServicesLocator, refVisualPropertyValueModel.Composite) as IFWVisualVM;

                if (refVisualVM == null)
                {
                    return null;
                }

                // ExistsPropertyPath checks only the first segment and logs a warning when it is
                // missing. A missing first segment returns null instead of evaluating.
                if (ExistsPropertyPath(refVisualVM, refVisualPropertyValueModel.Composite.GetFullPath(), refVisualPropertyValueModel.PropertyPath) == false)
                {
                    return null;
                }

                string strBindingSourcePropertyPath = refVisualPropertyValueModel.PropertyPath;

                refPlayerBindingInfos = new PlayerBindingInfos(refVisualPropertyValueModel, refVisualVM, strBindingSourcePropertyPath, null, null, IFWBindingSourceType.AbsoluteSource, refCompositeContext);

                return refVisualPropertyValueModel.ServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(refPlayerBindingInfos);
            }
        }

        /// <summary>
        /// Binding counterpart of GetValueFromFullVisualPropertyPath. The template test is made
        /// against the target composite, not a context composite. There is no guard on the services
        /// locator or the binding service here, because CreateBinding returns null when either is
        /// missing.
        /// </summary>
        public static object BindValueToFullVisualPropertyPath(VisualPropertyValueModel refVisualPropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            if (refVisualPropertyValueModel.Composite == null)
            {
                return null;
            }

            ContainableVisualModel refContainableVisual = null;

            // The target composite plays the part that refCompositeContext plays in the read
            // version.
            if (refTargetedComposite is IModelConsumer)
            {
                refContainableVisual = (refTargetedComposite as IModelConsumer).GetModel() as ContainableVisualModel;
            }

            if (refContainableVisual != null                                                           //le composite cible est un visual contenu dans un template
                && refContainableVisual != null
                && refContainableVisual.VisualContext is TemplateContext
                && refContainableVisual.VisualContext == refVisualPropertyValueModel.Composite.VisualContext)  //le composite source est le meme que le composite contenant le visual cible 
                                                                                                               //bouclage de binding : on s'accroche a sa source
            {
                string strBindingSourcePropertyPath = refVisualPropertyValueModel.Composite.GetFullPath().Substring("current://".Length) + "/" + refVisualPropertyValueModel.PropertyPath;

                // BindingContext is passed explicitly. Otherwise CreateBinding would use its
                // default, AbsoluteSource.
                return CreateBinding(refVisualPropertyValueModel, null, strBindingSourcePropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite, IFWBindingSourceType.BindingContext);
            }
            else  //autre cas : visual standard, ou bien bindChild
            {
                var refVisualVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(refVisualPropertyValueModel.ServicesLocator, refVisualPropertyValueModel.Composite) as IFWVisualVM;

                if (refVisualVM == null)
                {
                    // No view-model is mapped to the composite, so there is nothing to bind to.
                    // The same arguments go to CreateMappingObserver, and null is returned as the
                    // current value.
                    ModelVMCompositeMappingServiceHelper.CreateMappingObserver(refVisualPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetedComposite);

                    return null;
                }

                if (ExistsPropertyPath(refVisualVM, refVisualPropertyValueModel.Composite.GetFullPath(), refVisualPropertyValueModel.PropertyPath) == false)
                {
                    return null;
                }

                // The mapped visual view-model is the binding source, and the property path is
                // relative to it.
                return CreateBinding(refVisualPropertyValueModel, refVisualVM, refVisualPropertyValueModel.PropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite);
            }
        }

        #endregion

        #region Binding

        /// <summary>
        /// Evaluates a relative binding once, against the binding context of refCompositeContext,
        /// with no source object or target. This method null-checks the value model itself, so a
        /// null model returns null instead of throwing.
        /// </summary>
        public static object GetValueFromRelativeVisualPropertyPath(BindingPropertyValueModel refBindingPropertyValueModel, IIFWComposite refCompositeContext)
        {
            if (refBindingPropertyValueModel == null)
            {
                return null;
            }
            
            if (refBindingPropertyValueModel.ServicesLocator == null)
            {
                return null;
            }

            if (refBindingPropertyValueModel.ServicesLocator.HasServiceForInterface<IIFWBindingService>() == false)
            {
                return null;
            }

            // The property path is used as it is, because BindingContext resolution makes it
            // relative to the context composite.
            string strBindingSourcePropertyPath = refBindingPropertyValueModel.PropertyPath;

            var refPlayerBindingInfos = new PlayerBindingInfos(refBindingPropertyValueModel, null, strBindingSourcePropertyPath, null, null, IFWBindingSourceType.BindingContext, refCompositeContext);

            return refBindingPropertyValueModel.ServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(refPlayerBindingInfos);
        }

        /// <summary>
        /// Creates a live relative binding from the target composite's binding context. It returns
        /// null and creates no binding when BindingOriginalString is null or empty, whatever
        /// PropertyPath holds. The model itself is not null-checked.
        /// </summary>
        public static object BindValueToRelativeVisualPropertyPath(BindingPropertyValueModel refBindingPropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            if (String.IsNullOrEmpty(refBindingPropertyValueModel.BindingOriginalString))
            {
                return null;
            }

            string strBindingSourcePropertyPath = refBindingPropertyValueModel.PropertyPath;

            return CreateBinding(refBindingPropertyValueModel, null, strBindingSourcePropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite, IFWBindingSourceType.BindingContext);
        }

        #endregion

        #region Converter

        /// <summary>
        /// Evaluates a converter once. A temporary ConvertedPropertyValueVM is built with the
        /// action arguments, its Value is read, and it is disposed. Any exception during
        /// construction or reading is logged at high priority, and null is returned. A null
        /// ConverterName returns null before anything is built.
        /// </summary>
        public static object EvaluateConvertedValue(ConvertedPropertyValueModel refConvertedPropertyValueModel, IIFWComposite refTargetedComposite, IActionArguments refActionArguments)
        {
            if (refConvertedPropertyValueModel.ConverterName == null)
            {
                return null;
            }

            object refValue = null;
            ConvertedPropertyValueVM refConverter = null;

            try
            {
                // The last constructor argument is false here, where BindConvertedValueToProperty
                // passes true.
                refConverter = new ConvertedPropertyValueVM(refConvertedPropertyValueModel.ServicesLocator, refConvertedPropertyValueModel, refTargetedComposite, refActionArguments, false);
                refValue = refConverter.Value;
            }
            catch (Exception error)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error while evaluating converted value.", error, IFWLogPriority.High);
            }
            finally
            {
                // Disposing in finally releases the temporary converter whether reading Value
                // succeeded or threw. If the constructor itself threw, refConverter is still null
                // and nothing is disposed.
                if (refConverter != null)
                {
                    refConverter.Dispose();
                }
            }

            return refValue;
        }

        /// <summary>
        /// Binds the target property to the Value property of a new ConvertedPropertyValueVM. That
        /// view-model is not disposed here. CreateBinding stores the created binding on it through
        /// AssociatedBinding, so it stays with the binding that reads from it. No action arguments
        /// are passed in this variant.
        /// </summary>
        public static object BindConvertedValueToProperty(ConvertedPropertyValueModel refConvertedPropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            if (refConvertedPropertyValueModel.ConverterName == null)
            {
                return null;
            }

            var refConverter = new ConvertedPropertyValueVM(refConvertedPropertyValueModel.ServicesLocator, refConvertedPropertyValueModel, refTargetedComposite, null, true);

            return CreateBinding(refConvertedPropertyValueModel, refConverter, "Value", refTargetObject, strTargetPropertyPath, refTargetedComposite);
        }

        #endregion

        /// <summary>
        /// Checks that the first segment of a property path names a readable property on the visual
        /// view-model. The path is split on '/' and '['. For example, "Items[2]/Name" splits into
        /// "Items", "2]" and "Name", and only "Items" is looked up. A null or empty path, or a null
        /// view-model, counts as existing and returns true. A failed lookup logs a warning naming
        /// the visual and its full path, then returns false.
        /// </summary>
        public static bool ExistsPropertyPath(IFWVisualVM refVisualVM, string strVisualPath, string strPropertyPath)
        {
            if (string.IsNullOrEmpty(strPropertyPath) == false && refVisualVM != null)
            {
                var strPropertyPathParts = strPropertyPath.Split(new[] { '/', '[' }).ToList();

                if (strPropertyPathParts.Count > 0)
                {
                    string strPropertyPartName = strPropertyPathParts[0];

                    object refPropertyValue;

                    // The property value is read only to test that it exists. The value itself is
                    // discarded.
                    if (IFWReflection.TryGetValueOfProperty(refVisualVM, strPropertyPartName, out refPropertyValue) == false)
                    {
                        IFWLoggerHelper.WriteWarningEntry(refVisualVM.ServicesLocator, "The property '" + strPropertyPartName + "' can't be found on the visual called '" + refVisualVM.Name + "' (" + strVisualPath + ")");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Common funnel for every live binding in this class. It resolves the binding service from
        /// the value model's services locator and packs all arguments into PlayerBindingInfos. It
        /// asks the service for a binding and returns that binding's current value, which callers
        /// such as SetPropertyFromPropertyValueModel then write to the target. It returns null when
        /// the locator is null or the service cannot be resolved. The source type defaults to
        /// AbsoluteSource.
        /// </summary>
        public static object CreateBinding(PropertyValueModel refPropertyValueModel, object refSourceObject, string strSourcePropertyPath, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite, IFWBindingSourceType refBindingSourceType = IFWBindingSourceType.AbsoluteSource)
        {
            object refValueSource = null;
            IIFWBindingService refBindingService = null;

            if (refPropertyValueModel.ServicesLocator != null)
            {
                refBindingService = refPropertyValueModel.ServicesLocator.Resolve<IIFWBindingService>();
            }

            // The binding infos are built even when no binding service was found. In that case
            // they are simply not used.
            var refPlayerBindingInfos = new PlayerBindingInfos(refPropertyValueModel, refSourceObject, strSourcePropertyPath, refTargetObject, strTargetPropertyPath, refBindingSourceType, refTargetedComposite);

            if (refBindingService != null)
            {
                IIFWBinding refBinding = refBindingService.CreateBinding(refPlayerBindingInfos);

                // A converter source is given a link to the binding that reads its Value property.
                // Other source objects are not changed.
                if (refSourceObject is ConvertedPropertyValueVM)
                {
                    (refSourceObject as ConvertedPropertyValueVM).AssociatedBinding = refBinding;
                }

                // The binding's current value is read right away, so the caller gets an initial
                // value along with the live binding.
                refValueSource = refBinding.GetValue();
            }

            return refValueSource;
        }

        /// <summary>
        /// Attaches a layer view-model to a ScreenVM or PresentationVM according to the layer name.
        /// Names are compared case-insensitively: "top" and "bottom" are accepted for both owners,
        /// "middle" only for a screen. A collection view must be available, either the one named by
        /// the layer's Visual or else the first one listed. The new LayerVM replaces whatever
        /// occupied the slot. It returns null for any other visual type, an empty or wrong name, or
        /// no available collection view.
        /// </summary>
        public static LayerVM AddLayerVM(LayerModel refLayerModel, IFWVisualVM refVisualVM)
        {
            var refScreenVM = refVisualVM as ScreenVM;
            var refPresentationVM = refVisualVM as PresentationVM;

            if (refScreenVM == null && refPresentationVM == null)
            {
                return null;
            }

            // The screen name appears only in log messages. It is empty when the owner is a
            // presentation.
            string strParentScreenName = (refScreenVM != null && refScreenVM.Model != null ? refScreenVM.Model.Name : "");

            if (string.IsNullOrEmpty(refLayerModel.Name))
            {
                IFWLoggerHelper.WriteErrorEntry(refVisualVM.ServicesLocator, "A layer couldn't be added to the screen called '" + strParentScreenName + "' because its name is empty.");
                return null;
            }

            // Rejects any name other than top, middle and bottom, and also rejects middle when no
            // ScreenVM is present. For example, "Middle" on a PresentationVM is rejected, while
            // "TOP" lowercases to "top" and is accepted.
            if (refLayerModel.Name.ToLower() != "top" && (refLayerModel.Name.ToLower() != "middle" || refScreenVM == null) && refLayerModel.Name.ToLower() != "bottom")
            {
                IFWLoggerHelper.WriteWarningEntry(refVisualVM.ServicesLocator, "The layer '" + refLayerModel.Name + "' of the screen called '" + strParentScreenName + "' can't be added, because of its wrong name.");
                return null;
            }

            IFWCollectionViewInfos infos = null;

            // The collection view infos are used only to confirm that a view exists. They are not
            // passed to the LayerVM.
            if (string.IsNullOrEmpty(refLayerModel.Visual) == false)
            {
                infos = refVisualVM.ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(refLayerModel.Visual);
            }

            if (infos == null)
            {
                // This fallback runs when Visual is empty or names an unknown view. FirstOrDefault
                // yields null only when the library lists no collection views, which is the one
                // case rejected here.
                infos = refVisualVM.ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().ListAvailableCollectionViews().FirstOrDefault();

                if (infos == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(refVisualVM.ServicesLocator, "The layer " + refLayerModel.Name + " of the screen called '" + strParentScreenName + "' can't be added, because of its wrong visual name.");
                    return null;
                }
            }
            
            // The layer view-model is created only after every check passes, so a rejected layer
            // never creates one.
            var refLayerVM = new LayerVM(refVisualVM.ServicesLocator, refLayerModel);

            refLayerVM.ContainerInterface = new IFWDefaultContainerVM { ContainerContentRelation = ContainerContentRelations.ParentContainedITemChild, ServicesLocator = refVisualVM.ServicesLocator };
            // Name, Visual and Style are copied from the model before the layer is put in its
            // slot, so the layer already carries them when the owner receives it.
            refLayerVM.SynchronizeVMFromModel("Name");
            refLayerVM.SynchronizeVMFromModel("Visual");
            refLayerVM.SynchronizeVMFromModel("Style");

            // This switch uses the same lowercased name as the validation above. Because of that
            // check, "middle" reaches this point only when refScreenVM is set.
            switch (refLayerModel.Name.ToLower())
            {
                case "top":
                    if (refScreenVM != null)
                    {
                        refScreenVM.TopLayer = refLayerVM;
                    }
                    else
                    {
                        refPresentationVM.TopLayer = refLayerVM;
                    }

                    break;

                case "middle":
                    if (refScreenVM != null)
                    {
                        refScreenVM.MiddleLayer = refLayerVM;
                    }

                    break;

                case "bottom":
                    if (refScreenVM != null)
                    {
                        refScreenVM.BottomLayer = refLayerVM; 
                    }
                    else
                    {
                        refPresentationVM.BottomLayer = refLayerVM;
                    }

                    break;
            }

            // Remaining model properties are applied once the layer is in its slot.
            // InitializeProperties handles them with no part filter.
            InitializeProperties(refLayerModel, refLayerVM);

            return refLayerVM;
        }

        /// <summary>
        /// Clears the owner's slot that holds refLayerModel, matching the layer's Model with ==. A
        /// screen is searched top, then middle, then bottom; a presentation top, then bottom. Only
        /// the first match is cleared. It returns false when nothing matches or when the visual is
        /// neither a ScreenVM nor a PresentationVM.
        /// </summary>
        public static bool RemoveLayerVM(LayerModel refLayerModel, IFWVisualVM refVisualVM)
        {
            var refScreenVM = refVisualVM as ScreenVM;
            var refPresentationVM = refVisualVM as PresentationVM;

            bool bLayerRemoved = false;

            if (refScreenVM != null)
            {
                if (refScreenVM.TopLayer != null && refScreenVM.TopLayer.Model == refLayerModel)
                {
                    refScreenVM.TopLayer = null;
                    bLayerRemoved = true;
                }
                else if (refScreenVM.MiddleLayer != null && refScreenVM.MiddleLayer.Model == refLayerModel)
                {
                    refScreenVM.MiddleLayer = null;
                    bLayerRemoved = true;
                }
                else if (refScreenVM.BottomLayer != null && refScreenVM.BottomLayer.Model == refLayerModel)
                {
                    refScreenVM.BottomLayer = null;
                    bLayerRemoved = true;
                }
            }
            else if (refPresentationVM != null)
            {
                if (refPresentationVM.TopLayer != null && refPresentationVM.TopLayer.Model == refLayerModel)
                {
                    refPresentationVM.TopLayer = null;
                    bLayerRemoved = true;
                }
                else if (refPresentationVM.BottomLayer != null && refPresentationVM.BottomLayer.Model == refLayerModel)
                {
                    refPresentationVM.BottomLayer = null;
                    bLayerRemoved = true;
                }
            }

            return bLayerRemoved;
        }

        /// <summary>
        /// Copies a composite model's property models onto a view-model through
        /// SetCompositePropertyFromPropertyModel, one property at a time. Three filters apply in
        /// order: Container properties are skipped for temporary asset or collection view-models,
        /// properties are kept only for the requested part unless that part is Any, and an optional
        /// list keeps only matching name and part pairs. InitialazingPropertiesFromModel is true on
        /// IModelConsumer view-models for the duration of the loop.
        /// </summary>
        public static void InitializeProperties(CompositeModel refCompositeM, IFWCompositeVM refComposite, IFWCompositePartTypes refCompositePart = IFWCompositePartTypes.Any, List<Tuple<string, IFWCompositePartTypes>> filteredProperties = null)
        {
            if (refCompositeM == null || refCompositeM.Properties == null)
            {
                return;
            }

            // Because && binds tighter than ||, this reads as (a temporary AssetVM) or (a
            // temporary CollectionVM).
            bool bIsAssetReference = refComposite is AssetVM && (refComposite as AssetVM).IsTemporary
                                     || refComposite is CollectionVM && (refComposite as CollectionVM).IsTemporary;

            if (refComposite is IModelConsumer)
            {
                (refComposite as IModelConsumer).InitialazingPropertiesFromModel = true;
            }

            foreach (var refPropertyModel in refCompositeM.Properties)
            {
                IFWCompositePartTypes refPropertyCompositePart;
                // The part is matched by member name, using the case-sensitive TryParse overload.
                // A Type whose name has no counterpart in IFWCompositePartTypes leaves the default
                // value of that enum, and the property is still processed with it.
                Enum.TryParse(refPropertyModel.Type.ToString(), out refPropertyCompositePart);

                if (bIsAssetReference && refPropertyCompositePart == IFWCompositePartTypes.Container)
                {
                    continue;
                }

                if (refCompositePart != IFWCompositePartTypes.Any && refCompositePart != refPropertyCompositePart)
                {
                    continue;
                }

                if (filteredProperties != null)
                {
                    // Both the name and the part must match one entry. For example, ("Text",
                    // Visual) lets a Visual property named Text through but not a Domain one. An
                    // empty list skips every property.
                    if (filteredProperties.Any(tuple => tuple.Item1 == refPropertyModel.Name && tuple.Item2 == refPropertyCompositePart) == false)
                    {
                        continue;
                    }
                }

                SetCompositePropertyFromPropertyModel(refComposite, refPropertyModel);
            }

            // The flag is cleared only after every property has been processed.
            if (refComposite is IModelConsumer)
            {
                (refComposite as IModelConsumer).InitialazingPropertiesFromModel = false;
            }
        }

  
        #endregion

        #region Presentations creations

        /// <summary>
        /// Builds the domain component view-model that a contract model describes. The contract
        /// type starts as IIFWContract and is narrowed when the contracts library knows
        /// refContractModel.Type. A Uri is resolved against that type first. A Domain name found in
        /// the domain components library then replaces the URI result; if the name is unknown, the
        /// URI result is kept. The component then gets a reference if it has none, and each
        /// contract property value is applied to it.
        /// </summary>
        private static IFWDomainComponentVM CreateDomainComponentFromContractModel(IIFWServicesLocator refServicesLocator, ContractModel refContractModel)
        {
            Type refContractType = typeof(IIFWContract);

            IFWDomainComponentVM refDomainComponentVM = null;

            if (string.IsNullOrEmpty(refContractModel.Type) == false)
            {
                var refContractInfos = refServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(refContractModel.Type);
                if (refContractInfos != null)
                {
                    refContractType = refContractInfos.Type;
                }
                else
                {
                    // An unknown contract type is logged at low priority and resolution continues
                    // with IIFWContract. With that type, the URI type check accepts any contract.
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "The contract type '" + refContractModel.Type + "' can't be found.", IFWLogPriority.Low);
                }
            }

            if (refContractModel.Uri != null)
            {
                refDomainComponentVM = TryResolveDomainComponentFromUri(refServicesLocator, refContractType, refContractModel.Uri);
            }

            if (string.IsNullOrEmpty(refContractModel.Domain) == false)
            {
                var refDomainComponentInfos = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(refContractModel.Domain);
                if (refDomainComponentInfos != null)
                {
                    refDomainComponentVM = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(refDomainComponentInfos);
                }
                else
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "The domain component '" + refContractModel.Domain + "' can't be found.", IFWLogPriority.Low);
                }
            }

            if (refDomainComponentVM != null)
            {
                // TryResolveDomainComponentFromUri already calls AddReference(null) on the
                // components it returns. This check adds a reference only when ReferencesCount is
                // still 0, as for a component fresh from the library.
                if (refDomainComponentVM.ReferencesCount == 0)
                {
                    refDomainComponentVM.AddReference(null);
                }

                // Each contract property value goes through SetPropertyFromPropertyValueModel with
                // the property name as the target path. Reference-type values bind live to the
                // domain component, and there is no target composite.
                foreach (var property in refContractModel.Properties)
                {
                    SetPropertyFromPropertyValueModel(property.Value, refDomainComponentVM, property.Name, null);
                }
            }

            return refDomainComponentVM;
        }

        /// <summary>
        /// Builds or binds the domain component for an asset from one property value. A plain value
        /// names a domain component to create from the library. An external composite or a visual
        /// reference binds the asset's "DomainComponent" property to that source. The three checks
        /// are separate ifs, so a model matching more than one ends with the result of the last.
        /// Other kinds of value model give null. refAssetVM is read for warnings and used as both
        /// target and composite, so it must be set.
        /// </summary>
        public static IFWDomainComponentVM CreateDomainComponentFromPropertyValueModel(IIFWServicesLocator refServicesLocator, PropertyValueModel refPropertyValueModel, AssetVM refAssetVM)
        {
            IFWDomainComponentVM refDomainComponentVM = null;

            if (refPropertyValueModel is ValuePropertyValueModel)
            {
                var refValuePropertyValue = refPropertyValueModel as ValuePropertyValueModel;

                if (String.IsNullOrEmpty(refValuePropertyValue.ExplicitValue) == false)
                {
                    var refDomainComponentInfos = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(refValuePropertyValue.ExplicitValue);
                    if (refDomainComponentInfos != null)
                    {
                        refDomainComponentVM = refServicesLocator.Resolve<IIFWDomainComponentsLibrary>().Create(refDomainComponentInfos);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "The domain component '" + refValuePropertyValue.ExplicitValue + "' can't be found for the asset '" + refAssetVM.Name + "'.", IFWLogPriority.Low);
                    }
                }
            }

            if (refPropertyValueModel is IExternalCompositePropertyValueModel)
            {
                var refExternalCompositePropertyValue = refPropertyValueModel as IExternalCompositePropertyValueModel;

                // The asset view-model is both target object and target composite, and the bound
                // path is "DomainComponent". The as-cast yields null when the returned value is
                // not a domain component view-model.
                refDomainComponentVM = BindValueToFullDomainComponentPropertyPath(refServicesLocator, refExternalCompositePropertyValue, refAssetVM, "DomainComponent", refAssetVM) as IFWDomainComponentVM;
            }

            if (refPropertyValueModel is VisualPropertyValueModel)
            {
                var refVisualPropertyValue = refPropertyValueModel as VisualPropertyValueModel;

                // When the visual's view-model is not mapped yet,
                // BindValueToFullVisualPropertyPath registers an observer and returns null, so
                // this method returns null too.
                refDomainComponentVM = BindValueToFullVisualPropertyPath(refVisualPropertyValue, refAssetVM, "DomainComponent", refAssetVM) as IFWDomainComponentVM;
            }

            return refDomainComponentVM;
        }

        /// <summary>
        /// Creates an AssetVM for an AssetModel or a CollectionVM for a CollectionModel, passing
        /// the services locator and context to it. Any other visual model gives null.
        /// </summary>
        public static IFWVisualVM CreateVisualFromVisualModel(IIFWServicesLocator refServicesLocator, object refContext, VisualModel refVisualModel)
        {
            IFWVisualVM refVisualVM = null;

            if (refVisualModel is AssetModel)
            {
                refVisualVM = new AssetVM(refServicesLocator, refContext, refVisualModel as AssetModel);
            }
            else if (refVisualModel is CollectionModel)
            {
                refVisualVM = new CollectionVM(refServicesLocator, refContext, refVisualModel as CollectionModel);
            }

            return refVisualVM;
        }

        /// <summary>
        /// Writes one property model to the matching part of a composite view-model through
        /// SetPartPropertyValue, which reports whether the part accepted the value. The part is
        /// derived from the property model's Type by enum member name, as in InitializeProperties.
        /// A null view-model or property model does nothing.
        /// </summary>
        public static void SetCompositePropertyFromPropertyModel(IFWCompositeVM refCompositeVM, PropertyModel refPropertyModel)
        {
            if (refCompositeVM == null || refPropertyModel == null)
            {
                return;
            }
            
            IFWCompositePartTypes refPropertyCompositePart;
            Enum.TryParse(refPropertyModel.Type.ToString(), out refPropertyCompositePart);

            bool bPropertyAcquired = refCompositeVM.SetPartPropertyValue(refPropertyCompositePart, refPropertyModel.Name, refPropertyModel.Value);

            // A failure message is composed only for non-Container parts, and only when the
            // receiving part exists: a domain component for Domain, a view for Visual.
            if (bPropertyAcquired == false && refPropertyCompositePart != IFWCompositePartTypes.Container)
            {
                string strMessageForFailedProperty = null;
                string strVisualName = "";

                var refVisualVM = refCompositeVM as IFWVisualVM;
                if (refVisualVM != null)
                {
                    strVisualName = refVisualVM.Name;
                }

                if (refPropertyCompositePart == IFWCompositePartTypes.Domain)
                {
                    var refComposite = refCompositeVM as IIFWDomainComponentComposite;
                    if (refComposite != null && refComposite.DomainComponent != null)
                    {
                        strMessageForFailedProperty = "Can't set the property '" + refPropertyModel.Name + "' with the value '" + refPropertyModel.RuntimeData + (strVisualName != "" ? " for the visual '" + strVisualName + "'" : "");
                    }
                }

                if (refPropertyCompositePart == IFWCompositePartTypes.Visual)
                {
                    var refComposite = (refCompositeVM as IIFWViewComposite);
                    if (refComposite != null && refComposite.View != null)
                    {
                        strMessageForFailedProperty = "Can't set the property '" + refPropertyModel.Name + "' with the value '" + refPropertyModel.RuntimeData + (strVisualName != "" ? " for the visual '" + strVisualName + "'" : "");
                    }
                }
            }
        }

        /// <summary>
        /// Reference-like value models create live bindings to the target property. Other models
        /// are evaluated once. Either way, the resulting value is then written directly to the
        /// target property path. Returns whether that write succeeded.
        /// </summary>
        public static bool SetPropertyFromPropertyValueModel(PropertyValueModel refPropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetComposite)
        {
            // A null value model or target object returns false without reading or writing
            // anything.
            if (refPropertyValueModel == null || refTargetObject == null)
            {
                return false;
            }

            object objectPropertyValue;

            // Checked in this order, the first matching type wins. Any model not listed here, such
            // as a plain value, URI or resource, falls through to a one-shot GetRuntimeValue with
            // no context composite and no action arguments.
            if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                objectPropertyValue = BindValueToFullSharedContract(refPropertyValueModel as SharedContractPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetComposite);
            }
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                objectPropertyValue = BindValueToFullExternalAsset(refPropertyValueModel as ExternalAssetPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetComposite);
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                objectPropertyValue = BindValueToFullVisualPropertyPath(refPropertyValueModel as VisualPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetComposite);
            }
            else if (refPropertyValueModel is BindingPropertyValueModel)
            {
                objectPropertyValue = BindValueToRelativeVisualPropertyPath(refPropertyValueModel as BindingPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetComposite);
            }
            else if (refPropertyValueModel is ConvertedPropertyValueModel)
            {
                objectPropertyValue = BindConvertedValueToProperty(refPropertyValueModel as ConvertedPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetComposite);
            }
            else
            {
                objectPropertyValue = GetRuntimeValue(refPropertyValueModel, null, refPropertyValueModel.ServicesLocator, null);
            }

            // The value is written even when it is null, so a failed lookup or binding leaves the
            // target property set to null.
            return IFWReflection.SetValueOfProperty(refTargetObject, strTargetPropertyPath, objectPropertyValue);
        }
        
        /// <summary>
        /// Evaluates any value model once and returns its current value. A plain value gives Data
        /// as a string, so non-string Data gives null. URI and resource models give the absolute
        /// path that IFWFileHelper produces. Reference models delegate to the read-only evaluators
        /// above, and converted models get refActionArguments. A URI or resource whose absolute
        /// path is empty falls through the remaining checks and ends with null unless its type
        /// matches a later branch.
        /// </summary>
        public static object GetRuntimeValue(PropertyValueModel refPropertyValueModel, IIFWComposite refCompositeContext, IIFWServicesLocator refServicesLocator, IActionArguments refActionArguments)
        {
            if (refPropertyValueModel is ValuePropertyValueModel)
            {
                var refValuePropertyValue = refPropertyValueModel as ValuePropertyValueModel;
                // This returns Data as a string, not ExplicitValue, which the creation and URI
                // helpers read instead.
                return refValuePropertyValue.Data as string;
            }
            
            if (refPropertyValueModel is UriValueModel)
            {
                var refUriPropertyValue = refPropertyValueModel as UriValueModel;
                string strAbsolutePath = IFWFileHelper.GetAbsolutePath(refUriPropertyValue.Data as Uri);
                if (string.IsNullOrEmpty(strAbsolutePath) == false) 
                {
                    return strAbsolutePath;
                }
            }        
            
            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                var refResourcePropertyValue = refPropertyValueModel as ResourcePropertyValueModel;
                string strAbsolutePath = IFWFileHelper.GetAbsolutePath(refResourcePropertyValue.Data as Uri);
                if (string.IsNullOrEmpty(strAbsolutePath) == false)
                {
                    return strAbsolutePath;
                }
            }

            if (refPropertyValueModel is VisualPropertyValueModel)
            {
                var refVisualPropertyValue = refPropertyValueModel as VisualPropertyValueModel;
                return GetValueFromFullVisualPropertyPath(refVisualPropertyValue, refCompositeContext);
            }
      
            if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                var refSharedContractPropertyValue = refPropertyValueModel as SharedContractPropertyValueModel;
                return GetValueFromFullDomainComponentPropertyPath(refServicesLocator, refSharedContractPropertyValue, refCompositeContext);
            }
            
            if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                var refExternalAssetPropertyValue = refPropertyValueModel as ExternalAssetPropertyValueModel;
                // External assets are read through the domain components library, the same path as
                // shared contracts. BindValueToFullExternalAsset binds through the external asset
                // view-model instead.
                return GetValueFromFullDomainComponentPropertyPath(refServicesLocator, refExternalAssetPropertyValue, refCompositeContext);
            }
      
            if (refPropertyValueModel is ConvertedPropertyValueModel)
            {
                var refConvertedPropertyValue = refPropertyValueModel as ConvertedPropertyValueModel;
                return EvaluateConvertedValue(refConvertedPropertyValue, refCompositeContext, refActionArguments);
            }
            
            if (refPropertyValueModel is BindingPropertyValueModel)
            {
                var refBindingPropertyValue = refPropertyValueModel as BindingPropertyValueModel;
                return GetValueFromRelativeVisualPropertyPath(refBindingPropertyValue, refCompositeContext);
            }

            return null;
        }

        /// <summary>
        /// Turns a templates collection model into runtime asset templates. Each AssetTemplateModel
        /// becomes an IFWAssetTemplate whose actions come in a fixed order: set view, set container
        /// variation, set style, set container style (each only when its string is non-empty), then
        /// the model's set-property actions. Contract-type and property-value conditions are copied
        /// across; other condition and action kinds are skipped, as are template models that are
        /// not asset templates.
        /// </summary>
        public static IFWTemplatesCollection PrepareTemplatesCollectionFromModel(TemplatesCollectionModel refModel)
        {
            var refTemplatesCollection = new IFWTemplatesCollection();

            foreach (VisualTemplateModel refTemplateM in refModel.Templates)
            {
                if (refTemplateM is AssetTemplateModel)
                {
                    var refAssetTemplateM = refTemplateM as AssetTemplateModel;
                    var refAssetTemplate = new IFWAssetTemplate();
                    refTemplatesCollection.AddTemplate(refAssetTemplate);

                    // PropagateTemplate is copied as it is, before any action or condition is
                    // added.
                    refAssetTemplate.PropagateTemplate = refAssetTemplateM.PropagateTemplate;

                    if (string.IsNullOrEmpty(refAssetTemplateM.Visual) == false)
                    {
                        var refSetViewAction = new IFWAssetTemplateSetViewAction();
                        refSetViewAction.AwaitedViewName = refAssetTemplateM.Visual;
                        refAssetTemplate.Actions.Add(refSetViewAction);
                    }

                    if (string.IsNullOrEmpty(refAssetTemplateM.Container) == false)
                    {
                        var refSetContainerVariationAction = new IFWAssetTemplateSetContainerVariationAction();
                        refSetContainerVariationAction.AwaitedContainerVariationName = refAssetTemplateM.Container;
                        refAssetTemplate.Actions.Add(refSetContainerVariationAction);
                    }

                    if (string.IsNullOrEmpty(refAssetTemplateM.Style) == false)
                    {
                        var refSetStyleAction = new IFWAssetTemplateSetStyleAction();
                        refSetStyleAction.AwaitedStyleName = refAssetTemplateM.Style;
                        refAssetTemplate.Actions.Add(refSetStyleAction);
                    }

                    if (string.IsNullOrEmpty(refAssetTemplateM.ContainerStyle) == false)
                    {
                        var refSetContainerStyleAction = new IFWAssetTemplateSetContainerStyleAction();
                        refSetContainerStyleAction.AwaitedContainerStyleName = refAssetTemplateM.ContainerStyle;
                        refAssetTemplate.Actions.Add(refSetContainerStyleAction);
                    }

                    // Condition models of any other type are left out without a log entry.
                    foreach (TemplateConditionModel<AssetModel> refConditionM in refAssetTemplateM.Conditions)
                    {
                        if (refConditionM is AssetTemplateContractTypeConditionModel)
                        {
                            var refContractTypeConditionM = refConditionM as AssetTemplateContractTypeConditionModel;
                            var refContractTypeCondition = new IFWAssetTemplateContractTypeCondition();
                            refContractTypeCondition.AwaitedContractTypeName = refContractTypeConditionM.AwaitedContractType;
                            refAssetTemplate.Conditions.Add(refContractTypeCondition);
                        }
                        else if (refConditionM is AssetTemplatePropertyValueConditionModel)
                        {
                            var refPropertyValueConditionM = refConditionM as AssetTemplatePropertyValueConditionModel;
                            var refPropertyValueCondition = new IFWAssetTemplatePropertyValueCondition();
                            refPropertyValueCondition.PropertyPath = refPropertyValueConditionM.PropertyPath;
                            refPropertyValueCondition.AwaitedValue = refPropertyValueConditionM.AwaitedValue;
                            refAssetTemplate.Conditions.Add(refPropertyValueCondition);
                        }
                    }

                    foreach (TemplateActionModel<AssetModel> refActionM in refAssetTemplateM.Actions)
                    {
                        if (refActionM is AssetTemplateSetPropertyActionModel)
                        {
                            var refSetPropertyActionM = refActionM as AssetTemplateSetPropertyActionModel;
                            var refSetPropertyAction = new IFWAssetTemplateSetPropertyAction();

                            // PartEnumType.Layout becomes IFWCompositePartTypes.Container. Any
                            // other PartEnumType leaves PartType at whatever value a new
                            // IFWAssetTemplateSetPropertyAction starts with.
                            if (refSetPropertyActionM.NestedProperty.Type == PartEnumType.Domain)
                            {
                                refSetPropertyAction.PartType = IFWCompositePartTypes.Domain;
                            }
                            else if (refSetPropertyActionM.NestedProperty.Type == PartEnumType.Visual)
                            {
                                refSetPropertyAction.PartType = IFWCompositePartTypes.Visual;
                            }
                            else if (refSetPropertyActionM.NestedProperty.Type == PartEnumType.Layout)
                            {
                                refSetPropertyAction.PartType = IFWCompositePartTypes.Container;
                            }

                            refSetPropertyAction.PropertyName = refSetPropertyActionM.NestedProperty.Name;
                            refSetPropertyAction.PropertyValue = refSetPropertyActionM.NestedProperty.Value;
                            refAssetTemplate.Actions.Add(refSetPropertyAction);
                        }
                    }
                }
            }

            return refTemplatesCollection;
        }

        #endregion

        #region Requestoring
        
        /// <summary>
        /// Tries to obtain a domain component of refContractType from a URI-like value. Shared
        /// contracts and external assets are read through the domain components library with no
        /// context, and their type is not checked. Resource, URI and plain value models are turned
        /// into a Uri and resolved. The first compliant resolution is kept only if its domain
        /// component inherits refContractType. It returns null for a null model or when no
        /// component is obtained.
        /// </summary>
        public static IFWDomainComponentVM TryResolveDomainComponentFromUri(IIFWServicesLocator refServicesLocator, Type refContractType, PropertyValueModel refUriPropertyValue)
        {
            IFWDomainComponentVM refDomainComponentVM = null;

            if (refUriPropertyValue == null)
            {
                return null;
            }

            if (refUriPropertyValue is SharedContractPropertyValueModel)
            {
                var refSharedContractProperty = refUriPropertyValue as SharedContractPropertyValueModel;

                refDomainComponentVM = GetValueFromFullDomainComponentPropertyPath(refServicesLocator, refSharedContractProperty, null) as IFWDomainComponentVM;
            }
            else if (refUriPropertyValue is ExternalAssetPropertyValueModel)
            {
                var refExternalAssetPropertyValue = refUriPropertyValue as ExternalAssetPropertyValueModel;
                refDomainComponentVM = GetValueFromFullDomainComponentPropertyPath(refServicesLocator, refExternalAssetPropertyValue, null) as IFWDomainComponentVM;
            }
            else
            {
                Uri refUri = null;
                if (refUriPropertyValue is ResourcePropertyValueModel)
                {
                    var refResourceProperty = refUriPropertyValue as ResourcePropertyValueModel;

                    if (refResourceProperty.Data is Uri)
                    {
                        refUri = refResourceProperty.Data as Uri;
                    }
                }
                else if (refUriPropertyValue is UriValueModel)
                {
                    var refUriProperty = refUriPropertyValue as UriValueModel;

                    if (refUriProperty.Data is Uri)
                    {
                        refUri = refUriProperty.Data as Uri;
                    }
                }
                else if (refUriPropertyValue is ValuePropertyValueModel)
                {
                    var refValueProperty = refUriPropertyValue as ValuePropertyValueModel;

                    if (String.IsNullOrEmpty(refValueProperty.ExplicitValue) == false)
                    {
                        // The explicit value is parsed as relative or absolute. "images/logo.png"
                        // becomes a relative Uri, while a malformed string makes the Uri
                        // constructor throw.
                        refUri = new Uri(refValueProperty.ExplicitValue, UriKind.RelativeOrAbsolute);
                    }
                }

                if (refUri != null)
                {
                    var refUriResolver = refServicesLocator.Resolve<IIFWUriResolver>();
                    // The resolver is asked for resolutions compatible with the URI and the
                    // contract type. An empty list leaves the result null.
                    List<IFWUriResolutionInfos> compliantResolutions = refUriResolver.GetCompliantResolutions(refUri, refContractType, new IFWUriResolutionConfiguration(true, false));

                    if (compliantResolutions.Count > 0)
                    {
                        // The first entry is taken as the best, so the resolver's ordering decides
                        // which source wins.
                        IFWUriResolutionInfos refBestCompliantResolution = compliantResolutions[0];

                        var refResult = refUriResolver.Resolve(refBestCompliantResolution);

                        if (refResult != null)
                        {
                            // A resolved component that does not inherit the contract type is
                            // discarded, but the result is still disposed below.
                            if (refResult.DomainComponent.GetType().IsInheritingType(refContractType))
                            {
                                refDomainComponentVM = refResult.DomainComponent;
                                // The reference is taken before refResult.Dispose(), so the
                                // component holds a reference of its own once the resolution
                                // result is released.
                                refDomainComponentVM.AddReference(null);
                            }

                            refResult.Dispose();
                        }
                    }
                }
            }

            return refDomainComponentVM;
        }

        /// <summary>
        /// Sets or binds the Uri of a requestor from a property value. A null model clears Uri.
        /// Resource and URI models with Uri data assign it directly. A plain value parses
        /// ExplicitValue. Visual and relative-binding models bind the requestor's "Uri" property
        /// and also assign the returned value. External composites bind "Uri" and may create a
        /// default asset view. Data that is not a Uri, an empty explicit value, or an unlisted
        /// model type leaves Uri unchanged.
        /// </summary>
        public static void UpdateRequestorUriFromPropertyModel(IIFWServicesLocator refServicesLocator, IIFWUriRequestor refUriRequestor, string strRequestorName, PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel == null)
            {
                refUriRequestor.Uri = null;
                return;
            }

            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                var refResourcePropertyValue = refPropertyValueModel as ResourcePropertyValueModel;
               
                if (refResourcePropertyValue.Data is Uri)
                {
                    refUriRequestor.Uri = refResourcePropertyValue.Data as Uri;
                    return;
                }
            }
            else if (refPropertyValueModel is IExternalCompositePropertyValueModel)
            { 
                var refExternalCompositePropertyValue = refPropertyValueModel as IExternalCompositePropertyValueModel;

                // The returned value is not assigned to Uri here. It is only inspected to decide
                // whether a default asset view is needed.
                var refDomainComponent = BindValueToFullDomainComponentPropertyPath(refServicesLocator, refExternalCompositePropertyValue, refUriRequestor, "Uri", refUriRequestor as IIFWComposite);

                if (refDomainComponent is IFWDomainComponentVM)
                {
                    var refAssetVM = refUriRequestor as IFWAssetVM;

                    // A default view is created only for an asset view-model that has none yet. An
                    // existing AssetView is never replaced.
                    if (refAssetVM != null && refAssetVM.AssetView == null) 
                    {
                        // The view is chosen from the asset's current DomainComponent, not from
                        // the value returned by the binding.
                        var assetViewInfos = refServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetDefaultAssetViewsForDomainComponent(refAssetVM.DomainComponent);
                        if (assetViewInfos != null)
                        {
                            refAssetVM.AssetView = refServicesLocator.Resolve<IIFWAssetViewsLibrary>().Create(assetViewInfos);
                            return;
                        }
                    }
                }
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                var refVisualPropertyValue = refPropertyValueModel as VisualPropertyValueModel;

                // The bound value is also assigned right away. The as-cast turns any non-Uri value
                // into null, which then overwrites the current Uri.
                refUriRequestor.Uri = BindValueToFullVisualPropertyPath(refVisualPropertyValue, refUriRequestor, "Uri", refUriRequestor as IIFWComposite) as Uri;
                return;
            }
            else if (refPropertyValueModel is BindingPropertyValueModel)
            {
                var refBindingPropertyValue = refPropertyValueModel as BindingPropertyValueModel;

                // Same as the visual branch. A missing BindingOriginalString makes the binding
                // call return null, which clears Uri.
                refUriRequestor.Uri = BindValueToRelativeVisualPropertyPath(refBindingPropertyValue, refUriRequestor, "Uri", refUriRequestor as IIFWComposite) as Uri;
                return;
            }
            else if (refPropertyValueModel is UriValueModel)
            {
                var refUriPropertyValue = refPropertyValueModel as UriValueModel;
               
                if (refUriPropertyValue.Data is Uri)
                {
                    refUriRequestor.Uri = refUriPropertyValue.Data as Uri;
                    return;
                }
            }
            else if (refPropertyValueModel is ValuePropertyValueModel)
            {
                var refValuePropertyValue = refPropertyValueModel as ValuePropertyValueModel;

                // An empty ExplicitValue returns without touching Uri, so the previous value
                // stays.
                if (String.IsNullOrEmpty(refValuePropertyValue.ExplicitValue) == false)
                {
                    refUriRequestor.Uri = new Uri(refValuePropertyValue.ExplicitValue, UriKind.RelativeOrAbsolute);
                }
                return;
            }
        }
        
        #endregion
    }
}
