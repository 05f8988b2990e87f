/*
 * Attached properties that let a Style hand input bindings, behaviors and triggers to each element
 * it styles. Setting a property copies the given collection into the element's own collections.
 * Input bindings are added as the same instances, while behaviors, triggers and trigger actions
 * are cloned so each element gets its own copy, since an Interactivity behavior or trigger
 * attaches to only one object. A non-null new value replaces what the element already had. A null
 * value clears the input bindings but leaves behaviors and triggers as they were.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Styles
{
    public static class IFWStyleHelper
    {
        /// <summary>
        /// The default collection is one instance created at registration, so every object that
        /// never sets the property reads that same shared collection from GetInputBindings.
        /// </summary>
        public static readonly DependencyProperty InputBindingsProperty = DependencyProperty.RegisterAttached("InputBindings", typeof(InputBindingCollection), typeof(IFWStyleHelper),
            new FrameworkPropertyMetadata(new InputBindingCollection(), OnInputBindingsChanged));

        public static InputBindingCollection GetInputBindings(DependencyObject d)
        {
            return (InputBindingCollection)d.GetValue(InputBindingsProperty);
        }

        public static void SetInputBindings(DependencyObject d, InputBindingCollection value)
        {
            d.SetValue(InputBindingsProperty, value);
        }

        /// <summary>
        /// Only UIElement targets are handled; on any other object the change is ignored.
        /// </summary>
        private static void OnInputBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null)
            {
                // Old bindings that are not shared through the old or new collection lose their
                // parameter and target before they are dropped, so they keep no reference to this
                // element's values.
                var oldBindings = e.OldValue as InputBindingCollection;
                var newBindings = e.NewValue as InputBindingCollection;
                foreach (InputBinding binding in element.InputBindings)
                {
                    if ((oldBindings != null && oldBindings.Contains(binding)) || (newBindings != null && newBindings.Contains(binding)))
                        continue;
                    binding.CommandParameter = null;
                    binding.CommandTarget = null;
                }
                // Clear removes every input binding on the element, including ones not set through
                // this property.
                element.InputBindings.Clear();

                var newValue = e.NewValue as InputBindingCollection;

                if (newValue != null)
                {
                    // The new collection is copied into an array and each binding is added as is,
                    // so elements styled from one shared collection all hold the same InputBinding
                    // objects.
                    var inputBindingList = new InputBinding[newValue.Count];
                    newValue.CopyTo(inputBindingList, 0);
                    foreach (var inputBinding in inputBindingList)
                    {
                        element.InputBindings.Add(inputBinding);
                    }
                }
            }
        }

        /// <summary>
        /// Default null, so an element only gets behaviors once a collection is set on it.
        /// </summary>
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(IFWBehaviorCollection), typeof(IFWStyleHelper),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        public static IFWBehaviorCollection GetBehaviors(DependencyObject d)
        {
            return (IFWBehaviorCollection)d.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(DependencyObject d, IFWBehaviorCollection value)
        {
            d.SetValue(BehaviorsProperty, value);
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null)
            {
                var newValue = e.NewValue as IFWBehaviorCollection;

                if (newValue != null)
                {
                    // Interaction.GetBehaviors returns the element's behavior collection, creating
                    // it when absent; clearing it drops every behavior the element had, not only
                    // earlier copies.
                    var i = Interaction.GetBehaviors(element);
                    i.Clear();
                    foreach (Behavior item in newValue)
                    {
                        // Each template behavior is cloned, leaving the instance in the shared
                        // collection unattached; a clone that is not a Behavior is skipped.
                        var be = item.Clone() as Behavior;
                        if (be != null)
                            i.Add(be);
                    }
                }
            }
        }

        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("Triggers", typeof(IFWTriggerCollection), typeof(IFWStyleHelper),
            new FrameworkPropertyMetadata(null, OnTriggersChanged));

        public static IFWTriggerCollection GetTriggers(DependencyObject d)
        {
            return (IFWTriggerCollection)d.GetValue(TriggersProperty);
        }

        public static void SetTriggers(DependencyObject d, IFWTriggerCollection value)
        {
            d.SetValue(TriggersProperty, value);
        }

        /// <summary>
        /// Unlike the other two handlers, this one accepts any DependencyObject, not only a
        /// UIElement.
        /// </summary>
        private static void OnTriggersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as IFWTriggerCollection;

            if (newValue != null)
            {
                var i = Interaction.GetTriggers(d);
                i.Clear();
                // For a collection holding trigger A with actions X and Y, the element gets a
                // clone of A to which clones of X and Y are added.
                foreach (System.Windows.Interactivity.TriggerBase item in newValue)
                {
                    var trigger = item.Clone() as System.Windows.Interactivity.TriggerBase;
                    foreach (System.Windows.Interactivity.TriggerAction action in item.Actions)
                    {
                        var action_clone = action.Clone();
                        var trigger_action = action_clone as System.Windows.Interactivity.TriggerAction;
                        // An action is dropped when the trigger clone is not a TriggerBase or the
                        // action clone is not a TriggerAction.
                        if (trigger != null && trigger_action != null)
                            trigger.Actions.Add(trigger_action);
                    }

                    if (trigger != null)
                        i.Add(trigger);
                }
            }
        }
    }
}
