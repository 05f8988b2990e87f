using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common.Debug;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Invokes a service according to a target
    /// </summary>
    public class InvokeServiceModel : ActionModel
    {
        #region Part_5_Protected_Attributes_Declaration
        protected TargetReferenceModel m_refTarget;

        protected string m_strName;

        /// <summary>
        /// Owned as a composed child collection; the add and remove notifications are wired onto
        /// whichever instance is currently assigned.
        /// </summary>
        protected IFWObservableCollectionEx<ServiceParameterModel> m_lstParameters;

        protected string m_strPropertyPath;

        /// <summary>
        /// Defaults to Domain until it is set or copied from a source.
        /// </summary>
        protected PartEnumType m_eType = PartEnumType.Domain;
        #endregion

        #region Part_6_Public_Attributes_Declaration
        /// <summary>
        /// Gets or sets the value of the <see cref="Target"/> property.
        /// </summary>
        /// <remarks>
        /// <para>This attribute is registered to the ownership concept of the EMF.</para>
        /// <para>If a root model object is attribute of <see cref="Target"/>, it will be used to find replacements for model identifiers encountered during this document
        /// deserialization process.</para>
        /// </remarks>

        [IFWRegisterChild]
        public TargetReferenceModel Target
        {
            get { return m_refTarget; }
            set
            {
                var refOldValue = m_refTarget;

                // Accepting a new Target also moves this action's referencer registration from the
                // old target to the new one, in HandleTargetChanged.
                if (ValidateTargetChange(refOldValue, value))
                {
                    // Update the value
                    m_refTarget = value;

                    // Empty trees management
                    HandleTargetChanged(refOldValue, m_refTarget);

                    // Property changed notifications
                    NotifyPropertyChanged("Target", refOldValue, value);

                    // End-user notifications
                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="Type"/> property.
        /// </summary>
        public PartEnumType Type
        {
            get { return m_eType; }
            set
            {
                var refOldValue = m_eType;

                if (ValidateTypeChange(refOldValue, value))
                {
                    // Update the value
                    m_eType = value;

                    // Empty trees management
                    HandleTypeChanged(refOldValue, m_eType);

                    // Property changed notifications
                    NotifyPropertyChanged("Type", refOldValue, value);

                    // End-user notifications
                    RaiseTypeChanged(refOldValue, m_eType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="Name"/> property.
        /// </summary>
        /// <remarks>
        /// <para>The name of the service to use.</para>
        /// </remarks>

        public string Name
        {
            get { return m_strName; }
            set
            {
                var refOldValue = m_strName;

                if (ValidateNameChange(refOldValue, value))
                {
                    // Update the value
                    m_strName = (value != null)?string.Intern(value):null;

                    // Empty trees management
                    HandleNameChanged(refOldValue, m_strName);

                    // Property changed notifications
                    NotifyPropertyChanged("Name", refOldValue, m_strName);

                    // End-user notifications
                    RaiseNameChanged(refOldValue, m_strName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="Parameters"/> property.
        /// </summary>
        /// <remarks>
        /// <para>This attribute is registered to the ownership concept of the EMF.</para>
        /// <para>If a root model object is attribute of <see cref="Parameters"/>, it will be used to find replacements for model identifiers encountered during this document
        /// deserialization process.</para>
        /// </remarks>

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ServiceParameterModel> Parameters
        {
            get { return m_lstParameters; }
            set
            {
                var refOldValue = m_lstParameters;

                if (ValidateParametersChange(refOldValue, value))
                {
                    // Update the value
                    m_lstParameters = value;

                    // Empty trees management
                    HandleParametersChanged(refOldValue, m_lstParameters);

                    // Property changed notifications
                    NotifyPropertyChanged("Parameters", refOldValue, value);

                    // End-user notifications
                    RaiseParametersChanged(refOldValue, m_lstParameters);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="PropertyPath"/> property.
        /// </summary>
        public string PropertyPath
        {
            get { return m_strPropertyPath; }
            set
            {
                var strOldValue = m_strPropertyPath;

                if (ValidatePropertyPathChange(strOldValue, value))
                {
                    // Update the value
                    m_strPropertyPath = (value != null)?string.Intern(value):null;

                    // Empty trees management
                    HandlePropertyPathChanged(strOldValue, m_strPropertyPath);

                    // Property changed notifications
                    NotifyPropertyChanged("PropertyPath", strOldValue, m_strPropertyPath);

                    // End-user notifications
                    RaisePropertyPathChanged(strOldValue, m_strPropertyPath);
                }
            }
        }
        #endregion Part_6_Public_Attributes_Declaration

        #region Part_3_Constructors
        public InvokeServiceModel()
        {
            // Assigning through the setter rather than the field is what subscribes the item added
            // and item removed handlers to the collection.
            Parameters = new IFWObservableCollectionEx<ServiceParameterModel>();

            // Register to the event triggered when the value of a PropertyValueModel instance becomes obsolete
            AddTreeEventHandler(
                PropertyValueModel.ObsoleteValueNotifiedTreeEvent,
                new IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>>(OnObsoletePropertyValueNotified)
            );
        }

        #endregion Part_3_Constructors

        #region Events_Management

        /// <summary>
        /// Called when a property value becomes obsolete to
        /// remove it from its parent.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void OnObsoletePropertyValueNotified(IFWTreeViewModel source, IFWTreeEventArgs<PropertyValueModel> e)
        {
            // An obsolete parameter is dropped from the collection, which then raises the
            // item-removed notification; an obsolete target makes the whole action obsolete.
            if (e.Source is ServiceParameterModel)
            {
                var obsoleteParameter = e.Source as ServiceParameterModel;

                Parameters.Remove(obsoleteParameter);
            }
            else if (e.Source is TargetReferenceModel)
            {
                UnreferenceTarget();
            }

            // Propagation stops here in every case, including for sources that are neither
            // parameters nor targets, so ancestors never receive the event from this subtree.
            e.IsPropagating = false;
        }
        #endregion

        /// <summary>
        /// Notifies the component of the removal of an item from
        /// a collection clinked to this component by composition.
        /// </summary>
        /// <param name="sender">
        /// The observed ObservableCollection.
        /// </param>
        /// <param name="e">
        /// The EventArgs that describes the removal.
        /// </param>
        protected void OnParametersItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("Parameters", e.Item, e.Position);
        }

        /// <summary>
        /// Notifies the component of the insertion of new item in
        /// a collection clinked to this component by composition.
        /// </summary>
        /// <param name="sender">
        /// The observed ObservableCollection.
        /// </param>
        /// <param name="e">
        /// The EventArgs that describes the insertion.
        /// </param>
        protected void OnParametersItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("Parameters", e.Item, e.Position);
        }

        /// <summary>
        /// Clears the Target, which unregisters the referencer, before announcing that the action
        /// is obsolete, so listeners observe an action that no longer holds a target.
        /// </summary>
        protected virtual void UnreferenceTarget()
        {
            Target = null;

            RaiseObsoleteActionNotified(this);
        }

        /// <summary>
        /// Called to validate a change of the <see cref="Type"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidateTypeChange(PartEnumType refOldValue, PartEnumType refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called to validate a change of the <see cref="Name"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called to validate a change of the <see cref="Parameters"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidateParametersChange(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called to validate a change of the <see cref="Target"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidateTargetChange(TargetReferenceModel refOldValue, TargetReferenceModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="Type"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The old <see cref="PartEnumType"/> value.
        /// </param>
        /// <param name="refNewValue">
        /// The new <see cref="PartEnumType"/> value.
        /// </param>
        protected virtual void HandleTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
        { }

        /// <summary>
        /// Called when the value of the <see cref="Name"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The old <see cref="string"/> value.
        /// </param>
        /// <param name="refNewValue">
        /// The new <see cref="string"/> value.
        /// </param>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        { }

        /// <summary>
        /// Called when the value of the <see cref="Parameters"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The old parameters collection being replaced.
        /// </param>
        /// <param name="refNewValue">
        /// The new parameters collection.
        /// </param>
        protected virtual void HandleParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            // The handlers move from the old collection to the new one; otherwise changes to a
            // discarded collection would still be reported as changes to Parameters.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnParametersItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnParametersItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnParametersItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnParametersItemAdded;
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="Target"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The <see cref="TargetReferenceModel"/> object being replaced.
        /// </param>
        /// <param name="refNewValue">
        /// The new <see cref="TargetReferenceModel"/> object.
        /// </param>
        protected virtual void HandleTargetChanged(TargetReferenceModel refOldValue, TargetReferenceModel refNewValue)
        {
            if (refOldValue != null)
            {
                // Referencer registration follows Target exactly: every target assigned through
                // the setter has this action registered, and every target replaced has it removed.
                refOldValue.RemoveReferencer(this);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReferencer(this);
            }
        }

        protected override void UnreferenceModel(AbstractModel refModel)
        {
            // Only a reference to the current Target triggers unreferencing; any other model is
            // left to the base implementation, which always runs.
            if (refModel != null && refModel == Target)
            {
                UnreferenceTarget();
            }

            base.UnreferenceModel(refModel);
        }        

        /// <summary>
        /// Fills the specified properties with the values of the specified object.
        /// </summary>
        /// <param name="refObj">object to use as source</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is InvokeServiceModel)
            {
                var refInvokeServiceAction = refObj as InvokeServiceModel;

                Name = refInvokeServiceAction.Name;
                // A fresh collection replaces the old one, even when the source has no parameters,
                // so parameters are never shared with the source; each one is cloned.
                Parameters = new IFWObservableCollectionEx<ServiceParameterModel>();
                if (refInvokeServiceAction.Parameters != null)
                {
                    foreach (var refParameter in refInvokeServiceAction.Parameters)
                    {
                        // A clone that is not a ServiceParameterModel turns into a null entry
                        // through the as cast.
                        Parameters.Add(refParameter.Clone(refServicesLocator) as ServiceParameterModel);
                    }
                }
                if (refInvokeServiceAction.Target != null)
                {
                    Target = refInvokeServiceAction.Target.Clone(refServicesLocator) as TargetReferenceModel;
                }
                else
                {
                    Target = null;
                }
                // PropertyPath is copied from the source.
                PropertyPath = refInvokeServiceAction.PropertyPath;
                Type = refInvokeServiceAction.Type;
            }
        }

        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            // After injection, a local target reference whose inner Target came out as null is
            // dropped, which also unregisters this action as its referencer.
            if (Target != null && Target is LocalTargetReferenceModel && (Target as LocalTargetReferenceModel).Target == null)
            {
                Target = null;
            }
        }

        /// <summary>
        /// Called when the <see cref="AbstractModel.ParentModel"/> of the model, or one of its parents, has changed.
        /// </summary>
        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();
        }

        public override void PrepareRemoving()
        {
            base.PrepareRemoving();

            // Every parameter is prepared for removal before the collection is cleared;
            // enumerating after Clear would reach none of them.
            foreach (var refParam in Parameters)
            {
                refParam.PrepareRemoving();
            }

            Parameters.Clear();

            if (Target != null)
            {
                // The Target is prepared for removal before it is detached, while this action is
                // still registered as its referencer.
                Target.PrepareRemoving();

                Target = null;
            }
        }

        #region Part_6_Public_Events_Declaration
        /// <summary>
        /// Occurs when <see cref="Target"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TargetReferenceModel> TargetChanged;

        /// <summary>
        /// Occurs when <see cref="Type"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PartEnumType> TypeChanged;

        /// <summary>
        /// Occurs when <see cref="Name"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        /// <summary>
        /// Occurs when <see cref="Parameters"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> ParametersChanged;

        /// <summary>
        /// Occurs when <see cref="PropertyPath"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

        /// <summary>
        /// Raises the <see cref="TargetChanged"/> event.
        /// </summary>
        protected void RaiseTargetChanged(TargetReferenceModel refOldValue, TargetReferenceModel refNewValue)
        {
            var refHandler = TargetChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<TargetReferenceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="TypeChanged"/> event.
        /// </summary>
        protected void RaiseTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
        {
            var refHandler = TypeChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<PartEnumType>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="NameChanged"/> event.
        /// </summary>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            var refHandler = NameChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="ParametersChanged"/> event.
        /// </summary>
        protected void RaiseParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            var refHandler = ParametersChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ServiceParameterModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyPathChanged"/> event.
        /// </summary>
        protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
        {
            var refHandler = PropertyPathChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion Part_6_Public_Events_Declaration

        #region Part_4_Internal_Methods

        /// <summary>
        /// Called to validate a change of the <see cref="PropertyPath"/> property value.
        /// </summary>
        /// <param name="refOldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="refRequestedValue">
        /// The new property value requested.
        /// </param>
        /// <returns>
        /// <b>true</b> if the new property value is acceptable, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool ValidatePropertyPathChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="PropertyPath"/> property is changed to do some tree attachement and detachment.
        /// </summary>
        /// <param name="refOldValue">
        /// The old <see cref="string"/> value.
        /// </param>
        /// <param name="refNewValue">
        /// The new <see cref="string"/> value.
        /// </param>
        protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        { }
        #endregion
    }
}
