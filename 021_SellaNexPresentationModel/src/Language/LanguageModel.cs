/*
 * A model with two observable properties: Name, a ResourceModel, and Flag, a Uri. Each setter runs
 * the same steps in order. It asks a virtual Validate hook whether to accept the value, stores it,
 * calls a virtual Handle hook, reports through NotifyPropertyChanged with the old and new values,
 * and finally raises its typed changed event. The default Validate hooks turn down a value equal
 * to the current one, so re-assigning a value sends no notification.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Model.Language
{

    public class LanguageModel : AbstractModel
    {
        protected ResourceModel m_refName;
        public ResourceModel Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                ResourceModel refOldValue = m_refName;
                // The check comes before the field is written, so a rejected value leaves
                // m_refName untouched and nothing is raised.
                if (ValidateNameChange(refOldValue, value))
                {
                    m_refName = value;
                    // The Handle hook runs before any notification, so whatever an override does
                    // is finished before NotifyPropertyChanged and NameChanged listeners run.
                    this.HandleNameChanged(refOldValue, m_refName);
                    this.NotifyPropertyChanged("Name", refOldValue, value);
                    this.RaiseNameChanged(refOldValue, m_refName);
                }
            } // end set
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<ResourceModel> NameChanged;
        protected void RaiseNameChanged(ResourceModel refOldValue, ResourceModel refNewValue)
        {
            // The event is null when nobody has subscribed, and the check skips the call in that
            // case.
            if (NameChanged != null)
            {
                NameChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<ResourceModel>(refOldValue, refNewValue));
            }
        }
        protected Uri m_refFlag;
        public Uri Flag
        {
            get
            {
                return m_refFlag;
            }
            set
            {
                Uri refOldValue = m_refFlag;
                if (ValidateFlagChange(refOldValue, value))
                {
                    m_refFlag = value;
                    this.HandleFlagChanged(refOldValue, m_refFlag);
                    this.NotifyPropertyChanged("Flag", refOldValue, value);
                    this.RaiseFlagChanged(refOldValue, m_refFlag);
                }
            } // end set
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<Uri> FlagChanged;
        protected void RaiseFlagChanged(Uri refOldValue, Uri refNewValue)
        {
            if (FlagChanged != null)
            {
                FlagChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleNameChanged(SellaNex.Presentation.Model.Resources.ResourceModel refOldValue, SellaNex.Presentation.Model.Resources.ResourceModel refNewValue)
        {
        }
        protected virtual bool ValidateNameChange(SellaNex.Presentation.Model.Resources.ResourceModel refOldValue, SellaNex.Presentation.Model.Resources.ResourceModel refRequestedValue)
        {
            // Compares with the != operator, so setting the same ResourceModel again is turned
            // down.
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleFlagChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
        }
        protected virtual bool ValidateFlagChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            // System.Uri overloads != to compare values, so a different Uri instance holding an
            // equal address also counts as no change.
            return refOldValue != refRequestedValue;
        }
    }

}
