/*
 * Wraps a converter around other design values. The value is built from a converter definition and
 * a converted-property model. Assigning `Definition` builds a new `Inputs` collection from that
 * definition, and assigning `Inputs` moves event subscriptions and "DCBV_In" references from the
 * old items to the new ones. Each input's `ValueUpdated` is raised again as this value's own
 * `ValueUpdated`. Binding-source lookups go to the first argument input. When that input is itself
 * a converter, the lookup repeats until it reaches a value that is its own root. `Dispose` clears
 * `Definition`, which releases the definition and its inputs.
 */
using System;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public class DesignConverterBindingValueVM : DesignBindingValueVM
    {
        #region Members

        protected ConvertedPropertyValueModel m_refModel;

        protected DesignConverterDefinitionVM m_refDefinition;

        protected bool m_refIsEditable;

        /// <summary>
        /// Replaced every time `Definition` changes. While a collection is attached, each of its
        /// items carries one "DCBV_In" reference and one `ValueUpdated` subscription owned by this
        /// object.
        /// </summary>
        protected IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> m_refInputs;

        /// <summary>
        /// Only the first constructor sets this field. `Clone` passes it to the model clone.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        #endregion

        #region Properties

        public ConvertedPropertyValueModel Model
        {
            get { return m_refModel; }
            // Each setter here does nothing when the value is unchanged. Otherwise it stores the
            // new value, runs its Handle hook with the old and new values, and then raises
            // `PropertyChanged` and the typed changed event.
            protected set
            {
                ConvertedPropertyValueModel l_refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;

                    this.HandleModelChanged(l_refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseConverterModelChanged(l_refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> ModelChanged;

        protected void RaiseConverterModelChanged(ConvertedPropertyValueModel refOldValue, ConvertedPropertyValueModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<ConvertedPropertyValueModel>(refOldValue, refNewValue));
            }
        }

        public DesignConverterDefinitionVM Definition
        {
            get { return m_refDefinition; }
            protected set
            {
                DesignConverterDefinitionVM l_refOldValue = m_refDefinition;

                if (m_refDefinition != value)
                {
                    m_refDefinition = value;

                    this.HandleDefinitionChanged(l_refOldValue, m_refDefinition);

                    NotifyPropertyChanged("Definition");

                    RaiseConverterDefinitionChanged(l_refOldValue, m_refDefinition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignConverterDefinitionVM> DefinitionChanged;

        protected void RaiseConverterDefinitionChanged(DesignConverterDefinitionVM refOldValue, DesignConverterDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignConverterDefinitionVM>(refOldValue, refNewValue));
            }
        }

        public bool IsEditable
        {
            get { return m_refIsEditable; }
            protected set
            {
                if (m_refIsEditable != value)
                {
                    bool l_refOldValue = m_refIsEditable;

                    m_refIsEditable = value;

                    NotifyPropertyChanged("IsEditable");

                    RaiseConverterIsEditableChanged(l_refOldValue, m_refIsEditable);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsEditableChanged;

        protected void RaiseConverterIsEditableChanged(bool refOldValue, bool refNewValue)
        {
            if (IsEditableChanged != null)
            {
                IsEditableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> Inputs
        {
            get { return m_refInputs; }
            // Setting the collection calls `HandleInputsChanged` first, so subscriptions and
            // references are moved before any listener hears about the new collection.
            set
            {
                IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> l_refOldValue = m_refInputs;

                if (m_refInputs != value)
                {
                    m_refInputs = value;

                    this.HandleInputsChanged(l_refOldValue, m_refInputs);

                    NotifyPropertyChanged("Inputs");

                    RaiseInputsChanged(l_refOldValue, m_refInputs);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM>> InputsChanged;

        protected void RaiseInputsChanged(IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> refOldValue, IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> refNewValue)
        {
            if (InputsChanged != null)
            {
                InputsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Methods

        public DesignConverterBindingValueVM(IIFWServicesLocator refServicesLocator, DesignConverterDefinitionVM refDefinition)
        {
            m_refServicesLocator = refServicesLocator;
            
            // The model must be assigned before `Definition`. Assigning `Definition` calls
            // `HandleDefinitionChanged`, which creates `Inputs`, and the constant-seeding step and
            // `IsInstanceEditable` below both depend on that collection existing.
            Model = refDefinition.CreatedConvertedProperty();
            Definition = refDefinition;

            // Each constant input starts with an explicit value made from its definition's
            // `DefaultValue`. Argument inputs are left as they are.
            var l_refInputConstant = from item in Inputs where (item.Definition as DesignConverterInputDefinitionVM).ConverterInputType == ConverterInputTypes.eConstant select item;
            foreach (var l_refInput in l_refInputConstant)
            {
                l_refInput.SetValue(new DesignExplicityValueVM((l_refInput.Definition as DesignConverterInputDefinitionVM).DefaultValue));
            }

            // Editability is worked out last, after the inputs are in place, because the
            // definition receives this fully built instance.
            IsEditable = Definition.IsInstanceEditable(this);
        }

        public DesignConverterBindingValueVM(DesignConverterDefinitionVM refDefinition, ConvertedPropertyValueModel refPropertyValueModel)
        {
            // This constructor applies no constant defaults, unlike the first one. It takes the
            // given model as it is.
            Model = refPropertyValueModel;
            Definition = refDefinition;

            IsEditable = Definition.IsInstanceEditable(this);
        }

        protected void OnInputsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWDisposableObject).AddReference("DCBV_In");
            (e.Param as DesignConverterInputVM).ValueUpdated += OnInputValueUpdated;
        }

        protected void OnInputsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignConverterInputVM).ValueUpdated -= OnInputValueUpdated;
            (e.Param as IFWDisposableObject).RemoveReference("DCBV_In");
        }

        /// <summary>
        /// Forwarding lets anyone listening to this converter hear about changes made inside any of
        /// its inputs.
        /// </summary>
        protected void OnInputValueUpdated(object sender, EventArgs e)
        {
            RaiseValueUpdated();
        }

        protected virtual void HandleModelChanged(ConvertedPropertyValueModel refOldValue, ConvertedPropertyValueModel refNewValue)
        {
        }

        protected virtual void HandleDefinitionChanged(DesignConverterDefinitionVM refOldValue, DesignConverterDefinitionVM refNewValue)
        {
            // Releases this object's "DCBV_D" reference on the old definition. It also disposes
            // the inputs built from it. Setting `Inputs` to null runs `HandleInputsChanged`, which
            // releases each item.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCBV_D");

                if (Inputs != null)
                {
                    Inputs.Dispose();
                    Inputs = null;
                }
            }

            // The new definition gets its own "DCBV_D" reference. A fresh collection is built from
            // it with the three callbacks below. `EvaluateDesignInputCreation` accepts every
            // candidate, and `FinalizeDesignInput` does nothing.
            if (refNewValue != null)
            {
                refNewValue.AddReference("DCBV_D");

                Inputs = new IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM>(refNewValue, "Inputs", EvaluateDesignInputCreation, CreateDesignInput, FinalizeDesignInput);
            }
        }

        protected virtual void HandleInputsChanged(IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> refOldValue, IFWSynchronizedCollection<DesignConverterInputDefinitionVM, DesignConverterInputVM> refNewValue)
        {
            // Unhooks the old collection's add and remove events. It then releases the reference
            // and subscription on every item, mirroring what `OnInputsItemRemoved` does for a
            // single item.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnInputsItemAdded;
                refOldValue.ItemRemoved -= OnInputsItemRemoved;

                foreach (DesignConverterInputVM l_refItem in refOldValue)
                {
                    l_refItem.ValueUpdated -= OnInputValueUpdated;
                    l_refItem.RemoveReference("DCBV_In");
                }
            }

            // Items already in the new collection get the same reference and subscription that
            // `OnInputsItemAdded` gives to items added later.
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnInputsItemAdded;
                refNewValue.ItemRemoved += OnInputsItemRemoved;

                foreach (DesignConverterInputVM l_refItem in refNewValue)
                {
                    l_refItem.AddReference("DCBV_In");
                    l_refItem.ValueUpdated += OnInputValueUpdated;
                }
            }
        }

        protected bool EvaluateDesignInputCreation(DesignConverterInputDefinitionVM refCandidate)
        {
            return true;
        }

        protected DesignConverterInputVM CreateDesignInput(DesignConverterInputDefinitionVM refSource)
        {
            // Each input is made by its own definition, which receives this converter as the
            // owner.
            return refSource.CreateDesignConverterInput(this);
        }

        protected void FinalizeDesignInput(DesignConverterInputVM refItem)
        {
        }

        public override DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null)
        {
            // When the first argument holds another converter, that converter's `GetBindingSource`
            // repeats this step. The chain ends at a value whose root is itself. If no argument
            // holds a binding value, the result is null.
            var l_refRoot = GetOriginalBindingsChainsRoot();

            if (l_refRoot != null)
            {
                return l_refRoot.GetBindingSource(refOwner, strReferenceTag, refContext);
            }

            return null;
        }

        public override DesignBindingValueVM GetOriginalBindingsChainsRoot()
        {
            // Example: inputs [constant, argument X, argument Y] give X's value. The result is
            // null when there is no argument input or when its value is not a
            // `DesignBindingValueVM`.
            var l_refInputs = from item in Inputs where (item.Definition as DesignConverterInputDefinitionVM).ConverterInputType == ConverterInputTypes.eArgument select item;

            var l_refFirst = l_refInputs.FirstOrDefault();

            return l_refFirst != null ? l_refFirst.Value as DesignBindingValueVM : null;
        }

        public virtual DesignConverterBindingValueVM Clone()
        {
            // The clone shares the same `Definition` object, which gains a second "DCBV_D"
            // reference. The clone's inputs are built through the second constructor around the
            // cloned model.
            var l_refModel = Model.Clone(this.m_refServicesLocator) as ConvertedPropertyValueModel;
            return new DesignConverterBindingValueVM(Definition, l_refModel);
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is DesignConverterBindingValueVM)
            {
                // Equal when they use the same converter definition and their inputs hold equal
                // values.
                DesignConverterBindingValueVM refValue = obj as DesignConverterBindingValueVM;
                // `SequenceEqual` compares the values in order using `Equals`, so converter inputs
                // are compared recursively. Input values [a, b] and [b, a] are not equal.
                return Definition == refValue.Definition
                    && (Inputs == null ? refValue.Inputs == null : refValue.Inputs != null && Inputs.Select(item => item.Value).SequenceEqual(refValue.Inputs.Select(item => item.Value)));
            }

            return base.Equals(obj);
        }

        public override void Dispose()
        {
            // Clearing `Definition` runs `HandleDefinitionChanged`, which releases the definition
            // reference and disposes the inputs before the base class disposes.
            Definition = null;

            base.Dispose();
        }

        #endregion
    }
}
