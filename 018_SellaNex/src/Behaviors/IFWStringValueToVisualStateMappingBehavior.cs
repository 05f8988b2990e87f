/*
 * Sets the visual state of the nearest stateful control from a bound Value. The value's string
 * form is compared with each entry of ValueStateDefinitions; the first match's State is used, and
 * FallbackStateName is used when there is no match. The state is applied once when the associated
 * element is loaded, without transitions, and again, with transitions, on each later Value change
 * while the element is loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Microsoft.Expression.Interactivity;

namespace SellaNex.Behaviors
{
    public class IFWStringValueToVisualStateMappingBehavior : Behavior<FrameworkElement>
    {
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(IFWStringValueToVisualStateMappingBehavior), new PropertyMetadata(null, OnValueChanged));

        /// <summary>
        /// Forwards the change to the virtual instance method so that subclasses can override how
        /// changes are handled.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWStringValueToVisualStateMappingBehavior)d).OnValueChanged(e);
        }

        public ObservableCollection<IFWValueStateDefinition> ValueStateDefinitions
        {
            get { return (ObservableCollection<IFWValueStateDefinition>)GetValue(ValueStateDefinitionsProperty); }
            set { SetValue(ValueStateDefinitionsProperty, value); }
        }
        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string FallbackStateName
        {
            get { return (string)GetValue(FallbackStateNameProperty); }
            set { SetValue(FallbackStateNameProperty, value); }
        }

        public static readonly DependencyProperty ValueStateDefinitionsProperty = DependencyProperty.Register("ValueStateDefinitions", typeof(ObservableCollection<IFWValueStateDefinition>), typeof(IFWStringValueToVisualStateMappingBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty FallbackStateNameProperty = DependencyProperty.Register("FallbackStateName", typeof(string), typeof(IFWStringValueToVisualStateMappingBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Each instance gets its own collection here, because a collection given as the metadata
        /// default would be shared by every instance.
        /// </summary>
        public IFWStringValueToVisualStateMappingBehavior()
        {
            ValueStateDefinitions = new ObservableCollection<IFWValueStateDefinition>();
        }
        protected override void OnAttached()
        {
            base.OnAttached();

            // If the element is not loaded yet, the first update waits for Loaded, when the
            // state-owning control can be found.
            if (AssociatedObject.IsLoaded)
            {
                UpdateVisualState(true);
            }
            else
            {
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            }
        }
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            UpdateVisualState(true);
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }
        /// <summary>
        /// A null Value leaves the current state as it is. Matching uses exact string equality: an
        /// int Value of 5 becomes "5" and matches a definition whose Value is "5" but not " 5".
        /// </summary>
        protected void UpdateVisualState(bool bFirstTimeInit)
        {
            if (Value != null)
            {
                var strNewValue = Value.ToString();
                var query = ValueStateDefinitions.Where(item => item.Value == strNewValue);

                string stateName = null;
                if (query.Count() != 0)
                {
                    stateName = query.First().State;
                }
                else if (!String.IsNullOrWhiteSpace(FallbackStateName))
                {
                    // A fallback name that is empty or only whitespace is ignored, so an unmatched
                    // value leaves the state as it is.
                    stateName = FallbackStateName;
                }

                if (stateName != null)
                {
                    FrameworkElement owner;
                    bool bOk;

                    bOk = VisualStateUtilities.TryFindNearestStatefulControl(AssociatedObject, out owner);

                    if (bOk)
                    {
                        try
                        {
                            // On the first update useTransitions is false, so the initial state is
                            // set at once; after that, changes animate. Any exception thrown by
                            // GoToState, such as for an unknown state, is swallowed.
                            VisualStateUtilities.GoToState(owner, stateName, !bFirstTimeInit);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Changes made before load are skipped here; the update run on load picks up the Value
        /// that is current at that time.
        /// </summary>
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject != null && AssociatedObject.IsLoaded)
            {
                UpdateVisualState(false);
            }
        }
    }
}
