/*
 * Pairs one string value with a visual state name, as an entry in the mapping behavior's
 * ValueStateDefinitions. It derives from DependencyObject so that both properties can be bound or
 * set in markup.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace SellaNex.Behaviors
{
    public class IFWValueStateDefinition : DependencyObject
    {
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string State
        {
            get { return (string)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        /// <summary>
        /// Both properties default to an empty string. Value is compared by exact equality with the
        /// string form of the bound value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(IFWValueStateDefinition), new PropertyMetadata(""));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(string), typeof(IFWValueStateDefinition), new PropertyMetadata(""));
    }
}
