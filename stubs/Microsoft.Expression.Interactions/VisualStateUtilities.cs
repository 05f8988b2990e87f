// Stands in for Microsoft.Expression.Interactivity.VisualStateUtilities of the Blend SDK: finds the
// element that owns visual states (a templated control, or an element with state groups) and moves
// it to a state through WPF's VisualStateManager.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Expression.Interactivity
{
    public static class VisualStateUtilities
    {
        /// <summary>
        /// Moves the element to the named state: a control through its template's state groups,
        /// any other element through the state groups set on the element itself.
        /// </summary>
        public static bool GoToState(FrameworkElement element, string stateName, bool useTransitions)
        {
            if (string.IsNullOrEmpty(stateName))
                return false;

            UserControl userControl = element as UserControl;
            if (userControl != null && userControl.Content is FrameworkElement)
            {
                // A user control keeps its states on the root of its content.
                return VisualStateManager.GoToElementState((FrameworkElement)userControl.Content, stateName, useTransitions);
            }
            Control control = element as Control;
            if (control != null)
            {
                control.ApplyTemplate();
                return VisualStateManager.GoToState(control, stateName, useTransitions);
            }
            return VisualStateManager.GoToElementState(element, stateName, useTransitions);
        }

        /// <summary>
        /// Walks up from contextElement to the nearest element whose state groups can be used: the
        /// templated parent of a template root with state groups, a user control's content root
        /// with state groups, or an element that has its own state groups. Returns false when there
        /// is none.
        /// </summary>
        public static bool TryFindNearestStatefulControl(FrameworkElement contextElement, out FrameworkElement resolvedControl)
        {
            FrameworkElement element = contextElement;
            resolvedControl = null;
            while (element != null)
            {
                FrameworkElement parent = element.Parent as FrameworkElement;
                if (parent == null)
                    parent = VisualTreeHelper.GetParent(element) as FrameworkElement;

                if (HasVisualStateGroups(element))
                {
                    Control templatedParent = element.TemplatedParent as Control;
                    if (templatedParent != null)
                    {
                        resolvedControl = templatedParent;
                        return true;
                    }
                    UserControl userControl = parent as UserControl;
                    if (userControl != null && userControl.Content == element)
                    {
                        resolvedControl = userControl;
                        return true;
                    }
                    resolvedControl = element;
                    return true;
                }
                element = parent;
            }
            return false;
        }

        private static bool HasVisualStateGroups(FrameworkElement element)
        {
            IList groups = VisualStateManager.GetVisualStateGroups(element);
            return groups != null && groups.Count > 0;
        }
    }
}
