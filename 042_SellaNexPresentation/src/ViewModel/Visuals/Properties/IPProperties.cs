/*
 * Forwards changes from a CompositeModel to the composite view model it is attached to. Model
 * subscriptions turn property changes into SynchronizeVMFromModel calls on an IModelConsumer
 * attached object. They also turn runtime data changes and newly added property models into
 * PresentationHelper updates of the composite, skipped while a consumer has paused
 * synchronization. On the attached object, any domain component, view or container interface part
 * that is a dynamic type is watched for new dynamic properties, which are matched by name to the
 * model's property models and pushed to the composite. Both setters move subscriptions from the
 * old object to the new one, so clearing them in Dispose detaches the handlers.
 */
using SellaNex.Assets.Composites;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Dynamic;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Visuals.Common;
using System.ComponentModel;
using System.Linq;

namespace SellaNex.Presentation.ViewModel.Visuals.Properties
{
    /// <summary>
    /// InfluencingProperties
    /// </summary>
    public partial class IPProperties<T> : IFWViewModel where T : SellaNex.Presentation.Model.Common.CompositeModel
    {
        #region Attributes and properties

        /// <summary>
        /// Attached SellaNex.Assets.Composites.IFWCompositeVM object
        /// </summary>
        private IFWCompositeVM m_AttachedObject;
        public IFWCompositeVM AttachedObject
        {
            get { return m_AttachedObject; }
            protected set
            {
                IFWCompositeVM refOldValue = m_AttachedObject;

                // Reference comparison; assigning the current object again does not re-run the
                // part subscriptions.
                if (value != m_AttachedObject)
                {
                    m_AttachedObject = value;
                    // Subscriptions are moved before the change notification, so listeners see the
                    // new object already wired.
                    HandleAttachedObjectChanged(refOldValue, m_AttachedObject);
                    NotifyPropertyChanged("AttachedObject");
                }
            }
        }

        /// <summary>
        /// Model associated to this VM
        /// </summary>
        [IstarSync(skip = true)]
        public T Model
        {
            get { return m_refModel; }
            set
            {
                T oldModel = m_refModel;

                // Unlike AttachedObject, this setter raises no property-changed notification; it
                // only moves subscriptions.
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(oldModel, m_refModel);
                }
            }
        }
        #endregion Attributes and properties

