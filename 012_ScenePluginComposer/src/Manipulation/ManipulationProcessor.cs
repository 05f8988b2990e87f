/*
 * Coordinates move, resize and rotate gestures over a set of selected visual items that belong to
 * one or more registered collection manipulation managers. Registering a manager hooks its
 * started, intended and completed tree events, and these drive StartManipulation,
 * ExecuteManipulationIntent and StopManipulation; each of these dispatches on the intent's runtime
 * type to virtual overloads that subclasses fill in. Per-item ManipulationInfos are built by the
 * overridable PrepareManipulationInfo and split into manipulated and idle lists. The manipulated
 * ones give the combined initial bounding box. The idle ones, together with the view's edges and
 * guide lines, give the snap positions.
 */
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Helpers;

namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Subclasses supply the per-item infos and the gesture-specific overloads. The base handles
    /// registration, bookkeeping, snap positions and the undo and property sequencing around each
    /// gesture.
    /// </summary>
    public abstract class ManipulationProcessor : IFWTreeViewModel
    {
        /// <summary>
        /// Starts as the empty default Rect (all zero). It holds a real value only after
        /// UpdateInitialBoundingBox has run over the manipulated infos.
        /// </summary>
        protected Rect m_refInitialBoundingBox = default(Rect);
        public Rect InitialBoundingBox
        {
            get
            {
                return m_refInitialBoundingBox;
            }
            set
            {
                Rect refOld = m_refInitialBoundingBox;
                // Rect compares by value, so assigning an equal box raises nothing.
                if (m_refInitialBoundingBox != value)
                {
                    m_refInitialBoundingBox = value;
                    NotifyPropertyChanged("InitialBoundingBox");
                    HandleInitialBoundingBoxChanged(refOld, m_refInitialBoundingBox);
                    RaiseInitialBoundingBoxChanged(refOld, m_refInitialBoundingBox);
                }
            }
        }

        #region INGER_FUNCTION

        protected void HandleInitialBoundingBoxChanged(Rect refOldValue, Rect refNewValue)
        {
        }

        #endregion //INGER_FUNCTION

        #region Event INGER_INITIAL_BOUNDING_BOX_CHANGED

        public event IFWPropertyChangedEventHandler<Rect> InitialBoundingBoxChanged;

        protected void RaiseInitialBoundingBoxChanged(Rect refOldValue, Rect refNewValue)
        {
            // Copying the delegate to a local before the null check means a handler unsubscribing
            // on another thread between the check and the call cannot cause a null invocation.
            IFWPropertyChangedEventHandler<Rect> refs = InitialBoundingBoxChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<Rect>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_INITIAL_BOUNDING_BOX_CHANGED

        protected Transform m_refCurrentTransform;
        /// <summary>
        /// Reset to Transform.Identity whenever the initial box is recomputed, so it is meant to be
        /// read relative to InitialBoundingBox.
        /// </summary>
        public Transform CurrentTransform
        {
            get
            {
                return m_refCurrentTransform;
            }
            set
            {
                Transform refOld = m_refCurrentTransform;
                // Transform has no value equality, so this is a reference comparison. Two distinct
                // but identical transforms still count as a change.
                if (m_refCurrentTransform != value)
                {
                    m_refCurrentTransform = value;
                    NotifyPropertyChanged("CurrentTransform");
                    HandleCurrentTransformChanged(refOld, m_refCurrentTransform);
                    RaiseCurrentTransformChanged(refOld, m_refCurrentTransform);
                }
            }
        }

        #region INGER_FUNCTION

        protected void HandleCurrentTransformChanged(Transform refOldValue, Transform refNewValue)
        {
        }

        #endregion //INGER_FUNCTION

        #region Event INGER_CURRENT_TRANSFORM_CHANGED

        public event IFWPropertyChangedEventHandler<Transform> CurrentTransformChanged;

        protected void RaiseCurrentTransformChanged(Transform refOldValue, Transform refNewValue)
        {
            IFWPropertyChangedEventHandler<Transform> refs = CurrentTransformChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<Transform>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_CURRENT_TRANSFORM_CHANGED

        /// <summary>
        /// Maps each registered manager to the set of its manipulators that are selected for
        /// manipulation. RegisterManipulationManager stores true for each one, and only key
        /// presence is ever read (in UpdateManipulationInfos). A manipulator of a manager that is
        /// not in that manager's inner set becomes idle.
        /// </summary>
        protected Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> m_refManipulationManagers;
        public Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> ManipulationManagers
        {
            get
            {
                return m_refManipulationManagers;
            }
            set
            {
                Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refOld = m_refManipulationManagers;
                // Reference comparison: adding to or removing from the existing dictionary, as
                // Register and Unregister do, never reaches this setter's notifications.
                if (m_refManipulationManagers != value)
                {
                    m_refManipulationManagers = value;
                    NotifyPropertyChanged("ManipulationManagers");
                    HandleManipulationManagersChanged(refOld, m_refManipulationManagers);
                    RaiseManipulationManagersChanged(refOld, m_refManipulationManagers);
                }
            }
        }

        #region Event INGER_MANIPULATION_MANAGERS_CHANGED

        public event IFWPropertyChangedEventHandler<Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>>> ManipulationManagersChanged;

        protected void RaiseManipulationManagersChanged(Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refOldValue, Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refNewValue)
        {
            IFWPropertyChangedEventHandler<Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>>> refs = ManipulationManagersChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>>>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_MANIPULATION_MANAGERS_CHANGED

        /// <summary>
        /// Infos for items of registered managers that are not selected. Their boxes are only used
        /// as snap targets in UpdateMagnetismPositions.
        /// </summary>
        protected List<ManipulationInfos> m_refIdleManipulationInfos = new List<ManipulationInfos>();
        public List<ManipulationInfos> IdleManipulationInfos
        {
            get
            {
                return m_refIdleManipulationInfos;
            }
            set
            {
                List<ManipulationInfos> refOld = m_refIdleManipulationInfos;
                // Mutating the list in place, as ClearManipulationInfos and
                // UpdateManipulationInfos do, raises neither NotifyPropertyChanged nor the typed
                // event. Only assigning a different list instance does.
                if (m_refIdleManipulationInfos != value)
                {
                    m_refIdleManipulationInfos = value;
                    NotifyPropertyChanged("IdleManipulationInfos");
                    RaiseIdleManipulationInfosChanged(refOld, m_refIdleManipulationInfos);
                }
            }
        }

        #region Event INGER_IDLE_MANIPULATION_INFOS_CHANGED

        public event IFWPropertyChangedEventHandler<List<ManipulationInfos>> IdleManipulationInfosChanged;

        protected void RaiseIdleManipulationInfosChanged(List<ManipulationInfos> refOldValue, List<ManipulationInfos> refNewValue)
        {
            IFWPropertyChangedEventHandler<List<ManipulationInfos>> refs = IdleManipulationInfosChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<List<ManipulationInfos>>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_IDLE_MANIPULATION_INFOS_CHANGED

        /// <summary>
        /// Infos for the selected items. Bounding-box computation and the force, reset and recall
        /// loops run over this list only.
        /// </summary>
        protected List<ManipulationInfos> m_refManipulatedManipulationInfos = new List<ManipulationInfos>();
        public List<ManipulationInfos> ManipulatedManipulationInfos
        {
            get
            {
                return m_refManipulatedManipulationInfos;
            }
            set
            {
                List<ManipulationInfos> refOld = m_refManipulatedManipulationInfos;
                if (m_refManipulatedManipulationInfos != value)
                {
                    m_refManipulatedManipulationInfos = value;
                    NotifyPropertyChanged("ManipulatedManipulationInfos");
                    RaiseManipulatedManipulationInfosChanged(refOld, m_refManipulatedManipulationInfos);
                }
            }
        }

        #region Event INGER_MANIPULATED_MANIPULATION_INFOS_CHANGED

        public event IFWPropertyChangedEventHandler<List<ManipulationInfos>> ManipulatedManipulationInfosChanged;

        protected void RaiseManipulatedManipulationInfosChanged(List<ManipulationInfos> refOldValue, List<ManipulationInfos> refNewValue)
        {
            IFWPropertyChangedEventHandler<List<ManipulationInfos>> refs = ManipulatedManipulationInfosChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<List<ManipulationInfos>>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_MANIPULATED_MANIPULATION_INFOS_CHANGED

        /// <summary>
        /// Snap X coordinates in the space of the first manager's view control. They are filled
        /// from the view's left and right edges, from vertical guide lines and from idle items'
        /// left, right and centre.
        /// </summary>
        protected List<double> m_refHorizontalMagnetismPositions = new List<double>();
        public List<double> HorizontalMagnetismPositions
        {
            get
            {
                return m_refHorizontalMagnetismPositions;
            }
            set
            {
                List<double> refOld = m_refHorizontalMagnetismPositions;
                // Same in-place rule as the info lists: UpdateMagnetismPositions clears and
                // refills the existing list, so no change event fires for it.
                if (m_refHorizontalMagnetismPositions != value)
                {
                    m_refHorizontalMagnetismPositions = value;
                    NotifyPropertyChanged("HorizontalMagnetismPositions");
                    RaiseHorizontalMagnetismPositionsChanged(refOld, m_refHorizontalMagnetismPositions);
                }
            }
        }

        #region Event INGER_HORIZONTAL_MAGNETISM_POSITIONS_CHANGED

        public event IFWPropertyChangedEventHandler<List<double>> HorizontalMagnetismPositionsChanged;

        protected void RaiseHorizontalMagnetismPositionsChanged(List<double> refOldValue, List<double> refNewValue)
        {
            IFWPropertyChangedEventHandler<List<double>> refs = HorizontalMagnetismPositionsChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<List<double>>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_HORIZONTAL_MAGNETISM_POSITIONS_CHANGED

        /// <summary>
        /// Snap Y coordinates in the same space, filled from the view's top and bottom, horizontal
        /// guide lines and idle items' top, bottom and centre.
        /// </summary>
        protected List<double> m_refVerticalMagnetismPositions = new List<double>();
        public List<double> VerticalMagnetismPositions
        {
            get
            {
                return m_refVerticalMagnetismPositions;
            }
            set
            {
                List<double> refOld = m_refVerticalMagnetismPositions;
                if (m_refVerticalMagnetismPositions != value)
                {
                    m_refVerticalMagnetismPositions = value;
                    NotifyPropertyChanged("VerticalMagnetismPositions");
                    RaiseVerticalMagnetismPositionsChanged(refOld, m_refVerticalMagnetismPositions);
                }
            }
        }

        #region Event INGER_VERTICAL_MAGNETISM_POSITIONS_CHANGED

        public event IFWPropertyChangedEventHandler<List<double>> VerticalMagnetismPositionsChanged;

        protected void RaiseVerticalMagnetismPositionsChanged(List<double> refOldValue, List<double> refNewValue)
        {
            IFWPropertyChangedEventHandler<List<double>> refs = VerticalMagnetismPositionsChanged;

            if (refs != null)
                refs(this, new IFWPropertyChangedEventArgs<List<double>>(refOldValue, refNewValue));
        }

        #endregion //Event INGER_VERTICAL_MAGNETISM_POSITIONS_CHANGED

        /// <summary>
        /// True from the very start of StartManipulation until the very end of StopManipulation.
        /// While set, position changes reported by infos do not re-snapshot values or recompute the
        /// bounding box.
        /// </summary>
        protected bool m_bIsManipulating;

        /// <summary>
        /// Used to resolve IVisualConfigurationService and handed to UndoHelper. The move overloads
        /// guard against null, but StartManipulation, StopManipulation and UpdateMagnetismPositions
        /// use it without a null check.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Defaults to true; subclasses override it to opt out.
        /// </summary>
        public virtual bool SupportsMultiselectionAdorner
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The map is assigned through its setter before ServicesLocator is set. No handler can be
        /// attached yet, so only the property notification runs.
        /// </summary>
        public ManipulationProcessor(IIFWServicesLocator refServicesLocator)
        {
            ManipulationManagers = new Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>>();
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Takes the locator from the manager and registers it with the given selection. When
        /// bInitializeManipulationInfos is true, UpdateManipulationInfos runs inside this
        /// constructor and calls the virtual PrepareManipulationInfo. A subclass override therefore
        /// runs before the subclass constructor body, and sees only fields set by initializers.
        /// </summary>
        public ManipulationProcessor(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators, bool bInitializeManipulationInfos) :
            this(refManipulationManager.ServicesLocator)
        {
            RegisterManipulationManager(refManipulationManager, lstManipulators, bInitializeManipulationInfos);
        }

        /// <summary>
        /// Tree event handler registered per manager; it starts the gesture with the intent carried
        /// by the event and then marks the event as no longer propagating.
        /// </summary>
        protected void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            this.StartManipulation(e.ManipulationIntent);

            e.IsPropagating = false;
        }

        /// <summary>
        /// Raised repeatedly while the gesture is in progress; each call forwards one step of the
        /// intent.
        /// </summary>
        protected void OnManipulationIntended(object sender, ManipulationIntendedEventArgs e)
        {
            this.ExecuteManipulationIntent(e.ManipulationIntent);

            e.IsPropagating = false;
        }

        /// <summary>
        /// Ends the gesture with the intent from the completion event and stops its propagation.
        /// </summary>
        protected void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.StopManipulation(e.ManipulationIntent);
            e.IsPropagating = false;
        }

        /// <summary>
        /// Subscribed on every info, idle or manipulated, in UpdateManipulationInfos. Sender must
        /// be that ManipulationInfos, since it is dereferenced after an as-cast.
        /// </summary>
        protected void OnManipulationInfoPositionPropertyModified(object sender, EventArgs e)
        {
            // Outside a gesture an external edit re-bases the item's initial values and the
            // combined box. During a gesture the processor's own writes are ignored here.
            if (!m_bIsManipulating)
            {
                (sender as ManipulationInfos).UpdateInitialPropertiesValues();
                UpdateInitialBoundingBox();
            }
        }

        protected void HandleManipulationManagersChanged(Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refOldValue, Dictionary<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refNewValue)
        {
        }

        protected void OnManipulationManagersItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
        }

        protected void OnManipulationManagersItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
        }

        /// <summary>
        /// Handlers are detached before Dispose so that a disposed info cannot call back into this
        /// processor. Both lists are then emptied in place.
        /// </summary>
        protected void ClearManipulationInfos()
        {
            foreach (ManipulationInfos refInfo in ManipulatedManipulationInfos)
            {
                refInfo.PositionPropertyModified -= OnManipulationInfoPositionPropertyModified;
                refInfo.Dispose();
            }

            ManipulatedManipulationInfos.Clear();

            foreach (ManipulationInfos refInfo in IdleManipulationInfos)
            {
                refInfo.PositionPropertyModified -= OnManipulationInfoPositionPropertyModified;
                refInfo.Dispose();
            }

            IdleManipulationInfos.Clear();
        }

        /// <summary>
        /// Rebuilds both info lists from scratch for every manipulator of every registered manager.
        /// Example: a manager with manipulators A, B and C and selection {A} yields manipulated [A]
        /// and idle [B, C]. Manipulators that are not VisualManipulator are passed on as null.
        /// Items for which PrepareManipulationInfo returns null are skipped entirely; with the base
        /// implementation both lists stay empty.
        /// </summary>
        protected void UpdateManipulationInfos()
        {
            this.ClearManipulationInfos();

            foreach (KeyValuePair<CollectionManipulationManager, Dictionary<VisualManipulator, bool>> refPair in ManipulationManagers)
            {
                foreach (Manipulator refManipulator in refPair.Key.Manipulators)
                {
                    VisualManipulator refVisualManipulator = refManipulator as VisualManipulator;

                    ManipulationInfos refInfo = PrepareManipulationInfo(refVisualManipulator);

                    if (refInfo != null)
                    {
                        refInfo.PositionPropertyModified += OnManipulationInfoPositionPropertyModified;

                        if (refPair.Value.ContainsKey(refVisualManipulator))
                        {
                            ManipulatedManipulationInfos.Add(refInfo);
                        }
                        else
                        {
                            IdleManipulationInfos.Add(refInfo);
                        }
                    }
                }
            }

            // The bounding box and then the snap positions are recomputed from the new lists, so
            // both depend on the lists being filled first.
            this.UpdateInitialBoundingBox();
            this.UpdateMagnetismPositions();
        }

        /// <summary>
        /// Factory hook for subclasses. Returning null excludes the manipulator from both lists,
        /// from the bounding box and from snapping.
        /// </summary>
        protected virtual ManipulationInfos PrepareManipulationInfo(VisualManipulator refVisualManipulator)
        {
            return null;
        }

        /// <summary>
        /// Recomputes the combined box of the manipulated items and drops any pending transform, so
        /// later transforms start from this box.
        /// </summary>
        protected void UpdateInitialBoundingBox()
        {
            InitialBoundingBox = this.GetItemsBoundingBox(true);
            CurrentTransform = Transform.Identity;
        }

        /// <summary>
        /// Takes the union of each manipulated info's InitialBoundingBox by tracking the extreme
        /// edges. Example: boxes (0,0,10,10) and (20,5,10,10) give left 0, right 30, top 0, bottom
        /// 15, so Rect(0,0,30,15). With no manipulated items the extremes keep their infinite start
        /// values and the result is not a finite box.
        /// </summary>
        protected Rect GetItemsBoundingBox(bool bIsInitialBoundingBox)
        {
            double dLeftMostPosition = double.PositiveInfinity;
            double dRightMostPosition = double.NegativeInfinity;
            double dUpMostPosition = double.PositiveInfinity;
            double dDownMostPosition = double.NegativeInfinity;

            foreach (ManipulationInfos refInfo in this.ManipulatedManipulationInfos)
            {
                Rect refBoundingBox = refInfo.InitialBoundingBox;

                if (refBoundingBox.Left < dLeftMostPosition)
                {
                    dLeftMostPosition = refBoundingBox.Left;
                }

                if (refBoundingBox.Right > dRightMostPosition)
                {
                    dRightMostPosition = refBoundingBox.Right;
                }

                if (refBoundingBox.Top < dUpMostPosition)
                {
                    dUpMostPosition = refBoundingBox.Top;
                }

                if (refBoundingBox.Bottom > dDownMostPosition)
                {
                    dDownMostPosition = refBoundingBox.Bottom;
                }
            }

            return new Rect(new Point(dLeftMostPosition, dUpMostPosition), new Point(dRightMostPosition, dDownMostPosition));
        }

        /// <summary>
        /// Gives the sign with which each axis of the box moves for a resize handle. -1 means the
        /// left or top edge moves, +1 the right or bottom edge, and 0 means that axis is untouched.
        /// Example: eTopRight gives (1,-1) and eBottom gives (0,1).
        /// </summary>
        protected System.Windows.Point ComputeWidthAndHeightOffsetFactorFromResizeDirection(ResizeDirections eResizeDirections)
        {
            if (eResizeDirections == ResizeDirections.eTopLeft)
            {
                return new System.Windows.Point(-1.0, -1.0);
            }
            else if (eResizeDirections == ResizeDirections.eTop)
            {
                return new System.Windows.Point(0.0, -1.0);
            }
            else if (eResizeDirections == ResizeDirections.eTopRight)
            {
                return new System.Windows.Point(1.0, -1.0);
            }
            else if (eResizeDirections == ResizeDirections.eRight)
            {
                return new System.Windows.Point(1.0, 0.0);
            }
            else if (eResizeDirections == ResizeDirections.eBottomRight)
            {
                return new System.Windows.Point(1.0, 1.0);
            }
            else if (eResizeDirections == ResizeDirections.eBottom)
            {
                return new System.Windows.Point(0.0, 1.0);
            }
            else if (eResizeDirections == ResizeDirections.eBottomLeft)
            {
                return new System.Windows.Point(-1.0, 1.0);
            }
            else if (eResizeDirections == ResizeDirections.eLeft)
            {
                return new System.Windows.Point(-1.0, 0.0);
            }
            else
            {
                // Any direction not listed, including a default or combined value, throws a plain
                // Exception.
                throw new Exception();
            }
        }

        /// <summary>
        /// Caps a resize offset in the shrinking direction at the initial size. Offsets in the
        /// growing direction, and axes the handle does not move, are returned unchanged.
        /// </summary>
        protected double ClampValue(double dInitialSize, double dCurrentOffset, ResizeDirections eResizeDirection, bool bIsWidth)
        {
            // Left-side handles for width and top-side handles for height shrink the box with a
            // positive offset. Example: initial width 100 with eLeft and offset 130 returns 100,
            // while offset -40 returns -40.
            if ((bIsWidth && (eResizeDirection == ResizeDirections.eTopLeft || eResizeDirection == ResizeDirections.eLeft || eResizeDirection == ResizeDirections.eBottomLeft)) ||
                (!bIsWidth && (eResizeDirection == ResizeDirections.eTopLeft || eResizeDirection == ResizeDirections.eTop || eResizeDirection == ResizeDirections.eTopRight)))
            {
                if (dCurrentOffset > dInitialSize)
                {
                    return dInitialSize;
                }
            }
            else if ((bIsWidth && (eResizeDirection == ResizeDirections.eTopRight || eResizeDirection == ResizeDirections.eRight || eResizeDirection == ResizeDirections.eBottomRight)) ||
                (!bIsWidth && (eResizeDirection == ResizeDirections.eBottomLeft || eResizeDirection == ResizeDirections.eBottom || eResizeDirection == ResizeDirections.eBottomRight)))
            {
                if (dCurrentOffset < -dInitialSize)
                {
                    return -dInitialSize;
                }
            }

            return dCurrentOffset;
        }

        /// <summary>
        /// Runs ForcePropertiesValues on each manipulated info. StartManipulation calls it after
        /// the subclass start step and before ResetPropertyModels.
        /// </summary>
        protected virtual void ForcePropertiesIntoModel()
        {
            foreach (ManipulationInfos refInfo in ManipulatedManipulationInfos)
            {
                refInfo.ForcePropertiesValues();
            }
        }

        /// <summary>
        /// Runs ResetPropertiesValues on each manipulated info. It is called both when a gesture
        /// starts and as the first step when it stops.
        /// </summary>
        protected virtual void ResetPropertyModels()
        {
            foreach (ManipulationInfos refInfo in ManipulatedManipulationInfos)
            {
                refInfo.ResetPropertiesValues();
            }
        }

        /// <summary>
        /// Runs RecallPropertiesValues on each manipulated info. StopManipulation calls it only
        /// after the undo manager has been re-enabled.
        /// </summary>
        protected virtual void RecallPropertiesToBeforeReset()
        {
            foreach (ManipulationInfos refInfo in ManipulatedManipulationInfos)
            {
                refInfo.RecallPropertiesValues();
            }
        }

        /// <summary>
        /// Rebuilds both snap lists in place. Nothing is added unless at least one manager is
        /// registered and the first manager's ViewControl is a FrameworkElement. Guide lines and
        /// idle-item positions are added only when IVisualConfigurationService is available;
        /// otherwise only the view's edges are used.
        /// </summary>
        protected void UpdateMagnetismPositions()
        {
            HorizontalMagnetismPositions.Clear();
            VerticalMagnetismPositions.Clear();

            if (this.ManipulationManagers.Count() > 0)
            {
                // Only the first manager's view is used, so all snap positions are in that one
                // element's coordinates.
                var refShape = this.ManipulationManagers.First().Key.ViewControl as FrameworkElement;

                if (refShape != null)
                {
                    HorizontalMagnetismPositions.Add(0.0);
                    HorizontalMagnetismPositions.Add(refShape.ActualWidth);
                    VerticalMagnetismPositions.Add(0.0);
                    VerticalMagnetismPositions.Add(refShape.ActualHeight);

                    if (ServicesLocator.HasService<IVisualConfigurationService>())
                    {
                        IVisualConfigurationService refVisualConfigurationService = ServicesLocator.Resolve<IVisualConfigurationService>();

                        var lstHorizontalGuideLines = refVisualConfigurationService.GetHorizontalGuideLines();
                        var lstVerticalGuideLines = refVisualConfigurationService.GetVerticalGuideLines();

                        FrameworkElement refLayoutRoot = IFWVisualHelper.FindAncestor<IScreenControl>(refShape) as FrameworkElement;
                        if (refLayoutRoot != null)
                        {
                            // Maps layout-root coordinates into the view's coordinates so that
                            // guide lines, which are given in root space, can be compared with
                            // item boxes.
                            var refTransformer = refLayoutRoot.TransformToDescendant(refShape);
                            foreach (double dPosition in lstHorizontalGuideLines)
                            {
                                Point refStartPoint, refEndPoint;

                                // A horizontal guide line at root Y is mapped at both ends. It is
                                // kept only if it stays horizontal within one unit, so a rotated
                                // view contributes no guide line. Example: a view placed at
                                // (50,30) in the root maps a guide at Y 100 to Y 70, and 70 is
                                // added.
                                if (refTransformer.TryTransform(new Point(0, dPosition), out refStartPoint) &&
                                    refTransformer.TryTransform(new Point(refLayoutRoot.ActualWidth, dPosition), out refEndPoint) &&
                                    Math.Abs(refEndPoint.Y - refStartPoint.Y) < 1.0)
                                {
                                    VerticalMagnetismPositions.Add(refStartPoint.Y);
                                }
                            }

                            foreach (double dPosition in lstVerticalGuideLines)
                            {
                                Point refStartPoint, refEndPoint;

                                // Vertical guide lines are handled the same way along X. A line is
                                // kept only if both ends map to nearly the same X, and that X
                                // becomes a horizontal snap position.
                                if (refTransformer.TryTransform(new Point(dPosition, 0), out refStartPoint) &&
                                    refTransformer.TryTransform(new Point(dPosition, refLayoutRoot.ActualHeight), out refEndPoint) &&
                                    Math.Abs(refEndPoint.X - refStartPoint.X) < 1.0)
                                {
                                    HorizontalMagnetismPositions.Add(refStartPoint.X);
                                }
                            }
                        }

                        // Each idle item adds its two edges and its centre on each axis. Example:
                        // box (10,20,40,60) adds X 10, 50 and 30, and Y 20, 80 and 50.
                        foreach (var refInfo in this.IdleManipulationInfos)
                        {
                            HorizontalMagnetismPositions.Add(refInfo.InitialBoundingBox.Left);
                            HorizontalMagnetismPositions.Add(refInfo.InitialBoundingBox.Right);
                            HorizontalMagnetismPositions.Add((refInfo.InitialBoundingBox.Left + refInfo.InitialBoundingBox.Right) / 2);

                            VerticalMagnetismPositions.Add(refInfo.InitialBoundingBox.Top);
                            VerticalMagnetismPositions.Add(refInfo.InitialBoundingBox.Bottom);
                            VerticalMagnetismPositions.Add((refInfo.InitialBoundingBox.Top + refInfo.InitialBoundingBox.Bottom) / 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the manager or replaces its selection with lstManipulators. Duplicates in the list
        /// collapse into one key, and a null list throws when enumerated.
        /// </summary>
        public void RegisterManipulationManager(CollectionManipulationManager refManipulationManager, List<VisualManipulator> lstManipulators, bool bUpdateManipulationInfos = true)
        {
            // Tree handlers are attached only on first registration, so calling this again for the
            // same manager updates the selection without duplicate event handling.
            if (!ManipulationManagers.ContainsKey(refManipulationManager))
            {
                refManipulationManager.AddTreeEventHandler(ManipulationStartedEventArgs.ManipulationStartedEvent, new ManipulationStartedEventHandler(OnManipulationStarted));
                refManipulationManager.AddTreeEventHandler(ManipulationIntendedEventArgs.ManipulationIntendedEvent, new ManipulationIntendedEventHandler(OnManipulationIntended));
                refManipulationManager.AddTreeEventHandler(ManipulationCompletedEventArgs.ManipulationCompletedEvent, new ManipulationCompletedEventHandler(OnManipulationCompleted));
            }

            Dictionary<VisualManipulator, bool> refDictionary = new Dictionary<VisualManipulator, bool>();

            foreach (VisualManipulator refManipulator in lstManipulators)
            {
                refDictionary[refManipulator] = true;
            }

            ManipulationManagers[refManipulationManager] = refDictionary;

            // Passing false leaves the info lists, bounding box and snap positions stale until the
            // next UpdateManipulationInfos, which StartManipulation always performs.
            if (bUpdateManipulationInfos)
            {
                UpdateManipulationInfos();
            }
        }

        /// <summary>
        /// Does nothing for a manager that is not registered. Otherwise it drops the manager's
        /// selection, detaches its three tree handlers and, by default, rebuilds the infos without
        /// it.
        /// </summary>
        public void UnregisterManipulationManager(CollectionManipulationManager refManipulationManager, bool bUpdateManipulationInfos = true)
        {
            if (ManipulationManagers.ContainsKey(refManipulationManager))
            {
                ManipulationManagers.Remove(refManipulationManager);

                refManipulationManager.RemoveTreeEventHandler(ManipulationStartedEventArgs.ManipulationStartedEvent, new ManipulationStartedEventHandler(OnManipulationStarted));
                refManipulationManager.RemoveTreeEventHandler(ManipulationIntendedEventArgs.ManipulationIntendedEvent, new ManipulationIntendedEventHandler(OnManipulationIntended));
                refManipulationManager.RemoveTreeEventHandler(ManipulationCompletedEventArgs.ManipulationCompletedEvent, new ManipulationCompletedEventHandler(OnManipulationCompleted));

                if (bUpdateManipulationInfos)
                {
                    UpdateManipulationInfos();
                }
            }
        }

        /// <summary>
        /// The flag is set first so that position changes caused by the following steps are
        /// ignored. The infos are rebuilt so the gesture works on the current selection. The undo
        /// helper is switched to one-record mode under "Manipulation" before the intent-specific
        /// start runs.
        /// </summary>
        public virtual void StartManipulation(IManipulationIntent refIntent)
        {
            m_bIsManipulating = true;

            this.UpdateManipulationInfos();
            UndoHelper.EnableOneRecordMode(ServicesLocator, "Manipulation");

            // Dispatch is by runtime type, checked in the order move, resize, rotate. An unknown
            // intent runs no subclass step, but the surrounding force, reset and undo steps still
            // happen.
            if (refIntent is MoveManipulationIntent)
            {
                this.StartManipulation(refIntent as MoveManipulationIntent);
            }
            else if (refIntent is ResizeManipulationIntent)
            {
                this.StartManipulation(refIntent as ResizeManipulationIntent);
            }
            else if (refIntent is RotateManipulationIntent)
            {
                this.StartManipulation(refIntent as RotateManipulationIntent);
            }

            // Force then reset happen after the subclass start step. The undo manager is disabled
            // only after both have run, so neither step happens with undo off.
            this.ForcePropertiesIntoModel();
            this.ResetPropertyModels();

            UndoHelper.DisableUndoManager(ServicesLocator);
        }

        public virtual void StartManipulation(MoveManipulationIntent refMoveManipulationIntent)
        {
        }

        public virtual void StartManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
        }

        public virtual void StartManipulation(RotateManipulationIntent refRotateManipulationIntent)
        {
        }

        /// <summary>
        /// Routes one step of a gesture to the overload for the intent's runtime type. Intents of
        /// any other type are ignored.
        /// </summary>
        public virtual void ExecuteManipulationIntent(IManipulationIntent refIntent)
        {
            if (refIntent is MoveManipulationIntent)
            {
                this.ExecuteManipulationIntent(refIntent as MoveManipulationIntent);
            }
            else if (refIntent is ResizeManipulationIntent)
            {
                this.ExecuteManipulationIntent(refIntent as ResizeManipulationIntent);
            }
            else if (refIntent is RotateManipulationIntent)
            {
                this.ExecuteManipulationIntent(refIntent as RotateManipulationIntent);
            }
        }

        /// <summary>
        /// Shows drag-and-drop feedback on every move step when the configuration service is
        /// available; the overload is skipped quietly otherwise.
        /// </summary>
        public virtual void ExecuteManipulationIntent(MoveManipulationIntent refMoveManipulationIntent)
        {
            if (ServicesLocator != null &&
                ServicesLocator.HasService<IVisualConfigurationService>())
            {
                ServicesLocator.Resolve<IVisualConfigurationService>().ShowSceneDragAndDropFeedback();
            }
        }

        public virtual void ExecuteManipulationIntent(ResizeManipulationIntent refResizeManipulationIntent)
        {
        }

        public virtual void ExecuteManipulationIntent(RotateManipulationIntent refRotateManipulationIntent)
        {
        }

        /// <summary>
        /// Reverses the start sequence. Values are reset while undo is still disabled, undo is
        /// re-enabled, and then values are recalled, so only the recall happens with undo active.
        /// After the subclass stop step, one-record mode is turned off and the infos are rebuilt
        /// from the final state.
        /// </summary>
        public virtual void StopManipulation(IManipulationIntent refIntent)
        {
            ResetPropertyModels();

            UndoHelper.EnableUndoManager(ServicesLocator);

            RecallPropertiesToBeforeReset();

            if (refIntent is MoveManipulationIntent)
            {
                this.StopManipulation(refIntent as MoveManipulationIntent);
            }
            else if (refIntent is ResizeManipulationIntent)
            {
                this.StopManipulation(refIntent as ResizeManipulationIntent);
            }
            else if (refIntent is RotateManipulationIntent)
            {
                this.StopManipulation(refIntent as RotateManipulationIntent);
            }

            UndoHelper.DisableOneRecordMode(ServicesLocator, null);

            UpdateManipulationInfos();

            // Cleared last, so position callbacks raised by the reset, recall and rebuild above do
            // not re-base values or the bounding box.
            m_bIsManipulating = false;
        }

        /// <summary>
        /// Hides all item feedback at the end of a move, mirroring the feedback shown during move
        /// steps.
        /// </summary>
        public virtual void StopManipulation(MoveManipulationIntent refMoveManipulationIntent)
        {
            if (ServicesLocator != null &&
                ServicesLocator.HasService<IVisualConfigurationService>())
            {
                ServicesLocator.Resolve<IVisualConfigurationService>().MaskAllItemsFeedback();
            }
        }

        public virtual void StopManipulation(ResizeManipulationIntent refResizeManipulationIntent)
        {
        }

        public virtual void StopManipulation(RotateManipulationIntent refRotateManipulationIntent)
        {
        }

        /// <summary>
        /// Default reports the key as unhandled; subclasses return true when they consume it.
        /// </summary>
        public virtual bool HandleKeyShortcut(Key refKey, ModifierKeys refModifier)
        {
            return false;
        }

        public override void Dispose()
        {
            // The keys are copied first because UnregisterManipulationManager removes entries from
            // the dictionary, which would break an enumeration over it.
            List<CollectionManipulationManager> manipulationManagers = ManipulationManagers.Keys.ToList();
            foreach (CollectionManipulationManager manipulationManager in manipulationManagers)
            {
                // false skips a full info rebuild for each manager. The infos are cleared once
                // after the loop instead.
                UnregisterManipulationManager(manipulationManager, false);
            }

            ManipulationManagers.Clear();

            ClearManipulationInfos();

            base.Dispose();
        }
    }
}
