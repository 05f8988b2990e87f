/*
 * Implements the group command. The selected design visuals are wrapped in a new "Group"
 * collection, which is inserted into their parent at the first selected visual's position and
 * sized to the screen bounds of the selected controls. When the parent's MaxRealizedItemsCount is
 * -1 and the group's control is missing or hidden, the move is deferred.
 * OnNewGroupVisualControlChanged and then OnNewGroupVisible finish it, using the group model and
 * selection kept in m_refPendingNewGroup and m_lstPendingGroupedVisuals. Otherwise the visuals are
 * moved at once. Grouping is recorded as one "Group" undo action. Design composites are fetched
 * with a tag string and released by RemoveReference with the same tag.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Visuals;
using System.Windows;
using System.Windows.Media;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.ViewModel.Visuals;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.View;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Visuals.Presentation;

namespace SellaNex.Composer.Services
{
    public class DotNetCopyPasteService : CopyPasteService
    {
        public DotNetCopyPasteService(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Detaches itself first so it runs once per pending group. A visible new control finishes
        /// the move here, a hidden one waits for IsVisibleChanged, and a null control clears the
        /// pending state without moving anything.
        /// </summary>
        private void OnNewGroupVisualControlChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Assets.Controls.IIFWVisualControl> args)
        {
            (sender as IFWVisualVM).VisualControlChanged -= OnNewGroupVisualControlChanged;
            FrameworkElement refFrameworkElement = args.NewValue as FrameworkElement;
            if (refFrameworkElement != null)
            {
                if (refFrameworkElement.IsVisible)
                {
                    // Gets a reference tagged "CPS_OnNGVCC", which is released after the visuals
                    // are moved and selected.
                    DesignLocalCollectionVM refDesignCollection = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refPendingNewGroup, "CPS_OnNGVCC") as DesignLocalCollectionVM;

                    MoveVisuals(m_lstPendingGroupedVisuals.ToList(), refDesignCollection, 0);
                    m_refSelectionService.Select(refDesignCollection, true);

                    refDesignCollection.RemoveReference("CPS_OnNGVCC");

                    // The stored selection view was kept alive for this handler; it is disposed
                    // here and both fields are cleared so the next group starts without pending
                    // state.
                    m_lstPendingGroupedVisuals.Dispose();
                    m_refPendingNewGroup = null;
                    m_lstPendingGroupedVisuals = null;

                    UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
                    return;
                }

                (args.NewValue as FrameworkElement).IsVisibleChanged += OnNewGroupVisible;

                return;
            }
            else
            {
                m_refPendingNewGroup = null;
                m_lstPendingGroupedVisuals = null;
            }
        }

        /// <summary>
        /// Detaches itself and finishes the pending group. If the element already has a non-zero
        /// size, it finishes at once; otherwise the work is queued on the dispatcher so layout can
        /// run first.
        /// </summary>
        protected void OnNewGroupVisible(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement refFrameworkElement = sender as FrameworkElement;
            (sender as FrameworkElement).IsVisibleChanged -= OnNewGroupVisible;

            DesignLocalCollectionVM refDesignCollection = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refPendingNewGroup, "CPS_OnNGLd") as DesignLocalCollectionVM;

            Action refFinishGroupAction = new Action(() =>
                {
                    try
                    {
                        // Errors while moving are swallowed so that the finally block still runs.
                        try
                        {
                            double dblWidth = refFrameworkElement.ActualWidth;
                            double dblHeight = refFrameworkElement.ActualHeight;

                            MoveVisuals(m_lstPendingGroupedVisuals.ToList(), refDesignCollection, 0);
                            m_refSelectionService.Select(refDesignCollection, true);
                            refDesignCollection.RemoveReference("CPS_OnNGLd");

                            m_lstPendingGroupedVisuals.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        // Whether or not the move succeeded, the undo recording is stopped and the
                        // pending state is cleared.
                        UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
                        m_refPendingNewGroup = null;
                        m_lstPendingGroupedVisuals = null;
                    }
                });

            // A zero width or height means the element has not been laid out yet; BeginInvoke
            // defers the finish to a later dispatcher pass.
            if (refFrameworkElement.ActualWidth != 0 && refFrameworkElement.ActualHeight != 0)
                refFinishGroupAction();
            else
                Application.Current.Dispatcher.BeginInvoke(refFinishGroupAction);
        }

        protected override void ExecuteGroupCommand(object refParam)
        {
            // Recording starts before any change. Each early exit below stops it, so the group's
            // insertion and the moves undo together.
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Group");

            IFWObservableCollection<DesignLocalVisualVM> refSelectedVisuals = m_refSelectionService.CreateSelectionView<DesignLocalVisualVM>();

            if (refSelectedVisuals != null && refSelectedVisuals.Count > 0)
            {
                IVisualConfigurationService refVisualConfigurationService = m_refServicesLocator.Resolve<IVisualConfigurationService>();

                CollectionModel refNewCollectionModel = null;

                // The parent collection and the insertion index both come from the first selected
                // visual.
                CollectionModel refParentCollectionModel = (refSelectedVisuals[0].Model as VisualModel).ParentNode as CollectionModel;

                DesignLocalCollectionVM refParentCollection = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refParentCollectionModel, "CPS_ExGrCd") as DesignLocalCollectionVM;

                object refParentRuntimeInstanceID = refVisualConfigurationService.GetVisualReferenceRuntimeInstanceID(refParentCollection);

                int iStartIndex = refParentCollection.GetVisualPosition(refSelectedVisuals[0]);

                // Bounds start at inverted extremes so the first corner sets them. If no corner is
                // gathered, they stay that way and the default position is used instead.
                double? dblMinX = double.MaxValue;
                double? dblMinY = double.MaxValue;

                double? dblMaxX = double.MinValue;
                double? dblMaxY = double.MinValue;

                foreach (DesignLocalVisualVM refCurDesignVM in refSelectedVisuals)
                {
                    var visualVM = refVisualConfigurationService.GetVisualReferenceRuntimeInstanceID(refCurDesignVM);
                    // A visual with no runtime instance is left out of the bounds but is still
                    // moved into the group.
                    if (visualVM != null)
                    {
                        FrameworkElement refFrameworkElement = (visualVM as IFWVisualVM).VisualControl as FrameworkElement;
                        // A visual whose control is null or hidden aborts the whole command: the
                        // parent reference is released, recording stops and no group is created.
                        if (refFrameworkElement != null && refFrameworkElement.IsVisible)
                        {
                            try
                            {
                                List<Point> lstPoints = new List<Point>();

                                ScreenControl refScreenControl = IFWVisualHelper.FindAncestor<ScreenControl>(refFrameworkElement);

                                // The four corners are transformed into the ScreenControl's
                                // coordinates, and their min and max give the box. For an
                                // unrotated 100x50 element at (10,20), the corners (10,20),
                                // (110,20), (10,70) and (110,70) give min (10,20) and max
                                // (110,70).
                                GeneralTransform treeViewTransform = refFrameworkElement.TransformToAncestor(refScreenControl);
                                lstPoints.Add(treeViewTransform.Transform(new Point(0, 0)));
                                lstPoints.Add(treeViewTransform.Transform(new Point(refFrameworkElement.ActualWidth, 0)));
                                lstPoints.Add(treeViewTransform.Transform(new Point(0, refFrameworkElement.ActualHeight)));
                                lstPoints.Add(treeViewTransform.Transform(new Point(refFrameworkElement.ActualWidth, refFrameworkElement.ActualHeight)));

                                foreach (Point refCurPoint in lstPoints)
                                {
                                    dblMinX = refCurPoint.X < dblMinX ? refCurPoint.X : dblMinX;
                                    dblMinY = refCurPoint.Y < dblMinY ? refCurPoint.Y : dblMinY;

                                    dblMaxX = refCurPoint.X > dblMaxX ? refCurPoint.X : dblMaxX;
                                    dblMaxY = refCurPoint.Y > dblMaxY ? refCurPoint.Y : dblMaxY;
                                }
                            }
                            catch (Exception)
                            {
                                // If the ancestor lookup or transform throws, that visual is left
                                // out of the bounds.
                                continue;
                            }
                        }
                        else
                        {
                            refParentCollection.RemoveReference("CPS_ExGrCd");
                            UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
                            return;
                        }
                    }
                }

                DesignPropertiesSet refNewCollectionProperties = null;
                if (dblMinX != double.MaxValue && dblMinY != double.MaxValue && dblMaxX != double.MinValue && dblMaxY != double.MinValue)
                {
                    // With the example bounds, this yields x 10, y 20, width 100 and height 50.
                    Rect rScreenRect = new Rect(dblMinX.Value, dblMinY.Value, (dblMaxX - dblMinX).Value, (dblMaxY - dblMinY).Value);

                    refNewCollectionProperties = m_refServicesLocator.Resolve<IVisualConfigurationService>().ConfigureScreenRectangleToCollection(refParentCollection, rScreenRect);
                }
                else
                {
                    refNewCollectionProperties = m_refServicesLocator.Resolve<IVisualConfigurationService>().ConfigureDefaultPositionForCollection(refParentCollection);
                }

                refNewCollectionModel = new CollectionModel();
                refNewCollectionModel.Name = "Group";
                refNewCollectionModel.Visual = "Group";
                refNewCollectionModel.Container = "Static";

                // The new group takes the first selected visual's index in the parent.
                m_refServicesLocator.Resolve<IPresentationService>().AddCollectionModelToINamedModel(refNewCollectionModel, refParentCollectionModel, iStartIndex);

                DesignLocalCollectionVM refNewGroupCollection = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewCollectionModel, "CPS_ExGrCd_Col") as DesignLocalCollectionVM;

                refNewGroupCollection.ApplyPropertiesSet(refNewCollectionProperties);

                // In this branch, the group's runtime control may not exist yet or may be hidden,
                // so the move can be deferred to a handler; in the other branch the visuals are
                // moved immediately.
                if ((refParentRuntimeInstanceID as CollectionVM).MaxRealizedItemsCount == -1)
                {
                    object refNewGroupRuntimeInstanceID = refVisualConfigurationService.GetVisualReferenceRuntimeInstanceID(refNewGroupCollection);
                    FrameworkElement refFrameworkElement = (refNewGroupRuntimeInstanceID as IFWVisualVM).VisualControl as FrameworkElement;
                    // Set when the move has been handed to a handler, which then does the move,
                    // selection, disposal and end of recording.
                    bool hasAlreadyFired = false;
                    if (refFrameworkElement == null)
                    {
                        m_refPendingNewGroup = refNewCollectionModel;
                        // The selection view is stored rather than disposed, because the deferred
                        // handler still needs it.
                        m_lstPendingGroupedVisuals = refSelectedVisuals;
                        (refNewGroupRuntimeInstanceID as IFWVisualVM).VisualControlChanged += OnNewGroupVisualControlChanged;
                        hasAlreadyFired = true;
                    }
                    else
                    {
                        if (!refFrameworkElement.IsVisible)
                        {
                            m_refPendingNewGroup = refNewCollectionModel;
                            m_lstPendingGroupedVisuals = refSelectedVisuals;
                            refFrameworkElement.IsVisibleChanged += OnNewGroupVisible;
                            hasAlreadyFired = true;
                        }
                    }

                    if (!hasAlreadyFired)
                    {
                        MoveVisuals(refSelectedVisuals.ToList(), refNewGroupCollection, 0);
                        refSelectedVisuals.Dispose();

                        m_refSelectionService.Select(refNewGroupCollection, true);

                        UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
                    }
                }
                else
                {
                    MoveVisuals(refSelectedVisuals.ToList(), refNewGroupCollection, 0);
                    refSelectedVisuals.Dispose();

                    m_refSelectionService.Select(refNewGroupCollection, true);

                    UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
                }

                // Both references taken in this method are released here on every path past the
                // bounds loop; the deferred handlers fetch their own references.
                refNewGroupCollection.RemoveReference("CPS_ExGrCd_Col");
                refParentCollection.RemoveReference("CPS_ExGrCd");
            }
            else
            {
                UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
            }
        }

        /// <summary>
        /// Grouping is offered when the selection holds at least one visual, the elements
        /// ExecuteGroupCommand gathers into the new group.
        /// </summary>
        protected override bool CanExecuteGroupCommand(object refParam)
        {
            return m_refSelectionService.Selection.OfType<DesignLocalVisualVM>().Any();
        }
    }
}
