/*
 * Holds an external asset's descriptor path, name and list of resource dependencies as observable
 * properties on a composite model. Each of the first two setters runs the same sequence: a virtual
 * validate check, a virtual handle hook, the generic property-changed notification and then a
 * typed event carrying the old and new values. FillPropertiesFrom deep-copies these values from
 * another instance, and the two mashup finalize overrides rewrite DescriptorPath through the
 * processing context. GetFullPath builds a mashup or player address depending on the parent's
 * type.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Contracts
{
    public class ExternalAssetModel : CompositeModel
    {        
        #region Public properties

        #region DescriptorPath
        /// <summary>
        /// Backing field for DescriptorPath; derived types can read it, but writing it directly
        /// skips the hook, the notification and the event.
        /// </summary>
        protected PropertyValueModel m_refDescriptorPath;

        public event IFWPropertyChangedEventHandler<PropertyValueModel> DescriptorPathChanged;

        public PropertyValueModel DescriptorPath
        {
            get { return m_refDescriptorPath; }
            set
            {
                // The old value is captured before assignment so the hook and the event can report
                // both old and new.
                PropertyValueModel refOldValue = m_refDescriptorPath;
                if (ValidateDescriptorPathChange(refOldValue, value))
                {
                    m_refDescriptorPath = value;
                    HandleDescriptorPathChanged(refOldValue, m_refDescriptorPath);
                    // The generic notification is sent before the typed event, so handlers of
                    // DescriptorPathChanged run after it.
                    NotifyPropertyChanged("DescriptorPath");
                    RaiseDescriptorPathChanged(refOldValue, m_refDescriptorPath);
                }
            }
        }

        protected void RaiseDescriptorPathChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The null check skips raising when nobody has subscribed.
            if (DescriptorPathChanged != null)
            {
                DescriptorPathChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Returning false cancels the assignment together with the hook, notification and event;
        /// the default rejects a value that does not differ under !=, so re-assigning the current
        /// value raises nothing.
        /// </summary>
        protected virtual bool ValidateDescriptorPathChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Override point that runs after the field is updated but before any notification; empty
        /// by default.
        /// </summary>
        protected virtual void HandleDescriptorPathChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }
        #endregion

        #region ExternalAssetName
        protected string m_refExternalAssetName;

        public event IFWPropertyChangedEventHandler<string> ExternalAssetNameChanged;

        public string ExternalAssetName
        {
            get { return m_refExternalAssetName; }
            set
            {
                string refOldValue = m_refExternalAssetName;
                // string != compares contents, so assigning an equal but distinct string, such as
                // a second "Logo", is a no-op.
                if (ValidateExternalAssetNameChange(refOldValue, value))
                {
                    m_refExternalAssetName = value;
                    HandleExternalAssetNameChanged(refOldValue, m_refExternalAssetName);
                    NotifyPropertyChanged("ExternalAssetName");
                    RaiseExternalAssetNameChanged(refOldValue, m_refExternalAssetName);
                }
            }
        }

        protected void RaiseExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            if (ExternalAssetNameChanged != null)
            {
                ExternalAssetNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateExternalAssetNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region Dependencies
        /// <summary>
        /// Backing field for Dependencies; the setter replaces the whole collection, while single
        /// additions go through the collection itself.
        /// </summary>
        protected IFWObservableCollectionEx<ResourceDependencyModel> m_refDependencies;

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ResourceDependencyModel> Dependencies
        {
            get { return m_refDependencies; }
            set
            {
                IFWObservableCollectionEx<ResourceDependencyModel> refOldValue = m_refDependencies;
                // Unlike the other properties, this setter has no virtual validate or handle hook;
                // it compares with != directly and uses the NotifyPropertyChanged overload that
                // also takes the old and new values.
                if (refOldValue != value)
                {
                    m_refDependencies = value;
                    NotifyPropertyChanged("Dependencies", refOldValue, value);
                    RaiseDependenciesChanged(refOldValue, m_refDependencies);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ResourceDependencyModel>> DependenciesChanged;

        protected void RaiseDependenciesChanged(IFWObservableCollectionEx<ResourceDependencyModel> refOldValue, IFWObservableCollectionEx<ResourceDependencyModel> refNewValue)
        {
            if (DependenciesChanged != null)
            {
                DependenciesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ResourceDependencyModel>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion

        #region Public methods

        #region CompositeModel overrides

        /// <summary>
        /// Copies state from refObj after the base class copies its own; the block runs only when
        /// refObj is an ExternalAssetModel or a derived type, and does nothing for other objects.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ExternalAssetModel)
            {
                ExternalAssetModel refDPModel = refObj as ExternalAssetModel;
                // The path is cloned through the services locator rather than shared; if the
                // source has no path, the current DescriptorPath is left unchanged rather than
                // cleared.
                if (refDPModel.DescriptorPath != null) DescriptorPath = refDPModel.DescriptorPath.Clone(refServicesLocator) as PropertyValueModel;
                ExternalAssetName = refDPModel.ExternalAssetName;
                // A null source list leaves this instance's Dependencies as they were. Otherwise a
                // new collection is assigned first, raising DependenciesChanged while it is still
                // empty, and each source item is then cloned into it in order.
                if (refDPModel.Dependencies != null)
                {
                    Dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                    foreach (ResourceDependencyModel refDependancyImage in refDPModel.Dependencies)
                    {
                        Dependencies.Add(refDependancyImage.Clone(refServicesLocator) as ResourceDependencyModel);
                    }
                }
            }
        }

        /// <summary>
        /// Base processing runs first; then DescriptorPath is handed to the context and the
        /// returned value is assigned through the setter, so hooks and events fire only if it
        /// differs.
        /// </summary>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);
            DescriptorPath = refContext.ProcessPropertyValue(DescriptorPath);
        }

        /// <summary>
        /// Same rewrite as the builder case, using the injector context.
        /// </summary>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);
            DescriptorPath = refContext.ProcessPropertyValue(DescriptorPath);
        }

        #endregion

        #region AbstractModel overrides
        public override string GetFullPath()
        {
            if (Parent is MashupExternalAssetModel) return "mashup://externals/" + Name;
            return "player://externals/" + Name;
        }
        #endregion
        #endregion
    }
}
