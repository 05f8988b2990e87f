/*
 * Adapts collection manipulation to items placed on a map by latitude and longitude, and computes
 * alignment guide lines between them. When the manager becomes active, it registers every
 * manipulator. It then keeps a screen-space bounding box for each manipulator whose container is a
 * map container, and recomputes that box whenever the container's position, size or heading
 * changes. ComputeAlignmentLines compares the boxes of selected and unselected manipulators. A
 * shared counter of manipulators asking for no alignment lines turns that computation off while it
 * is above zero. The Configure overrides turn drops, default placements and moves from other
 * collections into design properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Controls;

using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Properties;

using SellaNex.Presentation.ViewModel.Visuals.Collection;


using Scene.Plugin.Composer;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.Controls;

using SellaNex.Assets.Visuals;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections.CollectionViewControls;

using SellaNex.Maps.Controls.GreatMaps;

using GMap.NET.WindowsPresentation;
using GMap.NET;

using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Helpers;


using SellaNex.Composer.Extension.DotNet.Alignment;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Map extension of CollectionManipulationManager.
    /// </summary>
    public class MapCollectionManipulationManager : CollectionManipulationManager, IAlignmentManipulationManager
    {
        #region Properties

        #region Attached Properties & Events

        #region Attribute - ManipulatorsRequestingNoAlignmentLines

        /// <summary>
        /// Property storage for ManipulatorsRequestingNoAlignmentLines.
        /// </summary>
        protected Int32 m_refManipulatorsRequestingNoAlignmentLines;

        /// <summary>
        /// Get or set ManipulatorsRequestingNoAlignmentLines.
        /// The number of manipulators requestings no alignment lines.
        /// </summary>
        public Int32 ManipulatorsRequestingNoAlignmentLines
        {
            get
            {
                // Counts the registered manipulators whose NoAlignmentLines flag is true.
                // ComputeAlignmentLines produces lines only while this count is zero.
                return m_refManipulatorsRequestingNoAlignmentLines;
            }
            set
            {
                // The old value is captured before assignment so that the hook and the typed event
                // both receive the previous and the new count.
                Int32 refOldValue = m_refManipulatorsRequestingNoAlignmentLines;

                // Setting the same count again raises nothing, so equal values never trigger an
                // alignment refresh.
                if (m_refManipulatorsRequestingNoAlignmentLines != value)
                {
                    m_refManipulatorsRequestingNoAlignmentLines = value;

                    // The hook runs before the property notification and the typed event. In this
                    // class the hook raises AlignmentRefreshNeeded, so listeners are asked to
                    // refresh before they see the new count.
                    HandleManipulatorsRequestingNoAlignmentLinesChanged(refOldValue, m_refManipulatorsRequestingNoAlignmentLines);
                    NotifyPropertyChanged("ManipulatorsRequestingNoAlignmentLines");

                    RaiseManipulatorsRequestingNoAlignmentLinesChanged(refOldValue, m_refManipulatorsRequestingNoAlignmentLines);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of the ManipulatorsRequestingNoAlignmentLines property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Int32> ManipulatorsRequestingNoAlignmentLinesChanged;

        /// <summary>
        /// Raises the ManipulatorsRequestingNoAlignmentLinesChanged event.
        /// </summary>
        /// <param name="refOldValue">Argument value storage.</param>
        /// <param name="refNewValue">Argument value storage.</param>
        protected void RaiseManipulatorsRequestingNoAlignmentLinesChanged(Int32 refOldValue, Int32 refNewValue)
        {
            // The null check skips raising the event when no handler is attached.
            if (ManipulatorsRequestingNoAlignmentLinesChanged != null)
            {
                ManipulatorsRequestingNoAlignmentLinesChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<Int32>(refOldValue, refNewValue));
            }
        }

        #endregion Attribute - ManipulatorsRequestingNoAlignmentLines

        #region Attribute - AlignmentRefreshNeeded

        /// <summary>
        /// Occurs when a refresh of the alignment lines is needed.
        /// </summary>
        public event EventHandler AlignmentRefreshNeeded;

        /// <summary>
        /// Raises the AlignmentRefreshNeeded event.
        /// </summary>
        protected void RaiseAlignmentRefreshNeeded()
        {
            if (AlignmentRefreshNeeded != null)
            {
                // Raised with null event arguments; handlers must not rely on the args parameter.
                AlignmentRefreshNeeded(this, null);
            }
        }

        #endregion Attribute - AlignmentRefreshNeeded

        #endregion Attached Properties & Events

        /// <summary>
        /// Cached result of GetMap. It stays null until a map control is found under the view
        /// control, and the lookup is retried on each call until then.
        /// </summary>
        protected IFWGreatMaps m_refMap;

        /// <summary>
        /// Axis-aligned bounding boxes, in the map's local pixel coordinates, for manipulators
        /// whose visual lives in a map container. Only manipulators present here take part in
        /// ComputeAlignmentLines, so a manipulator without an entry never produces or receives
        /// alignment lines.
        /// </summary>
        protected Dictionary<Manipulator, Rect> m_mapManipulatorToBoundingBox = new Dictionary<Manipulator, Rect>();

        #endregion Properties

        #region Handlers

        /// <summary>
        /// A change in selection changes which boxes count as selected in ComputeAlignmentLines.
        /// The refresh is requested only while the manager is active, because boxes are registered
        /// only then.
        /// </summary>
        protected void OnManipulatorIsSelectedChanged(IFWTreeViewModel refSource, ManipulatorIsSelectedChangedEventArgs refArgs)
        {
            if (this.IsActive)
            {
                RaiseAlignmentRefreshNeeded();
            }
        }

        protected void OnManipulatorNoAlignmentLinesChanged(object sender, IFWPropertyChangedEventArgs<Boolean> args)
        {
            // Tracks each flip of a manipulator's NoAlignmentLines flag: true adds one to the
            // shared counter and false removes one. The counter therefore matches the number of
            // registered manipulators currently asking for no lines.
            if (args.NewValue)
            {
                this.ManipulatorsRequestingNoAlignmentLines += 1;
            }
            else
            {
                this.ManipulatorsRequestingNoAlignmentLines -= 1;
            }
        }

        /// <summary>
        /// Subscribed only while active. A parameter that is not a Manipulator becomes null, which
        /// RegisterManipulatorForAlignment ignores through its type test.
        /// </summary>
        protected void OnIsActiveManipulatorItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            this.RegisterManipulatorForAlignment(e.Param as Manipulator);
            // This refresh also covers manipulators that are not in map containers, because only
            // map containers trigger a refresh from UpdateManipulatorBoundingBox.
            RaiseAlignmentRefreshNeeded();
        }

        protected void OnIsActiveManipulatorItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            // Mirror of OnIsActiveManipulatorItemAdded: it detaches the handlers and drops the
            // bounding box of a manipulator leaving the collection.
            this.UnregisterManipulatorFromAlignment(e.Param as Manipulator);
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Attached to a map container's PropertyChanged by RegisterManipulatorForAlignment. Only
        /// properties that move, resize or rotate the item change its bounding box, so other
        /// property names are ignored.
        /// </summary>
        protected void OnMapContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IFWContainerVM refContainer = sender as IFWContainerVM;

            if (e.PropertyName == "Latitude" ||
                e.PropertyName == "Longitude" ||
                e.PropertyName == "Width" ||
                e.PropertyName == "Height" ||
                e.PropertyName == "Heading")
            {
                // The visual is looked up in the inherited child-to-manipulator map to find the
                // manipulator whose cached box must be recomputed. Visuals without an entry are
                // skipped.
                if (refContainer.Visual != null &&
                    m_mapChildrenToManipulator.ContainsKey(refContainer.Visual))
                {
                    VisualManipulator refManipulator = m_mapChildrenToManipulator[refContainer.Visual];
                    UpdateManipulatorBoundingBox(refManipulator);
                }
            }
        }

        #endregion Handlers

        #region Behavior

        protected override void HandleIsActiveChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // The base handling runs first, and the alignment registration then follows the new
            // active state.
            base.HandleIsActiveChanged(refOldValue, refNewValue);

            // On activation, manipulators that already exist are registered, and then collection
            // changes are followed. On deactivation the same steps are undone, so handlers and
            // counter contributions do not stay attached while the manager is inactive.
            if (refNewValue)
            {
                foreach (Manipulator refManipulator in this.Manipulators)
                {
                    RegisterManipulatorForAlignment(refManipulator);
                }

                this.Manipulators.ItemAdded += new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(OnIsActiveManipulatorItemAdded);
                this.Manipulators.ItemRemoved += new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(OnIsActiveManipulatorItemRemoved);
            }
            else
            {
                foreach (Manipulator refManipulator in this.Manipulators)
                {
                    UnregisterManipulatorFromAlignment(refManipulator);
                }

                // Removing a freshly created delegate works because delegate equality compares the
                // target and the method, so the handler added at activation is detached.
                this.Manipulators.ItemAdded -= new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(OnIsActiveManipulatorItemAdded);
                this.Manipulators.ItemRemoved -= new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(OnIsActiveManipulatorItemRemoved);
            }
        }

        #region Map

        /// <summary>
        /// Only VisualManipulators take part. A map-container visual gets a PropertyChanged
        /// subscription and an initial bounding box. A manipulator that controls alignment lines
        /// adds its current flag to the counter and is then followed through
        /// NoAlignmentLinesChanged.
        /// </summary>
        protected void RegisterManipulatorForAlignment(Manipulator refManipulator)
        {
            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refChild = ((VisualManipulator)refManipulator).Visual;
                if (refChild.ContainerInterface is IIFWMapContainerFamily)
                {
                    refChild.ContainerInterface.PropertyChanged += new PropertyChangedEventHandler(OnMapContainerPropertyChanged);
                    UpdateManipulatorBoundingBox(refManipulator);
                }

                if (refManipulator is IAlignmentLinesControllerManipulator)
                {
                    if ((refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLines)
                    {
                        // Counts a manipulator that is already requesting no lines at
                        // registration. Later flips are then counted by
                        // OnManipulatorNoAlignmentLinesChanged, so the counter never misses the
                        // starting state.
                        this.ManipulatorsRequestingNoAlignmentLines += 1;
                    }

                    (refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLinesChanged += OnManipulatorNoAlignmentLinesChanged;
                }
            }
        }

        /// <summary>
        /// Reverses RegisterManipulatorForAlignment step by step. It removes the box and subtracts
        /// the manipulator's current flag so that the counter returns to the value it had before
        /// registration.
        /// </summary>
        protected void UnregisterManipulatorFromAlignment(Manipulator refManipulator)
        {
            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refChild = ((VisualManipulator)refManipulator).Visual;

                if (refChild.ContainerInterface is IIFWMapContainerFamily)
                {
                    refChild.ContainerInterface.PropertyChanged -= new PropertyChangedEventHandler(OnMapContainerPropertyChanged);
                    // Without this removal, a departed manipulator would keep its box and could
                    // still appear in ComputeAlignmentLines results.
                    m_mapManipulatorToBoundingBox.Remove((VisualManipulator)refManipulator);

                    RaiseAlignmentRefreshNeeded();
                }

                if (refManipulator is IAlignmentLinesControllerManipulator)
                {
                    if ((refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLines)
                    {
                        // Subtracts using the flag's current value. This matches the counter
                        // because every flip since registration was already counted by the change
                        // handler.
                        this.ManipulatorsRequestingNoAlignmentLines -= 1;
                    }

                    (refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLinesChanged -= OnManipulatorNoAlignmentLinesChanged;
                }
            }
        }

        /// <summary>
        /// Does nothing here. Being virtual, it can be overridden by a derived class.
        /// </summary>
        protected virtual void HandleLineThresholdChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Any change in the count can switch alignment lines on or off, so listeners are asked to
        /// recompute them.
        /// </summary>
        protected virtual void HandleManipulatorsRequestingNoAlignmentLinesChanged(Int32 refOldValue, Int32 refNewValue)
        {
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Recomputes the cached box of one manipulator. The old entry is removed first, so a
        /// manipulator that is no longer in a map container keeps no stale box. A refresh is raised
        /// in every case.
        /// </summary>
        protected void UpdateManipulatorBoundingBox(Manipulator refManipulator)
        {
            m_mapManipulatorToBoundingBox.Remove(refManipulator);

            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refVisual = ((VisualManipulator)refManipulator).Visual;

                if (refVisual.ContainerInterface is IIFWMapContainerFamily)
                {
                    // The map container supplies latitude, longitude and heading. Width and height
                    // come from the same object viewed as a sized container.
                    IIFWMapContainerFamily refMapContainerFamily = refVisual.ContainerInterface as IIFWMapContainerFamily;

                    // compute map offset

                    double dOffsetX = 0;
                    double dOffsetY = 0;

                    // The item's anchor is its latitude and longitude projected to local map
                    // pixels. Without a map the anchor stays at (0, 0).
                    IFWGreatMaps refMap = GetMap();
                    if (refMap != null)
                    {
                        GPoint loc = refMap.FromLatLngToLocal(new PointLatLng(refMapContainerFamily.Latitude.Value,
                                                                              refMapContainerFamily.Longitude.Value));
                        dOffsetX = loc.X;
                        dOffsetY = loc.Y;
                    }

                    // simplified (ie: we assume that height and width are never 0) version of bounding box computation

                    Matrix refMatrix = Matrix.Identity;
                    // Rotates about the anchor by Heading degrees, so the box corners spin around
                    // the item's center. For example, a width of 40, a height of 20, a heading of
                    // 90 and an anchor at (100, 50) turn corner (80, 40) into (110, 30).
                    refMatrix.RotateAt(refMapContainerFamily.Heading, dOffsetX, dOffsetY);

                    IFWSizedContainerVM refSizedContainer = refMapContainerFamily as IFWSizedContainerVM;

                    // The four corners of the unrotated item, centered on the anchor, half the
                    // width and half the height away on each side.
                    Point refTL = new Point(dOffsetX - refSizedContainer.Width / 2, dOffsetY - refSizedContainer.Height / 2);
                    Point refTR = new Point(dOffsetX + refSizedContainer.Width / 2, dOffsetY - refSizedContainer.Height / 2);
                    Point refBL = new Point(dOffsetX - refSizedContainer.Width / 2, dOffsetY + refSizedContainer.Height / 2);
                    Point refBR = new Point(dOffsetX + refSizedContainer.Width / 2, dOffsetY + refSizedContainer.Height / 2);

                    Point[] arrPoints = new Point[] { refMatrix.Transform(refTL),
                                                      refMatrix.Transform(refTR),
                                                      refMatrix.Transform(refBL),
                                                      refMatrix.Transform(refBR)};

                    // The extremes start at opposite limits, so the first transformed corner
                    // always replaces them.
                    double dLeftX = double.MaxValue;
                    double dRightX = double.MinValue;
                    double dTopY = double.MaxValue;
                    double dBottomY = double.MinValue;

                    // Takes the minimum and maximum over the four rotated corners to get an
                    // axis-aligned box. In the 40 by 20 example at 90 degrees, x runs from 90 to
                    // 110 and y from 30 to 70, so the box becomes 20 wide and 40 tall.
                    for (int iIndex = 0; iIndex != 4; ++iIndex)
                    {
                        dLeftX = Math.Min(dLeftX, arrPoints[iIndex].X);
                        dRightX = Math.Max(dRightX, arrPoints[iIndex].X);

                        dTopY = Math.Min(dTopY, arrPoints[iIndex].Y);
                        dBottomY = Math.Max(dBottomY, arrPoints[iIndex].Y);
                    }

                    Rect refBoundingBox = new Rect(new Point(dLeftX, dTopY), new Point(dRightX, dBottomY));

                    m_mapManipulatorToBoundingBox[refManipulator] = refBoundingBox;
                }
            }

            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Finds the map control among the descendants of the view control once and caches it in
        /// m_refMap. Returns null while there is no view control or no map has been found.
        /// </summary>
        public IFWGreatMaps GetMap()
        {
            if (m_refMap == null && ViewControl != null)
            {
                m_refMap = IFWVisualHelper.FindDescendants<IFWGreatMaps>(ViewControl as IFWGreatMapsCollectionViewControl);
            }

            return m_refMap;
        }

        #endregion Map

        #endregion Behavior

        #region Overriding

        public override void Initialize(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, SceneManipulationManagerVM refSceneManipulationManager, CollectionVM refCollection)
        {
            // The base initialization runs first, and only then is the selection-change handler
            // attached. Dispose removes that handler before base disposal.
            base.Initialize(refServicesLocator, refSceneManipulationManager, refCollection);

            base.AddTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler(OnManipulatorIsSelectedChanged));
        }

        protected override ManipulationProcessor PrepareManipulationProcessor(List<VisualManipulator> lstManipulators)
        {
            // Moves in this collection go through a map-specific processor that receives this
            // manager together with the manipulators being moved.
            return new MapManipulationProcessor(this, lstManipulators);
        }

        public void ComputeAlignmentLines(double dLineThreshold,
                                          List<HorizontalAlignmentLineVM> lstHorizontalAlignmentLines,
                                          List<VerticalAlignmentLineVM> lstVerticalAlignmentLines)
        {
            // Both output lists are cleared first, so callers always receive only the lines from
            // this pass. The lists stay empty when any manipulator requests no lines.
            lstHorizontalAlignmentLines.Clear();
            lstVerticalAlignmentLines.Clear();

            if (ManipulatorsRequestingNoAlignmentLines == 0)
            {
                // [0] -> left
                // [1] -> middle
                // [2] -> right

                IEnumerable<Manipulator> selectedManipulators = Manipulators.Where(
                    item => (item is ISelectableManipulator) &&
                            (item as ISelectableManipulator).IsSelected &&
                            m_mapManipulatorToBoundingBox.ContainsKey(item));

                // Every manipulator with a box that is not a selected ISelectableManipulator. Both
                // queries are deferred, so this one is evaluated again for each selected
                // manipulator.
                IEnumerable<Manipulator> nonSelectedManipulators = Manipulators.Where(
                    item => !((item is ISelectableManipulator) && 
                              (item as ISelectableManipulator).IsSelected) &&
                              m_mapManipulatorToBoundingBox.ContainsKey(item));

                foreach (Manipulator refSelected in selectedManipulators)
                {
                    Rect refSelectedBoundingBox = m_mapManipulatorToBoundingBox[refSelected];

                    // Index 0 holds the left or top edge, index 1 the center and index 2 the right
                    // or bottom edge, giving three guide positions per axis for each box.
                    double[] arrSelectedX = new double[] { refSelectedBoundingBox.Left, (refSelectedBoundingBox.Left + refSelectedBoundingBox.Right) / 2, refSelectedBoundingBox.Right };
                    double[] arrSelectedY = new double[] { refSelectedBoundingBox.Top, (refSelectedBoundingBox.Top + refSelectedBoundingBox.Bottom) / 2, refSelectedBoundingBox.Bottom };

                    // compute alignment lines with every other manipulator

                    foreach (Manipulator refNonSelected in nonSelectedManipulators)
                    {
                        Rect refManipulatorBoundingBox = m_mapManipulatorToBoundingBox[refNonSelected];

                        double[] arrManipulatorX = new double[] { refManipulatorBoundingBox.Left, (refManipulatorBoundingBox.Left + refManipulatorBoundingBox.Right) / 2, refManipulatorBoundingBox.Right };
                        double[] arrManipulatorY = new double[] { refManipulatorBoundingBox.Top, (refManipulatorBoundingBox.Top + refManipulatorBoundingBox.Bottom) / 2, refManipulatorBoundingBox.Bottom };

                        // check for each horizontal and vertical possibilities

                        for (int iManipulatorIndex = 0; iManipulatorIndex != 3; ++iManipulatorIndex)
                        {
                            // Compares all nine pairs of guide positions on each axis, so one pair
                            // of boxes can produce several lines on the same axis.
                            for (int iSelectedIndex = 0; iSelectedIndex != 3; ++iSelectedIndex)
                            {
                                // limit the number of lines

                                if (lstVerticalAlignmentLines.Count < 40)
                                {
                                    // vertical lines

                                    double dDifference = arrManipulatorX[iManipulatorIndex] - arrSelectedX[iSelectedIndex];

                                    // A pair aligns when the positions differ by at most half the
                                    // threshold. With a threshold of 10, a selected left edge at
                                    // 100 and another box's left edge at 104 differ by 4 and
                                    // produce a line at 104.
                                    if (Math.Abs(dDifference) <= dLineThreshold / 2)
                                    {
                                        VerticalAlignmentLineVM refVerticalAlignmentLine = new VerticalAlignmentLineVM();

                                        // The line sits on the unselected box's position, not on
                                        // the selected one, so the line marks where the selected
                                        // item would snap.
                                        refVerticalAlignmentLine.HorizontalPosition = arrManipulatorX[iManipulatorIndex];

                                        // The vertical extent runs from the higher top of the two
                                        // boxes to the lower bottom, so the line spans both items.
                                        refVerticalAlignmentLine.VerticalLineStart = Math.Min(arrManipulatorY[0], arrSelectedY[0]);
                                        refVerticalAlignmentLine.VerticalLineEnd = Math.Max(arrManipulatorY[2], arrSelectedY[2]);

                                        // Reference is the point on the unselected box at its
                                        // vertical center. Target is the compared position of the
                                        // selected box, also at its vertical center.
                                        refVerticalAlignmentLine.Reference = new Point(refVerticalAlignmentLine.HorizontalPosition, arrManipulatorY[1]);
                                        refVerticalAlignmentLine.Target = new Point(arrSelectedX[iSelectedIndex], arrSelectedY[1]);

                                        lstVerticalAlignmentLines.Add(refVerticalAlignmentLine);
                                    }
                                }

                                // limit the number of lines

                                if (lstHorizontalAlignmentLines.Count < 40)
                                {
                                    // horizontal lines

                                    double dDifference = arrManipulatorY[iManipulatorIndex] - arrSelectedY[iSelectedIndex];

                                    // Same half-threshold rule as the vertical case, applied to
                                    // the top, middle and bottom positions.
                                    if (Math.Abs(dDifference) <= dLineThreshold / 2)
                                    {
                                        HorizontalAlignmentLineVM refHorizontalAlignmentLine = new HorizontalAlignmentLineVM();

                                        // Uses the unselected box's y and spans from the leftmost
                                        // left edge to the rightmost right edge of the two boxes.
                                        refHorizontalAlignmentLine.VerticalPosition = arrManipulatorY[iManipulatorIndex];

                                        refHorizontalAlignmentLine.HorizontalLineStart = Math.Min(arrManipulatorX[0], arrSelectedX[0]);
                                        refHorizontalAlignmentLine.HorizontalLineEnd = Math.Max(arrManipulatorX[2], arrSelectedX[2]);

                                        // Reference is the unselected box's horizontal center on
                                        // the line. Target is the selected box's horizontal center
                                        // at the compared y.
                                        refHorizontalAlignmentLine.Reference = new Point(arrManipulatorX[1], refHorizontalAlignmentLine.VerticalPosition);
                                        refHorizontalAlignmentLine.Target = new Point(arrSelectedX[1], arrSelectedY[iSelectedIndex]);

                                        lstHorizontalAlignmentLines.Add(refHorizontalAlignmentLine);
                                    }
                                }
                            }
                        }

                        // limit the number of lines

                        if (lstVerticalAlignmentLines.Count >= 40 && lstHorizontalAlignmentLines.Count >= 40)
                        {
                            // Each list is checked against 40 before every add, so neither list
                            // grows past 40. Once both are full, no further pair can add anything
                            // and the method stops.
                            return;
                        }
                    }
                }
            }
        }

        #region Advanced Stuff

        /// <summary>
        /// Dropping items onto this collection is always accepted.
        /// </summary>
        public override Boolean SupportsDrop()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty set, so a screen rectangle configures no design property for this
        /// collection.
        /// </summary>
        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            DesignPropertiesSet refDesignProperties = new DesignPropertiesSet();

            // specific design instructions
            return refDesignProperties;
        }

        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            // Map items are placed by latitude/longitude: an offset changes no design property.
            return new DesignPropertiesSet();
        }

        /// <summary>
        /// Places a new item at the viewport's latitude and longitude. The container is always set
        /// to "Default" with an empty container style, even when no view model is found.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent,
                                                                                ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet refDesignProperties = new DesignPropertiesSet();

            // get the map collection view control

            if (ViewControl != null)
            {
                IFWAbstractMapCollectionViewVM refMapCollectionViewVM = ViewControl.Interface as IFWAbstractMapCollectionViewVM;

                if (refMapCollectionViewVM != null)
                {
                    // check if the PropertyModel of the item being added is specifically designed
                    if (refItemBeingAdded == null || refItemBeingAdded.Properties.All(prop => prop.Name != "Latitude"))
                    {
                        refDesignProperties.SetExplicitPropertyValue("Latitude", refMapCollectionViewVM.Viewport.Latitude);
                    }

                    // check if the PropertyModel of the item being added is specifically designed
                    if (refItemBeingAdded == null || refItemBeingAdded.Properties.All(prop => prop.Name != "Longitude"))
                    {
                        refDesignProperties.SetExplicitPropertyValue("Longitude", refMapCollectionViewVM.Viewport.Longitude);
                    }
                }
            }

            // Set after the view-control checks, so it applies whether or not coordinates were
            // set.
            refDesignProperties.Container = "Default";
            refDesignProperties.ContainerStyle = "";

            return refDesignProperties;
        }

        /// <summary>
        /// Carries an item's size over from the collection it came from. The size is read from the
        /// source's design composite and written as explicit Width and Height only when the item's
        /// own design composite can be resolved.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemMovedFromCollection(CollectionVM refSourceCollection,
                                                                             ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet refDesignProperties = new DesignPropertiesSet();

            // Any missing input or a missing design composite service leaves the returned set
            // empty.
            if (ServicesLocator != null &&
                refSourceCollection != null &&
                refSourceCollection.Model != null &&
                refItemBeingAdded != null &&
                ServicesLocator.HasService<IDesignCompositeManager>())
            {
                double? dDesignWidth = null;
                double? dDesignHeight = null;

                // Get the model design
                // Apply the same design for the new added item in this collection

                if (refSourceCollection.CollectionView is IFWAssetFlowCollectionViewVM ||
                    refSourceCollection.CollectionView is IFWAssetGridCollectionViewVM ||
                    refSourceCollection.CollectionView is IFWCarouselCollectionViewVM)
                {
                    // Each GetDesignComposite call here is paired with RemoveReference using the
                    // same key once the values have been read.
                    DesignLocalCompositeVM refDesignLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().
                        GetDesignComposite(refSourceCollection.Model, "MapCMM_CIMFC_1");

                    // Flow, grid and carousel sources default to 0 by 0 before the lookup. Width
                    // and Height therefore get values here even when the composite or its item
                    // size properties are missing.
                    dDesignWidth = 0;
                    dDesignHeight = 0;

                    if (refDesignLocalComposite != null)
                    {
                        DesignPropertyVM refDesignItemWidth = refDesignLocalComposite.GetProperty("Item width");
                        DesignPropertyVM refDesignItemHeight = refDesignLocalComposite.GetProperty("Item height");

                        if (refDesignItemWidth != null && refDesignItemHeight != null)
                        {
                            dDesignWidth = (double)refDesignItemWidth.CurrentValue;
                            dDesignHeight = (double)refDesignItemHeight.CurrentValue;
                        }

                        refDesignLocalComposite.RemoveReference("MapCMM_CIMFC_1");
                    }
                }
                else if (refSourceCollection.CollectionView is IFWKenBurnsSlideShowCollectionViewVM ||
                         refSourceCollection.CollectionView is IFWSlideShowCollectionViewVM)
                {
                    // Slideshow sources read plain Width and Height and, unlike the branch above,
                    // have no zero default. A missing composite or property leaves the size null,
                    // and no size is then written.
                    DesignLocalCompositeVM refDesignLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().
                        GetDesignComposite(refSourceCollection.Model, "MapCMM_CIMFC_2");

                    if (refDesignLocalComposite != null)
                    {
                        DesignPropertyVM refDesignWidth = refDesignLocalComposite.GetProperty("Width");
                        DesignPropertyVM refDesignHeight = refDesignLocalComposite.GetProperty("Height");

                        if (refDesignWidth != null && refDesignHeight != null)
                        {
                            dDesignWidth = (double)refDesignWidth.CurrentValue;
                            dDesignHeight = (double)refDesignHeight.CurrentValue;
                        }

                        refDesignLocalComposite.RemoveReference("MapCMM_CIMFC_2");
                    }
                }

                // Apply the same design for the new added item in this collection
                base.ConfigureItemMovedFromCollection(refSourceCollection, refItemBeingAdded);

                // Get model design
                DesignLocalCompositeVM refModelDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().
                                                                 GetDesignComposite(refItemBeingAdded, "MapCMM_CIMFC_3");
                // The item's own design composite must exist before a size is written. Its
                // reference is released in the same block.
                if (refModelDesignComposite != null)
                {
                    // Add Width and Height to force the MapControl to update its design
                    if (dDesignWidth.HasValue && dDesignHeight.HasValue)
                    {
                        refDesignProperties.SetExplicitPropertyValue("Width", dDesignWidth);
                        refDesignProperties.SetExplicitPropertyValue("Height", dDesignHeight);
                    }

                    refModelDesignComposite.RemoveReference("MapCMM_CIMFC_3");
                }
            }

            // specific design instructions
            return refDesignProperties;
        }

        /// <summary>
        /// Converts a drop point in view pixels into latitude and longitude through the map. If
        /// there is no map or the conversion throws, the viewport's latitude and longitude are
        /// used, and if neither is available both coordinates are written as 0.
        /// </summary>
        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded,
                                                                         Point ptAddingPosition)
        {
            DesignPropertiesSet refDesignProperties = new DesignPropertiesSet();

            Double dLat = 0;
            Double dLong = 0;
            Boolean bSuccess = false;

            IFWGreatMaps refMap = GetMap();
            if (refMap != null)
            {
                try
                {
                    // The point is truncated to integers before conversion, so (120.7, 45.9) is
                    // converted as (120, 45).
                    PointLatLng latLng = refMap.FromLocalToLatLng((int)ptAddingPosition.X, (int)ptAddingPosition.Y);

                    dLat = latLng.Lat;
                    dLong = latLng.Lng;

                    bSuccess = true;
                }
                catch (Exception e)
                {
                    // The failure is logged at high priority and not rethrown. bSuccess stays
                    // false, so the viewport fallback runs.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to get Latitude/Longitude form local point '(" + ptAddingPosition + ")'.", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }

            if (!bSuccess && ViewControl != null)
            {
                IFWAbstractMapCollectionViewVM refMapCollectionViewVM = ViewControl.Interface as IFWAbstractMapCollectionViewVM;

                if (refMapCollectionViewVM != null)
                {
                    dLat = refMapCollectionViewVM.Viewport.Latitude;
                    dLong = refMapCollectionViewVM.Viewport.Longitude;
                }
            }

            // Both coordinates are always written, whichever path supplied them, including 0 and 0
            // when nothing did.
            refDesignProperties.SetExplicitPropertyValue("Latitude", dLat);
            refDesignProperties.SetExplicitPropertyValue("Longitude", dLong);

            return refDesignProperties;
        }

        /// <summary>
        /// Gets the design properties to apply to an item that was added with an image source
        /// </summary>
        /// <param name="refItemBeingAdded">The item model view model the properties will apply on</param>
        /// <returns>The design properties to apply</returns>
        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            // Width and height start as NaN, and NaN is the sign that no resource size was found.
            DesignPropertiesSet refDesignProperties = new DesignPropertiesSet();

            // specific design instructions for the map item being dropped
            double dWidth = Double.NaN;
            double dHeight = Double.NaN;

            // check if the item being dropped has a resource
            foreach (PropertyModel refProperty in refItemBeingAdded.Properties)
            {
                if (refProperty.Value is ResourcePropertyValueModel)
                {
                    // get the resource the item being dropped is using, if its design defines original size use it

                    IResourcesLibraryService refResourceLibrary = ServicesLocator.Resolve<IResourcesLibraryService>();
                    DesignResourceDefinition droppedItemResourceDefinition = refResourceLibrary.GetResourceByModel(((ResourcePropertyValueModel)refProperty.Value).Resource);

                    // A resource definition must exist and report a size other than Size.Empty
                    // before its original size is used.
                    if (droppedItemResourceDefinition != null && droppedItemResourceDefinition.OriginalSize != Size.Empty)
                    {
                        Size refOriginalSize = droppedItemResourceDefinition.OriginalSize;

                        dWidth = refOriginalSize.Width;
                        dHeight = droppedItemResourceDefinition.OriginalSize.Height;
                        // Scales down proportionally so that the larger side becomes 100. For
                        // example, 400 by 200 gives ratios of 0.25 and 0.5, and the smaller ratio
                        // 0.25 yields 100 by 50. Sizes of 100 or less are kept.
                        if (dWidth > 100 || dHeight > 100)
                        {
                            // size should not be greater than 100 pixels (for map view)
                            double dWidthRatio = 100 / dWidth;
                            double dHeightRatio = 100 / dHeight;
                            double ratio = Math.Min(dWidthRatio, dHeightRatio);
                            dWidth *= ratio;
                            dHeight *= ratio;
                        }
                    }
                }
            }

            // if resource (original) size found add to design retrieved from model design if any
            if (!Double.IsNaN(dWidth) && !Double.IsNaN(dHeight))
            {
                // Width and Height are written only when both were found, so an item without a
                // sized resource keeps its design size.
                refDesignProperties.SetExplicitPropertyValue("Width", dWidth);
                refDesignProperties.SetExplicitPropertyValue("Height", dHeight);
            }

            // specific design instructions
            return refDesignProperties;
        }

        public override ManipulationManagerAdornerController GetAdornerController()
        {
            // Returns a new map-specific adorner controller bound to this manager on each call.
            return new MapManipulationManagerAdornerController(this);
        }

        #endregion Advanced Stuff

        #region Dispose Method

        /// <summary>
        /// Release the CollectionManipulationManager.
        /// </summary>
        public override void Dispose()
        {
            // The handler is removed before base disposal, as a mirror of Initialize. A new
            // delegate to the same method and target compares equal, so the handler added at
            // initialization is detached.
            base.RemoveTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler(OnManipulatorIsSelectedChanged));
            base.Dispose();
        }

        #endregion Dispose Method

        #endregion Overriding
    }
}
