/*
 * Keeps the selected tree node of a NodesListTreeColumnVM scrolled into view inside an
 * ItemsControl. On load it finds the first ScrollViewer in the control's visual tree and the
 * ItemsPresenter that is its content. Through the DataContext property it follows the view model's
 * SelectedTreeNodeChanged event. ScrollToSelectedItem finds the element bound to the selected node
 * and, for local-visual or external-asset selector nodes, narrows the search to the descendant
 * that shows the target model or asset. If that data or element is not there yet, it subscribes to
 * TargetModelChanged, SelectedExternalAssetChanged or a GroupItem's Loaded, and those handlers
 * retry the scroll and then detach. It scrolls only when the element lies wholly outside the
 * viewport.
 */
using SellaNex.Composer.ViewModel.Selector;
using SellaNex.Composer.ViewModel.Selector.LocalVisualTarget;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace SellaNex.Composer.Controls
{
    public partial class AutoScrollBehavior : Behavior<ItemsControl>
    {
        #region Protected Members

        /// <summary>
        /// Stays null until OnLoaded finds a ScrollViewer, and ScrollToSelectedItem does nothing
        /// while it or m_refItemsPresenter is null.
        /// </summary>
        protected ScrollViewer m_refScrollViewer;
        protected ItemsPresenter m_refItemsPresenter;

        #endregion

        #region Public Property

        protected NodesListTreeColumnVM m_refDataContext;
        /// <summary>
        /// Moves the SelectedTreeNodeChanged subscription from the old view model to the new one;
        /// assigning the same instance again does nothing, so the handler is never attached twice.
        /// </summary>
        public NodesListTreeColumnVM DataContext
        {
            get
            {
                return m_refDataContext;
            }
            set
            {
                NodesListTreeColumnVM oldValue = m_refDataContext;


                if(m_refDataContext != value)
                {
                    m_refDataContext = value;

                    HandleDataContextChanged(oldValue, value);
                }
            }
        }
        #endregion
        
        #region Behavior Overridden Method

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.DataContextChanged += OnDataContextChanged;

            // Picks up an existing view model at once so selection changes are tracked before
            // Loaded, although scrolling still waits for OnLoaded to find the ScrollViewer.
            if (AssociatedObject.DataContext is NodesListTreeColumnVM)
            {
                DataContext = AssociatedObject.DataContext as NodesListTreeColumnVM;
            }
        }

        protected override void OnDetaching()
        {
            if(AssociatedObject != null)
            {
                AssociatedObject.Loaded -= OnLoaded;
                AssociatedObject.DataContextChanged -= OnDataContextChanged;
            }

            m_refScrollViewer = null;
            m_refItemsPresenter = null;
            // Going through the property, not the field, unsubscribes from the old view model.
            DataContext = null;

            base.OnDetaching();
        }

        #endregion

        #region Protected Methods

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // FindVisualChildren is depth-first, so this is the outermost ScrollViewer reached
            // first under the control.
            m_refScrollViewer = FindVisualChildren<ScrollViewer>(AssociatedObject).FirstOrDefault();

            if (m_refScrollViewer != null)
            {
                // If the DataContext is not a NodesListTreeColumnVM this sets null, which also
                // drops the earlier subscription.
                DataContext = AssociatedObject.DataContext as NodesListTreeColumnVM;

                // The ItemsPresenter must be the ScrollViewer's direct content; otherwise it stays
                // null and no scrolling happens.
                m_refItemsPresenter = m_refScrollViewer.Content as ItemsPresenter;

                if (DataContext != null && DataContext.SelectedTreeNode != null)
                {
                    ScrollToSelectedItem(DataContext.SelectedTreeNode);
                }
            }
        }

        protected void HandleDataContextChanged(NodesListTreeColumnVM oldValue, NodesListTreeColumnVM newValue)
        {
            if (oldValue != null)
            {
                oldValue.SelectedTreeNodeChanged -= OnSelectedTreeNodeChanged;
            }

            if (newValue != null)
            {
                newValue.SelectedTreeNodeChanged += OnSelectedTreeNodeChanged;
            }
        }

        protected void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other new value, including null, leaves the previous view model and its
            // subscription in place.
            if (e.NewValue is NodesListTreeColumnVM)
            {
                DataContext = e.NewValue as NodesListTreeColumnVM;

                if (DataContext.SelectedTreeNode != null)
                {
                    ScrollToSelectedItem(DataContext.SelectedTreeNode);
                }
            }
        }

        protected void OnSelectedTreeNodeChanged(object sender, IFWPropertyChangedEventArgs<TreeNodeVM> args)
        {
            if (DataContext != null && args.NewValue != null)
            {
                ScrollToSelectedItem(args.NewValue);
            }
        }

        /// <summary>
        /// This handler and the two below are retry hooks added by ScrollToSelectedItem; each one
        /// detaches itself only after it has retried with the needed data present.
        /// </summary>
        protected void OnTargetModelChanged(object sender, IFWPropertyChangedEventArgs<CompositeModel> args)
        {
            if (DataContext != null && args.NewValue != null)
            {
                ScrollToSelectedItem(DataContext.SelectedTreeNode);

                if (sender is LocalVisualTargetSelectorNodeVM)
                {
                    (sender as LocalVisualTargetSelectorNodeVM).TargetModelChanged -= OnTargetModelChanged;
                }
            }
        }

        protected void OnSelectedExternalAssetChanged(object sender, IFWPropertyChangedEventArgs<TreeItemVM> args)
        {
            if (DataContext != null && args.NewValue != null)
            {
                ScrollToSelectedItem(DataContext.SelectedTreeNode);
                
                if (sender is LocalExternalAssetTargetSelectorNodeVM)
                {
                    (sender as LocalExternalAssetTargetSelectorNodeVM).SelectedExternalAssetChanged -= OnSelectedExternalAssetChanged;
                }
            }
        }

        protected void OnGroupItemLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext.SelectedTreeNode != null)
            {
                ScrollToSelectedItem(DataContext.SelectedTreeNode);

                if (sender is GroupItem)
                {
                    (sender as GroupItem).Loaded -= OnGroupItemLoaded;
                }
            }
        }

        protected void ScrollToSelectedItem(TreeNodeVM refSelectedNode)
        {
            if (m_refScrollViewer != null && m_refItemsPresenter != null && refSelectedNode != null)
            {
                FrameworkElement refElementToScroll = null;
                // Searches from the ScrollViewer for the element whose DataContext is this exact
                // node instance.
                FrameworkElement refElementParent = GetElementWithDataContext(m_refScrollViewer, refSelectedNode);
                if (refElementParent == null)
                {
                    // When no element is bound to the node yet, the first GroupItem's Loaded is
                    // hooked so the scroll is retried once it loads; the code below still runs
                    // with a null parent and finds nothing to scroll.
                    GroupItem refFirstGroupItem = FindVisualChildren<GroupItem>(AssociatedObject).FirstOrDefault();
                    if (refFirstGroupItem != null)
                    {
                        refFirstGroupItem.Loaded += OnGroupItemLoaded;
                    }
                }
                

                if (refSelectedNode is LocalVisualTargetSelectorNodeVM)
                {
                    // For a selector node the node's own element is only a container; the target
                    // is the descendant that shows its TargetModel, and without a model the scroll
                    // waits for TargetModelChanged.
                    if ((refSelectedNode as LocalVisualTargetSelectorNodeVM).TargetModel != null)
                    {
                        refElementToScroll = GetLocalItemForModel(refElementParent, (refSelectedNode as LocalVisualTargetSelectorNodeVM).TargetModel);
                    }
                    else
                    {
                        (refSelectedNode as LocalVisualTargetSelectorNodeVM).TargetModelChanged += OnTargetModelChanged;
                    }
                }
                else if (refSelectedNode is LocalExternalAssetTargetSelectorNodeVM)
                {
                    if ((refSelectedNode as LocalExternalAssetTargetSelectorNodeVM).SelectedExternalAsset != null)
                    {
                        refElementToScroll = GetElementWithDataContext(refElementParent, (refSelectedNode as LocalExternalAssetTargetSelectorNodeVM).SelectedExternalAsset);
                    }
                    else
                    {
                        (refSelectedNode as LocalExternalAssetTargetSelectorNodeVM).SelectedExternalAssetChanged += OnSelectedExternalAssetChanged;
                    }
                }
                else
                {
                    // Plain nodes scroll to their own element.
                    refElementToScroll = refElementParent;
                }

                if (refElementToScroll != null)
                {
                    // The element's top-left corner in ItemsPresenter coordinates; its Y value is
                    // used directly as the vertical scroll offset.
                    var refInternalTransform = refElementToScroll.TransformToAncestor(m_refItemsPresenter);
                    var refInternalOffset = refInternalTransform.Transform(new Point(0, 0));

                    var refView = refElementToScroll.TransformToAncestor(m_refScrollViewer);
                    if(refView != null)
                    {
                        var refBounds = refView.TransformBounds(new Rect(new Point(0, 0), refElementToScroll.RenderSize));

                        var refViewport = new Rect(new Point(0, 0), m_refScrollViewer.RenderSize);

                        // Any overlap counts as visible. With a 300-unit viewport, an element at Y
                        // 290 that is 30 tall overlaps and is left alone, while one at Y -40 that
                        // is 30 tall spans -40 to -10, misses, and triggers a scroll.
                        if (refViewport.IntersectsWith(refBounds))
                        {
                            return;
                        }
                    }

                    // Scrolls so that the element's top lines up with the top of the viewport.
                    m_refScrollViewer.ScrollToVerticalOffset(refInternalOffset.Y);
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks the root before its children and compares DataContext by
        /// reference, because both operands are typed object. A child that is not a
        /// FrameworkElement becomes null, so its whole subtree is skipped.
        /// </summary>
        protected FrameworkElement GetElementWithDataContext(FrameworkElement refRoot, object objDataContext)
        {
            if(refRoot == null)
            {
                return null;
            }

            if(refRoot.DataContext == objDataContext)
            {
                return refRoot;
            }

            int iVisualChildrenCount = VisualTreeHelper.GetChildrenCount(refRoot);
            for (int i = 0; i != iVisualChildrenCount; ++i)
            {
                FrameworkElement refChild = VisualTreeHelper.GetChild(refRoot, i) as FrameworkElement;
                FrameworkElement refReturn = GetElementWithDataContext(refChild, objDataContext);
                if(refReturn != null)
                {
                    return refReturn;
                }
            }

            return null;
        }

        /// <summary>
        /// First descendant (depth-first) whose DataContext is a local tree item showing the given
        /// model; returns null when none is found.
        /// </summary>
        protected FrameworkElement GetLocalItemForModel(FrameworkElement refRoot, CompositeModel refModel)
        {
            // FindVisualChildren yields only descendants, so refRoot itself is never matched; a
            // null root yields nothing and returns null.
            return FindVisualChildren<FrameworkElement>(refRoot).FirstOrDefault(refElement => refElement.DataContext is LocalTreeItemVM && ((LocalTreeItemVM)refElement.DataContext).Model == refModel);
        }

        /// <summary>
        /// Lazy pre-order walk that excludes depObj, keeps descending below matching children and
        /// reads the child count again on each pass.
        /// </summary>
        protected IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #endregion
    }
}
