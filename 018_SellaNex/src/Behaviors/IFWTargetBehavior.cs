/*
 * Base behavior that finds the element named by TargetName in the name scope of the associated
 * element and exposes it as TargetObject. Setting TargetName passes the name to an
 * IFWNameResolver. The resolver's ResolvedElementChanged event then calls UpdateTarget, which runs
 * the detaching hook for the old target and the attaching hook for the new one.
 */
using SellaNex.Notifiers;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interactivity;

namespace SellaNex.Behaviors
{
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class IFWTargetBehavior<T> : Behavior<T> where T : DependencyObject
    {
        /// <summary>
        /// A change to TargetName is passed to the virtual OnTargetNameChanged, which gives the
        /// name to the resolver.
        /// </summary>
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register("TargetName", typeof(string), typeof(IFWTargetBehavior<T>), new PropertyMetadata(null, HandleTargetNameChanged));
        
        public IFWTargetBehavior()
        {
            m_refTargetNameResolver = new IFWNameResolver();
        }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.Element)]
        public string TargetName
        {
            get
            {
                return (string)GetValue(TargetNameProperty);
            }

            set
            {
                SetValue(TargetNameProperty, value);
            }
        }

        private IFWNameResolver m_refTargetNameResolver;

        /// <summary>
        /// Called after TargetObject has been set to a new non-null target.
        /// </summary>
        protected virtual void OnTargetObjectAttached()
        { }

        /// <summary>
        /// Called while TargetObject still refers to the old target, just before it is replaced.
        /// </summary>
        protected virtual void OnTargetObjectDetaching()
        { }

        protected override void OnAttached()
        {
            base.OnAttached();
            var target = AssociatedObject as FrameworkElement;
            // The event is subscribed before the resolver gets a reference element, so any change
            // the resolver reports from then on reaches UpdateTarget.
            RegisterTargetChanged();

            if (target != null)
            {
                m_refTargetNameResolver.NameScopeReferenceElement = target;
            }
            else
            {
                // If the associated object is not a FrameworkElement, there is no name scope to
                // search, and any current target is cleared.
                UpdateTarget(null);
            }
        }
        private void RegisterTargetChanged()
        {
            // The flag makes sure the handler is added only once, even if OnAttached runs again.
            if (!IsTargetChangedRegistered)
            {
                m_refTargetNameResolver.ResolvedElementChanged += HandleResolvedElementChanged;
                IsTargetChangedRegistered = true;
            }
        }

        private bool IsTargetChangedRegistered
        {
            get;
            set;
        }
        private void UpdateTargetFromBehavior(IAttachedObject obj)
        {
            m_refTargetNameResolver.NameScopeReferenceElement = obj.AssociatedObject as FrameworkElement;
        }

        private void HandleResolvedElementChanged(object sender, IFWNameResolvedEventArgs e)
        {
            UpdateTarget(e.NewObject);
        }
        private static void HandleTargetNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTargetBehavior<T>)sender).OnTargetNameChanged(e);
        }
        /// <summary>
        /// Targets are compared by reference, so resolving to the same object again calls neither
        /// hook. Detaching runs before the target is replaced, so the subclass still sees the old
        /// target.
        /// </summary>
        private void UpdateTarget(object newTarget)
        {
            if (newTarget != TargetObject)
            {
                if (TargetObject != null)
                {
                    OnTargetObjectDetaching();
                }
                TargetObject = newTarget;
                if (TargetObject != null)
                {
                    OnTargetObjectAttached();
                }
            }
        }
        protected virtual void OnTargetNameChanged(DependencyPropertyChangedEventArgs e)
        {
            m_refTargetNameResolver.Name = TargetName;
        }

        /// <summary>
        /// Only UpdateTarget sets this, so the hooks always run in pairs around each change.
        /// </summary>
        protected object TargetObject
        {
            get;
            private set;
        }
    }
}
