/*
 * Lets the user drag and zoom a map from an overlay control, then writes the resulting viewport
 * back to the design model. A press on the control attaches mouse-up and mouse-move handlers to
 * the map supplied by ManipulationManager and captures the mouse to that map. While dragging,
 * moves repaint the adorners; on release the handlers are detached, capture is freed and the
 * viewport is committed. Double-click and wheel zoom around the pointer and commit the same way,
 * through UpdateViewportModelFromCurrentValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Maps.Controls.GreatMaps;
using SellaNex.Presentation.Model.Common;
using Microsoft.Surface.Presentation.Input;
using Scene.Plugin.Composer.View;

namespace SellaNex.Composer.Extension.DotNet.Controls
    {
        /// <summary>
        /// Permet de manipuler le viewport d'une map
        /// </summary>
        public class MapViewportManipulatorControl : Control
        {
            #region Properties

            /// <summary>
            /// Manipulation Manager
            /// </summary>
            public MapCollectionManipulationManager ManipulationManager
                {
                get { return (MapCollectionManipulationManager)GetValue(ManipulationManagerProperty); }
                set { SetValue(ManipulationManagerProperty, value); }
                }

            /// <summary>
            /// Permet de spécifier le Manipulation Manager à utiliser
            /// </summary>
            public static readonly DependencyProperty ManipulationManagerProperty =
                DependencyProperty.Register("ManipulationManager", typeof(MapCollectionManipulationManager), typeof(
                    MapViewportManipulatorControl), new FrameworkPropertyMetadata(null));

            #endregion

            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            static MapViewportManipulatorControl()
                {
                // On redéfinit la propriété de style
                DefaultStyleKeyProperty.OverrideMetadata(typeof(MapViewportManipulatorControl),
                    new FrameworkPropertyMetadata(typeof(MapViewportManipulatorControl)));
                }

            #endregion

            #region Méthodes

            /// <summary>
            /// Only forwards to the base class and adds no behaviour of its own.
            /// </summary>
            protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
                {
                base.OnPreviewMouseDown(e);
                }

            /// <summary>
            /// Starts a drag, but only when a manipulation manager is set. Base is not called and
            /// the event is not marked handled.
            /// </summary>
            protected override void OnMouseDown(MouseButtonEventArgs e)
                {
                var collectionManipulationManager = ManipulationManager;

                if (collectionManipulationManager != null)
                    {
                    var map = collectionManipulationManager.GetMap();

                    // Passing true for handledEventsToo makes these handlers run even when the map
                    // itself marks the mouse events as handled.
                    map.AddHandler(MouseUpEvent, new MouseButtonEventHandler(MapOnMouseUp), true);
                    map.AddHandler(MouseMoveEvent, new MouseEventHandler(MapOnMouseMove), true);

                    // Capturing to the map routes later mouse events to the map, so the drag goes
                    // on after the pointer leaves this control.
                    e.Device.Capture(map);
                    }
                }

            /// <summary>
            /// Sender is the map carrying the capture. The only work here is a forced adorner
            /// repaint, so overlays follow the map during the drag.
            /// </summary>
            private void MapOnMouseMove(object sender, MouseEventArgs mouseButtonEventArgs)
                {
                var map = sender as IFWGreatMaps;

                if (map != null)
                    {
                    AdornersCanvas.ForceRefresh();
                    }
                }

            private void MapOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
                {
                var map = sender as IFWGreatMaps;

                if (map != null)
                    {
                    // A new delegate with the same target and method compares equal to the one
                    // added in OnMouseDown, so this detaches that handler and the next press
                    // starts clean.
                    map.RemoveHandler(MouseUpEvent, new MouseButtonEventHandler(MapOnMouseUp));
                    map.RemoveHandler(MouseMoveEvent, new MouseEventHandler(MapOnMouseMove));
                    }
                // The capture taken on press is released so other controls receive mouse input again.
                Mouse.Capture(null);
                // Commits the viewport the drag left on the map.
                UpdateViewportModelFromCurrentValue();
                }

            /// <summary>
            /// Left double-click zooms in by 0.5 and any other button zooms out by 0.5, both
            /// anchored at the pointer. For example, zoom 12 becomes 12.5 with the left button and
            /// 11.5 with the right.
            /// </summary>
            protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
                {
                base.OnMouseDoubleClick(e);

                var collectionManipulationManager = ManipulationManager;

                if (collectionManipulationManager != null)
                    {
                    var map = collectionManipulationManager.GetMap();
                    // Taken relative to the map, then truncated to whole pixels for SetZoom.
                    var mousePos = e.GetPosition(map);

                    if (e.ChangedButton == MouseButton.Left)
                        {
                        map.SetZoom((map).Zoom + 0.5, (int)mousePos.X, (int)mousePos.Y);
                        }
                    else
                        {
                        map.SetZoom((map).Zoom - 0.5, (int)mousePos.X, (int)mousePos.Y);
                        }
                    UpdateViewportModelFromCurrentValue();
                    }
                // Marked handled even with no manager set, so the double-click does not bubble
                // further.
                e.Handled = true;
                }

            /// <summary>
            /// Each wheel event changes zoom by a fixed 0.1, whatever the size of Delta. A Delta of
            /// 120 at zoom 10 gives 10.1, and a Delta of -240 gives 9.9. A Delta of 0 falls into
            /// the zoom-out branch.
            /// </summary>
            protected override void OnMouseWheel(MouseWheelEventArgs e)
                {
                var collectionManipulationManager = ManipulationManager;

                if (collectionManipulationManager != null)
                    {
                    var map = collectionManipulationManager.GetMap();
                    if (map != null)
                        {
                        var mousePos = e.GetPosition(map);

                        if (e.Delta > 0)
                            {
                            map.SetZoom((map).Zoom + 0.1, (int)mousePos.X, (int)mousePos.Y);
                            }
                        else
                            {
                            map.SetZoom((map).Zoom - 0.1, (int)mousePos.X, (int)mousePos.Y);
                            }
                        UpdateViewportModelFromCurrentValue();
                        }
                    }
                // Handled in every case, so the wheel never scrolls an enclosing container.
                e.Handled = true;
                }

            /// <summary>
            /// Turns the current Latitude, Longitude and Zoom values of the model's design
            /// composite into explicit values, so the viewport is stored on the model. It does
            /// nothing without a manipulation manager.
            /// </summary>
            private void UpdateViewportModelFromCurrentValue()
                {
                MapCollectionManipulationManager collectionManipulationManager = ManipulationManager;

                if (collectionManipulationManager != null)
                    {
                    // The string is a reference key. The same key must be released at the end of
                    // the method.
                    DesignLocalCompositeVM viewportPropertyModel = collectionManipulationManager.ServicesLocator.Resolve<IDesignCompositeManager>().
                        GetDesignComposite(collectionManipulationManager.Model, "MapVMCtr_UVMFCV");
                    var latPropertyModel =
                        viewportPropertyModel.GetProperty("Latitude");
                    var lonPropertyModel =
                        viewportPropertyModel.GetProperty("Longitude");
                    var zoomPropertyModel =
                        viewportPropertyModel.GetProperty("Zoom");

                    // This has been made to avoid 2 undo records.
                    UndoHelper.EnableOneRecordMode(ManipulationManager.ServicesLocator, "Change map viewport");
                    // Any of the three properties the composite does not expose is skipped rather
                    // than failing.
                    if (latPropertyModel != null)
                        {
                        latPropertyModel.SetValue(new DesignExplicityValueVM(latPropertyModel.CurrentValue));
                        }

                    if (lonPropertyModel != null)
                        {
                        lonPropertyModel.SetValue(new DesignExplicityValueVM(lonPropertyModel.CurrentValue));
                        }

                    if (zoomPropertyModel != null)
                        {
                        zoomPropertyModel.SetValue(new DesignExplicityValueVM(zoomPropertyModel.CurrentValue));
                        }
                    // Closes the single-record mode opened just above, so later edits are recorded
                    // normally again.
                    UndoHelper.DisableOneRecordMode(ManipulationManager.ServicesLocator, null);

                    // Releases the reference taken when the composite was obtained, using the same
                    // key.
                    viewportPropertyModel.RemoveReference("MapVMCtr_UVMFCV");
                    }
                }

            #endregion
            }
    }
