using System;
using System.Linq;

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
	/// define triggers based on RFID tag input.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This trigger consists of an event trigger whose event name is the string received by composite events
	/// of the <c>SellaNex.DotNet.Composite.Tags.InputTag</c>.
	/// </para>
	/// <para>
	/// This trigger offers by default one argument: tag id.
	/// </para>
	/// </remarks>
	public class DesignRFIDTagTriggerDefinitionVM : DesignEventTriggerDefinitionVM
	{
		#region Fields

		/// <summary>
		/// Category of events
		/// </summary>
		public const string c_strCategory = "Tags";

		/// <summary>
		/// Sub category of these events
		/// </summary>
		public const string c_strSubCategory = "Input tag";

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="refServicesLocator">The services locator.</param>
		/// <param name="eventInfo">Associated event info.</param>
		/// <param name="name">Trigger name.</param>
		/// <param name="description">Trigger description.</param>
		public DesignRFIDTagTriggerDefinitionVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator,
			IFWEventInfo eventInfo, string name, string description)
			: base(refServicesLocator, eventInfo, PartEnumType.Composite, false)
		{
			// Name and Description come from the caller here, unlike the visual tag trigger, so
			// one event info can back several named RFID triggers.
			Icon = "RFIDIcon";

			Name = name;
			Description = description;

			// Setup argument: Tag Id
			DesignTriggerArgumentDefinitionVM refTagIdArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator,
				IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)),
				"Tag ID",
				"TagId",
				ComparisonConditionOperator.Equal,
				"");
			// The argument is named "TagId", the same name that CreateTrigger puts in the left
			// operand and that IsMatchingTrigger checks for; keep all three in step.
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
			// IsMatchingTrigger only tests that this extension value is not null, so any non-null
			// value marks the condition as the tag condition.
			refCondition.SetExtensionValue("AutoTriggerCondition", "true"); // tag trigger condition marker
			refCondition.Operator = ComparisonConditionOperator.Equal;
			refCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "TagId" };
			// The right operand starts as an empty explicit value; the tag id to compare against
			// is filled in later by the designer.
			refCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "" } };

			refEventTrigger.ConditionsList.Conditions.Add(refCondition);
			// An empty nested conditions list goes in second place, after the tag condition;
			// IsMatchingTrigger only looks at index 0, so the tag condition must stay first.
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
					// Every check here mirrors what CreateTrigger builds. If a trigger lacks the
					// marker or has the wrong operator or operand kinds, it is not recognised as a
					// tag trigger, even when its event name matches.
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

			// Anything other than an event trigger, or one whose first condition is not the marked
			// TagId comparison, ends up here.
			return false;
		}

		#endregion // Overriden methods
	}
}
