/*
 * Describes a visual role by GUID, a Name resource and an Icon resource. Name and Icon setters
 * first ask an overridable validator whether the change may happen, then store the value, call a
 * virtual hook, raise the property notification and raise a typed old/new event. GUID uses a plain
 * inequality check and has no typed event.
 */
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.DataModel.MetaModel
{
    public class IFWVisualRoleMetaModel : IFWViewModel
    {
        protected string m_refGUID;
        public string GUID
        {
            get { return m_refGUID; }
            set
            {
                if (m_refGUID != value)
                {
                    m_refGUID = value;
                    NotifyPropertyChanged("GUID");
                }
            }
        }

        protected IIFWResourceModel m_refName;
        [IFWViewModelInterfaceProperty]
        public IIFWResourceModel Name
        {
            get { return m_refName; }
            set
            {
                IIFWResourceModel refOldValue = m_refName;
                // The validator replaces the inline inequality check. An override can veto a
                // change, or accept reassigning the same instance, which then reruns the hook and
                // both notifications.
                if (ValidateNameChange(refOldValue, value))
                {
                    m_refName = value;

                    // The hook runs before NameChanged subscribers see the new value.
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWResourceModel> NameChanged;
        protected void RaiseNameChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Interfaces.IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// By default only a different reference is accepted: null to null is refused, while null
        /// to a resource or a resource to null is allowed.
        /// </summary>
        protected virtual bool ValidateNameChange(IIFWResourceModel refOldValue, IIFWResourceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleNameChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }


        protected IIFWResourceModel m_refIcon;
        [IFWViewModelInterfaceProperty]
        public IIFWResourceModel Icon
        {
            get { return m_refIcon; }
            set
            {
                IIFWResourceModel refOldValue = m_refIcon;
                // Icon follows exactly the same validate, store, hook, notify and raise sequence
                // as Name.
                if (ValidateIconChange(refOldValue, value))
                {
                    m_refIcon = value;

                    HandleIconChanged(refOldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWResourceModel> IconChanged;
        protected void RaiseIconChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
            if (IconChanged != null)
            {
                IconChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Interfaces.IIFWResourceModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Same default rule as for Name, comparing the references of the old and requested icon.
        /// </summary>
        protected virtual bool ValidateIconChange(IIFWResourceModel refOldValue, IIFWResourceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIconChanged(IIFWResourceModel refOldValue, IIFWResourceModel refNewValue)
        {
        }
    }
}
