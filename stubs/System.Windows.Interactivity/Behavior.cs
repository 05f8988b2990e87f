// Stands in for System.Windows.Interactivity.Behavior and Behavior<T> of the Blend SDK: an object
// attached to an element through Interaction.GetBehaviors, told when it is attached and detached.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type m_refAssociatedType;
        private DependencyObject m_refAssociatedObject;

        internal Behavior(Type associatedType)
        {
            m_refAssociatedType = associatedType;
        }

        protected Type AssociatedType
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
                throw new InvalidOperationException("A behavior can be attached to one object only.");
            if (dependencyObject != null && !m_refAssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior cannot be attached to an object of type " + dependencyObject.GetType().Name + ".");

            // There is no Freezable write check here, so a frozen behavior still attaches, where
            // the Blend SDK throws.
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

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
