using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Layouts3D.Base
{
    /// <summary>
    /// Children collection of the 3D panels. The children stay out of the panel's visual tree, so
    /// the panel can host each of them in a 3D container, and every change is told through
    /// CollectionChanged, one item at a time. Changes are told only once Initialize has run; it
    /// first tells the children already there.
    /// Items that an items control adds through the panel's internal children (which bypass this
    /// collection's public members) reach a hidden visual parent; they are taken out of it at once
    /// and a placeholder keeps their index, so internal removals find the matching child.
    /// </summary>
    public class IFWUIElementCollectionEx : UIElementCollection, INotifyCollectionChanged
    {
        private readonly List<UIElement> m_lstElements = new List<UIElement>();
        private readonly Dictionary<UIElement, UIElement> m_dicPlaceholders = new Dictionary<UIElement, UIElement>();
        private readonly SurrogateVisualParent m_refSurrogateVisualParent;
        private readonly FrameworkElement m_refOwner;
        private bool m_bIsInitialized;

        public IFWUIElementCollectionEx(FrameworkElement refOwner)
            : this(refOwner, new SurrogateVisualParent())
        {
        }

        private IFWUIElementCollectionEx(FrameworkElement refOwner, SurrogateVisualParent refSurrogateVisualParent)
            : base(refSurrogateVisualParent, null)
        {
            m_refOwner = refOwner;
            m_refSurrogateVisualParent = refSurrogateVisualParent;
            m_refSurrogateVisualParent.Owner = this;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Starts telling the changes, after telling the children already in the collection.
        /// </summary>
        public void Initialize()
        {
            if (m_bIsInitialized)
                return;
            m_bIsInitialized = true;
            foreach (UIElement element in m_lstElements.ToArray())
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, element, m_lstElements.IndexOf(element));
        }

        #region UIElementCollection members

        public override int Count
        {
            get { return m_lstElements.Count; }
        }

        public override int Capacity
        {
            get { return m_lstElements.Capacity; }
            set { m_lstElements.Capacity = value; }
        }

        public override UIElement this[int index]
        {
            get { return m_lstElements[index]; }
            set
            {
                UIElement oldElement = m_lstElements[index];
                m_lstElements[index] = value;
                RaiseCollectionChanged(NotifyCollectionChangedAction.Remove, oldElement, index);
                RaiseCollectionChanged(NotifyCollectionChangedAction.Add, value, index);
            }
        }

        public override int Add(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            m_lstElements.Add(element);
            int index = m_lstElements.Count - 1;
            RaiseCollectionChanged(NotifyCollectionChangedAction.Add, element, index);
            return index;
        }

        public override void Insert(int index, UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            m_lstElements.Insert(index, element);
            RaiseCollectionChanged(NotifyCollectionChangedAction.Add, element, index);
        }

        public override void Remove(UIElement element)
        {
            int index = m_lstElements.IndexOf(element);
            if (index >= 0)
                RemoveAt(index);
        }

        public override void RemoveAt(int index)
        {
            UIElement element = m_lstElements[index];
            m_lstElements.RemoveAt(index);
            RaiseCollectionChanged(NotifyCollectionChangedAction.Remove, element, index);
        }

        public override void RemoveRange(int index, int count)
        {
            for (int i = index + count - 1; i >= index; i--)
                RemoveAt(i);
        }

        public override void Clear()
        {
            for (int i = m_lstElements.Count - 1; i >= 0; i--)
                RemoveAt(i);
        }

        public override bool Contains(UIElement element)
        {
            return m_lstElements.Contains(element);
        }

        public override int IndexOf(UIElement element)
        {
            return m_lstElements.IndexOf(element);
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)m_lstElements).CopyTo(array, index);
        }

        public override void CopyTo(UIElement[] array, int index)
        {
            m_lstElements.CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return m_lstElements.GetEnumerator();
        }

        #endregion

        #region Internal children

        /// <summary>
        /// An element reached the hidden visual parent through the panel's internal children: it
        /// is swapped for a placeholder there and joins this collection at the same index.
        /// </summary>
        private void OnSurrogateVisualChildAdded(UIElement element)
        {
            int index = base.IndexOf(element);
            UIElement placeholder = new UIElement();
            base.RemoveAt(index);
            base.Insert(index, placeholder);
            m_dicPlaceholders[placeholder] = element;
            Insert(Math.Min(index, m_lstElements.Count), element);
        }

        /// <summary>
        /// The panel's internal children dropped a placeholder: its element leaves this collection.
        /// </summary>
        private void OnSurrogateVisualChildRemoved(UIElement placeholder)
        {
            UIElement element;
            if (m_dicPlaceholders.TryGetValue(placeholder, out element))
            {
                m_dicPlaceholders.Remove(placeholder);
                Remove(element);
            }
        }

        private class SurrogateVisualParent : FrameworkElement
        {
            private bool m_bIsUpdating;

            public IFWUIElementCollectionEx Owner { get; set; }

            protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
            {
                base.OnVisualChildrenChanged(visualAdded, visualRemoved);
                if (m_bIsUpdating || Owner == null)
                    return;
                m_bIsUpdating = true;
                try
                {
                    if (visualAdded is UIElement)
                        Owner.OnSurrogateVisualChildAdded((UIElement)visualAdded);
                    if (visualRemoved is UIElement)
                        Owner.OnSurrogateVisualChildRemoved((UIElement)visualRemoved);
                }
                finally
                {
                    m_bIsUpdating = false;
                }
            }
        }

        #endregion

        private void RaiseCollectionChanged(NotifyCollectionChangedAction action, UIElement element, int index)
        {
            if (!m_bIsInitialized)
                return;
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(action, element, index));
        }
    }
}
