using System;
using System.Linq;

using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.SystemCore.Reflection;


namespace SellaNex.Composer.Common
{
	/// <summary>
	/// This implementation of <see cref="DesignEventTriggerDefinitionVM" /> can be used to
	/// define triggers based on visual tag input.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This trigger consists of an event trigger whose event name is the string received by composite events
	/// of the <c>SellaNex.DotNet.Composite.Tags.VisualTag</c>.
	/// </para>
	/// <para>
	/// This trigger offers by default one argument: tag id.
	/// </para>
	/// </remarks>
	public class DesignVisualTagTriggerDefinitionVM : DesignEventTriggerDefinitionVM
	{
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="refServicesLocator">The services locator.</param>
		/// <param name="refEventInfos">The event infos.</param>
		public DesignVisualTagTriggerDefinitionVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos)
			: base(refServicesLocator, refEventInfos, PartEnumType.Composite, false)
		{
			// Name and Description are not set in this constructor, so they keep whatever the base
			// class derives from the event info.
			Icon = "VisualTagIcon";

			// Setup argument: Tag Id
			DesignTriggerArgumentDefinitionVM refTagIdArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator,
				IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)),
				"Tag ID",
				"TagId",
				ComparisonConditionOperator.Equal,
				"");
			// The argument name "TagId" must match the left operand built in CreateTrigger and the
			// name tested in IsMatchingTrigger.
			Arguments.Add(refTagIdArgument);
		}

		#endregion // Constructors

		#region Overriden methods

		/// <see cref="DesignTriggerDefinitionVM.CreateTrigger" />
		public override TriggerModel CreateTrigger()
		{
			EventTriggerModel refEventTrigger = new EventTriggerModel();
			refEventTrigger.EventName = EventName;
			refEventTrigger.EventType = PartEnumType.Composite;

			ComparisonConditionModel refCondition = new ComparisonConditionModel();
			// The value "true" is never read back. IsMatchingTrigger only checks for non-null, so
			// it must simply not be null.
			refCondition.SetExtensionValue("AutoTriggerCondition", "true"); // tag trigger condition marker. Avoid empty value by default
			refCondition.Operator = ComparisonConditionOperator.Equal;
			refCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "TagId" };
			refCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "" } };

			refEventTrigger.ConditionsList.Conditions.Add(refCondition);
			// An empty nested list is added after the tag condition and joined with And. The tag
			// comparison has to stay at index 0 for IsMatchingTrigger to find it.
			refEventTrigger.ConditionsList.Conditions.Add(new Presentation.Model.Conditions.List.ConditionsListModel());
			refEventTrigger.ConditionsList.Operator = Presentation.Model.Conditions.List.ConditionsListOperator.And;

			return refEventTrigger;
		}

		/// <see cref="DesignTriggerDefinitionVM" />
		public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
		{
			if (refTriggerModel is EventTriggerModel)
			{
				EventTriggerModel refEventTrigger = refTriggerModel as EventTriggerModel;

				// Match event name
				if ((refEventTrigger.EventName == EventName) &&
					(refEventTrigger.EventType == PartEnumType.Composite) &&
					(refEventTrigger.ConditionsList.Conditions.Count() >= 1))
				{
					// Match autotrigger condition
					ComparisonConditionModel refCondition = refEventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
					// These checks mirror the shape built in CreateTrigger. Triggers edited away
					// from that shape fall through to false.
					if ((refCondition != null) &&
						(refCondition.GetExtensionValue("AutoTriggerCondition") != null) && // tag trigger condition marker
						(refCondition.Operator == ComparisonConditionOperator.Equal) &&
						(refCondition.LeftOperand is ArgumentParameterModel) &&
						(refCondition.RightOperand is ValueParameterModel))
					{
						ArgumentParameterModel refArgumentParameter = refCondition.LeftOperand as ArgumentParameterModel;
						if (refArgumentParameter.ArgumentName == "TagId")
							return true; // matching trigger
					}
				}
			}

			return false;
		}

		/// <see cref="DesignTriggerDefinitionVM.CreateTriggerEditor" />
		public override ITriggerEditor CreateTriggerEditor()
		{
			// Returning null means this trigger definition supplies no custom editor.
			return null;
		}

		#endregion // Overriden methods
	}
}
