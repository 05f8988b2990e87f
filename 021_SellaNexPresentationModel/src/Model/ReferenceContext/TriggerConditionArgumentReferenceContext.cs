/*
 * Ties a comparison condition and one of its operand types to the trigger and composite that
 * contain it. The constructor stores the condition first, because the trigger and composite are
 * then found by walking up from that stored condition. Each setter works in the same order: skip
 * if unchanged, store, call the overridable hook, notify by name, then raise the typed event.
 * Dispose clears the condition before handing off to the base class.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	#region TriggerConditionArgumentReferenceContext
	public class TriggerConditionArgumentReferenceContext : TriggerArgumentReferenceContext
	{
	#region Automatic property 'ComparasionCondition'
		protected ComparisonConditionModel m_refComparisonCondition;

		public ComparisonConditionModel ComparisonCondition
		{
			get
			{
				return m_refComparisonCondition;
			}

			set
			{
				ComparisonConditionModel refOldValue = m_refComparisonCondition;

				// Assigning the value already stored does nothing, so no hook, notification or
				// event runs.
				if (refOldValue != value)
				{
					m_refComparisonCondition = value;
					// The hook runs after the field is stored and before any listener is told, so
					// an override can adjust state that listeners will then see.
					HandleComparisonConditionChanged(refOldValue, m_refComparisonCondition);
					NotifyPropertyChanged("ComparisonCondition");
					RaiseComparisonConditionChanged(refOldValue, m_refComparisonCondition);
				}
			}
		}
		#endregion

		#region Event 'ComparisonConditionChanged'
		public event IFWPropertyChangedEventHandler<ComparisonConditionModel> ComparisonConditionChanged;

		protected void RaiseComparisonConditionChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
		{
			if (ComparisonConditionChanged != null)
			{
				ComparisonConditionChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionModel>(refOldValue, refNewValue));
			}
		}
		#endregion

	#region Automatic property 'OperandType'
		/// <summary>
		/// This property defines the type of the operand
		/// </summary>
		protected OperandTypes m_refOperandType;

		public OperandTypes OperandType
		{
			get
			{
				return m_refOperandType;
			}

			set
			{
				OperandTypes refOldValue = m_refOperandType;

				// Enum values compare by value, so setting the same operand type again raises
				// nothing.
				if (refOldValue != value)
				{
					m_refOperandType = value;
					HandleOperandTypeChanged(refOldValue, m_refOperandType);
					NotifyPropertyChanged("OperandType");
					RaiseOperandTypeChanged(refOldValue, m_refOperandType);
				}
			}
		}
		#endregion

		#region Event 'OperandTypeChanged'
		public event IFWPropertyChangedEventHandler<OperandTypes> OperandTypeChanged;

		protected void RaiseOperandTypeChanged(OperandTypes refOldValue, OperandTypes refNewValue)
		{
			if (OperandTypeChanged != null)
			{
				OperandTypeChanged(this, new IFWPropertyChangedEventArgs<OperandTypes>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Build a new instance of the <see cref="TriggerConditionArgumentReferenceContext"/> class.
		/// </summary>
		public TriggerConditionArgumentReferenceContext(ComparisonConditionModel refProperty, OperandTypes eOperandType)
		{
			// The argument must not be null, because the next two lines look up ancestors through
			// this property.
			ComparisonCondition = refProperty;
			Trigger = ComparisonCondition.FindAncestor<TriggerModel>(true);
			Composite = ComparisonCondition.FindAncestor<CompositeModel>(true);
			OperandType = eOperandType;
		}
		#endregion

		#region Handles Methods

		protected virtual void HandleComparisonConditionChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
		{
		}

		protected virtual void HandleOperandTypeChanged(OperandTypes refOldValue, OperandTypes refNewValue)
		{
		}

		#endregion

		public override void Dispose()
		{
			// If a condition was stored, this fires ComparisonConditionChanged with that condition
			// as the old value and null as the new one.
			ComparisonCondition = null;
			base.Dispose();
		}
	}
	#endregion
}
