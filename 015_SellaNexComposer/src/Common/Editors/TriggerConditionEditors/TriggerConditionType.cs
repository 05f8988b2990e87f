using SellaNex.Presentation.Model.Conditions.Comparison;

namespace SellaNex.Composer.Common.Editors.TriggerConditionEditors
{
    /// <summary>
    /// Describes a trigger condition type
    /// </summary>
    public class TriggerConditionType
    {
        /// <summary>
        /// Gets the name of the comparison operator
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the type of the comparison operator
        /// </summary>
        public ComparisonConditionOperator Operator { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the 'TriggerConditionType' class
        /// </summary>
        /// <param name="strName">The name of the operator</param>
        /// <param name="refOperator">The type of the operator</param>
        public TriggerConditionType(string strName, ComparisonConditionOperator refOperator)
        {
            // Name is the label shown for the operator; both values are stored as given, with no
            // checks, and only derived types can change them later.
            Name = strName;
            Operator = refOperator;
        }
    }
}
