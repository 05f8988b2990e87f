namespace SellaNex.Presentation.ViewModel.Mapping
{
    using Assets.Composites;

    using Model.Common;
    using Model.Contracts;
    using Model.Properties;

    using SellaNex.Presentation.Visuals.Common;

    /// <summary>
    /// The ModelVMCompositeExternalAssetMappingObserver is an helper class to help bind a Model To View Model Mapping for an External Asset.
    /// </summary>
    public class ModelVMCompositeExternalAssetMappingObserver : System.IDisposable
    {
        /// <summary>
        /// The ExternalAssetPropertyValueModel.
        /// </summary>
        public ExternalAssetPropertyValueModel ExternalAssetPropertyValueModel { get; set; }

        /// <summary>
        /// The target Object of the binding.
        /// </summary>
        public object BindingTargetObject { get; set; }

        /// <summary>
        /// The Value Path.
        /// </summary>
        public string BindingTargetPropertyPath { get; set; }

        /// <summary>
        /// The IFWComposite of the target object.
        /// </summary>
        public IIFWComposite BindingTargetComposite { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refExternalAssetPropertyValueModel">the ExternalAssetPropertyValueModel</param>
        /// <param name="refBindingTargetObject">The target object to bind</param>
        /// <param name="strBindingTargetPropertyPath">The path to bind</param>
        /// <param name="refBindingTargetedComposite">The IFWComposite of the target object</param>
        public ModelVMCompositeExternalAssetMappingObserver(ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel, object refBindingTargetObject, string strBindingTargetPropertyPath, IIFWComposite refBindingTargetedComposite)
        {
            // The target values are stored before subscribing because a MappingAdded raised during
            // registration would read them.
            this.BindingTargetPropertyPath = strBindingTargetPropertyPath;
            this.BindingTargetObject = refBindingTargetObject;
            this.BindingTargetComposite = refBindingTargetedComposite;
            this.ExternalAssetPropertyValueModel = refExternalAssetPropertyValueModel;

            // Register
            ModelVMCompositeMappingServiceHelper.BindToMappingAdded(refExternalAssetPropertyValueModel.ServicesLocator, this.OnModelVMCompositeMappingServiceMappingAdded);
        }

        /// <summary>
        /// Called when a new Mapping is added to the Service.
        /// </summary>
        /// <param name="sender">Story Event sender.</param>
        /// <param name="e">the modelvmcomposite pair</param>
        public void OnModelVMCompositeMappingServiceMappingAdded(object sender, SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM> e)
        {
            // Reference comparison to match a Composite
            if (e.FirstParam == this.ExternalAssetPropertyValueModel.Composite)
            {
                // Sometimes the path is directly given
                string strValueToBindFrom = this.ExternalAssetPropertyValueModel.PropertyPath;
                // The check is prefix-only and case-sensitive: "DomainComponentX" is left as is,
                // while "Name" becomes "DomainComponent\Name".
                if (!strValueToBindFrom.StartsWith("DomainComponent"))
                {
                    strValueToBindFrom = @"DomainComponent\" + strValueToBindFrom;
                }

                // Unlike the visual observer, this one matches the composite by reference, so only
                // the exact CompositeModel instance triggers the binding.
                SellaNex.Presentation.Visuals.Common.PresentationHelper.CreateBinding(
                    this.ExternalAssetPropertyValueModel,
                    e.SecondParam,
                    strValueToBindFrom,
                    this.BindingTargetObject,
                    this.BindingTargetPropertyPath,
                    this.BindingTargetComposite,
                    Assets.Bindings.Services.IFWBindingSourceType.AbsoluteSource);

                // Disposing inside the handler removes this observer from MappingAdded while the
                // event is being raised; the delegate list already being invoked is unaffected.
                this.Dispose();
            }
        }

        /// <summary>
        /// Dispose pattern.
        /// </summary>
        public void Dispose()
        {
            // Must run before the model is cleared, since the locator is read from it; calling
            // Dispose twice does nothing the second time.
            if (this.ExternalAssetPropertyValueModel == null)
            {
                return;
            }

            ModelVMCompositeMappingServiceHelper.UnbindFromMappingAdded(this.ExternalAssetPropertyValueModel.ServicesLocator, this.OnModelVMCompositeMappingServiceMappingAdded);

            this.ExternalAssetPropertyValueModel = null;
            this.BindingTargetObject = null;
            this.BindingTargetPropertyPath = null;
            this.BindingTargetComposite = null;
        }
    }
}
