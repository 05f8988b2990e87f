using System.Windows;

namespace SellaNex.Focus
{
    /// <summary>
    /// Define a context of focus.
    /// </summary>
    public static class IFWFocusContext
    {

        #region IsNewFocusContext

        #region IsNewFocusContextProperty attached property

        /// <summary>
        /// Store if a UIElement is a new context.
        /// </summary>
        public static readonly DependencyProperty IsNewContextProperty
            = DependencyProperty.RegisterAttached(
                "IsNewContext",
                typeof(bool),
                typeof(IFWFocusContext),
                new UIPropertyMetadata(false, OnIsNewContextChanged));

        /// <summary>
        /// Get the value of IsNewContext attached property.
        /// </summary>
        public static bool GetIsNewContext(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNewContextProperty);
        }

        /// <summary>
        /// Set the value of IsNewContext attached property.
        /// </summary>
        public static void SetIsNewContext(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNewContextProperty, value);
        }
        #endregion

        /// <summary>
        /// Manage context creation when a UIelement is tagged new context.
        /// </summary>
        private static void OnIsNewContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;

            // A new context points at itself and starts with no focused element.
            if ((bool)e.NewValue)
            {
                SetContext(element, element);
                // Passing null leaves the element's focus empty, but the previously focused
                // element in the inherited value is visually unfocused first.
                SetFocusedElementInContext(o, null);
            }
            else
            {
                // Clearing lets both inherited values from the enclosing context flow in again.
                element.ClearValue(ContextProperty);
                element.ClearValue(FocusedElementInContextProperty);
            }
        }
        #endregion

        #region Context

        #region ContextProperty attached property

        /// <summary>
        /// Store the parent Context of a UIelement.
        /// </summary>
        public static readonly DependencyProperty ContextProperty
            = DependencyProperty.RegisterAttached(
                "Context",
                typeof(UIElement),
                typeof(IFWFocusContext),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));


        /// <summary>
        /// Get the value of Context attached property.
        /// </summary>
        public static UIElement GetContext(DependencyObject obj)
        {
            // Because the property inherits, this returns the nearest enclosing element marked as
            // a new context, or the element itself if it is one.
            return (UIElement)obj.GetValue(ContextProperty);
        }

        /// <summary>
        /// Set the value of Context attached property.
        /// </summary>
        private static void SetContext(DependencyObject obj, UIElement value)
        {
            obj.SetValue(ContextProperty, value);
        }


        #endregion
        #endregion

        #region FocusedElementInContext
        #region FocusedElementInContextProperty attached property

        /// <summary>
        /// Store the current focused element in context.
        /// </summary>
        public static readonly DependencyProperty FocusedElementInContextProperty
            = DependencyProperty.RegisterAttached(
                "FocusedElementInContext",
                typeof(IInputableElement),
                typeof(IFWFocusContext),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Get the value of FocusedElementInContext attached property.
        /// </summary>
        public static IInputableElement GetFocusedElementInContext(DependencyObject obj)
        {
            // The value is inherited, so a descendant sees the focus of its enclosing context.
            IInputableElement value = (IInputableElement)obj.GetValue(FocusedElementInContextProperty);

            // Clean value.
            if (value != null && GetContext(value as DependencyObject) == null)
                obj.ClearValue(FocusedElementInContextProperty);

            return value;
        }

        /// <summary>
        /// Set the value of FocusedElementInContext attached property.
        /// </summary>
        private static void SetFocusedElementInContext(DependencyObject obj, IInputableElement value)
        {
            if (obj == null)
                return;

            // A context asked to focus itself records the focus in its parent context instead,
            // recursively upward.
            if (obj == value)
            {
                // Set the focus on the parent element.
                SetFocusedElementInContext(GetParentContext(obj), value);

                return;
            }

            // Read before writing so the old element can be unfocused; only one element per
            // context shows focus.
            IInputableElement ctrl = GetFocusedElementInContext(obj);

            // Manage the visual effor of focus.
            if (ctrl != null)
                ctrl.UpdateFocusVisualState(false);

            obj.SetValue(FocusedElementInContextProperty, value);

            // Manage the visual effor of focus.
            if (value != null)
                value.UpdateFocusVisualState(true);
        }
        #endregion

        /// <summary>
        /// Get the parent Context of a UIelement
        /// </summary>
        public static UIElement GetParentContext(DependencyObject obj)
        {
            // Get parent element.
            DependencyObject parentElement = LogicalTreeHelper.GetParent(obj);

            // The parent's inherited Context is the enclosing context; the element's own would be
            // itself when it is a context.
            if (parentElement != null)
                return (UIElement)parentElement.GetValue(ContextProperty);

            return null;
        }

        /// <summary>
        /// Set the property IsFocussedInContext to true.
        /// </summary>
        public static void SetIsFocusedInContext(IInputableElement obj)
        {
            // Elements outside any context are ignored.
            UIElement context = GetContext(obj as DependencyObject);

            if (context != null)
                SetFocusedElementInContext(context, obj);
        }

        /// <summary>
        /// Get the value of IsFocussedInContext.
        /// </summary>
        public static bool GetIsFocusedInContext(IInputableElement o)
        {
            return o == GetFocusedElementInContext(o as DependencyObject);
        }
        
        #endregion

        #region Keyboard/Utilities
        /// <summary>
        /// Sends text to whatever element currently has focus in the context of o; nothing happens
        /// if none does.
        /// </summary>
        public static void InjectInCurrentContext(DependencyObject o, string str)
        {
            IInputableElement inputElement = GetFocusedElementInContext(o);

            if (inputElement != null)
                inputElement.InjectString(str);
        }
        #endregion
    }
}
