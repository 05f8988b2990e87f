// Stands in for System.Windows.Interactivity.AttachableCollection<T> and its BehaviorCollection,
// TriggerCollection and TriggerActionCollection of the Blend SDK: the items follow the collection
// when it is attached to, or detached from, an element, and items added later are attached at once.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> m_lstSnapshot = new List<T>();
        private DependencyObject m_refAssociatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        protected DependencyObject AssociatedObject
        {
            get { return m_refAssociatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return AssociatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == m_refAssociatedObject)
                return;
            if (m_refAssociatedObject != null)
                throw new InvalidOperationException("The collection is already attached.");

            m_refAssociatedObject = dependencyObject;
            foreach (T item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (T item in this)
            {
                item.Detach();
            }
            m_refAssociatedObject = null;
        }

        /// <summary>
        /// An item added twice is accepted here and attached only once; the Blend SDK throws
        /// InvalidOperationException for a duplicate item.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (T item in m_lstSnapshot)
            {
                if (!Contains(item) && m_refAssociatedObject != null)
                    item.Detach();
            }
            foreach (T item in this)
            {
                if (!m_lstSnapshot.Contains(item) && m_refAssociatedObject != null)
                    item.Attach(m_refAssociatedObject);
            }
            m_lstSnapshot.Clear();
            m_lstSnapshot.AddRange(this);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
