using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Controls.Controls.Adorners;
using SellaNex.Composer.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Commands;
using SellaNex.Presentation.Model.Sequences;

using PresentationTree.Plugin.Composer.ViewModel;

namespace PresentationTree.Plugin.Composer.View
{
    /// <summary>
    /// Implementation of a control that represents the tree view of presentations, including drag & drop movements feedback and also focus changes.
    /// </summary>
    public class PresentationTreeControl : ItemsControl
    {
        private AdornerLayer m_refAdornerLayer;
        private DispatcherTimer m_refOpenNodeTimer;
        private ReorderAdorner m_refReorderAdorner;
        private IDragAndDropManager m_refDragAndDropManager;

        /// <summary>
        /// The Services being consumed.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(PresentationTreeControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicesLocatorChanged)));

        /// <summary>
        /// Instance of the IIFWServicesLocator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresentationTreeControl ctrl = (PresentationTreeControl)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = ctrl.ServicesLocator;

            ctrl.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Method called when the locator is changed.
        /// </summary>
        /// <param name="oldServicesLocator"> Old locator</param>
        /// <param name="newServicesLocator"> New locator</param>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // Only the DragEntered handler is detached here; any per-drag handlers added in
            // OnDragEntered stay on the old manager until CleanUpDragFeedback runs.
            if (oldServicesLocator != null && m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.DragEntered -= OnDragEntered;
                m_refDragAndDropManager = null;
            }

            // HasService is checked before Resolve, so a locator without a drag and drop manager
            // leaves this control with no drag support instead of failing.
            if (newServicesLocator != null && newServicesLocator.HasService<IDragAndDropManager>())
            {
                m_refDragAndDropManager = newServicesLocator.Resolve<IDragAndDropManager>();
                m_refDragAndDropManager.DragEntered += OnDragEntered;
            }
        }

