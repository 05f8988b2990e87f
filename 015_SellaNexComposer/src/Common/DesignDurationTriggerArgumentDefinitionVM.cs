/*
 * Defines a trigger argument that holds a trigger parameter name in addition to its name,
 * description and value type. The constructor converts the given type descriptor through
 * DesignTypeVM.ConvertType. CreateDesignTriggerArgument produces a DesignDurationTriggerArgumentVM
 * tied to the given trigger and to this definition.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;
using System.ComponentModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using ModelParameters = SellaNex.Presentation.Model.Parameters;
#endregion

namespace SellaNex.Composer.Common
{
    public class DesignDurationTriggerArgumentDefinitionVM : DesignTriggerArgumentDefinitionVM
    {
        #region Properties

        /// <summary>
        /// Starts as an empty string rather than null, so consumers that read it before it is set
        /// get "".
        /// </summary>
        protected string m_refTriggerParameterName = "";
        public string TriggerParameterName
        {
            get
            {
                return m_refTriggerParameterName;
            }
            set
            {
                 string refOldValue = m_refTriggerParameterName;
                // An unchanged value is ignored. Otherwise the steps run in the same order as the
                // other view model properties: store, handler, notification, typed event.
                if (m_refTriggerParameterName != value)
                {
                    m_refTriggerParameterName = value;
                    HandleTriggerParameterNameChanged(refOldValue, m_refTriggerParameterName);
                    NotifyPropertyChanged("TriggerParameterName");
                    RaiseTriggerParameterNameChanged(refOldValue, m_refTriggerParameterName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TriggerParameterNameChanged;
        protected void RaiseTriggerParameterNameChanged(string refOldValue, string refNewValue)
        {
            #region Code

            if(TriggerParameterNameChanged != null)
            {
                TriggerParameterNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }

            #endregion
        }

        #endregion

        #region Constructors

        public DesignDurationTriggerArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWTypeDescriptor refType, string strName, string strTriggerParameterName, string strDescription = "")
            : base(refServicesLocator)
        {
            #region Code

            Name = strName;
            // Goes through the setter, but no outside code can subscribe to
            // TriggerParameterNameChanged yet, so only the handler and notification have any
            // effect here.
            TriggerParameterName = strTriggerParameterName;
            Description = strDescription;
            // ConvertType throws for descriptor kinds it does not handle, and the constructor
            // fails with it.
            ValueType = DesignTypeVM.ConvertType(ServicesLocator, refType);

            #endregion
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Hook for derived classes. It is called after the field is updated and before the
        /// notification and event.
        /// </summary>
        protected virtual void HandleTriggerParameterNameChanged(string refOldValue, string refNewValue)
        {
            #region Code

            #endregion
        }

        #endregion

        #region Methods

        public override DesignTriggerArgumentVM CreateDesignTriggerArgument(DesignTriggerVM refTrigger)
        {
            #region Code

            // The trigger's ServicesLocator is passed rather than this definition's, so the
            // argument uses the trigger's services.
            return new DesignDurationTriggerArgumentVM(refTrigger.ServicesLocator, refTrigger, this);

            #endregion
        }

        #endregion
    }
}
