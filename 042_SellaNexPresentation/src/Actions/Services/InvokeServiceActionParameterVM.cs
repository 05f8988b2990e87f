namespace SellaNex.Presentation.Actions.Services
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Actions.Services;
    using SellaNex.Presentation.Parameters;
    using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
    using SellaNex.SystemCore;
    using System;
    using SellaNex.SystemCore.Reflection;

    /// <summary>
    /// ViewModel for a <see cref="InvokeServiceActionParameterModel"/>
    /// It contains the name of the parameter and the ViewModel of the parameter's value
    /// </summary>
    public class InvokeServiceActionParameterVM : IFWViewModel
    {
        #region Events

        /// <summary>
        /// Occurs when [parameter name changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> ParameterNameChanged;

        /// <summary>
        /// Occurs when [parameter changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractParameterVM> ParameterChanged;

        #endregion Events

        #region Propriétés

        /// <summary>Name of the parameter of service method</summary>
        protected string m_refParameterName;

        public string ParameterName
        {
            get { return this.m_refParameterName; }

            set
            {
                var refPreviousValue = this.m_refParameterName;
                // Assigning the same string is ignored, so no change handlers or notifications
                // fire for it.
                if (this.ValidateParameterNameChange(refPreviousValue, value))
                {
                    this.m_refParameterName = value;
                    // The override hook runs before the change notifications, so listeners already
                    // see the state the subclass has adjusted.
                    this.HandleParameterNameChanged(refPreviousValue, this.m_refParameterName);

                    NotifyPropertyChanged("ParameterName");
                    RaiseParameterNameChanged(refPreviousValue, this.m_refParameterName);
                }
            }
        }

        /// <summary>
        /// Raises the triggered event.
        /// </summary>
        /// <param name="refOldValue">Old value of ParameterName</param>
        /// <param name="refNewValue">New value of ParameterName</param>
        protected void RaiseParameterNameChanged(string refOldValue, string refNewValue)
        {
            if (this.ParameterNameChanged != null)
            {
                this.ParameterNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the parameter name change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns><see langword="true" /> if the change is validated.</returns>
        protected virtual bool ValidateParameterNameChange(string refOldValue, string refRequestedValue)
        {
            // String inequality compares by value, so an equal but separate string instance counts
            // as no change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the parameter name change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleParameterNameChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>Value of the parameter, type <see cref="AbstractParameterVM"/></summary>
        protected AbstractParameterVM m_refParameter;

        public AbstractParameterVM Parameter
        {
            get { return this.m_refParameter; }

            set
            {
                var refPreviousValue = this.m_refParameter;
                // The check compares references, so setting the same instance again does not add a
                // second reference.
                if (this.ValidateParameterChange(refPreviousValue, value))
                {
                    if (this.m_refParameter != null)
                    {
                        // The old value releases its reference before the new one takes one; each
                        // assignment keeps the counts in balance.
                        this.m_refParameter.RemoveReference(null);
                    }

                    this.m_refParameter = value;

                    if (value != null)
                    {
                        value.AddReference(null);
                    }

                    this.HandleParameterChanged(refPreviousValue, this.m_refParameter);

                    NotifyPropertyChanged("Parameter");
                    RaiseParameterChanged(refPreviousValue, this.m_refParameter);
                }
            }
        }

        /// <summary>
        /// Raises the triggered event.
        /// </summary>
        /// <param name="refOldValue">Old value of Parameter</param>
        /// <param name="refNewValue">New value of Parameter</param>
        protected void RaiseParameterChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
            if (this.ParameterChanged != null)
            {
                this.ParameterChanged(this, new IFWPropertyChangedEventArgs<AbstractParameterVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the parameter change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns><see langword="true" /> if the change is validated.</returns>
        protected virtual bool ValidateParameterChange(AbstractParameterVM refOldValue, AbstractParameterVM refRequestedValue)
        {
            // Reference comparison on view models, unless AbstractParameterVM overloads the
            // operator.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the parameter change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleParameterChanged(AbstractParameterVM refOldValue, AbstractParameterVM refNewValue)
        {
        }

        #endregion Propriétés

        #region Méthodes
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokeServiceActionParameterVM" /> class.
        /// </summary>
        /// <param name="strParameterName">Name of the parameter.</param>
        /// <param name="refParameterVM">The reference parameter vm.</param>
        public InvokeServiceActionParameterVM(string strParameterName, AbstractParameterVM refParameterVM)
            : this()
        {
            this.ParameterName = strParameterName;
            // Both values pass through the setters, so the parameter gets its reference and the
            // events fire during construction, before any subscriber can be attached.
            this.Parameter = refParameterVM;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvokeServiceActionParameterVM" /> class.
        /// </summary>
        public InvokeServiceActionParameterVM()
        {
        }

        /// <see cref="SellaNex.SystemCore.IFWDisposableObject.Dispose"/>
        public override void Dispose()
        {
            // Clearing through the setter releases the parameter's reference and raises the change
            // events before the base disposal.
            this.Parameter = null;
            
            base.Dispose();
        }

        #endregion Méthodes

    }
}
