// Stands in for System.Windows.Interactivity.TriggerAction and TriggerAction<T> of the Blend SDK:
// the action that a trigger invokes.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new FrameworkPropertyMetadata(true));

        private readonly Type m_refAssociatedType;
        private DependencyObject m_refAssociatedObject;

        internal TriggerAction(Type associatedType)
        {
            m_refAssociatedType = associatedType;
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        protected Type AssociatedObjectTypeConstraint
        {
            get { return m_refAssociatedType; }
        }

        protected DependencyObject AssociatedObject
        {
            get { return m_refAssociatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return AssociatedObject; }
        }

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == m_refAssociatedObject)
                return;
            if (m_refAssociatedObject != null)
                throw new InvalidOperationException("A trigger action can be attached to one object only.");
            if (dependencyObject != null && !m_refAssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The trigger action cannot be attached to an object of type " + dependencyObject.GetType().Name + ".");

            m_refAssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            m_refAssociatedObject = null;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
