/*
 * Wraps a CMS resource model as a design-time value whose identity is the wrapped resource itself.
 * The Resource setter is the only path for changing the reference. It updates the field, runs the
 * HandleResourceChanged hook, raises the generic property notification and then the typed
 * ResourceChanged event, in that order. The constructor and Dispose both go through that setter,
 * and this kind of value never produces a binding source.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using System;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Provides bindable default value for cms resource-based value
    /// </summary>
    public class DesignCmsResourceValueVM : DesignBindingValueVM
    {
        #region Properties
        //--------------Properties--------------

        protected CMSResourceModel m_refResource;
        public CMSResourceModel Resource
        {
            get
            {
                return m_refResource;
            }
            // Protected, so only this class and its subclasses can swap the resource; assigning
            // the current value is a no-op and fires nothing.
            protected set
            {
                var refOldValue = m_refResource;
                if (m_refResource != value)
                {
                    m_refResource = value;
                    HandleResourceChanged(refOldValue, m_refResource);
                    NotifyPropertyChanged("Resource");
                    RaiseResourceChanged(refOldValue, m_refResource);
                }
            }
        }
        
        #endregion //Properties
        #region Events
        //--------------Events--------------

        public event IFWPropertyChangedEventHandler<CMSResourceModel> ResourceChanged;
        protected void RaiseResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        {
            if (ResourceChanged != null)
            {
                ResourceChanged(this, new IFWPropertyChangedEventArgs<CMSResourceModel>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Events
        #region Constructors
        //--------------Constructors--------------

        public DesignCmsResourceValueVM(CMSResourceModel refResource)
            : base()
        {
            // Goes through the setter. A non-null resource fires the virtual hook from within the
            // base constructor, so a subclass override runs before the subclass constructor body.
            // Null fires nothing, since the field already starts null.
            this.Resource = refResource;
        }
        
        #endregion //Constructors
        #region Methods
        //--------------Methods--------------

        protected virtual void HandleResourceChanged(CMSResourceModel refOldValue, CMSResourceModel refNewValue)
        {
        }

        /// <summary>
        /// A CMS resource is no property of a design composite: there is no definition to resolve, so null.
        /// </summary>
        public override DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null)
        {
            return null;
        }
        
        public override bool Equals(object obj)
        {
            var resVal = obj as DesignCmsResourceValueVM;
            if (obj != null
                && resVal != null)
            {
                // Compared by reference, so only the same resource instance counts as equal.
                return Resource == resVal.Resource;
            }
            else
            {
                return base.Equals(obj);
            }
        }
        #endregion //Methods

        public override void Dispose()
        {
            // Clearing through the setter lets the hook and ResourceChanged observe the old
            // resource being released before base disposal runs.
            this.Resource = null;
            base.Dispose();
        }
    }
}
