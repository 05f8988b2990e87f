using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// Denotes a property role, whose value is binded to a composite model
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class AbstractCompositePropertyValueModel<T> : PropertyValueModel
        where T : CompositeModel
    {
        #region ClassMembers

        /// <summary>
        /// The Data is the referenced composite
        /// </summary>
        public override object Data
        {
            get
            {
                return m_refComposite;
            }
        }

        #endregion


        #region IsBinding

        /// <summary>
        /// True while the value follows a live reference to Composite; false when Composite is an
        /// owned copy held as a child of this property.
        /// </summary>
        public bool IsBinding
        {
            get
            {
                return m_refIsBinding;
            }
            set
            {
                bool refOldIsBinding = m_refIsBinding;

                // The change is rejected when the value is unchanged, or when it would turn a
                // property with a PropertyPath into an owned value; that needs the path cleared
                // first.
                if (ValidateIsBindingChange(refOldIsBinding, value) == true)
                {
                    m_refIsBinding = value;
                    // Children and the reference context are rebuilt before listeners are told, so
                    // handlers see the new ownership state.
                    HandleIsBindingChanged(refOldIsBinding, m_refIsBinding);

                    NotifyPropertyChanged("IsBinding");
                    RaiseIsBindingChanged(refOldIsBinding, m_refIsBinding);
                }
            }
        }

        /// <summary>
        /// Occurs when [ the is binding flag of this model is changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsBindingChanged;

        /// <summary>
        /// Raises the <see cref="IsBindingChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseIsBindingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsBindingChanged != null)
            {
                IsBindingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the value of IsBinding change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validation is ok.</returns>
        protected virtual bool ValidateIsBindingChange(bool refOldValue, bool refRequestedValue)
        {
            // if is binding replace by value, property path must be cleared
            return refOldValue != refRequestedValue && (refRequestedValue || string.IsNullOrEmpty(PropertyPath));
        }

        #endregion


        #region Composite

        protected T m_refComposite;
        public T Composite
        {
            get
            {
                return m_refComposite;
            }
            set
            {
                T refOldComposite = m_refComposite;

                if (ValidateCompositeChange(refOldComposite, value) == true)
                {
                    m_refComposite = value;
                    HandleCompositeChanged(refOldComposite, m_refComposite);

                    NotifyPropertyChanged( "Composite", refOldComposite, value );
                    RaiseCompositeChanged(refOldComposite, m_refComposite);
                    RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [ the composite is changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<T> CompositeChanged;

        /// <summary>
        /// Raises the <see cref="CompositeChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseCompositeChanged(T refOldValue, T refNewValue)
        {
            if (CompositeChanged != null)
            {
                CompositeChanged(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region PropertyPath

        protected string m_strPropertyPath;
        public string PropertyPath
        {
            get
            {
                return m_strPropertyPath;
            }
            set
            {
                string refOldPropertyPath = m_strPropertyPath;

                if (ValidatePropertyPathChange(refOldPropertyPath, value) == true)
                {
                    m_strPropertyPath = value;
                    HandlePropertyPathChanged(refOldPropertyPath, m_strPropertyPath);

                    NotifyPropertyChanged("PropertyPath", refOldPropertyPath, value);
                    RaisePropertyPathChanged(refOldPropertyPath, m_strPropertyPath);
                    RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [ the property path is changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

        /// <summary>
        /// Raises the <see cref="PropertyPathChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
        {
            if (PropertyPathChanged != null)
            {
                PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// the isBinding default value is at true 
        /// (if a contract property hasn't any data , it is referenced by another property by default).
        /// </summary>
        protected bool m_refIsBinding = true;

        /// <summary>
        /// The field already starts at true, so this set is rejected by ValidateIsBindingChange and
        /// raises no events; the property starts as a binding with no composite.
        /// </summary>
        protected AbstractCompositePropertyValueModel()
        {
            // upon creation we are a binding, we don't know the value
            IsBinding = true;
        }

        /// <summary>
        /// Called when [composite name changed].
        /// Events : [composite name changed] >> [Property Composite Name Changed].
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnCompositeNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            RaiseEvent(new PropertyCompositeNameChangedEventArgs(this));
        }

        #region callbacks on changes

        /// <summary>
        /// Validates the composite change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateCompositeChange(CompositeModel refOldValue, CompositeModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidatePropertyPathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // Events : [old composite name changed] >> [OnCompositeNameChanged] // [new root model name changed] >> [OnCompositeNameChanged]
            if (refOldValue != null)
            {
                // Detach from the old composite first, so a replaced composite no longer forwards
                // name changes, counts this property among its referencers or stays its child.
                refOldValue.NameChanged -= OnCompositeNameChanged;

                refOldValue.RemoveReferencer(this);
                if (refOldValue.Parent == this)
                    Children.Remove(refOldValue);
            }

            if (refNewValue != null)
            {
                refNewValue.NameChanged += OnCompositeNameChanged;

                refNewValue.AddReferencer(this);
            }
            
            // Children must follow the new composite before the context is rebuilt, since owned
            // and bound values are handled differently.
            UpdateChildren();
            UpdateLocalReferenceContext();
        }

        protected virtual void HandleIsBindingChanged(bool refOldValue, bool refNewValue)
        {
            UpdateChildren();
            UpdateLocalReferenceContext();
        }

        protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        {
            if (string.IsNullOrEmpty(refNewValue) == false)
            {
                // A non-empty path only makes sense on a live binding, so setting one forces
                // IsBinding to true. Clearing the path leaves IsBinding as it was.
                IsBinding = true;
            }

            UpdateLocalReferenceContext();
        }
        #endregion

        protected override void HandleAnyAncestorChanged()
        {
            base.HandleAnyAncestorChanged();

            UpdateLocalReferenceContext();
        }

        private void UpdateChildren()
        {
            // An owned composite becomes this property's child; a bound one must stay where it
            // lives. A null composite always empties Children.
            bool bIsModel = !IsBinding;
            if (Composite != null)
            {
                if (bIsModel == true)
                {
                    // An owned composite can have only one parent; taking one already parented
                    // elsewhere would place it in two trees, so this throws instead.
                    if (Composite.Parent != null &&
                        Composite.Parent != this)
                        throw new Exception("A master root visual model is defined, but it already refers to a parent !");

                    if (Composite.Parent == null)
                        Children.Add(Composite);
                }
                else
                {
                    // Only a composite this property owns is detached; a bound composite whose
                    // parent is elsewhere leaves Children untouched.
                    if (Composite.Parent == this)
                        Children.Clear();
                }
            }
            else
            {
                Children.Clear();
            }
        }

        protected override void UpdateLocalReferenceContext()
        {
            bool bContextCreated = false;
            // A context is kept only for a live binding to a non-null composite inside a
            // PresentationModel tree; every other case ends with it set to null.
            if (ModelsTreeRoot is PresentationModel &&
                IsBinding &&
                Composite != null)
            {
                if (string.IsNullOrWhiteSpace(PropertyPath) == false)
                {
                    // An existing context of the right kind is updated in place, which keeps its
                    // parent, top and child links; a new one is made only when the kind changes
                    // between path and no-path.
                    if (LocalReferenceContext == null || !(LocalReferenceContext is CompositePropertyReferenceContext))
                    {
                        LocalReferenceContext = new CompositePropertyReferenceContext(Composite, PropertyPath);
                    }
                    else
                    {
                        (LocalReferenceContext as CompositePropertyReferenceContext).Composite = Composite;
                        (LocalReferenceContext as CompositePropertyReferenceContext).PropertyPath = PropertyPath;
                    }

                    bContextCreated = true;
                }
                else
                {
                    // A CompositePropertyReferenceContext is also replaced here when it derives
                    // from CompositeReferenceContext; this branch only tests for the base kind.
                    if (LocalReferenceContext == null || !(LocalReferenceContext is CompositeReferenceContext))
                    {
                        LocalReferenceContext = new CompositeReferenceContext(Composite);
                    }
                    else
                    {
                        (LocalReferenceContext as CompositeReferenceContext).Composite = Composite;
                    }

                    bContextCreated = true;
                }
            }

            if (bContextCreated == false)
            {
                LocalReferenceContext = null;
            }
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if( refObj is AbstractCompositePropertyValueModel<T> )
            {
                AbstractCompositePropertyValueModel<T> refSourceValue =
                        refObj as AbstractCompositePropertyValueModel<T>;

                // IsBinding is copied first, since the PropertyPath setter and UpdateChildren both
                // act on its value. For example, copying an owned value clones its composite and
                // the clone becomes this property's child.
                IsBinding = refSourceValue.IsBinding;
                if (refSourceValue.IsBinding == true)
                {
                    Composite = refSourceValue.Composite;
                    PropertyPath = refSourceValue.PropertyPath;
                }
                else
                {
                    // The source composite is cloned so the copy gets its own child rather than
                    // taking the source's, whose Parent check would throw. A null source composite
                    // throws here.
                    Composite = refSourceValue.Composite.Clone(refServicesLocator) as T;
                    PropertyPath = null;

                }
            }
        }

        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            // Clearing Composite first unhooks name events and removes this property from the
            // composite's referencers before the base unreference runs.
            Composite = null;

            base.RequestUnreferenceModel(refServicesLocator);
        }

        protected override void UnreferenceModel(AbstractModel refModel)
        {
            if (refModel != null)
            {
                // Only the composite this property points at is released; after that, listeners
                // are told the value is obsolete.
                if (refModel == Composite)
                {
                    Composite = null;

                    RaiseObsoleteValueNotified(this);
                }
            }

            base.UnreferenceModel(refModel);
        }

        internal override void UpdateLinks(PresentationModel refPresentationModel)
        {
            base.UpdateLinks(refPresentationModel);

            // For a live binding, the composite is swapped for the matching reference the
            // presentation model service returns, so the binding follows that model; owned copies
            // are left alone.
            if (ServicesLocator!=null && ServicesLocator.HasService<IPresentationModelService>() == true &&
                IsBinding &&
                Composite != null)
            {
                CompositeModel refComposite = Composite;
                refComposite = ServicesLocator.Resolve<IPresentationModelService>().GetClonedContextReference(refComposite) as CompositeModel;
                Composite = refComposite as T;
            }
        }



        #region IPrepareRemovingModel

        public override void PrepareRemoving()
        {
            base.PrepareRemoving();

            // Composite is cleared before PropertyPath; the path setter can force IsBinding back
            // to true, and the composite is already null by then.
            Composite = null;
            PropertyPath = null;
        }

        #endregion


        public override void Dispose()
        {
            Composite = null;            

            base.Dispose();
        }
    }
}