        /// <summary>
        /// Sentinel to model property changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an attached object implementing IModelConsumer for the same model type reacts;
            // the changed property name is passed on so the consumer can resync that property.
            if (AttachedObject is IModelConsumer<T>)
                (AttachedObject as IModelConsumer<T>).SynchronizeVMFromModel(e.PropertyName);
        }

        /// <summary>
        /// Handles runtime data changes of a property model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="refArgs"></param>
        protected void OnRuntimeDataChangedPropertyModel(IFWTreeViewModel sender, IFWTreeEventArgs<object> refArgs)
        {
            // Propagation is stopped before the type check, so the event travels no further up the
            // tree even when its source is not a PropertyModel and nothing is applied.
            refArgs.IsPropagating = false;

            // OriginalSource is the property model where the change began, not the node on which
            // the handler was registered.
            PropertyModel refEventInitiator = refArgs.OriginalSource as PropertyModel;

            if (refEventInitiator == null)
                return;

            // A non-consumer attached object always gets the update; a consumer gets it only while
            // PauseSynchronization is false.
            if (!(AttachedObject is IModelConsumer<T>) || !(AttachedObject as IModelConsumer<T>).PauseSynchronization)
                PresentationHelper.SetCompositePropertyFromPropertyModel(AttachedObject, refEventInitiator);
        }

        /// <summary>
        /// Sentinel to properties item added
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Items that are not property models are ignored.
            PropertyModel refNewValue = e.Param as PropertyModel;

            if (refNewValue == null)
                return;

            if (!(AttachedObject is IModelConsumer<T>) || !(AttachedObject as IModelConsumer<T>).PauseSynchronization)
                PresentationHelper.SetCompositePropertyFromPropertyModel(AttachedObject, refNewValue);
        }
        /// <summary>
        /// Link to the model containing and transmitting the group informations
        /// </summary>
        protected T m_refModel = default(T);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refAttachedObject"></param>
        /// <param name="refModel"></param>
        public IPProperties(IFWCompositeVM refAttachedObject, T refModel)
            : this()
        {
            // AttachedObject is set before Model, so part subscriptions exist before model
            // subscriptions; both go through the setters, and a null argument leaves that side
            // unwired.
            AttachedObject = refAttachedObject;
            Model = refModel;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IPProperties()
            : base()
        {
        }

        /// <summary>
        /// Handles library item changes.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnPartChanged<U>(object sender, IFWPropertyChangedEventArgs<U> args)
            where U : IFWAbstractLibraryItem
        {
            // Runs when a composite swaps a part: the old part's dynamic-property subscription is
            // dropped and the new part's is added, with either side allowed to be null.
            if (args.OldValue != null)
            {
                TryUnregisterPart(args.OldValue);
            }

            if (args.NewValue != null)
            {
                TryRegisterPart(args.NewValue);
            }
        }

        /// <summary>
        /// Handles added dynamic properties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnDynamicLibraryItemDynamicPropertyAdded(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
        {
            // Finds the model property whose name equals the new dynamic property's name. With
            // duplicate names the first one wins; with no match nothing is applied. Unlike the
            // other update paths, this one does not check PauseSynchronization, and it needs Model
            // to be set.
            PropertyModel refNewValue = this.Model.Properties.Where<PropertyModel>(item => item.Name == e.Param.Name).FirstOrDefault();

            if (refNewValue != null)
            {
                PresentationHelper.SetCompositePropertyFromPropertyModel(AttachedObject, refNewValue);
            }
        }

        /// <summary>
        /// Moves the model subscriptions (model property changes, added property models and the
        /// runtime data changes bubbling up from the property models) from the old model to the
        /// new one.
        /// </summary>
        protected void HandleModelChanged(T refOldValue, T refNewValue)
        {
            // All three subscriptions are removed from the old model before any are added to the
            // new one.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
                refOldValue.RemoveTreeEventHandler(PropertyModel.RuntimeDataChangedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnRuntimeDataChangedPropertyModel));
                // A null Properties collection means item additions go untracked while the other
                // subscriptions still apply.
                if (refOldValue.Properties != null)
                {
                    refOldValue.Properties.ItemAdded -= OnPropertiesItemAdded;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
                refNewValue.AddTreeEventHandler(PropertyModel.RuntimeDataChangedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnRuntimeDataChangedPropertyModel));
                // Property models already in the collection are not pushed here; only later
                // additions and runtime data changes reach the composite.
                if (refNewValue.Properties != null)
                {
                    refNewValue.Properties.ItemAdded += OnPropertiesItemAdded;
                }
            }
        }

        /// <summary>
        /// Handles AttachedObject changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void HandleAttachedObjectChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
        {
            // The three checks are independent, so a composite implementing several of these
            // interfaces has every matching part unwired.
            if (refOldValue != null)
            {
                if (refOldValue is IIFWDomainComponentComposite)
                {
                    // The current part is released before leaving the composite's part-change
                    // event; later swaps are handled by OnPartChanged.
                    TryUnregisterPart((refOldValue as IIFWDomainComponentComposite).DomainComponent);
                    (refOldValue as IIFWDomainComponentComposite).DomainComponentChanged -= OnPartChanged<IFWDomainComponentVM>;
                }

                if (refOldValue is IIFWViewComposite)
                {
                    TryUnregisterPart((refOldValue as IIFWViewComposite).View);
                    (refOldValue as IIFWViewComposite).ViewChanged -= OnPartChanged<IFWAbstractViewVM>;
                }

                if (refOldValue is IIFWContainerComposite)
                {
                    TryUnregisterPart((refOldValue as IIFWContainerComposite).ContainerInterface);
                    (refOldValue as IIFWContainerComposite).ContainerInterfaceChanged -= OnPartChanged<IFWContainerVM>;
                }
            }

            if (refNewValue != null)
            {
                // The current part is registered now, and the change event keeps later
                // replacements registered.
                if (refNewValue is IIFWDomainComponentComposite)
                {
                    TryRegisterPart((refNewValue as IIFWDomainComponentComposite).DomainComponent);
                    (refNewValue as IIFWDomainComponentComposite).DomainComponentChanged += OnPartChanged<IFWDomainComponentVM>;
                }

                if (refNewValue is IIFWViewComposite)
                {
                    TryRegisterPart((refNewValue as IIFWViewComposite).View);
                    (refNewValue as IIFWViewComposite).ViewChanged += OnPartChanged<IFWAbstractViewVM>;
                }

                if (refNewValue is IIFWContainerComposite)
                {
                    TryRegisterPart((refNewValue as IIFWContainerComposite).ContainerInterface);
                    (refNewValue as IIFWContainerComposite).ContainerInterfaceChanged += OnPartChanged<IFWContainerVM>;
                }
            }
        }

        /// <summary>
        /// Only parts implementing IIFWDynamicType get a subscription; null and other parts are
        /// ignored, so callers may pass any part unchecked.
        /// </summary>
        private void TryRegisterPart(IFWAbstractLibraryItem refLibraryItem)
        {
            if (refLibraryItem != null)
            {
                if (refLibraryItem is IIFWDynamicType)
                {
                    (refLibraryItem as IIFWDynamicType).DynamicPropertyAdded += OnDynamicLibraryItemDynamicPropertyAdded;
                }
            }
        }

        /// <summary>
        /// Mirrors TryRegisterPart, removing the dynamic-property handler from dynamic-type parts
        /// only.
        /// </summary>
        private void TryUnregisterPart(IFWAbstractLibraryItem refLibraryItem)
        {
            if (refLibraryItem != null)
            {
                if (refLibraryItem is IIFWDynamicType)
                {
                    (refLibraryItem as IIFWDynamicType).DynamicPropertyAdded -= OnDynamicLibraryItemDynamicPropertyAdded;
                }
            }
        }



        #region IFWAbstractViewModel Members
        public override void Dispose()
        {
            // Resetting through the setters runs HandleModelChanged and
            // HandleAttachedObjectChanged with null new values, removing the subscriptions this
            // object added.
            this.Model = default(T);
            this.AttachedObject = null;
        }
        #endregion IFWAbstractViewModel Members

    }
}
