/*
 * Turns drops, moves between collections, offsets and screen rectangles into DesignPropertiesSet
 * values (Width and Height, and container X, Y and Orientation) for pinboard items, in container
 * coordinates with no view scaling. While IsActive is true, every child manipulator with a
 * scatter-view container is registered. Its rotated extent is kept as an axis-aligned box in
 * m_mapManipulatorToBoundingBox and copied into the visual guides service when one exists, and
 * requests for no alignment lines are counted. For a LayerModel, UpdateManipulationProcessor
 * switches to one static CartesianCollectionManipulationProcessor shared by every instance while
 * the selection spans layers. Initialize creates that processor on first use, and Dispose
 * unregisters from it.
 */
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extension.DotNet.Alignment;
using SellaNex.Composer.Extension.DotNet.Controls;
using SellaNex.Helpers;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.View;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Represents manipulation manager for pinboards.
    /// </summary>
    public class PinboardCollectionManipulationManager : CollectionManipulationManager, IAlignmentManipulationManager
    {
        #region Fields

        /// <summary>
        /// The manipulation processor shared by layers.
        /// </summary>
        private static CartesianCollectionManipulationProcessor s_refLayerManipulationProcessor;

        /// <summary>
        /// The visual guides management service.
        /// </summary>
        private IVisualGuidesManagementService m_refVisualGuidesManagementService;

        /// <summary>
        /// The line threshold.
        /// </summary>
        protected double m_refLineThreshold = 1.0;

        /// <summary>
        /// The manipulator to bounding box map.
        /// </summary>
        protected Dictionary<Manipulator, Rect> m_mapManipulatorToBoundingBox = new Dictionary<Manipulator, Rect>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PinboardCollectionManipulationManager"/> class.
        /// </summary>
        public PinboardCollectionManipulationManager()
            : base()
        {

        }

        #endregion

        #region Processing logic

        /// <summary>
        /// Called when the manipulator is selected changed.
        /// </summary>
        /// <param name="refSource">The source</param>
        /// <param name="refArgs">The event arguments.</param>
        protected void OnManipulatorIsSelectedChanged(IFWTreeViewModel refSource, ManipulatorIsSelectedChangedEventArgs refArgs)
        {
            // Selection changes move manipulators between the selected and unselected sets that
            // ComputeAlignmentLines compares, so a refresh is requested, but only while the
            // manager is active.
            if (IsActive)
            {
                RaiseAlignmentRefreshNeeded();
            }
        }

        /// <summary>
        /// Called when manipulator's no alignment lines has changed.
        /// </summary>
        protected void OnManipulatorNoAlignmentLinesChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            // The increment and decrement go through the ManipulatorsRequestingNoAlignmentLines
            // setter, so each step fires the refresh and the change notifications.
            if (args.NewValue)
            {
                ++ManipulatorsRequestingNoAlignmentLines;
            }
            else
            {
                --ManipulatorsRequestingNoAlignmentLines;
            }
        }

        /// <summary>
        /// Called when new manipulator added to collection while manipulation manager is active.
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected void OnIsActiveManipulatorItemAdded(object sender, Events.IFWGenericEventArgs<object> e)
        {
            // This handler is subscribed only while IsActive is true. A Param that is not a
            // Manipulator becomes null, and registration then does nothing.
            RegisterManipulatorForAlignment(e.Param as Manipulator);
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Called when new manipulator removed from collection while manipulation manager is active.
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected void OnIsActiveManipulatorItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            // Removal is the mirror of addition: the box, the guide entry, the subscriptions and
            // the count are all undone before the refresh.
            UnregisterManipulatorFromAlignment(e.Param as Manipulator);
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Called when scatter view container property changed.
        /// </summary>
        protected void OnScatterViewContainerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender is the container whose property changed.
            IFWContainerVM refScatterViewContainer = sender as IFWContainerVM;
            // Only the five geometry properties trigger a recompute of the box; every other
            // property is ignored.
            if (e.PropertyName == "X" || e.PropertyName == "Y" || e.PropertyName == "Width" || e.PropertyName == "Height" || e.PropertyName == "Orientation")
            {
                // m_mapChildrenToManipulator, a base field, maps a visual to its manipulator; a
                // visual with no entry is skipped.
                if (refScatterViewContainer.Visual != null && m_mapChildrenToManipulator.ContainsKey(refScatterViewContainer.Visual))
                {
                    VisualManipulator itVisualManipulator = m_mapChildrenToManipulator[refScatterViewContainer.Visual];
                    UpdateManipulatorBoundingBox(itVisualManipulator);
                }
            }
        }

        #endregion

        #region Associated processing (handlers for Manipulator)

        /// <summary>
        /// Called when is active changed.
        /// </summary>
        protected override void HandleIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            // Base activation handling runs before alignment registration.
            base.HandleIsActiveChanged(refOldValue, refNewValue);

            // On activation, every current manipulator is registered, and later additions and
            // removals are then followed through the list events.
            if (refNewValue)
            {
                foreach (Manipulator itManipulator in Manipulators)
                {
                    RegisterManipulatorForAlignment(itManipulator);
                }

                // Because the subscription happens after the loop, each existing manipulator is
                // registered only once, by the loop.
                Manipulators.ItemAdded += OnIsActiveManipulatorItemAdded;
                Manipulators.ItemRemoved += OnIsActiveManipulatorItemRemoved;
            }
            else
            {
                // On deactivation, every manipulator is unregistered and the list events are
                // dropped.
                foreach (Manipulator itManipulator in Manipulators)
                {
                    UnregisterManipulatorFromAlignment(itManipulator);
                }

                // Removing with a method group works because .NET delegates compare equal when
                // their target and method match.
                Manipulators.ItemAdded -= OnIsActiveManipulatorItemAdded;
                Manipulators.ItemRemoved -= OnIsActiveManipulatorItemRemoved;
            }
        }

        /// <summary>
        /// Called when manipulation processor changed.
        /// </summary>
        protected override void HandleManipulationProcessorChanged(ManipulationProcessor refOldValue, ManipulationProcessor refNewValue)
        {
            // Base handling is skipped when the processor being replaced is the shared layer
            // processor, so base code acting on an outgoing processor never runs on the instance
            // that other managers also use.
            if (refOldValue != null && refOldValue == s_refLayerManipulationProcessor)
            {
                return;
            }
            else
            {
                base.HandleManipulationProcessorChanged(refOldValue, refNewValue);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Registers specified manipulator for alignments.
        /// </summary>
        protected void RegisterManipulatorForAlignment(Manipulator refManipulator)
        {
            // Only VisualManipulator instances take part; other manipulators are ignored.
            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refVisual = (refManipulator as VisualManipulator).Visual;
                // Only scatter-view containers are tracked, so other visuals never get a box or a
                // guide entry.
                if (refVisual.ContainerInterface is IIFWScatterViewContainerFamily)
                {
                    // The subscription comes before the first box, so later moves and resizes keep
                    // the box current.
                    refVisual.ContainerInterface.PropertyChanged += OnScatterViewContainerPropertyChanged;

                    //register bounding box
                    UpdateManipulatorBoundingBox(refManipulator);
                }

                if (refManipulator is IAlignmentLinesControllerManipulator)
                {
                    // The current state is counted once here, and later changes go through
                    // OnManipulatorNoAlignmentLinesChanged.
                    if ((refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLines)
                    {
                        ++ManipulatorsRequestingNoAlignmentLines;
                    }

                    (refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLinesChanged += OnManipulatorNoAlignmentLinesChanged;
                }
            }
        }

        /// <summary>
        /// Unregisters specified manipulator from alignments.
        /// </summary>
        protected void UnregisterManipulatorFromAlignment(Manipulator refManipulator)
        {
            // This undoes RegisterManipulatorForAlignment step by step.
            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refVisual = (refManipulator as VisualManipulator).Visual;
                if (refVisual.ContainerInterface is IIFWScatterViewContainerFamily)
                {
                    refVisual.ContainerInterface.PropertyChanged -= OnScatterViewContainerPropertyChanged;

                    //unregister from bounding box
                    m_mapManipulatorToBoundingBox.Remove(refManipulator);

                    // Only the first guide entry whose Manipulator matches is removed.
                    if (m_refVisualGuidesManagementService != null)
                    {
                        object refItem = m_refVisualGuidesManagementService.Containables.Where(item => item is ContainableVisualManipulationInfos && (item as ContainableVisualManipulationInfos).Manipulator == refManipulator).FirstOrDefault();
                        if (refItem != null)
                        {
                            m_refVisualGuidesManagementService.Containables.Remove(refItem);
                        }
                    }

                    // A refresh is raised only when a scatter-view box was actually dropped.
                    RaiseAlignmentRefreshNeeded();
                }

                if (refManipulator is IAlignmentLinesControllerManipulator)
                {
                    if ((refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLines)
                    {
                        // Decrementing on the current value keeps the count right. Registered
                        // while false adds 0, switching to true adds 1, and unregistering while
                        // true subtracts 1, for a net change of 0.
                        --ManipulatorsRequestingNoAlignmentLines;
                    }

                    (refManipulator as IAlignmentLinesControllerManipulator).NoAlignmentLinesChanged -= OnManipulatorNoAlignmentLinesChanged;
                }
            }
        }

        /// <summary>
        /// Merges the container initializer properties of the item being added.
        /// </summary>
        private void ResetContainer(ContainableVisualModel refItemBeingAdded, DesignPropertiesSet refPropertiesSet)
        {
            // Assets are handled only when their Domain is set; the design library is then asked
            // for the scatter view's container initializer using the Domain Data as a string.
            if (refItemBeingAdded is AssetModel)
            {
                AbstractPlayerPerspectiveProviderVM refProvider = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;
                // A null provider or a null DesignLibrary skips the merge.
                if (refProvider != null && refProvider.DesignLibrary != null)
                {
                    if ((refItemBeingAdded as AssetModel).Domain != null)
                    {
                        IFWCollectionViewInfos refCollectionViewInfo = IFWCollectionViewInfos.GetInfosForType(typeof(IFWScatterViewCollectionViewVM));
                        if (refCollectionViewInfo != null)
                        {
                            IContainerInitializerDesignInfo refContainerInitializerDesignInfo = refProvider.DesignLibrary.GetAssetDesignInfoProperties<IContainerInitializerDesignInfo>((refItemBeingAdded as AssetModel).Domain.Data as string, refItemBeingAdded.Visual, refCollectionViewInfo.Name, null);
                            if (refContainerInitializerDesignInfo != null)
                            {
                                // The initializer's properties are merged into the set the caller
                                // returns.
                                refPropertiesSet.Merge(refContainerInitializerDesignInfo.PropertiesSet);
                            }
                        }
                    }
                }
            }
            else if (refItemBeingAdded is CollectionModel)
            {
                // Collections are looked up by their Visual under the scatter view's name; item
                // types other than AssetModel and CollectionModel get nothing.
                AbstractPlayerPerspectiveProviderVM refProvider = this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;
                if (refProvider != null && refProvider.DesignLibrary != null)
                {
                    IFWCollectionViewInfos refCollectionViewInfo = IFWCollectionViewInfos.GetInfosForType(typeof(IFWScatterViewCollectionViewVM));
                    if (refCollectionViewInfo != null)
                    {
                        IContainerInitializerDesignInfo refContainerInitializerDesignInfo = refProvider.DesignLibrary.GetCollectionDesignInfoProperties<IContainerInitializerDesignInfo>((refItemBeingAdded as CollectionModel).Visual, IFWCollectionViewInfos.GetInfosForType(typeof(IFWScatterViewCollectionViewVM)).Name, null);
                        if (refContainerInitializerDesignInfo != null)
                        {
                            refPropertiesSet.Merge(refContainerInitializerDesignInfo.PropertiesSet);
                        }
                    }
                }
            }
        }

        #endregion

        #region LineThreshold property

        /// <summary>
        /// Called when the threshold used to find alignment lines has changed.
        /// </summary>
        protected virtual void HandleLineThresholdChanged(double refOldValue, double refNewValue)
        {

        }

        /// <summary>
        /// Gets or sets the LineThreshold property value.
        /// </summary>
        public double LineThreshold
        {
            // The threshold starts at 1.0.
            get { return m_refLineThreshold; }
            set
            {
                double refLocLineThreshold = m_refLineThreshold;
                // Setting the current value does nothing. A real change runs the empty
                // HandleLineThresholdChanged hook, then PropertyChanged, then
                // LineThresholdChanged.
                if (m_refLineThreshold != value)
                {
                    m_refLineThreshold = value;
                    HandleLineThresholdChanged(refLocLineThreshold, m_refLineThreshold);
                    NotifyPropertyChanged("LineThreshold");
                    RaiseLineThresholdChanged(refLocLineThreshold, m_refLineThreshold);
                }
            }
        }

        /// <summary>
        /// Triggered when property LineThreshold changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> LineThresholdChanged;

        /// <summary>
        /// Raises event LineThresholdChanged
        /// </summary>
        protected void RaiseLineThresholdChanged(double refOldValue, double refNewValue)
        {
            // This guards against invoking a null delegate when nobody listens.
            if (LineThresholdChanged != null)
            {
                LineThresholdChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ManipulatorsRequestingNoAlignmentLines property

        /// <summary>
        /// Called when the number of manipulators with NoAlignment set to true changed.
        /// </summary>
        protected virtual void HandleManipulatorsRequestingNoAlignmentLinesChanged(int refOldValue, int refNewValue)
        {
            // Any change in the count can switch lines on or off, so every change triggers a
            // refresh.
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Gets or sets the value of ManipulatorsRequestingNoAlignmentLines property.
        /// </summary>
        public int ManipulatorsRequestingNoAlignmentLines
        {
            get { return m_refManipulatorsRequestingNoAlignmentLines; }
            set
            {
                int refLocManipulatorsRequestingNoAlignmentLines = m_refManipulatorsRequestingNoAlignmentLines;
                // A real change refreshes alignment first, then sends the property notification
                // and the typed event; setting the same value does nothing.
                if (m_refManipulatorsRequestingNoAlignmentLines != value)
                {
                    m_refManipulatorsRequestingNoAlignmentLines = value;
                    HandleManipulatorsRequestingNoAlignmentLinesChanged(refLocManipulatorsRequestingNoAlignmentLines, m_refManipulatorsRequestingNoAlignmentLines);
                    NotifyPropertyChanged("ManipulatorsRequestingNoAlignmentLines");
                    RaiseManipulatorsRequestingNoAlignmentLinesChanged(refLocManipulatorsRequestingNoAlignmentLines, m_refManipulatorsRequestingNoAlignmentLines);
                }
            }
        }
        /// <summary>
        /// The count starts at 0, which allows alignment lines.
        /// </summary>
        protected int m_refManipulatorsRequestingNoAlignmentLines;

        /// <summary>
        /// Triggered when property ManipulatorsRequestingNoAlignmentLines changed.
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<int> ManipulatorsRequestingNoAlignmentLinesChanged;

        /// <summary>
        /// Raises event ManipulatorsRequestingNoAlignmentLinesChanged
        /// </summary>
        protected void RaiseManipulatorsRequestingNoAlignmentLinesChanged(int refOldValue, int refNewValue)
        {
            if (ManipulatorsRequestingNoAlignmentLinesChanged != null)
            {
                ManipulatorsRequestingNoAlignmentLinesChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region AlignmentRefreshNeeded event

        /// <summary>
        /// Triggered when new alignment lines are available.
        /// </summary>
        public event System.EventHandler AlignmentRefreshNeeded;

        /// <summary>
        /// Raises the AlignmentRefreshNeeded event.
        /// </summary>
        protected void RaiseAlignmentRefreshNeeded()
        {
            // Listeners receive this manager as the sender and null in place of EventArgs.
            if (AlignmentRefreshNeeded != null)
            {
                AlignmentRefreshNeeded(this, null);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Items whose container is one of these names keep it when added; any other name makes
        /// ConfigureItemAdded* call ResetContainer.
        /// </summary>
        private string[] m_strContainerArray = new string[] { "Default", "Pin", "Static" };

        #endregion

        #region CollectionManipulationManager Members
        /// <summary>
        /// Layer models use the shared processor; every other model uses the base logic.
        /// </summary>
        protected override void UpdateManipulationProcessor()
        {
            if (Model is LayerModel)
            {
                // When the selection spans layers, this manager registers its selected visual
                // manipulators (by DesignComposite.IsSelected) with the shared processor and
                // adopts it. That processor exists only after some instance's Initialize has run.
                if (m_refSelectionService.IsSelectionSpreadOverLayers)
                {
                    List<VisualManipulator> refSelectedManipulators = Manipulators.OfType<VisualManipulator>().Where(item => item.DesignComposite.IsSelected).ToList();

                    s_refLayerManipulationProcessor.RegisterManipulationManager(this, refSelectedManipulators, true);
                    ManipulationProcessor = s_refLayerManipulationProcessor;
                }
                else
                {
                    // Otherwise the manager leaves the shared processor and has none of its own.
                    s_refLayerManipulationProcessor.UnregisterManipulationManager(this, true);
                    ManipulationProcessor = null;
                }
            }
            else
            {
                base.UpdateManipulationProcessor();
            }
        }

        /// <summary>
        /// Update manipulator bounding box.
        /// </summary>
        protected void UpdateManipulatorBoundingBox(Manipulator refManipulator)
        {
            // The old box and guide entry are removed first, so a failed computation leaves
            // neither behind.
            m_mapManipulatorToBoundingBox.Remove(refManipulator);

            //remove from visual guides
            if (m_refVisualGuidesManagementService != null)
            {
                object refItem = m_refVisualGuidesManagementService.Containables.Where(item => item is ContainableVisualManipulationInfos && (item as ContainableVisualManipulationInfos).Manipulator == refManipulator).FirstOrDefault();
                if (refItem != null)
                {
                    m_refVisualGuidesManagementService.Containables.Remove(refItem);
                }
            }

            if (refManipulator is VisualManipulator)
            {
                IFWContainableVisualVM refVisual = (refManipulator as VisualManipulator).Visual;
                if (refVisual.ContainerInterface is IIFWScatterViewContainerFamily)
                {
                    try
                    {
                        IIFWScatterViewContainerFamily refContainer = refVisual.ContainerInterface as IIFWScatterViewContainerFamily;

                        Matrix refTransform = Matrix.Identity;
                        // WPF's Matrix.RotateAt takes degrees and pivots on the container centre,
                        // so the corners turn around the item's own centre.
                        refTransform.RotateAt(refContainer.Orientation, refContainer.X, refContainer.Y);

                        // Container X and Y are the centre, so centre (100, 100) with size 40 by
                        // 20 gives corners from (80, 90) to (120, 110).
                        Point ptP1 = new Point(refContainer.X - refContainer.Width / 2, refContainer.Y - refContainer.Height / 2);
                        Point ptP2 = new Point(refContainer.X + refContainer.Width / 2, refContainer.Y - refContainer.Height / 2);
                        Point ptP3 = new Point(refContainer.X - refContainer.Width / 2, refContainer.Y + refContainer.Height / 2);
                        Point ptP4 = new Point(refContainer.X + refContainer.Width / 2, refContainer.Y + refContainer.Height / 2);

                        ptP1 = refTransform.Transform(ptP1);
                        ptP2 = refTransform.Transform(ptP2);
                        ptP3 = refTransform.Transform(ptP3);
                        ptP4 = refTransform.Transform(ptP4);

                        Point[] ptCorners = new Point[] { ptP1, ptP2, ptP3, ptP4 };

                        // The minimums start at Double.MaxValue and the maximums at
                        // Double.MinValue, the most negative double, so the first corner sets all
                        // four.
                        double dLeft = Double.MaxValue, dRight = Double.MinValue, dTop = Double.MaxValue, dBottom = Double.MinValue;
                        for (int i = 0; i != 4; i++)
                        {
                            dLeft = Math.Min(dLeft, ptCorners[i].X);
                            dRight = Math.Max(dRight, ptCorners[i].X);
                            dTop = Math.Min(dTop, ptCorners[i].Y);
                            dBottom = Math.Max(dBottom, ptCorners[i].Y);
                        }

                        // This is the axis-aligned box around the rotated corners; the 40 by 20
                        // example at 90 degrees becomes (90, 80) to (110, 120).
                        Rect rctBoundingBox = new Rect(new Point(dLeft, dTop), new Point(dRight, dBottom));

                        //register for alignment
                        m_mapManipulatorToBoundingBox[refManipulator] = rctBoundingBox;

                        if(m_refVisualGuidesManagementService != null)
                        {
                            // The guide entry holds the same box as the alignment map, so both
                            // views of the item stay in step.
                            m_refVisualGuidesManagementService.Containables.Add(new ContainableVisualManipulationInfos { Manipulator = refManipulator, BoundingBox = rctBoundingBox });
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // A refresh is raised on every call, even for manipulators that got no box.
            RaiseAlignmentRefreshNeeded();
        }

        /// <summary>
        /// Prepares the processor.
        /// </summary>
        /// <param name="lstManipulators">The list of selected manipulators</param>
        /// <returns>The new manipulation processor.</returns>
        protected override ManipulationProcessor PrepareManipulationProcessor(List<VisualManipulator> lstManipulators)
        {
            // Both ratios are 1.0, because pinboard coordinates are used without view scaling.
            return new CartesianCollectionManipulationProcessor(this, lstManipulators, 1.0, 1.0);
        }

        /// <summary>
        /// Initializes this instance from specified components.
        /// </summary>
        public override void Initialize(IIFWServicesLocator refServicesLocator, Scene.Plugin.Composer.SceneManipulationManagerVM refSceneManipulationManager, SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM refCollection)
        {
            // Base initialization runs first.
            base.Initialize(refServicesLocator, refSceneManipulationManager, refCollection);

            // The static processor is created once for all instances, using the services locator
            // of the first instance to initialize.
            if (s_refLayerManipulationProcessor == null)
            {
                s_refLayerManipulationProcessor = new CartesianCollectionManipulationProcessor(refServicesLocator, 1.0, 1.0);
            }

            // This handler is removed again in Dispose.
            AddTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler(OnManipulatorIsSelectedChanged));

            // The guides service is optional; without it, boxes are kept only in the local map.
            if (ServicesLocator != null && ServicesLocator.HasService<IVisualGuidesManagementService>())
            {
                m_refVisualGuidesManagementService = ServicesLocator.Resolve<IVisualGuidesManagementService>();
            }
        }
        #endregion
        #region IAlignmentManipulationManager Members

        public void ComputeAlignmentLines(double dLineThreshold, List<HorizontalAlignmentLineVM> lstHorizontalAlignmentLines, List<VerticalAlignmentLineVM> lstVerticalAlignmentLines)
        {
            // Each list is capped at this many lines.
            const int nMaxLines = 40;

            // Both lists are cleared first, so they come back empty while any manipulator requests
            // no lines.
            lstHorizontalAlignmentLines.Clear();
            lstVerticalAlignmentLines.Clear();

            if (ManipulatorsRequestingNoAlignmentLines == 0)
            {
                // "Static" means selected manipulators with a box, and "dynamic" means every other
                // manipulator with a box; each static one is compared with every dynamic one.
                IEnumerable<Manipulator> refStaticManipulators = Manipulators.Where(item => (item is ISelectableManipulator) && (item as ISelectableManipulator).IsSelected && m_mapManipulatorToBoundingBox.ContainsKey(item));
                IEnumerable<Manipulator> refDynamicManipulators = Manipulators.Where(item => !(item is ISelectableManipulator && (item as ISelectableManipulator).IsSelected) && m_mapManipulatorToBoundingBox.ContainsKey(item));

                foreach (Manipulator refStaticManipulator in refStaticManipulators)
                {
                    Rect refStaticBoundingBox = m_mapManipulatorToBoundingBox[refStaticManipulator];

                    // These are the left, centre and right x positions, and below them the top,
                    // centre and bottom y positions.
                    double[] arrStaticVerticalPositions = { refStaticBoundingBox.Left, (refStaticBoundingBox.Left + refStaticBoundingBox.Right) / 2, refStaticBoundingBox.Right };
                    double[] arrStaticHorizontalPositions = { refStaticBoundingBox.Top, (refStaticBoundingBox.Top + refStaticBoundingBox.Bottom) / 2, refStaticBoundingBox.Bottom };

                    foreach (Manipulator refDynamicManipulator in refDynamicManipulators)
                    {
                        Rect refDynamicBoundingBox = m_mapManipulatorToBoundingBox[refDynamicManipulator];

                        double[] arrDynamicVerticalPositions = { refDynamicBoundingBox.Left, (refDynamicBoundingBox.Left + refDynamicBoundingBox.Right) / 2, refDynamicBoundingBox.Right };
                        double[] arrDynamicHorizontalPositions = { refDynamicBoundingBox.Top, (refDynamicBoundingBox.Top + refDynamicBoundingBox.Bottom) / 2, refDynamicBoundingBox.Bottom };

                        // Each axis gets nine position pairs: every dynamic position i against
                        // every static position j.
                        for (int i = 0; i != 3; i++)
                        {
                            for (int j = 0; j != 3; j++)
                            {
                                if (lstVerticalAlignmentLines.Count < nMaxLines)
                                {
                                    //compute vertical lines
                                    double dDistance = arrDynamicVerticalPositions[i] - arrStaticVerticalPositions[j];
                                    // A line appears within half the threshold. With threshold 4,
                                    // a static left of 100 and a dynamic right of 101.5 differ by
                                    // 1.5, which is within 2.
                                    if (Math.Abs(dDistance) <= dLineThreshold / 2.0)
                                    {
                                        VerticalAlignmentLineVM refVerticalAlignmentLine = new VerticalAlignmentLineVM();

                                        // The line sits at the dynamic x and runs from the smaller
                                        // top to the larger bottom of the two boxes.
                                        refVerticalAlignmentLine.HorizontalPosition = arrDynamicVerticalPositions[i];
                                        refVerticalAlignmentLine.VerticalLineStart = Math.Min(arrDynamicHorizontalPositions[0], arrStaticHorizontalPositions[0]);
                                        refVerticalAlignmentLine.VerticalLineEnd = Math.Max(arrDynamicHorizontalPositions[2], arrStaticHorizontalPositions[2]);

                                        // Reference marks the dynamic box's vertical centre on the
                                        // line; Target marks the static position j at the static
                                        // box's vertical centre.
                                        refVerticalAlignmentLine.Reference = new Point(refVerticalAlignmentLine.HorizontalPosition, arrDynamicHorizontalPositions[1]);
                                        refVerticalAlignmentLine.Target = new Point(arrStaticVerticalPositions[j], arrStaticHorizontalPositions[1]);

                                        lstVerticalAlignmentLines.Add(refVerticalAlignmentLine);
                                    }
                                }

                                // Horizontal checks are independent, so a single pair can add
                                // lines of both kinds.
                                if (lstHorizontalAlignmentLines.Count < nMaxLines)
                                {
                                    //compute horizontal lines
                                    double dDistance = arrDynamicHorizontalPositions[i] - arrStaticHorizontalPositions[j];
                                    if (Math.Abs(dDistance) <= dLineThreshold / 2.0)
                                    {
                                        HorizontalAlignmentLineVM refHorizontalAlignmentLine = new HorizontalAlignmentLineVM();

                                        refHorizontalAlignmentLine.VerticalPosition = arrDynamicHorizontalPositions[i];
                                        refHorizontalAlignmentLine.HorizontalLineStart = Math.Min(arrDynamicVerticalPositions[0], arrStaticVerticalPositions[0]);
                                        refHorizontalAlignmentLine.HorizontalLineEnd = Math.Max(arrDynamicVerticalPositions[2], arrStaticVerticalPositions[2]);

                                        refHorizontalAlignmentLine.Reference = new Point(arrDynamicVerticalPositions[1], refHorizontalAlignmentLine.VerticalPosition);
                                        refHorizontalAlignmentLine.Target = new Point(arrStaticVerticalPositions[1], arrStaticHorizontalPositions[j]);

                                        lstHorizontalAlignmentLines.Add(refHorizontalAlignmentLine);
                                    }
                                }
                            }
                        }

                        // Each list stops at nMaxLines on its own; once both are full, the
                        // remaining pairs are skipped.
                        if (lstVerticalAlignmentLines.Count >= nMaxLines && lstHorizontalAlignmentLines.Count >= nMaxLines)
                        {
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region ICollectionManipulationManager Members

        public override bool SupportsDrop()
        {
            // Drop support is always reported.
            return true;
        }

        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            // Each nullable stays null when the transform step throws, and only the computed
            // values are written.
            DesignPropertiesSet refResult = new DesignPropertiesSet();

            double? refWidth = null;
            double? refHeight = null;
            double? refAreaCenterX = null;
            double? refAreaCenterY = null;
            double? refAreaAngle = null;
            // The composite is obtained under the tag PbCoMM_CnScReTC and released with it before
            // returning.
            DesignLocalCollectionVM refTempAsset = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(Collection.Model, "PbCoMM_CnScReTC") as DesignLocalCollectionVM;

            try
            {
                FrameworkElement refThisElement = Collection.VisualControl as FrameworkElement;

                //find the root
                ScreenControl refScreenControl = IFWVisualHelper.FindAncestor<ScreenControl>(refThisElement);

                //compute corners
                GeneralTransform invTransform = refScreenControl.TransformToDescendant(refThisElement);
                // Screen-rectangle corners are mapped into the collection control's space; a
                // missing ScreenControl ancestor throws and leaves every value null.
                Point refTopLeft = invTransform.Transform(rctScreenRectangle.TopLeft);
                Point refBottomLeft = invTransform.Transform(rctScreenRectangle.BottomLeft);
                Point refTopRight = invTransform.Transform(rctScreenRectangle.TopRight);
                // The unrotated top edge of the screen rectangle is the reference vector for the
                // angle.
                Vector refPlayerRef = new Vector(rctScreenRectangle.Width, 0);
                Vector refWidthVec = refTopRight - refTopLeft;
                Vector refHeightVec = refBottomLeft - refTopLeft;
                

                // Edge lengths give the size, so an unrotated 100 by 50 rectangle under an
                // identity transform gives Width 100 and Height 50.
                refWidth = refWidthVec.Length;
                refHeight = refHeightVec.Length;
                // The midpoint of the bottom-left to top-right diagonal is the centre even when
                // the rectangle is rotated.
                refAreaCenterX = (refBottomLeft.X + refTopRight.X) / 2;
                refAreaCenterY = (refBottomLeft.Y + refTopRight.Y) / 2;
                // The signed angle in degrees between the reference edge and the mapped top edge.
                refAreaAngle = Vector.AngleBetween(refPlayerRef, refWidthVec);

            }
            catch (Exception)
            {

            }

            if (refWidth != null && refHeight != null)
            {
                refResult.SetExplicitPropertyValue("Width", Math.Round(refWidth.Value));
                refResult.SetExplicitPropertyValue("Height", Math.Round(refHeight.Value));
            }

            if (refAreaCenterX != null && refAreaCenterY != null)
            {
                refResult.SetExplicitPropertyValue("X", "Container", Math.Round(refAreaCenterX.Value));
                refResult.SetExplicitPropertyValue("Y", "Container", Math.Round(refAreaCenterY.Value));
            }

            if (refAreaAngle != null)
            {
                // The cast truncates toward zero, so 29.7 becomes 29.
                refResult.SetExplicitPropertyValue("Orientation", "Container", (int)refAreaAngle.Value);
            }


            // The reference is released whether or not the transform failed.
            refTempAsset.RemoveReference("PbCoMM_CnScReTC");

            return refResult;
        }

        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            // Returns an empty set when the services locator or the item is missing.
            DesignPropertiesSet refResult = new DesignPropertiesSet();

            if (ServicesLocator != null && refItemBeingAdded != null)
            {
                double dMultiplierWidth = 10.0;
                double dMultiplierHeight = 10.0;

                if (ViewControl != null && ViewControl is FrameworkElement)
                {
                    // The view centre is used only for an item without an X property, so a view
                    // 800 wide gives X 400; an existing X is kept.
                    if (refItemBeingAdded == null || (refItemBeingAdded.Properties != null && refItemBeingAdded.Properties.Where((PropertyModel x) => x.Name == "X").FirstOrDefault() == null))
                    {
                        refResult.SetExplicitPropertyValue("X", "Container", Math.Round((ViewControl as FrameworkElement).ActualWidth / 2.0));
                    }

                    if (refItemBeingAdded == null || (refItemBeingAdded.Properties != null && refItemBeingAdded.Properties.Where((PropertyModel x) => x.Name == "Y").FirstOrDefault() == null))
                    {
                        refResult.SetExplicitPropertyValue("Y", "Container", Math.Round((ViewControl as FrameworkElement).ActualHeight / 2.0));
                    }
                }
                else
                {
                    // Without a view, items are staggered by 10 per existing item, so 3 realized
                    // items put the new one at (30, 30).
                    int nCount = Collection != null ? Collection.RealizedItems.Count() : Model.Providers.Count();
                    refResult.SetExplicitPropertyValue("X", "Container", nCount * dMultiplierWidth);
                    refResult.SetExplicitPropertyValue("Y", "Container", nCount * dMultiplierHeight);
                }

                // The container is reset when its name is not in m_strContainerArray, or when it
                // is Default and the item either has no previous collection or came from a
                // non-scatter view. So a Default item moved from a carousel is reset, while one
                // from another scatter view keeps its container.
                if (m_strContainerArray != null && refItemBeingAdded.Container != null && (!m_strContainerArray.Contains(refItemBeingAdded.Container)
                    || (refItemBeingAdded.Container == "Default" && refPreviousCollectionParent != null && !(refPreviousCollectionParent.CollectionView is IFWScatterViewCollectionViewVM)
                    || (refItemBeingAdded.Container == "Default" && refPreviousCollectionParent == null))))
                {
                    ResetContainer(refItemBeingAdded, refResult);
                }
            }

            return refResult;
        }

        public override DesignPropertiesSet ConfigureItemMovedFromCollection(CollectionVM refSourceCollection, ContainableVisualModel refItemBeingAdded)
        {
            // The result stays empty unless every guard below passes.
            DesignPropertiesSet refResult = new DesignPropertiesSet();

            if (ServicesLocator != null && Collection != null && Collection.Model != null && refSourceCollection != null && refSourceCollection.Model != null && refItemBeingAdded != null && ServicesLocator.HasService<IDesignCompositeManager>())
            {
                double? refWidth = null;
                double? refHeight = null;
                double? refAreaCenterX = null;
                double? refAreaCenterY = null;
                double? refAreaAngle = null;

                SceneControl sceneControl = ServicesLocator.Resolve<IVisualConfigurationService>() as SceneControl;
                // Three composites are obtained under the tags _1, _2 and _3; each is released at
                // the end of the block that validated it.
                DesignLocalCompositeVM refDesignLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refItemBeingAdded, "PbCoMM_CnItMvFrCo_1");
                if (refDesignLocalComposite != null && refDesignLocalComposite.Definition is DesignLocalCompositeDefinitionVM)
                {
                    DesignLocalCollectionVM refDesignLocalCollection = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(Collection.Model, "PbCoMM_CnItMvFrCo_2") as DesignLocalCollectionVM;
                    if (refDesignLocalCollection != null && refDesignLocalCollection.Definition is DesignLocalCollectionDefinitionVM)
                    {
                        DesignLocalCompositeVM refDesignLocalCompositeOfItemProvider = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refSourceCollection.Model, "PbCoMM_CnItMvFrCo_3");
                        if (refDesignLocalCompositeOfItemProvider != null && refDesignLocalCompositeOfItemProvider.Definition is DesignLocalCollectionDefinitionVM)
                        {
                            try
                            {
                                // Width and height start at 0 and are replaced only when both Item
                                // width and Item height exist, so a missing one still writes 0 by
                                // 0.
                                if (refSourceCollection.CollectionView is IFWAssetFlowCollectionViewVM || refSourceCollection.CollectionView is IFWAssetGridCollectionViewVM || refSourceCollection.CollectionView is IFWCarouselCollectionViewVM)
                                {
                                    refWidth = 0;
                                    refHeight = 0;
                                    DesignPropertyVM refItemWidthProperty = refDesignLocalCompositeOfItemProvider.GetProperty("Item width");
                                    DesignPropertyVM refItemHeightProperty = refDesignLocalCompositeOfItemProvider.GetProperty("Item height");
                                    if (refItemWidthProperty != null && refItemHeightProperty != null)
                                    {
                                        refWidth = (double)refItemWidthProperty.CurrentValue;
                                        refHeight = (double)refItemHeightProperty.CurrentValue;
                                    }
                                }
                                else if (refSourceCollection.CollectionView is IFWKenBurnsSlideShowCollectionViewVM || refSourceCollection.CollectionView is IFWSlideShowCollectionViewVM)
                                {
                                    // Missing Width or Height properties leave the size null.
                                    DesignPropertyVM refDesignPropertyWidth = refDesignLocalCompositeOfItemProvider.GetProperty("Width");
                                    DesignPropertyVM refDesignPropertyHeight = refDesignLocalCompositeOfItemProvider.GetProperty("Height");
                                    if (refDesignPropertyWidth != null && refDesignPropertyHeight != null)
                                    {
                                        refWidth = (double)refDesignPropertyWidth.CurrentValue;
                                        refHeight = (double)refDesignPropertyHeight.CurrentValue;
                                    }
                                }
                                else if (refSourceCollection.CollectionView is IFWGroupCollectionViewVM || refSourceCollection.CollectionView is IFWScatterViewCollectionViewVM)
                                {
                                    // sceneControl is the visual configuration service cast to
                                    // SceneControl; its manipulation manager finds the manipulator
                                    // for the moved item.
                                    VisualManipulator refVisualManipulator = sceneControl.SceneManipulationManager.GetAssociatedManipulator(refDesignLocalComposite as DesignLocalVisualVM);
                                    if (refVisualManipulator != null)
                                    {
                                        FrameworkElement refItemProviderControl = refVisualManipulator.Visual.VisualControl as FrameworkElement;
                                        // The item's local corners are mapped straight into this
                                        // collection's visual control, with no resize panel and no
                                        // scale.
                                        GeneralTransform refPositionInTransform = refItemProviderControl.TransformToVisual(Collection.VisualControl as FrameworkElement);
                                        Point refPositionTopLeft = refPositionInTransform.Transform(new Point(0, 0));
                                        Point refPositionBottomLeft = refPositionInTransform.Transform(new Point(0, refItemProviderControl.ActualHeight));
                                        Point refPositionTopRight = refPositionInTransform.Transform(new Point(refItemProviderControl.ActualWidth, 0));

                                        // A hidden control yields only the centre; width, height
                                        // and angle stay null.
                                        if (refItemProviderControl.IsVisible)
                                        {
                                            Vector refRefVector = new Vector(refItemProviderControl.ActualWidth, 0);
                                            Vector refWidthVector = refPositionTopRight - refPositionTopLeft;
                                            Vector refHeightVector = refPositionBottomLeft - refPositionTopLeft;

                                            refWidth = refWidthVector.Length;
                                            refHeight = refHeightVector.Length;

                                            refAreaCenterX = (refPositionBottomLeft.X + refPositionTopRight.X) / 2;
                                            refAreaCenterY = (refPositionBottomLeft.Y + refPositionTopRight.Y) / 2;
                                            refAreaAngle = Vector.AngleBetween(refRefVector, refWidthVector);
                                        }
                                        else
                                        {
                                            refAreaCenterX = (refPositionBottomLeft.X + refPositionTopRight.X) / 2;
                                            refAreaCenterY = (refPositionBottomLeft.Y + refPositionTopRight.Y) / 2;
                                        }
                                    }
                                    else if (refSourceCollection.CollectionView != null && refSourceCollection.CollectionView is IIFWFocusableViewVM && (refSourceCollection.CollectionView as IIFWFocusableViewVM).ViewControl is IIFWEntity3DProvider)
                                    {
                                        // With no manipulator but a source view that supplies 3D
                                        // entities, the size comes from the 3D control found by
                                        // the composite's name.
                                        IFWControl3D refControl3D = ((refSourceCollection.CollectionView as IIFWFocusableViewVM).ViewControl as IIFWEntity3DProvider).FindControlFromName(refDesignLocalComposite.Name);
                                        // The size is converted to pixels and floored at 50, so
                                        // SizeX 0.2 at 100 pixels per unit gives 20, which is
                                        // written as 50.
                                        refWidth = Math.Max(50, refControl3D.SizeX * refControl3D.PixelsPer3dUnit);
                                        refHeight = Math.Max(50, refControl3D.SizeY * refControl3D.PixelsPer3dUnit);
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }

                            // The base properties are merged first, and the measured values below
                            // are written without any view scaling.
                            refResult.Merge(base.ConfigureItemMovedFromCollection(refSourceCollection, refItemBeingAdded));

                            if (refWidth != null && refHeight != null)
                            {
                                refResult.SetExplicitPropertyValue("Width", Math.Round(refWidth.Value));
                                refResult.SetExplicitPropertyValue("Height", Math.Round(refHeight.Value));
                            }

                            if (refAreaCenterX != null && refAreaCenterY != null)
                            {
                                refResult.SetExplicitPropertyValue("X", "Container", Math.Round(refAreaCenterX.Value));
                                refResult.SetExplicitPropertyValue("Y", "Container", Math.Round(refAreaCenterY.Value));
                            }

                            if (refAreaAngle != null)
                            {
                                refResult.SetExplicitPropertyValue("Orientation", "Container", (int)refAreaAngle.Value);
                            }

                            // This releases _3; _2 and _1 follow in reverse order.
                            refDesignLocalCompositeOfItemProvider.RemoveReference("PbCoMM_CnItMvFrCo_3");
                        }

                        refDesignLocalCollection.RemoveReference("PbCoMM_CnItMvFrCo_2");
                    }

                    refDesignLocalComposite.RemoveReference("PbCoMM_CnItMvFrCo_1");
                }
            }

            return refResult;
        }

        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            // The drop point is rounded and used as is, with no clamping to the pinboard's area.
            DesignPropertiesSet refResult = new DesignPropertiesSet();

            refResult.SetExplicitPropertyValue("X", "Container", Math.Round(ptAddingPosition.X));
            refResult.SetExplicitPropertyValue("Y", "Container", Math.Round(ptAddingPosition.Y));

            // A container name outside m_strContainerArray has its initializer properties merged.
            if (m_strContainerArray != null && refItemBeingAdded.Container != null && !m_strContainerArray.Contains(refItemBeingAdded.Container))
            {
                ResetContainer(refItemBeingAdded, refResult);
            }

            return refResult;
        }

        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refItemBeingAdded)
        {
            // null means that no resource size has been found; the last resource property with a
            // known size wins.
            DesignPropertiesSet refPropertiesSet = new DesignPropertiesSet();

            double? dWidth = null;
            double? dHeight = null;
            foreach (PropertyModel refPropertyModel in refItemBeingAdded.Properties)
            {
                if (refPropertyModel.Value is ResourcePropertyValueModel)
                {
                    IResourcesLibraryService service = ServicesLocator.Resolve<IResourcesLibraryService>();
                    DesignResourceDefinition defRes = service.GetResourceByModel((refPropertyModel.Value as ResourcePropertyValueModel).Resource);
                    if (defRes != null && defRes.OriginalSize != System.Windows.Size.Empty)
                    {
                        dWidth = defRes.OriginalSize.Width;
                        dHeight = defRes.OriginalSize.Height;

                        if (ViewControl != null && ViewControl is FrameworkElement)
                        {
                            // The size is shrunk to fit and keeps its aspect ratio: 2000 by 1000
                            // in an 800 by 600 view gives ratios 0.4 and 0.6, so 800 by 400.
                            if (dWidth > (ViewControl as FrameworkElement).ActualWidth || dHeight > (ViewControl as FrameworkElement).ActualHeight)
                            {
                                double dWidthRatio = (ViewControl as FrameworkElement).ActualWidth / dWidth.Value;
                                double dHeightRatio = (ViewControl as FrameworkElement).ActualHeight / dHeight.Value;
                                double dRatio = Math.Min(dWidthRatio, dHeightRatio);

                                dWidth = dWidth * dRatio;
                                dHeight = dHeight * dRatio;
                            }
                        }
                    }
                }
            }

            if (dWidth != null && dHeight != null)
            {
                PropertyModel refWidthPropertyModel = refItemBeingAdded.Properties.Where((PropertyModel element) => element.Name == "Width" && element.Type == PartEnumType.Design).FirstOrDefault();
                PropertyModel refHeigthPropertyModel = refItemBeingAdded.Properties.Where((PropertyModel element) => element.Name == "Height" && element.Type == PartEnumType.Design).FirstOrDefault();
                // Sizes are written only when the item has no Design-type Width or Height
                // property.
                if (refWidthPropertyModel == null && refHeigthPropertyModel == null)
                {
                    refPropertiesSet.SetExplicitPropertyValue("Width", Math.Round(dWidth.Value));
                    refPropertiesSet.SetExplicitPropertyValue("Height", Math.Round(dHeight.Value));
                }
            }
            else
            {
                PropertyModel refWidthPropertyModel = refItemBeingAdded.Properties.Where((PropertyModel element) => element.Name == "Width" && element.Type == PartEnumType.Design).FirstOrDefault();
                PropertyModel refHeigthPropertyModel = refItemBeingAdded.Properties.Where((PropertyModel element) => element.Name == "Height" && element.Type == PartEnumType.Design).FirstOrDefault();
                // Without a resource size, the fixed default is used under the same condition.
                if (refWidthPropertyModel == null && refHeigthPropertyModel == null)
                {
                    refPropertiesSet.SetExplicitPropertyValue("Width", 390.0);
                    refPropertiesSet.SetExplicitPropertyValue("Height", 292.0);
                }
            }

            return refPropertiesSet;
        }

        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            DesignPropertiesSet refResult = new DesignPropertiesSet();

            // Without a collection control, the set stays empty and no composite is requested.
            if (Collection != null && Collection.VisualControl != null)
            {
                DesignLocalCompositeVM refDesignLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refItem, "PbCoMM_CnItWiOf");
                if (refDesignLocalComposite != null && refDesignLocalComposite.Definition != null && refDesignLocalComposite.Definition is DesignLocalCompositeDefinitionVM)
                {
                    DesignLocalCompositeDefinitionVM refDesignLocalCompositeDefinition = refDesignLocalComposite.Definition as DesignLocalCompositeDefinitionVM;
                    // The ScreenControl is found from the item's own control, not from the
                    // collection's.
                    FrameworkElement refDefinition = (refDesignLocalCompositeDefinition.RuntimeInstanceId as IFWVisualVM).VisualControl as FrameworkElement;

                    //find the root
                    ScreenControl refScreenControl = IFWVisualHelper.FindAncestor<ScreenControl>(refDefinition);

                    //check definition and container
                    if (refScreenControl != null)
                    {
                        // TransformToAncestor maps collection space to screen space and its
                        // Inverse maps back, so the offset is applied in screen space. Under
                        // identity transforms, position (100, 50) plus offset (5, -5) gives X 105
                        // and Y 45.
                        GeneralTransform invTransform = (Collection.VisualControl as FrameworkElement).TransformToAncestor(refScreenControl);
                        GeneralTransform refTransform = invTransform.Inverse;
                        Point refNewPosition = invTransform.Transform(new Point(((refDesignLocalCompositeDefinition.RuntimeInstanceId as IFWContainableVisualVM).ContainerInterface as IIFWScatterViewContainerFamily).X, ((refDesignLocalCompositeDefinition.RuntimeInstanceId as IFWContainableVisualVM).ContainerInterface as IIFWScatterViewContainerFamily).Y));
                        refNewPosition.X = refNewPosition.X + ptOffset.X;
                        refNewPosition.Y = refNewPosition.Y + ptOffset.Y;
                        refNewPosition = refTransform.Transform(refNewPosition);

                        // Positions are rounded to whole units.
                        refResult.SetExplicitPropertyValue("X", "Container", Math.Round(refNewPosition.X));
                        refResult.SetExplicitPropertyValue("Y", "Container", Math.Round(refNewPosition.Y));
                    }
                }

                // The reference is released whenever the collection control exists and the
                // composite lookup above found one.
                if (refDesignLocalComposite != null)
                {
                    refDesignLocalComposite.RemoveReference("PbCoMM_CnItWiOf");
                }
            }

            return refResult;
        }

        public override ManipulationManagerAdornerController GetAdornerController()
        {
            CollectionManipulationManagerAdornerController refCntlr = null;

            // Layer and non-layer models both get a controller built with
            // CollectionAlignementControl and true.
            if (Model is LayerModel)
            {
                refCntlr = new CollectionManipulationManagerAdornerController(this, typeof(CollectionAlignementControl), true);
            }
            else
            {
                refCntlr = new CollectionManipulationManagerAdornerController(this, typeof(CollectionAlignementControl), true);
            }

            return refCntlr;
        }

        public override void Dispose()
        {
            // The manager first leaves the shared layer processor (false flag), then drops the
            // selection handler, then runs base disposal. This relies on the shared processor that
            // Initialize created.
            s_refLayerManipulationProcessor.UnregisterManipulationManager(this, false);

            RemoveTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler(OnManipulatorIsSelectedChanged));

            base.Dispose();
        }
        #endregion
    }
}
