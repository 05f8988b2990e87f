namespace SellaNex.Presentation.ViewModel.Mapping
{
    using Assets.Composites;

    using Model.Common;
    using Model.Properties;

    using SellaNex.Presentation.Visuals.Common;

    /// <summary>
    /// The ModelVMCompositeVisualMappingObserver is an helper class to help bind a Model To View Model Mapping.
    /// </summary>
    public class ModelVMCompositeVisualMappingObserver : System.IDisposable
    {
        /// <summary>
        /// The VisualPropertyValueModel.
        /// </summary>
        public VisualPropertyValueModel VisualPropertyValueModel { get; set; }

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
        /// <param name="refVisualPropertyValueModel">the VisualPropertyValueModel</param>
        /// <param name="refBindingTargetObject">The target object to bind</param>
        /// <param name="strBindingTargetPropertyPath">The path to bind</param>
        /// <param name="refBindingTargetedComposite">The IFWComposite of the target object</param>
        public ModelVMCompositeVisualMappingObserver(VisualPropertyValueModel refVisualPropertyValueModel, object refBindingTargetObject, string strBindingTargetPropertyPath, IIFWComposite refBindingTargetedComposite)
        {
            // The observer stays alive only through its subscription to MappingAdded; nothing else
            // holds it, so it waits until a matching mapping arrives or the service goes away.
            this.BindingTargetPropertyPath = strBindingTargetPropertyPath;
            this.BindingTargetObject = refBindingTargetObject;
            this.BindingTargetComposite = refBindingTargetedComposite;
            this.VisualPropertyValueModel = refVisualPropertyValueModel;

            // Register 
            ModelVMCompositeMappingServiceHelper.BindToMappingAdded(refVisualPropertyValueModel.ServicesLocator, this.OnModelVMCompositeMappingServiceMappingAdded);
        }

        /// <summary>
        /// Called when a new Mapping is added to the Service.
        /// </summary>
        /// <param name="sender">Story Event sender.</param>
        /// <param name="e">the modelvmcomposite pair</param>
        public void OnModelVMCompositeMappingServiceMappingAdded(object sender, SellaNex.Events.IFWGenericEventArgs<CompositeModel, IFWCompositeVM> e)
        {
            // Composites are matched by full path rather than by reference, so a different
            // CompositeModel instance with the same path also triggers the binding.
            if (e.FirstParam.GetFullPath() == this.VisualPropertyValueModel.Composite.GetFullPath())
            {
                // The binding source is the view model just mapped, read through the property path
                // stored on the visual property value model.
                SellaNex.Presentation.Visuals.Common.PresentationHelper.CreateBinding(
                    this.VisualPropertyValueModel,
                    e.SecondParam,
                    this.VisualPropertyValueModel.PropertyPath,
                    this.BindingTargetObject,
                    this.BindingTargetPropertyPath,
                    this.BindingTargetComposite,
                        Assets.Bindings.Services.IFWBindingSourceType.AbsoluteSource);

                // The observer fires once: after binding it unsubscribes and clears its
                // references, so later mappings for the same path create no second binding.
                this.Dispose();
            }
        }

        /// <summary>
        /// Dispose pattern.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing needs the services locator of the value model, so this must run before
            // the value model is set to null; a second Dispose call would throw because the model
            // is already null.
            ModelVMCompositeMappingServiceHelper.UnbindFromMappingAdded(this.VisualPropertyValueModel.ServicesLocator, this.OnModelVMCompositeMappingServiceMappingAdded);

            this.VisualPropertyValueModel = null;
            this.BindingTargetObject = null;
            this.BindingTargetPropertyPath = null;
            this.BindingTargetComposite = null;
        }
    }
}
