// Stands in for System.Windows.Interactivity.TargetedTriggerAction<T> of the Blend SDK: a trigger
// action that acts on a target, named by TargetName (found in the name scope of the associated
// element) or given by TargetObject; with neither, the target is the associated element.
namespace System.Windows.Interactivity
{
    public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(TargetedTriggerAction<T>), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(TargetedTriggerAction<T>), new FrameworkPropertyMetadata(null));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        protected T Target
        {
            get
            {
                object target = TargetObject;
                if (target == null && !string.IsNullOrEmpty(TargetName))
                {
                    FrameworkElement associatedElement = AssociatedObject as FrameworkElement;
                    if (associatedElement != null)
                        target = associatedElement.FindName(TargetName);
                }
                if (target == null)
                    target = AssociatedObject;
                return target as T;
            }
        }
    }
}
