using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SellaNex.Layouts3D.Base
{
    /// <summary>
    /// Virtualizing counterpart of IFWLogicalPanel: its children stay out of its visual tree (see
    /// IFWUIElementCollectionEx), each addition and removal reaches OnLogicalChildrenChanged, and
    /// its visual children are only the visuals it adds itself.
    /// </summary>
    public class IFWVirtualizingLogicalPanel : VirtualizingPanel
    {
        private readonly List<Visual> m_visualChildren = new List<Visual>();

        protected virtual void OnLogicalChildrenChanged(UIElement childAdded, UIElement childRemoved)
        {
        }

        protected sealed override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            IFWUIElementCollectionEx resultCollection = new IFWUIElementCollectionEx(logicalParent);
            resultCollection.CollectionChanged += OnChildrenCollectionChanged;
            resultCollection.Initialize();
            return resultCollection;
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnLogicalChildrenChanged(e.NewItems[0] as UIElement, null);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnLogicalChildrenChanged(null, e.OldItems[0] as UIElement);
                    break;
            }
        }

        protected override int VisualChildrenCount
        {
            get { return m_visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= m_visualChildren.Count)
                throw new ArgumentOutOfRangeException("index");
            return m_visualChildren[index];
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (visualAdded is Visual)
                m_visualChildren.Add((Visual)visualAdded);
            if (visualRemoved is Visual)
                m_visualChildren.Remove((Visual)visualRemoved);
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }
    }
}
