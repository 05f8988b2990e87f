/*
 * A WPF view that follows a ScenePanelVM set as its DataContext. When the context changes, it
 * unhooks the old panel's zoom and active-item events, drops its feedback and adorner controllers,
 * and detaches from that panel. It then attaches to the new panel, subscribes to the same events
 * and replays the items that are already active. As the visual configuration service, it answers
 * questions about guide lines, item bounds and the displayed space, and hands item placement to
 * the collection manipulation managers. It also draws highlight controls on the adorners canvas,
 * manages the edition overlay and sets the drop target before a drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.ViewModel.Controls;

namespace Scene.Plugin.Composer.View
{
    /// <summary>
    /// View of the scene panel; the zoom control inside it hooks the mouse on this ancestor.
    /// It is the scene's visual configuration service: the panel registers it when it becomes its view.
    /// </summary>
    public class SceneControl : UserControl, IVisualConfigurationService
    {
        /// <summary>
        /// Feedback controls shown over the scene's items, by item.
        /// </summary>
        private readonly Dictionary<ContainableVisualModel, VisualFeedbackControl> m_mapFeedbacks = new Dictionary<ContainableVisualModel, VisualFeedbackControl>();

        /// <summary>
        /// The CLR setter is private, so SetEditionOverlay is the path that sets the value; that
        /// method also disposes the previous overlay and wires RequestRelease.
        /// </summary>
        public static readonly DependencyProperty EditionOverlayProperty = DependencyProperty.Register("EditionOverlay", typeof(IEditionOverlay), typeof(SceneControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets the overlay shown over the scene while an item is edited from it.
        /// </summary>
        public IEditionOverlay EditionOverlay
        {
            get { return (IEditionOverlay)GetValue(EditionOverlayProperty); }
            private set { SetValue(EditionOverlayProperty, value); }
        }

        public SceneControl()
        {
            // Created once and never replaced; the active-item handlers fill and empty it, and a
            // change of DataContext clears it.
            AdornerControllers = new IFWObservableCollectionEx<VisualAdornerController>();
            // Nothing is attached until a ScenePanelVM arrives as DataContext; this handler does
            // all of the attaching and detaching.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Gets the manipulation manager of the scene panel shown by this view.
        /// </summary>
        public SceneManipulationManagerVM SceneManipulationManager
        {
            get
            {
                // Read from DataContext at each access, so it always follows the current panel;
                // null when DataContext is not a ScenePanelVM.
                ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
                return refScenePanel != null ? refScenePanel.SceneManipulationManager : null;
            }
        }

        /// <summary>
        /// Set by the services locator this view is registered in.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Adorner controllers of the active manipulation managers and manipulators, drawn by the scene's adorners canvas.
        /// </summary>
        public IFWObservableCollectionEx<VisualAdornerController> AdornerControllers { get; private set; }

        /// <summary>
        /// The old panel is released first: its events are unhooked, its feedback and adorner
        /// controllers are dropped, and then it is detached. The new panel is attached and
        /// subscribed, and its already active items are replayed so that their controllers are
        /// drawn at once.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScenePanelVM refOldPanel = e.OldValue as ScenePanelVM;
            if (refOldPanel != null)
            {
                if (refOldPanel.SceneManipulationManager != null)
                {
                    refOldPanel.SceneManipulationManager.ActiveManipulationManagers.ItemAdded -= OnActiveItemAdded;
                    refOldPanel.SceneManipulationManager.ActiveManipulationManagers.ItemRemoved -= OnActiveItemRemoved;
                    refOldPanel.SceneManipulationManager.ActiveManipulators.ItemAdded -= OnActiveItemAdded;
                    refOldPanel.SceneManipulationManager.ActiveManipulators.ItemRemoved -= OnActiveItemRemoved;
                }
                refOldPanel.ZoomIn -= OnScenePanelZoomIn;
                refOldPanel.ZoomOut -= OnScenePanelZoomOut;
                refOldPanel.ZoomToFill -= OnScenePanelZoomToFill;
                refOldPanel.ZoomToOriginal -= OnScenePanelZoomToOriginal;
                // The feedback controls belong to the old panel's items; they are taken off the
                // canvas and disposed so they do not remain over the new scene.
                MaskAllItemsFeedback();
                // Emptied so that controllers of the old panel's managers are no longer drawn; the
                // new panel's controllers are added again by the replay below.
                AdornerControllers.Clear();
                refOldPanel.DetachSceneView(this);
            }
            ScenePanelVM refNewPanel = e.NewValue as ScenePanelVM;
            if (refNewPanel != null)
            {
                refNewPanel.AttachSceneView(this);
                refNewPanel.ZoomIn += OnScenePanelZoomIn;
                refNewPanel.ZoomOut += OnScenePanelZoomOut;
                refNewPanel.ZoomToFill += OnScenePanelZoomToFill;
                refNewPanel.ZoomToOriginal += OnScenePanelZoomToOriginal;
                SceneManipulationManagerVM refManager = refNewPanel.SceneManipulationManager;
                refManager.ActiveManipulationManagers.ItemAdded += OnActiveItemAdded;
                refManager.ActiveManipulationManagers.ItemRemoved += OnActiveItemRemoved;
                refManager.ActiveManipulators.ItemAdded += OnActiveItemAdded;
                refManager.ActiveManipulators.ItemRemoved += OnActiveItemRemoved;
                // Items that were already active raised no ItemAdded for this view, so they go
                // through the same handler. Cast<object> gives both sequences a common element
                // type for Concat.
                foreach (object refItem in refManager.ActiveManipulationManagers.Cast<object>().Concat(refManager.ActiveManipulators))
                    OnActiveItemAdded(this, new IFWGenericEventArgs<object>(refItem));
            }
        }

        #region Zoom commands of the panel, carried out by the zoom control of this view

        private void OnScenePanelZoomIn(object sender, IFWGenericEventArgs<object> e)
        {
            // The zoom control is looked up again for each command instead of being kept; when
            // none is found under this view, the command does nothing.
            ZoomControl refZoomControl = IFWVisualHelper.FindDescendants<ZoomControl>(this);
            if (refZoomControl != null)
                refZoomControl.ZoomIn();
        }

        private void OnScenePanelZoomOut(object sender, IFWGenericEventArgs<object> e)
        {
            ZoomControl refZoomControl = IFWVisualHelper.FindDescendants<ZoomControl>(this);
            if (refZoomControl != null)
                refZoomControl.ZoomOut();
        }

        private void OnScenePanelZoomToFill(object sender, IFWGenericEventArgs<object> e)
        {
            ZoomControl refZoomControl = IFWVisualHelper.FindDescendants<ZoomControl>(this);
            if (refZoomControl != null)
                refZoomControl.ZoomToFill();
        }

        private void OnScenePanelZoomToOriginal(object sender, IFWGenericEventArgs<object> e)
        {
            ZoomControl refZoomControl = IFWVisualHelper.FindDescendants<ZoomControl>(this);
            if (refZoomControl != null)
                refZoomControl.ZoomToOriginal();
        }

        #endregion

        /// <summary>
        /// Items that are neither a ManipulationManager nor a VisualManipulator give null, and both
        /// handlers then ignore them.
        /// </summary>
        private static VisualAdornerController GetAdornerController(object refItem)
        {
            if (refItem is ManipulationManager)
                return (refItem as ManipulationManager).GetAdornerController();
            if (refItem is VisualManipulator)
                return (refItem as VisualManipulator).GetAdornerController();
            return null;
        }

        /// <summary>
        /// The Contains check keeps each controller at most once, so an item reported by both the
        /// replay and an ItemAdded event adds only one controller.
        /// </summary>
        private void OnActiveItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            VisualAdornerController refController = GetAdornerController(e.Param);
            if (refController != null && !AdornerControllers.Contains(refController))
                AdornerControllers.Add(refController);
        }

        /// <summary>
        /// A controller is removed at the first removal of any item that maps to it.
        /// </summary>
        private void OnActiveItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            VisualAdornerController refController = GetAdornerController(e.Param);
            if (refController != null)
                AdornerControllers.Remove(refController);
        }

        #region Guide lines and space

        /// <summary>
        /// Builds a new list at each call; it is empty, never null, when there is no panel or no
        /// lines, so callers can enumerate it without a check.
        /// </summary>
        public List<double> GetHorizontalGuideLines()
        {
            ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
            if (refScenePanel == null || refScenePanel.HorizontalLines == null)
                return new List<double>();
            return refScenePanel.HorizontalLines.Select(line => line.ValueOnRuler).ToList();
        }

        public List<double> GetVerticalGuideLines()
        {
            ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
            if (refScenePanel == null || refScenePanel.VerticalLines == null)
                return new List<double>();
            return refScenePanel.VerticalLines.Select(line => line.ValueOnRuler).ToList();
        }

        /// <summary>
        /// Returns a brush painting the displayed space's screen control; null when no space is shown.
        /// </summary>
        public Brush GetDisplayedSpaceBrush()
        {
            ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
            if (refScenePanel == null || refScenePanel.SpaceComposite == null || refScenePanel.SpaceComposite.Definition == null)
                return null;
            // The space's definition holds its runtime instance; a brush is made only when that
            // instance is a ScreenVM whose control is a Visual.
            ScreenVM refScreen = refScenePanel.SpaceComposite.Definition.RuntimeInstanceId as ScreenVM;
            Visual refScreenControl = refScreen != null ? refScreen.VisualControl as Visual : null;
            // A VisualBrush renders the live control, so the brush shows the screen's later
            // changes as well.
            return refScreenControl != null ? new VisualBrush(refScreenControl) : null;
        }

        #endregion

        #region Items

        /// <summary>
        /// Null when the visual or its definition is missing; otherwise the definition's runtime
        /// instance, whatever its type.
        /// </summary>
        public object GetVisualReferenceRuntimeInstanceID(DesignLocalVisualVM refVisual)
        {
            if (refVisual == null || refVisual.Definition == null)
                return null;
            return refVisual.Definition.RuntimeInstanceId;
        }

        /// <summary>
        /// The box is given in the coordinates of the item's screen control, corners included when it is rotated.
        /// </summary>
        public bool GetItemBoundingBox(DesignLocalVisualVM refVisual, out Rect rctBoundingBox)
        {
            // Stays Rect.Empty on every false return.
            rctBoundingBox = Rect.Empty;
            FrameworkElement refElement = GetItemControl(refVisual);
            // The item must lie under an IScreenControl, whose space is the one the box is given
            // in; without a control or a screen ancestor, the method returns false.
            FrameworkElement refScreenControl = refElement != null ? IFWVisualHelper.FindAncestor<IScreenControl>(refElement) as FrameworkElement : null;
            // A non-null screen control implies a non-null element, so the visibility test is safe
            // to make. A hidden item has no box.
            if (refScreenControl == null || !refElement.IsVisible)
                return false;
            try
            {
                // TransformBounds gives the axis-aligned box that encloses the transformed
                // rectangle: a 100×50 element turned by 90° gives a 50×100 box.
                rctBoundingBox = refElement.TransformToAncestor(refScreenControl).TransformBounds(new Rect(0, 0, refElement.ActualWidth, refElement.ActualHeight));
                return true;
            }
            catch (InvalidOperationException)
            {
                // TransformToAncestor throws this when the screen control is not an ancestor of
                // the element.
                return false;
            }
        }

        private FrameworkElement GetItemControl(DesignLocalVisualVM refVisual)
        {
            // Design visual, then its definition's runtime instance as an IFWVisualVM, then that
            // instance's control; null at any missing step.
            IFWVisualVM refVisualVM = GetVisualReferenceRuntimeInstanceID(refVisual) as IFWVisualVM;
            return refVisualVM != null ? refVisualVM.VisualControl as FrameworkElement : null;
        }

        #endregion

        #region Edition overlay

        public void SetEditionOverlay(IEditionOverlay refEditionOverlay)
        {
            // Setting the same overlay again returns here, so it is neither disposed nor
            // subscribed twice.
            IEditionOverlay refOldOverlay = EditionOverlay;
            if (refOldOverlay == refEditionOverlay)
                return;
            if (refOldOverlay != null)
            {
                // Unhooked before Dispose, so an overlay that raised RequestRelease while being
                // disposed could not call back into this method.
                refOldOverlay.RequestRelease -= OnEditionOverlayRequestRelease;
                refOldOverlay.Dispose();
            }
            EditionOverlay = refEditionOverlay;
            if (refEditionOverlay != null)
            {
                refEditionOverlay.RequestRelease += OnEditionOverlayRequestRelease;
                // The overlay gets the scene's viewport only when a manipulation manager exists.
                if (SceneManipulationManager != null)
                    refEditionOverlay.SetViewport(SceneManipulationManager.Viewport);
                // An overlay that hides the default adorners hides the edited manager's adorner;
                // removing the overlay shows that adorner again.
                if (refEditionOverlay.HideDefaultAdorners)
                    MaskEditedManagerGuidance();
            }
            else if (SceneManipulationManager != null && SceneManipulationManager.EditedManipulationManager != null)
            {
                // Reached only when the overlay is cleared; the edited manager's adorner is shown
                // again, whether or not the previous overlay had hidden it.
                SceneManipulationManager.EditedManipulationManager.IsAdornerVisible = true;
            }
            // Run preview is refused while an overlay is open.
            CommandManager.InvalidateRequerySuggested();
        }

        public IEditionOverlay GetEditionOverlay()
        {
            return EditionOverlay;
        }

        /// <summary>
        /// A release request goes through SetEditionOverlay(null), which disposes the overlay and
        /// restores the edited manager's adorner.
        /// </summary>
        private void OnEditionOverlayRequestRelease(object sender, EventArgs e)
        {
            SetEditionOverlay(null);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Returns the manipulation manager of a collection, or null when the scene has none for it.
        /// </summary>
        private CollectionManipulationManager GetManager(DesignLocalVisualVM refCollection)
        {
            // The manager is looked up by the visual's model as a CollectionModel; a visual whose
            // model is of another type passes null.
            if (refCollection == null || SceneManipulationManager == null)
                return null;
            return SceneManipulationManager.GetAssociatedManipulationManager(refCollection.Model as CollectionModel);
        }

        /// <summary>
        /// Each Configure method returns an empty DesignPropertiesSet when the container has no
        /// manager, so callers always get a set.
        /// </summary>
        public DesignPropertiesSet ConfigureScreenRectangleToCollection(DesignLocalCollectionVM refDestinationCollect, Rect rctScreenRectangle)
        {
            CollectionManipulationManager refManager = GetManager(refDestinationCollect);
            return refManager != null ? refManager.ConfigureScreenRectangleToCollection(rctScreenRectangle) : new DesignPropertiesSet();
        }

        public DesignPropertiesSet ConfigureDefaultPositionForCollection(DesignLocalCollectionVM refDestinationCollect)
        {
            CollectionManipulationManager refManager = GetManager(refDestinationCollect);
            // Passes a new CollectionModel as the added item, so the result is the default
            // placement of a collection in the destination.
            return refManager != null ? refManager.ConfigureItemAddedAtDefaultPosition(refManager.Collection, new CollectionModel()) : new DesignPropertiesSet();
        }

        public DesignPropertiesSet ConfigureItemMovedFromCollection(DesignLocalCollectionVM refSourceContainer, DesignLocalCollectionVM refDestinationContainer, ContainableVisualModel refItemBeingAdded)
        {
            CollectionManipulationManager refManager = GetManager(refDestinationContainer);
            CollectionManipulationManager refSourceManager = GetManager(refSourceContainer);
            // When the source has no manager, a null source collection is passed; only the
            // destination's manager is required.
            return refManager != null ? refManager.ConfigureItemMovedFromCollection(refSourceManager != null ? refSourceManager.Collection : null, refItemBeingAdded) : new DesignPropertiesSet();
        }

        public DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(DesignLocalVisualVM refContainer, ContainableVisualModel refItemBeingAdded)
        {
            CollectionManipulationManager refManager = GetManager(refContainer);
            return refManager != null ? refManager.ConfigureItemAddedAtDefaultPosition(refManager.Collection, refItemBeingAdded) : new DesignPropertiesSet();
        }

        public DesignPropertiesSet ConfigureItemAddedAtPosition(DesignLocalVisualVM refContainer, ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            CollectionManipulationManager refManager = GetManager(refContainer);
            return refManager != null ? refManager.ConfigureItemAddedAtPosition(refItemBeingAdded, ptAddingPosition) : new DesignPropertiesSet();
        }

        public DesignPropertiesSet ConfigureItemWithOffset(DesignLocalCollectionVM refOwningCollection, ContainableVisualModel refItem, Point ptOffset)
        {
            CollectionManipulationManager refManager = GetManager(refOwningCollection);
            return refManager != null ? refManager.ConfigureItemWithOffset(refItem, ptOffset) : new DesignPropertiesSet();
        }

        #endregion

        #region Visual feedback

        /// <summary>
        /// Draws a feedback control over the item's control, in the scene's adorners canvas.
        /// </summary>
        public void HighlightItem(ContainableVisualModel refVisualItem, VisualFeedbackVM refVisualFeedback = null)
        {
            // Highlighting needs the services locator and the design composite manager; without
            // them the call does nothing.
            if (refVisualItem == null || ServicesLocator == null || !ServicesLocator.HasService<IDesignCompositeManager>())
                return;
            // The design composite is taken under a tag and released under the same tag right
            // after the control is read.
            DesignLocalVisualVM refDesignVisual = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refVisualItem, "ScCt_HI") as DesignLocalVisualVM;
            if (refDesignVisual == null)
                return;
            FrameworkElement refElement = GetItemControl(refDesignVisual);
            // Released before any early return, so no path keeps the reference.
            refDesignVisual.RemoveReference("ScCt_HI");
            AdornersCanvas refCanvas = IFWVisualHelper.FindDescendants<AdornersCanvas>(this);
            if (refElement == null || refCanvas == null || !refElement.IsVisible)
                return;

            VisualFeedbackControl refFeedback;
            // Each item has one feedback control, which is reused: repeated highlights restyle and
            // move it instead of stacking new controls.
            if (!m_mapFeedbacks.TryGetValue(refVisualItem, out refFeedback))
            {
                refFeedback = new VisualFeedbackControl();
                m_mapFeedbacks[refVisualItem] = refFeedback;
                refCanvas.Children.Add(refFeedback);
            }
            refFeedback.ViewModel = refVisualFeedback ?? new DefaultVisualFeedbackVM();
            // The style follows the feedback's view model type: animation target, drag-and-drop
            // target, or default for any other type.
            refFeedback.Style = refFeedback.ViewModel is AnimationTargetVisualFeedbackVM ? VisualFeedbackAdornerController.s_refAnimationTargetFeedbackStyle
                : refFeedback.ViewModel is DragAndDropTargetVisualFeedBackVM ? VisualFeedbackAdornerController.s_refDragAndDropTargetFeedbackStyle
                : VisualFeedbackAdornerController.s_refDefaultFeedbackStyle;
            // The bounds are taken in the canvas's coordinates once. The feedback does not follow
            // the item if it moves later, until the item is highlighted again.
            Rect rctBounds = refElement.TransformToVisual(refCanvas).TransformBounds(new Rect(0, 0, refElement.ActualWidth, refElement.ActualHeight));
            Canvas.SetLeft(refFeedback, rctBounds.Left);
            Canvas.SetTop(refFeedback, rctBounds.Top);
            refFeedback.Width = rctBounds.Width;
            refFeedback.Height = rctBounds.Height;
        }

        public void MaskAllItemsFeedback()
        {
            // Each control is taken off its parent panel and disposed; the map is then emptied, so
            // the next highlight of an item creates a new control.
            foreach (VisualFeedbackControl refFeedback in m_mapFeedbacks.Values)
            {
                Panel refCanvas = refFeedback.Parent as Panel;
                if (refCanvas != null)
                    refCanvas.Children.Remove(refFeedback);
                refFeedback.Dispose();
            }
            m_mapFeedbacks.Clear();
        }

        public void MaskEditedManagerGuidance()
        {
            // Hides only the edited manager's adorner; clearing the edition overlay shows it
            // again.
            if (SceneManipulationManager != null && SceneManipulationManager.EditedManipulationManager != null)
                SceneManipulationManager.EditedManipulationManager.IsAdornerVisible = false;
        }

        /// <summary>
        /// Marks the collection that would receive a drop.
        /// </summary>
        public void ShowSceneDragAndDropFeedback()
        {
            // The tuple is never null; Item1 is null when no edited collection accepts drops.
            Tuple<CollectionModel, FrameworkElement> refTarget = GetFocusedCollectionTarget();
            if (refTarget.Item1 != null)
                HighlightItem(refTarget.Item1, new DragAndDropTargetVisualFeedBackVM());
        }

        public bool IsEligibleForDragAndDrop(CollectionModel refCollectionModel)
        {
            if (refCollectionModel == null || SceneManipulationManager == null)
                return false;
            CollectionManipulationManager refManager = SceneManipulationManager.GetAssociatedManipulationManager(refCollectionModel);
            // A collection is eligible only when the scene has a manager for it and that manager
            // supports drops.
            return refManager != null && refManager.SupportsDrop();
        }

        public bool ApplyHighlights(object refHighlighCandidate)
        {
            // Accepts either a model or a design visual whose model is a ContainableVisualModel;
            // anything else gives false.
            ContainableVisualModel refVisual = refHighlighCandidate as ContainableVisualModel;
            if (refVisual == null && refHighlighCandidate is DesignLocalVisualVM)
                refVisual = (refHighlighCandidate as DesignLocalVisualVM).Model as ContainableVisualModel;
            if (refVisual == null)
                return false;
            HighlightItem(refVisual);
            // Also true when a control left by an earlier highlight exists and this highlight
            // returned early.
            return m_mapFeedbacks.ContainsKey(refVisual);
        }

        /// <summary>
        /// The target is the collection edited in the scene, with its control, when it accepts drops.
        /// </summary>
        public Tuple<CollectionModel, FrameworkElement> GetFocusedCollectionTarget()
        {
            // The edited manager counts only when it manages a collection; any other kind of
            // edited manager gives no target.
            CollectionManipulationManager refManager = SceneManipulationManager != null ? SceneManipulationManager.EditedManipulationManager as CollectionManipulationManager : null;
            if (refManager != null && IsEligibleForDragAndDrop(refManager.Model))
                return new Tuple<CollectionModel, FrameworkElement>(refManager.Model, refManager.GetManipulationReference());
            return new Tuple<CollectionModel, FrameworkElement>(null, null);
        }

        #endregion

        #region Drop target

        /// <summary>
        /// Gives the drag-and-drop manager the drop target before the scene's drop behavior runs the drop:
        /// the edited collection when it accepts drops, else the shown space, at the drop point in its control.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            // The base handler runs first; the drop target is then set without marking the event
            // handled.
            base.OnPreviewDrop(e);
            ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
            // Without a panel or a drag-and-drop manager, no drop target is set.
            if (refScenePanel == null || ServicesLocator == null || !ServicesLocator.HasService<IDragAndDropManager>())
                return;
            Tuple<CollectionModel, FrameworkElement> refTarget = GetFocusedCollectionTarget();
            object refTargetModel = refTarget.Item1;
            IInputElement refTargetControl = refTarget.Item2;
            // The space is the fallback: the target model is the panel's model, and the target
            // control is the screen's control when it is an input element.
            if (refTargetModel == null && refScenePanel.SpaceComposite != null && refScenePanel.SpaceComposite.Definition != null)
            {
                ScreenVM refScreen = refScenePanel.SpaceComposite.Definition.RuntimeInstanceId as ScreenVM;
                refTargetModel = refScenePanel.Model;
                refTargetControl = refScreen != null ? refScreen.VisualControl as IInputElement : null;
            }
            // The drop point is taken relative to the target control; it is null when there is no
            // control.
            if (refTargetModel != null)
                ServicesLocator.Resolve<IDragAndDropManager>().SetDropTarget(refTargetModel, refTargetControl != null ? e.GetPosition(refTargetControl) : (Point?)null);
        }

        #endregion
    }
}
