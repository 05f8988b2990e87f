/*
 * Strips a FrameworkElement of its attached property values and input wiring.
 * GetAttachedProperties asks TypeDescriptor for the properties that have set values and keeps
 * those whose dependency descriptor reports IsAttached. DisposeGeneric nulls each such property
 * that can take null, clears command bindings, detaches each input binding's parameter and target,
 * then clears the input bindings.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows
{
    /// <summary>
    /// Provides extensions to FrameworkElement class
    /// </summary>
    public static class IFWFrameworkElementExtensions
    {
        #region methods
        public static IList<DependencyProperty> GetAttachedProperties(this DependencyObject refDependencyObject)
        {
            List<DependencyProperty> lstTmpProp = new List<DependencyProperty>();
            PropertyDescriptorCollection lstAttachedProperties = TypeDescriptor.GetProperties(refDependencyObject,
                new Attribute[] { new PropertyFilterAttribute(PropertyFilterOptions.SetValues) });
            foreach (PropertyDescriptor refPropDescriptor in lstAttachedProperties)
            {
                DependencyPropertyDescriptor refDescriptor = DependencyPropertyDescriptor.FromProperty(refPropDescriptor);
                if (refDescriptor != null)
                {
                    if (refDescriptor.IsAttached)
                        lstTmpProp.Add(refDescriptor.DependencyProperty);
                }
            }
            return lstTmpProp;
        }

        public static void DisposeGeneric(this FrameworkElement refElement)
        {
            // Any exception ends the remaining steps silently; for example, a failure while
            // nulling attached properties leaves the command and input bindings in place.
            try
            {
                foreach (DependencyProperty refProperty in refElement.GetAttachedProperties())
                {
                    // Read-only properties and those whose type rejects null, such as value types,
                    // are skipped because SetValue would throw for them.
                    if (refProperty.ReadOnly == false && refProperty.IsValidValue(null))
                    {
                        refElement.SetValue(refProperty, null);
                    }
                }
                refElement.CommandBindings.Clear();
                foreach (InputBinding refInput in refElement.InputBindings)
                {
                    // Nulling these before clearing means an InputBinding still referenced
                    // elsewhere no longer points at a parameter or target from this element.
                    refInput.CommandParameter = null;
                    refInput.CommandTarget = null;
                }
                refElement.InputBindings.Clear();
            }
            catch (Exception) { }
        }
        #endregion methods
    }
}