        static PresentationTreeControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PresentationTreeControl), new FrameworkPropertyMetadata(typeof(PresentationTreeControl)));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PresentationTreeControl()
        {
            //to make worksheet get the focus, when a tree item was got the focus
            PreviewMouseDown += PresentationTreeControl_MouseDown;
            MouseLeftButtonDown += OnMouseLeftButtonDown_PresentationTreeControl;
            //In the worksheet, the focus can be lost if mouse was clicked on the tree (maybe drag&drop)
            //And we don't use CaptureMouse for mouseDown in the tree because the drag&drop need it.
            //So we need to make sure that the mouse's capture is released when the mouse's LeftButton is up.
            MouseLeftButtonUp += OnMouseLeftButtonUp_PresentationTreeControl;

            // Show the context popup on right click
            MouseRightButtonDown += OnMouseRightButtonDown;
        }

        /// <summary>
        /// Overrides the OnKeyDown method, that occurs every time when a key has been pressed.
        /// </summary>
        /// <param name="e">KeyEventArgs instance containing the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first; only the four arrow keys go on to the selection logic.
            base.OnKeyDown(e);

            //----- Up - Down - Left - Right ------
            if (e.Key < Key.Left || e.Key > Key.Down)
            {
                return;
            }

            PresentationTreeVM refPresentationTreeVM = DataContext as PresentationTreeVM;

            if (refPresentationTreeVM != null)
            {
                // Marking the key handled keeps the ItemsControl from also moving focus between
                // containers.
                e.Handled = true;
                refPresentationTreeVM.MoveSelection(e.Key, false);
            }

            // reset focus to the treeView
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Keyboard.Focus(this);
            }), DispatcherPriority.Background);
        }

        #region DragAndDrop

        private void OnDragEntered(object sender, IFWGenericEventArgs<object> e)
        {
            // DragEntered fires for any drag target; this handler only reacts when the target is
            // this tree type or lies inside one.
            if (e.Param is FrameworkElement)
            {
                // Check whether the parameter contains or is a PresentationTreeControl
                PresentationTreeControl refTreeControl = e.Param as PresentationTreeControl;
                if (refTreeControl == null)
                {
                    refTreeControl = IFWVisualHelper.FindAncestor<PresentationTreeControl>(e.Param as FrameworkElement);
                }

                if (refTreeControl != null)
                {
                    // Manage drag and drop between presentations
                    if (m_refDragAndDropManager != null && m_refDragAndDropManager.IsAllowedDrop(DropTargetType.Spaces))
                    {
                        // The per-drag handlers are added on each entry and removed together in
                        // CleanUpDragFeedback, which every leave, drop, cancel or completion
                        // calls, so they are not stacked across drags.
                        AllowDrop = true;

                        m_refDragAndDropManager.DragMovedOver += OnDragMovedOver;
                        m_refDragAndDropManager.DragLeft += OnDragLeft;
                        m_refDragAndDropManager.ItemDropped += OnDrop;
                        m_refDragAndDropManager.DragCanceled += OnDragCanceled;
                        m_refDragAndDropManager.DragCompleted += OnDragCompleted;
                    }
                    else
                    {
                        AllowDrop = false;

                        // Forbid drop
                        if (m_refDragAndDropManager != null)
                        {
                            // Setting AllowDrop on the manager as well as on the control stops the
                            // drop being accepted by the drag source.
                            m_refDragAndDropManager.AllowDrop = false;
                        }
                    }
                }
            }
        }

        private void OnDragMovedOver(object sender, DragEventArgs args)
        {
            FrameworkElement refTarget = args.OriginalSource as FrameworkElement;
            if (refTarget != null)
            {
                BaseNodeVM refSelectedItem = refTarget.DataContext as BaseNodeVM;

                if (refSelectedItem != null)
                {
                    try
                    {
                        // Get the adorner layer if needed
                        if (m_refAdornerLayer == null)
                        {
                            // The adorner layer is looked up lazily because it only exists once
                            // the control is in a visual tree with an AdornerDecorator.
                            m_refAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                        }

                        // Climb up the visual tree like "elementToAdorn" in MSDN sample
                        while (!(refTarget is ContentPresenter) && refTarget != null)
                        {
                            refTarget = refTarget.TemplatedParent as FrameworkElement;
                        }

                        // If element was found inside the items
                        if (refTarget != null)
                        {
                            // A new adorner is built only when the hovered row changes; on the
                            // same row only the mouse position is updated below.
                            if (m_refReorderAdorner == null || m_refReorderAdorner.AdornedElement != refTarget)
                            {
                                // Stop the currently running timer if user mouse is over a node, otherwise start the timer for opening the expanding the selected node
                                StopTimer();

                                if (m_refAdornerLayer != null && m_refReorderAdorner != null)
                                {
                                    // Remove precedent ReorderAdorner adorner
                                    m_refAdornerLayer.Remove(m_refReorderAdorner);
                                    m_refReorderAdorner = null;
                                }

                                bool bIsSequence = refSelectedItem is SequenceNodeVM;

                                //Get selected node's model.
                                IDesignLocalSequenceItem refSelectedItemModel = null;
                                if (refSelectedItem is SequenceNodeVM)
                                {
                                    refSelectedItemModel = (refSelectedItem as SequenceNodeVM).Sequence;
                                }
                                else if (refSelectedItem is SpaceNodeVM)
                                {
                                    refSelectedItemModel = (refSelectedItem as SpaceNodeVM).Space;
                                }

                                // Stop here if the hovered node is part of the dragged sequence
                                if (refSelectedItemModel != null && m_refDragAndDropManager != null && m_refDragAndDropManager.DraggedData is DesignLocalSequenceVM)
                                {
                                    DesignLocalSequenceVM refDraggedData = m_refDragAndDropManager.DraggedData as DesignLocalSequenceVM;
                                    if (refSelectedItemModel.IsInside(refDraggedData))
                                    {
                                        return;
                                    }
                                }

                                m_refReorderAdorner = new ReorderAdorner(refTarget, refSelectedItem.Level, bIsSequence, true, true);

                                // Add adorner to layer
                                if (m_refAdornerLayer != null)
                                {
                                    m_refAdornerLayer.Add(m_refReorderAdorner);
                                }
                            }

                            // Update the precedent adorner
                            if (m_refReorderAdorner != null)
                            {
                                // Update aorner
                                m_refReorderAdorner.UpdateMousePosition(args.GetPosition(m_refReorderAdorner.AdornedElement));

                                // If user is on the node reorder position, start the timer if needed
                                if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.Inside && m_refOpenNodeTimer == null)
                                {
                                    m_refOpenNodeTimer = new DispatcherTimer();
                                    // A one second hover over the middle of a node expands it
                                    // during the drag.
                                    m_refOpenNodeTimer.Interval = TimeSpan.FromSeconds(1);
                                    m_refOpenNodeTimer.Tick += m_refOpenNodeTimer_Tick;
                                    m_refOpenNodeTimer.Start();
                                }
                            }
                        }
                    }
                    catch (System.Runtime.Serialization.SerializationException)
                    {
                    }
                }
            }

            //if the presentationTree has scroll bar(s),
            //when a tree item is dragging and the mouse leaves this item to a upside/downside position of the treeView,
            //it means the mouse will pass over a position which is not the dragging item's position, but the adorners will be also remove.
            //so normally, we need to handle the PresentationTreeControl.DragLeave and use scrollViewer.ScrollToVerticalOffset
            //but in this app, the inspectors interupt the handling.
            //we chose this implement: also use scrollViewer.ScrollToVerticalOffset but in the PresentationTreeControl.DragMovedOver
            ScrollViewer scrollViewer = this.FindAncestor<ScrollViewer>();
            if (scrollViewer != null)
            {
                const double userThreshold = 30;
                double mouseYPosition = args.GetPosition(scrollViewer).Y;
                double offset = 20; //scroll the scrollViewer in this offset
                // For example, with a 400 high viewer, Y below 30 scrolls up and Y above 370
                // scrolls down.
                if (mouseYPosition < userThreshold)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
                }
                else if (mouseYPosition > scrollViewer.ActualHeight - userThreshold)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
                }
            }
        }

        private void OnDragLeft(object sender, IFWGenericEventArgs<object> e)
        {
            CleanUpDragFeedback();
        }

        /// <summary>
        /// Called from OnDrop in DragDropBehavior
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Generic event args.</param>
        protected void OnDrop(object sender, IFWGenericEventArgs<object> e)
        {
            // Set the focus to the presentation tree control in order to keep shortcuts alive
            Keyboard.Focus(this);

            // Manage the drop
            if (m_refReorderAdorner != null)
            {
                try
                {
                    FrameworkElement refTarget = (FrameworkElement)m_refReorderAdorner.AdornedElement;
                    BaseNodeVM refNode = refTarget.DataContext as BaseNodeVM;

                    if (refNode != null && m_refReorderAdorner.ReorderPosition != ReorderPositionType.None)
                    {
                        SequenceModel refParent = null;
                        // int.MaxValue is only a default; both branches below overwrite it.
                        int iInsertPosition = int.MaxValue;

                        // Insert items at end if presentation was selected with "On", otherwise insert just after the hovered node
                        if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.Inside && refNode.VisualObject is SequenceModel)
                        {
                            refParent = (SequenceModel)refNode.VisualObject;
                            iInsertPosition = refParent.Items.Count;
                        }
                        else
                        {
                            refParent = refNode.VisualObjectParent;
                            // Top inserts before the hovered node at its index; Bottom adds one to
                            // insert after it, so index 2 becomes 3.
                            iInsertPosition = refParent.Items.IndexOf(refNode.SequenceItemModelRef);

                            // Check insertion position to remove problem with adorner position when adorner is Bottom
                            if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.After)
                            {
                                iInsertPosition++;
                            }
                        }

                        // Open node
                        refNode.IsExpanded = true;

                        // Set drop target
                        if (m_refDragAndDropManager != null)
                        {
                            m_refDragAndDropManager.SetDropTarget(refParent, null, iInsertPosition);
                        }
                    }
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                }
            }
        }

        private void OnDragCompleted(object sender, EventArgs e)
        {
            CleanUpDragFeedback();
        }

        private void OnDragCanceled(object sender, EventArgs e)
        {
            CleanUpDragFeedback();
        }

        #endregion

        #region tools

        private void StopTimer()
        {
            if (m_refOpenNodeTimer != null)
            {
                m_refOpenNodeTimer.Stop();
                m_refOpenNodeTimer.Tick -= m_refOpenNodeTimer_Tick;
                m_refOpenNodeTimer = null;
            }
        }

        private void m_refOpenNodeTimer_Tick(object sender, EventArgs e)
        {
            // Open the currently hovered element (which also starts the timer) after showing it
            if (m_refReorderAdorner != null)
            {
                FrameworkElement refSelectedItem = m_refReorderAdorner.AdornedElement as FrameworkElement;

                if (refSelectedItem != null)
                {
                    BaseNodeVM refNode = refSelectedItem.DataContext as BaseNodeVM;

                    if (refNode != null)
                    {
                        refNode.IsExpanded = true;
                        // The timer fires only once per hover; after that a new hover over the On
                        // position is needed.
                        StopTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the insert marker and all per-drag handlers added in OnDragEntered; leave, drop,
        /// cancel and completion all end here.
        /// </summary>
        private void CleanUpDragFeedback()
        {
            if (m_refAdornerLayer != null && m_refReorderAdorner != null)
            {
                // Remove adorner
                m_refAdornerLayer.Remove(m_refReorderAdorner);
                m_refReorderAdorner = null;
            }

            if (m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.DragMovedOver -= OnDragMovedOver;
                m_refDragAndDropManager.DragLeft -= OnDragLeft;
                m_refDragAndDropManager.ItemDropped -= OnDrop;
                m_refDragAndDropManager.DragCanceled -= OnDragCanceled;
                m_refDragAndDropManager.DragCompleted -= OnDragCompleted;
            }
        }

        #endregion

        #region Shortcuts management

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            object refOriginalSource = e.OriginalSource;

            PresentationTreeVM refPTreeVM = DataContext as PresentationTreeVM;

            // Right clicking a node selects it before the popup opens, so the popup acts on that
            // node.
            if (refOriginalSource is FrameworkElement && (refOriginalSource as FrameworkElement).DataContext is BaseNodeVM)
            {
                // set focus and select the node
                BaseNodeVM refBaseNode = (BaseNodeVM)((FrameworkElement)refOriginalSource).DataContext;
                refBaseNode.IsSelected = true;

                // refPTreeVM is used without a null check, so this relies on DataContext being a
                // PresentationTreeVM whenever nodes are shown.
                refPTreeVM.ShowPopUp();
            }
            else if (refOriginalSource is FrameworkElement && (refOriginalSource as FrameworkElement).DataContext is PresentationTreeVM)
            {
                refPTreeVM.ShowPopUp();
            }
        }

        private void PresentationTreeControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement refOriginalSource = e.OriginalSource as FrameworkElement;
            if (refOriginalSource != null && refOriginalSource.DataContext is BaseNodeVM)
            {
                PresentationTreeVM refPTVM = DataContext as PresentationTreeVM;
                if (refPTVM != null)
                {
                    // The selection command is raised on preview, before the node's own handlers
                    // run, and only for clicks on a node.
                    IFWCommandHelper.RaiseCommand(refPTVM.PresentationTreeSelectionChangedCommand, refOriginalSource.DataContext, this, null);
                }
            }
        }

        private void OnMouseLeftButtonDown_PresentationTreeControl(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
        }

        private void OnMouseLeftButtonUp_PresentationTreeControl(object sender, MouseButtonEventArgs e)
        {
            // release mouse's capture
            if (Mouse.Captured != null)
            {
                Mouse.Capture(null);
            }
        }

        #endregion
    }
}
