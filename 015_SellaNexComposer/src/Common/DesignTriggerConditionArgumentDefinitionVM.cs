/*
 * Describes one side of a trigger condition as a named string value. The constructor stores the
 * services locator, assigns Operand through its setter and gives the argument a string value type.
 * It then derives Name and Description from the side: eLeft gives "Left" and "Left operand", and
 * eRight gives "Right" and "Right operand". Any other operand leaves both untouched by this
 * constructor.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.ServicesLocator.Interfaces;
    using System;
    using SellaNex.Diagnostics;
    using SellaNex.MVVM.ViewModel;

    public class DesignTriggerConditionArgumentDefinitionVM : DesignNamedValueDefinitionVM
    {
        #region Operand

        protected DesignConditionOperand m_refOperand;

        /// <summary>
        /// Getter sur l'opérande droit ou gauche
        /// </summary>
        public DesignConditionOperand Operand
        {
            get
            {
                return m_refOperand;
            }
            set
            {
                // Captured before the assignment so that OperandChanged can report both the
                // previous and the new operand.
                DesignConditionOperand refOldValue = m_refOperand;
                if (m_refOperand != value)
                {
                    m_refOperand = value;
                    NotifyPropertyChanged("Operand");

                    // Raised after PropertyChanged and only on a real change; assigning the
                    // current operand again raises neither notification.
                    RaiseOperandChanged(refOldValue, m_refOperand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignConditionOperand> OperandChanged;

        protected void RaiseOperandChanged(DesignConditionOperand refOldValue, DesignConditionOperand refNewValue)
        {
            // Skips raising when nobody has subscribed, since invoking a null delegate would
            // throw.
            if (OperandChanged != null)
            {
                OperandChanged(this, new IFWPropertyChangedEventArgs<DesignConditionOperand>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ServicesLocator
        /// <summary>
        /// Un locator qui donne accès à tous les comportements de l'application
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion


        public DesignTriggerConditionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, DesignConditionOperand eOperand)
        {
            this.ServicesLocator = refServicesLocator;
            this.Operand = eOperand;
            // Every operand argument starts with a string value type, whatever its side.
            this.ValueType = new DesignExplicitTypeVM(typeof(string));

            //Build the ID of the operand
            if (this.Operand == DesignConditionOperand.eLeft)
            {
                //If the operand is the left one
                this.Name = "Left";
                this.Description = "Left operand";
            }
            else
            {
                // Checked on its own rather than assumed, so an operand that is neither side gets
                // no name here.
                if (this.Operand == DesignConditionOperand.eRight)
                {
                    //If the operand is the right one
                    this.Name = "Right";
                    this.Description = "Right operand";
                }
            }
        }

        #region DesignNamedValueDefinitionVM

        /// <summary>
        /// Adds nothing beyond the base handling; it only delegates.
        /// </summary>
        protected override void HandleValueTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            base.HandleValueTypeChanged(refOldValue, refNewValue);
        }
        #endregion
        #region Destructor
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
