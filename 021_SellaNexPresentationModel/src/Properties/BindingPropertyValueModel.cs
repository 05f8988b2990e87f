using System;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Contracts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Model.ReferenceContext;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// IFW Object Model -> Properties -> BindingPropertyValueModel
    /// </summary>
    [IFWTerminalTreeViewModel(IsInheritanceOverriden = true)]
    public class BindingPropertyValueModel : AbstractCompositePropertyValueModel<Common.CompositeModel>
    {
        #region Properties
        /// <summary>
        /// Data
        /// </summary>
        public override object Data
        {
            get
            {
                // Data exposes the raw binding string, not a resolved value.
                return BindingOriginalString;
            }
        }

        /// <summary>
        /// BindingOriginalString
        /// </summary>
        public string BindingOriginalString
        {
            get
            {
                return m_refBindingOriginalString;
            }
            set
            {
                string value_old = m_refBindingOriginalString;
                if (ValidateBindingOriginalStringChange(value_old, value))
                {
                    m_refBindingOriginalString = value;

                    HandleBindingOriginalStringChanged(value_old, m_refBindingOriginalString);

                    // Unlike the other setters, this notification carries only the property name,
                    // not the old and new values.
                    NotifyPropertyChanged("BindingOriginalString");
                    RaiseBindingOriginalStringChanged(value_old, m_refBindingOriginalString);
                }
            }
        }
        /// <summary>
        /// Internal field of <link>BindingOriginalString</link>.
        /// </summary>
        protected string m_refBindingOriginalString;

        /// <summary>
        /// Raised when BindingOriginalString has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> BindingOriginalStringChanged;

        /// <summary>
        /// Raises the BindingOriginalString changed event (<link>IFWPropertyChangedEventHandler</link>)
        /// </summary>
        protected void RaiseBindingOriginalStringChanged(string refOldValue, string refNewValue)
        {
            if (BindingOriginalStringChanged != null)
            {
                BindingOriginalStringChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked before the BindingOriginalString changes to check if the change is valide and should be done or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new request value.</param>
        /// <returns>True if the BindingOriginalString could changed to refRequestedValue value; false otherwise.</returns>
        protected virtual bool ValidateBindingOriginalStringChange(string refOldValue, string refRequestedValue)
        {
            // This is string equality. Setting the same text again raises nothing.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Invoked when the <link>BindingOriginalString</link> has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleBindingOriginalStringChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Default contructor
        /// </summary>
        public BindingPropertyValueModel()
        {
            // Binding values start as bindings. ValueParameterModel gives them a reference context
            // only while IsBinding remains true.
            IsBinding = true;
        }
        #endregion //Constructors

        #region Helpers
        /// <summary>
        /// Updates the **LocalReferenceContext** property
        /// </summary>
        protected override void UpdateLocalReferenceContext()
        {
            // Define the local reference context
            bool bAPresent = false;
            // A value that is not a binding never keeps a reference context.
            if (IsBinding)
            {
                // No reference context
                if (LocalReferenceContext == null
                    || !(LocalReferenceContext is ContextPropertyReferenceContext))
                {
                    // Visual Model
                    VisualModel refVisual = FindAncestor<VisualModel>(true);
                    // Without an enclosing visual whose VisualContext is a TemplateContext, no
                    // context is created and it is cleared below.
                    if (refVisual != null)
                    {
                        // In template context
                        TemplateContext refTemplateContext = refVisual.VisualContext as TemplateContext;
                        if (refTemplateContext != null)
                        {
                            // The new context is keyed by the PropertyPath current at this moment.
                            LocalReferenceContext = new ContextPropertyReferenceContext(refTemplateContext, PropertyPath);
                            bAPresent = true;
                        }
                    }
                }

                // Update with updated Property path
                else
                {
                    (LocalReferenceContext as ContextPropertyReferenceContext).PropertyPath = PropertyPath;
                    // An existing context is reused and only its path is refreshed. The visual's
                    // template context is not checked again on this path.
                    bAPresent = true;
                }
            }

            //Suppress if needed
            if (!bAPresent)
            {
                // The context is cleared when the value is not a binding or no template context
                // was found.
                LocalReferenceContext = null;
            }
        }
        #endregion //Helpers

        #region Management
        /// <summary>
        /// Fills the properties of the current instance with those of refObj after a clone process.
        /// </summary>
        /// <param name="refObj">The object from which to copies the properties.</param>
        /// <param name="refServicesLocator">An optional services locator.</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is BindingPropertyValueModel)
            {
                BindingPropertyValueModel refModel = refObj as BindingPropertyValueModel;
                // The original binding text is copied after the base fill, so it overrides
                // anything the base class set for it.
                BindingOriginalString = refModel.BindingOriginalString;
            }
        }
        #endregion //Management
    }
}
