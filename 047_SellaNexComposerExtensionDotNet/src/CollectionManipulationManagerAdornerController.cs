/*
 * Builds and drives the resize, rotation, selection, alignment and guidance-removal adorner
 * components for a collection manipulation manager. The constructor creates anchor positions,
 * wraps each generated control in a description with an anchor and a depth offset, and registers
 * it in AnchorPositions and Components. Visibility is then kept in step from two paths.
 * UpdateComponentsStatus runs whenever the manager's adorner or guidance visibility changes or a
 * corner or edge resize thumb is pressed or released. UpdateComponents recomputes the selection
 * outline from the manipulation processor's transform before handing off to the base controller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Extension.DotNet.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.View;
using ManipulationManager = Scene.Plugin.Composer.Manipulation.Managers.ManipulationManager;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CollectionManipulationManagerAdornerController : ManipulationManagerAdornerController
    {
        #region Constants

        /// <summary>
        /// Large positive depth offset assigned to every thumb and the alignment rect that receive
        /// a DepthOffset in this class, so they all share the same value rather than each picking
        /// its own.
        /// </summary>
        public const int c_nManipulationManagerTopDepthOffset = 500000;
        public const int c_nManipulationManagerBottomDepthOffset = -500000;

        #endregion

        #region Variables

        /// <summary>
        /// Filled once by the static constructor and applied to every MultiselectionBoundsControl
        /// created for the selection zone; it stays null if the loaded resource is not a
        /// ResourceDictionary or lacks the key.
        /// </summary>
        public static Style s_refMultiselectionBoundsControlStyle;

        #region AlignmentControlType

        /// <summary>
        /// Alignment control type
        /// </summary>
        protected Type m_refAlignmentControlType;

        /// <summary>
        /// Type instantiated by the constructor to build the alignment control; null means no
        /// alignment rect is created.
        /// </summary>
        public Type AlignmentControlType
        {
            get
            {
                return m_refAlignmentControlType;
            }
            // Order on a real change is: store the field, run the
            // HandleAlignmentControlTypeChanged hook, notify the property name, then raise
            // AlignmentControlTypeChanged with old and new values; a rejected change skips all
            // four steps.
            set
            {
                Type refOldValue = m_refAlignmentControlType;
                if(ValidateAlignmentControlTypeChange(refOldValue, value))
                {
                    m_refAlignmentControlType = value;

                    HandleAlignmentControlTypeChanged(refOldValue, m_refAlignmentControlType);

                    NotifyPropertyChanged("AlignmentControlType");
                    RaiseAlignmentControlTypeChanged(refOldValue, m_refAlignmentControlType); 
                }
            }
        }

        /// <summary>
        /// Raised after NotifyPropertyChanged, carrying both the previous and the new Type.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Type> AlignmentControlTypeChanged;

        /// <summary>
        /// Does nothing when no handler is attached; the controller itself is passed as sender.
        /// </summary>
        protected void RaiseAlignmentControlTypeChanged(Type refOldValue, Type refNewValue)
        {
            if(AlignmentControlTypeChanged != null)
                AlignmentControlTypeChanged(this /* refObservableObject */, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Default rule accepts a change only when the Type differs, so assigning the same Type
        /// twice produces no hook call, notification or event the second time; derived classes can
        /// tighten this.
        /// </summary>
        protected virtual bool ValidateAlignmentControlTypeChange(Type refOldValue, Type refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default; because the constructor assigns AlignmentControlType, a derived
        /// override of this hook runs before the derived class's own constructor body.
        /// </summary>
        protected virtual void HandleAlignmentControlTypeChanged(Type refOldValue, Type refNewValue) { }

        #endregion AlignmentControlType

        /// <summary>
        /// When true, edge thumbs are created and corner thumbs stop keeping the ratio; it must be
        /// set before any resize thumb is built, since CreateResizeThumbControl reads it.
        /// </summary>
        protected bool m_bAllowNonProportional;

        // Anchor position
        protected AdornerAnchorPosition m_refTopLeftAnchorPositionDescription;
        protected AdornerAnchorPosition m_refTopRightAnchorPositionDescription;
        protected AdornerAnchorPosition m_refBottomLeftAnchorPositionDescription;
        protected AdornerAnchorPosition m_refBottomRightAnchorPositionDescription;  
        protected AdornerAnchorPosition m_refTopCenterAnchorPositionDescription;
        protected AdornerAnchorPosition m_refBottomCenterAnchorPositionDescription;
        protected AdornerAnchorPosition m_refLeftCenterAnchorPositionDescription;
        protected AdornerAnchorPosition m_refRightCenterAnchorPositionDescription;
        protected AdornerAnchorPosition m_refCenterAnchorPositionDescription;

        /// <summary>
        /// Absolute positions for the multiselection outline; their constructor values are only
        /// starting points, because UpdateComponents overwrites XPosition, YPosition and Rotation
        /// on every call while a collection is being manipulated.
        /// </summary>
        protected AdornerAbsolutePosition m_refSelectionTopLeftAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionTopRightAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionBottomLeftAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionBottomRightAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionTopCenterAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionBottomCenterAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionLeftCenterAnchorPositionDescription;
        protected AdornerAbsolutePosition m_refSelectionRightCenterAnchorPositionDescription;

        // Controls
        protected ThumbDescription m_refTopLeftThumbDescription;
        protected ThumbDescription m_refTopRightThumbDescription;
        protected ThumbDescription m_refBottomLeftThumbDescription;
        protected ThumbDescription m_refBottomRightThumbDescription;
        protected ThumbDescription m_refTopCenterThumbDescription;
        protected ThumbDescription m_refBottomCenterThumbDescription;
        protected ThumbDescription m_refLeftCenterThumbDescription;
        protected ThumbDescription m_refRightCenterThumbDescription;

        /// <summary>
        /// Selection thumbs are always created, unlike the corner and edge thumbs above, and are
        /// switched on and off only by UpdateComponents.
        /// </summary>
        protected ThumbDescription m_refSelectionTopLeftThumbDescription;
        protected ThumbDescription m_refSelectionTopRightThumbDescription;
        protected ThumbDescription m_refSelectionBottomLeftThumbDescription;
        protected ThumbDescription m_refSelectionBottomRightThumbDescription;
        protected ThumbDescription m_refSelectionTopCenterThumbDescription;
        protected ThumbDescription m_refSelectionBottomCenterThumbDescription;
        protected ThumbDescription m_refSelectionLeftCenterThumbDescription;
        protected ThumbDescription m_refSelectionRightCenterThumbDescription;
        protected ThumbDescription m_refSelectionRotationThumbDescription;
        protected ZoneDescription m_refSelectionZoneDescription;

        /// <summary>
        /// Quick-access control anchored at the selection's top-right position, and a
        /// guidance-removal control anchored at the bottom-center relative position.
        /// </summary>
        protected ThumbDescription m_refSelectionQuickAccessThumbDescription;
        protected ThumbDescription m_refGuidanceRemoveThumbDescription;

        /// <summary>
        /// Stays null when AlignmentControlType is null at construction time.
        /// </summary>
        protected RectDescription m_refAlignmentRectDescription;

        /// <summary>
        /// The corner or edge thumb currently held down, or null; while set, UpdateComponentsStatus
        /// deactivates every other corner and edge thumb.
        /// </summary>
        protected IntentResizeManipulationThumb m_refPressedThumb;


        #endregion

        #region Construction

        /// <summary>
        /// Runs once per application domain before the first instance, so all instances share the
        /// one style lookup.
        /// </summary>
        static CollectionManipulationManagerAdornerController()
        {
            // Loads the thumbs resource dictionary from this assembly; the as-cast leaves refRDC
            // null when the loaded root is not a ResourceDictionary, and the style then remains
            // null.
            ResourceDictionary refRDC = Application.LoadComponent(new Uri("/SellaNex.Composer.Extension.DotNet;component/Resources/ManipulatorControls/RD_ThumbsControl.xaml", UriKind.RelativeOrAbsolute)) as ResourceDictionary;

            if (refRDC != null)
            {
                s_refMultiselectionBoundsControlStyle = refRDC["MultiselectionBoundsControl_Style"] as Style;
            }
        }

        /// <summary>
        /// Create an instance of <see cref="SellaNex.Composer.Extension.DotNet.CollectionManipulationManagerAdornerController"/>
        /// </summary>
        /// <param name="refManipulationManager">Associated manipulation manager</param>
        /// <param name="typAlignmentControl">Alignment control type</param>
        /// <param name="bAllowNonProportionnal">allow non proportionnal resort</param>
        public CollectionManipulationManagerAdornerController(CollectionManipulationManager refManipulationManager,
                                                              Type typAlignmentControl,
                                                              bool bAllowNonProportionnal)

            : base(refManipulationManager)
        {
            // create anchor position for cross controls

            AlignmentControlType = typAlignmentControl;
            // Assigned before any thumb is built, because CreateResizeThumbControl uses it to set
            // KeepRatio and the edge-thumb block below tests it.
            m_bAllowNonProportional = bAllowNonProportionnal;

            // The nine relative anchors use every combination of 0, 0.5 and 1 in their first two
            // arguments, for example (0.5, 0) for top-center and (0.5, 0.5) for center; the last
            // two arguments stay 0.
            m_refTopLeftAnchorPositionDescription = new AdornerAnchorPosition(0, 0, 0, 0);
            m_refTopRightAnchorPositionDescription = new AdornerAnchorPosition(1, 0, 0, 0);
            m_refBottomRightAnchorPositionDescription = new AdornerAnchorPosition(1, 1, 0, 0);
            m_refBottomLeftAnchorPositionDescription = new AdornerAnchorPosition(0, 1, 0, 0);
            m_refTopCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0, 0, 0);
            m_refBottomCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 1, 0, 0);
            m_refLeftCenterAnchorPositionDescription = new AdornerAnchorPosition(0, 0.5, 0, 0);
            m_refRightCenterAnchorPositionDescription = new AdornerAnchorPosition(1, 0.5, 0, 0);
            m_refCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0.5, 0, 0);

            // Starting values only; UpdateComponents replaces them with transformed bounding-box
            // points, so the selection outline is meaningful only after a manipulation has
            // supplied a CurrentTransform.
            m_refSelectionTopLeftAnchorPositionDescription = new AdornerAbsolutePosition(0, 0, 0, 0);
            m_refSelectionTopRightAnchorPositionDescription = new AdornerAbsolutePosition(0, 0, 0, 0);
            m_refSelectionBottomRightAnchorPositionDescription = new AdornerAbsolutePosition(0, 1, 0, 0);
            m_refSelectionBottomLeftAnchorPositionDescription = new AdornerAbsolutePosition(0, 1, 0, 0);
            m_refSelectionTopCenterAnchorPositionDescription = new AdornerAbsolutePosition(0, 0, 0, 0);
            m_refSelectionBottomCenterAnchorPositionDescription = new AdornerAbsolutePosition(0, 1, 0, 0);
            m_refSelectionLeftCenterAnchorPositionDescription = new AdornerAbsolutePosition(0, 0.5, 0, 0);
            m_refSelectionRightCenterAnchorPositionDescription = new AdornerAbsolutePosition(0, 0.5, 0, 0);


            // Both the relative and the absolute positions are registered, so the base controller
            // holds every anchor that a component below refers to.
            AnchorPositions.Add(m_refTopLeftAnchorPositionDescription);
            AnchorPositions.Add(m_refTopRightAnchorPositionDescription);
            AnchorPositions.Add(m_refBottomRightAnchorPositionDescription);
            AnchorPositions.Add(m_refBottomLeftAnchorPositionDescription);
            AnchorPositions.Add(m_refTopCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refBottomCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refLeftCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refRightCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refCenterAnchorPositionDescription);

            AnchorPositions.Add(m_refSelectionTopLeftAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionTopRightAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionBottomRightAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionBottomLeftAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionTopCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionBottomCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionLeftCenterAnchorPositionDescription);
            AnchorPositions.Add(m_refSelectionRightCenterAnchorPositionDescription);

            List<AdornerAnchorPosition> refRectAnchorPositions = new List<AdornerAnchorPosition>();
            refRectAnchorPositions.Add(m_refTopLeftAnchorPositionDescription);
            refRectAnchorPositions.Add(m_refTopRightAnchorPositionDescription);
            refRectAnchorPositions.Add(m_refBottomRightAnchorPositionDescription);
            refRectAnchorPositions.Add(m_refBottomLeftAnchorPositionDescription);
            refRectAnchorPositions.Add(m_refTopLeftAnchorPositionDescription);

            // Thumb controls
            if (ManipulationManager.CollectionManipulator != null &&
                ManipulationManager.CollectionManipulator.HostManager != null &&
                ManipulationManager.CollectionManipulator.HostManager.ItemsSupportResize)
            {

                    // Corner thumbs exist only when the collection manipulator's host reports
                    // ItemsSupportResize; otherwise these fields stay null, which
                    // UpdateComponentsStatus and Dispose check before touching them.
                    m_refTopLeftThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Left,
                        VerticalAlignment.Top),
                                                                              m_refTopLeftAnchorPositionDescription,
                                                                              Cursors.SizeNWSE,
                                                                              true);
                    m_refTopRightThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Right,
                        VerticalAlignment.Top),
                                                                               m_refTopRightAnchorPositionDescription,
                                                                               Cursors.SizeNESW,
                                                                               true);
                    m_refBottomRightThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Right,
                        VerticalAlignment.Bottom),
                                                                                  m_refBottomRightAnchorPositionDescription,
                                                                                  Cursors.SizeNWSE,
                                                                                  true);
                    m_refBottomLeftThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Left,
                        VerticalAlignment.Bottom),
                                                                                 m_refBottomLeftAnchorPositionDescription,
                                                                                 Cursors.SizeNESW,
                                                                                 true);

                    // Each corner thumb gets the shared top depth offset before it is added to
                    // Components.
                    m_refTopLeftThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refTopRightThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refBottomRightThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refBottomLeftThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    Components.Add(m_refTopLeftThumbDescription);
                    Components.Add(m_refTopRightThumbDescription);
                    Components.Add(m_refBottomRightThumbDescription);
                    Components.Add(m_refBottomLeftThumbDescription);

                // Edge thumbs are built only when non-proportional resizing is allowed; without
                // them, KeepRatio is true on the corner thumbs, so a collection can only be scaled
                // with its ratio kept.
                if (m_bAllowNonProportional)
                {
                    m_refTopCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Center,
                        VerticalAlignment.Top),
                                                                                m_refTopCenterAnchorPositionDescription,
                                                                                Cursors.SizeNS,
                                                                                true);
                    m_refBottomCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Center,
                        VerticalAlignment.Bottom),
                                                                                   m_refBottomCenterAnchorPositionDescription,
                                                                                   Cursors.SizeNS,
                                                                                   true);
                    m_refLeftCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Left,
                        VerticalAlignment.Center),
                                                                                 m_refLeftCenterAnchorPositionDescription,
                                                                                 Cursors.SizeWE,
                                                                                 true);
                    m_refRightCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(
                        HorizontalAlignment.Right,
                        VerticalAlignment.Center),
                                                                                  m_refRightCenterAnchorPositionDescription,
                                                                                  Cursors.SizeWE,
                                                                                  true);

                    m_refTopCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refBottomCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refLeftCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                    m_refRightCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;

                    Components.Add(m_refTopCenterThumbDescription);
                    Components.Add(m_refBottomCenterThumbDescription);
                    Components.Add(m_refLeftCenterThumbDescription);
                    Components.Add(m_refRightCenterThumbDescription);
                }
            }

            // Selection-adorner controls (override rotation transform)

            m_refSelectionTopLeftThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eTopLeft),
                m_refSelectionTopLeftAnchorPositionDescription,
                Cursors.SizeNWSE,
                true);
            // The eight selection resize thumbs come from CreateSelectionResizeThumbControl, which
            // passes the manager itself and subscribes no pressed handler, so pressing them never
            // changes m_refPressedThumb.
            m_refSelectionTopRightThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eTopRight),
                m_refSelectionTopRightAnchorPositionDescription,
                Cursors.SizeNESW,
                true);
            m_refSelectionBottomRightThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eBottomRight),
                m_refSelectionBottomRightAnchorPositionDescription,
                Cursors.SizeNWSE,
                true);
            m_refSelectionBottomLeftThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eBottomLeft),
                m_refSelectionBottomLeftAnchorPositionDescription,
                Cursors.SizeNESW,
                true);
            m_refSelectionTopCenterThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eTop),
                m_refSelectionTopCenterAnchorPositionDescription,
                Cursors.SizeNS,
                true);
            m_refSelectionBottomCenterThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eBottom),
                m_refSelectionBottomCenterAnchorPositionDescription,
                Cursors.SizeNS,
                true);
            m_refSelectionLeftCenterThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eLeft),
                m_refSelectionLeftCenterAnchorPositionDescription,
                Cursors.SizeWE,
                true);
            m_refSelectionRightCenterThumbDescription = new ResizeThumbDescription(CreateSelectionResizeThumbControl(
                ResizeDirections.eRight),
                m_refSelectionRightCenterAnchorPositionDescription,
                Cursors.SizeWE,
                true);

            // The rotation thumb shares the top-center selection anchor, so it follows the
            // outline's top edge midpoint and rotation computed in UpdateComponents.
            m_refSelectionRotationThumbDescription = new ThumbDescription(CreateSelectionRotationThumbControl(),
                                                                          m_refSelectionTopCenterAnchorPositionDescription,
                                                                          true);

            // Bounds control drawn along the selection outline, styled from the resource loaded by
            // the static constructor.
            MultiselectionBoundsControl refSelectionZoneControl = new MultiselectionBoundsControl();
            refSelectionZoneControl.Style = s_refMultiselectionBoundsControlStyle;

            // Five positions in order top-left, top-right, bottom-right, bottom-left, then
            // top-left again, so the last point returns to the first and the outline closes.
            List<AdornerPosition> refSelectionPositions = new List<AdornerPosition>();
            refSelectionPositions.Add(m_refSelectionTopLeftAnchorPositionDescription);
            refSelectionPositions.Add(m_refSelectionTopRightAnchorPositionDescription);
            refSelectionPositions.Add(m_refSelectionBottomRightAnchorPositionDescription);
            refSelectionPositions.Add(m_refSelectionBottomLeftAnchorPositionDescription);
            refSelectionPositions.Add(m_refSelectionTopLeftAnchorPositionDescription);

            m_refSelectionZoneDescription = new ZoneDescription(refSelectionZoneControl,
                                                                refSelectionPositions);

            // Quick access
            QuickAccessRequestorControl refQuickAccessThumb = new QuickAccessRequestorControl();
            // The quick-access control gets the same services locator that the thumbs receive.
            refQuickAccessThumb.ServicesLocator = m_refServicesLocator;

            m_refSelectionQuickAccessThumbDescription = new ThumbDescription(refQuickAccessThumb,
                                                                              m_refSelectionTopRightAnchorPositionDescription,
                                                                              true);
            // Added to Components ahead of the selection thumbs, the zone and the rotation thumb.
            Components.Add(m_refSelectionQuickAccessThumbDescription);
            
            // The eight selection resize thumbs receive the top depth offset; the zone and
            // rotation thumb are added without one.
            m_refSelectionTopLeftThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionTopRightThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionBottomRightThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionBottomLeftThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionTopCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionBottomCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionLeftCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            m_refSelectionRightCenterThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;

            Components.Add(m_refSelectionTopLeftThumbDescription);
            Components.Add(m_refSelectionTopRightThumbDescription);
            Components.Add(m_refSelectionBottomRightThumbDescription);
            Components.Add(m_refSelectionBottomLeftThumbDescription);
            Components.Add(m_refSelectionTopCenterThumbDescription);
            Components.Add(m_refSelectionBottomCenterThumbDescription);
            Components.Add(m_refSelectionLeftCenterThumbDescription);
            Components.Add(m_refSelectionRightCenterThumbDescription);

            // Zone and rotation thumb are added last, after the eight selection resize thumbs.
            Components.Add(m_refSelectionZoneDescription);

            Components.Add(m_refSelectionRotationThumbDescription);

            // Alignment rect
            Control refAlignmentControl = null;
            // Only the Type assigned at construction is used here; changing AlignmentControlType
            // later does not rebuild this rect.
            if (AlignmentControlType != null)
            {
                // The type needs a public parameterless constructor and must be a
                // CollectionAlignementControl, because ViewModel and AssociatedVisual are set
                // through that cast right after creation.
                refAlignmentControl = Activator.CreateInstance(AlignmentControlType) as Control;
                (refAlignmentControl as CollectionAlignementControl).ViewModel = ManipulationManager;
                (refAlignmentControl as CollectionAlignementControl).AssociatedVisual = GetAdornedControl();

                // The rect is placed using the center, top-center and left-center relative
                // anchors.
                m_refAlignmentRectDescription = new RectDescription(refAlignmentControl,
                                                                    m_refCenterAnchorPositionDescription,
                                                                    m_refTopCenterAnchorPositionDescription,
                                                                    m_refLeftCenterAnchorPositionDescription,
                                                                    true);

                m_refAlignmentRectDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
                Components.Add(m_refAlignmentRectDescription);
            }

            // Remove guidances
            Control refGuidanceRemoveThumb = new Control();
            // A plain Control whose look comes entirely from the shared guidance-remove style,
            // with the manager as DataContext so the style's bindings resolve against it.
            refGuidanceRemoveThumb.Style = ContainerAdornerController.s_refCollectionGuidanceRemoveStyle;
            refGuidanceRemoveThumb.DataContext = ManipulationManager;
            // Unlike the other descriptions, this one passes false as its last argument.
            m_refGuidanceRemoveThumbDescription = new ThumbDescription(refGuidanceRemoveThumb,
                                                                       m_refBottomCenterAnchorPositionDescription,
                                                                       false);
            m_refGuidanceRemoveThumbDescription.DepthOffset = c_nManipulationManagerTopDepthOffset;
            Components.Add(m_refGuidanceRemoveThumbDescription);

            // Sets the initial IsActive state of the corner, edge and guidance-removal components
            // from the manager's current visibility, with no thumb pressed yet.
            UpdateComponentsStatus();
        }

        #endregion

        #region ManipulationManager

        /// <summary>
        /// Handles is adorner visible changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event handler argusments</param>
        protected void OnManipulationManagerIsAdornerVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Subscribed through HandleManipulationManagerChanged; re-runs the status pass so the
            // corner and edge thumbs follow IsAdornerVisible.
            UpdateComponentsStatus();
        }

        /// <summary>
        /// Handles is guidance visible changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event handler argusments</param>
        protected void OnManipulationManagerIsGuidanceVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Also subscribed through HandleManipulationManagerChanged; the status pass copies
            // IsGuidanceVisible onto the guidance-removal component.
            UpdateComponentsStatus();
        }

        /// <summary>
        /// Handles manipulation thumb is pressed changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event handler argusments</param>
        protected void OnThumbIsPressedChanged(object sender, EventArgs e)
        {
            // Subscribed only in CreateResizeThumbControl, so the sender is one of the corner or
            // edge thumbs; pressing records it and releasing clears it, and the status pass then
            // hides or restores the other thumbs.
            if ((sender as IntentResizeManipulationThumb).IsPressed)
            {
                m_refPressedThumb = (sender as IntentResizeManipulationThumb);
            }
            else
            {
                m_refPressedThumb = null;
            }

            UpdateComponentsStatus();     
        }

        /// <summary>
        /// Base handling runs first, then event subscriptions move from the old manager to the new
        /// one.
        /// </summary>
        protected override void HandleManipulationManagerChanged(CollectionManipulationManager refOldValue,
                                                                 CollectionManipulationManager refNewValue)
        {
            base.HandleManipulationManagerChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Detaching the old manager stops its visibility changes from re-running this
                // controller's status pass after it has been replaced.
                refOldValue.IsAdornerVisibleChanged -= OnManipulationManagerIsAdornerVisibleChanged;
                refOldValue.IsGuidanceVisibleChanged -= OnManipulationManagerIsGuidanceVisibleChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.IsAdornerVisibleChanged += OnManipulationManagerIsAdornerVisibleChanged;
                refNewValue.IsGuidanceVisibleChanged += OnManipulationManagerIsGuidanceVisibleChanged;
            }
        }

        #endregion

        /// <summary>
        /// Update adorner decorators
        /// </summary>
        /// <param name="refHost">reference on <see cref="Scene.Plugin.Composer.View.AdornersCanvas"/> to check if selection-related components have to be shown</param>
        /// <param name="nItemDepth">depth</param>
        /// <param name="refTransformProvider">reference on <see cref="Scene.Plugin.Composer.Controls.ITransformProvider"/>, allow to apply different kind of transformation</param>
        public override void UpdateComponents(AdornersCanvas refHost, int nItemDepth, ITransformProvider refTransformProvider)
        {
            // With no manager, the selection components keep whatever IsActive and positions they
            // had, and only the base update runs.
            if (ManipulationManager != null)
            {
                // Test if we are processing collection (layer) manipulation
                // if the adorner controller is associated with the top-most layer ("in ile" case)
                bool bManipulatingCollection =
                    ManipulationManager.ManipulationProcessor != null &&
                    ManipulationManager.ManipulationProcessor.ManipulatedManipulationInfos.Count != 1 && 
                    ManipulationManager.ManipulationProcessor.SupportsMultiselectionAdorner &&
                    ManipulationManager.ManipulationProcessor.CurrentTransform != null;

                // Collection manipulation needs a processor with a current transform that supports
                // the multiselection adorner, and a manipulated-info count other than one, so zero
                // or two or more items qualify.
                if (bManipulatingCollection)
                {
                    LayerModel refManipulatedLayerModel = ManipulationManager.Model as LayerModel;

                    if (refManipulatedLayerModel != null)
                    {
                        // When the manager's model is a LayerModel, only the layer named "Top"
                        // shows the selection outline; a model of any other type leaves the
                        // earlier test result unchanged.
                        bManipulatingCollection = (refManipulatedLayerModel.Name == "Top");
                    }                    
                }

                // Each selection resize thumb follows ItemsSupportResize, and the rotation thumb
                // follows ItemsSupportRotate.
                if (bManipulatingCollection)
                {
                    // Sélection entourée
                    m_refSelectionTopLeftThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionTopRightThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionBottomRightThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionBottomLeftThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionTopCenterThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionBottomCenterThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionLeftCenterThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionRightCenterThumbDescription.IsActive = ManipulationManager.ItemsSupportResize;
                    m_refSelectionRotationThumbDescription.IsActive = ManipulationManager.ItemsSupportRotate;

                    // Zone and quick access are shown whenever a collection is being manipulated,
                    // regardless of resize or rotate support.
                    m_refSelectionZoneDescription.IsActive = true;
                    m_refSelectionQuickAccessThumbDescription.IsActive = true;

                    // The outline is the processor's initial bounding box mapped through its
                    // current transform, so it tracks the selection as the transform changes
                    // during the gesture.
                    Transform refTransform = ManipulationManager.ManipulationProcessor.CurrentTransform;

                    Rect refBoundingBox = ManipulationManager.ManipulationProcessor.InitialBoundingBox;

                    // P1 to P4 are the corners (top-left, top-right, bottom-left, bottom-right)
                    // and P5 to P8 are the left, right, top and bottom edge midpoints; for a box
                    // at (10, 20) sized 100 by 50 with an identity transform, P7 is (60, 20) and
                    // P5 is (10, 45).
                    Point refP1 = refTransform.Transform(new Point(refBoundingBox.Left, refBoundingBox.Top));
                    Point refP2 = refTransform.Transform(new Point(refBoundingBox.Right, refBoundingBox.Top));
                    Point refP3 = refTransform.Transform(new Point(refBoundingBox.Left, refBoundingBox.Bottom));
                    Point refP4 = refTransform.Transform(new Point(refBoundingBox.Right, refBoundingBox.Bottom));
                    Point refP5 = refTransform.Transform(new Point(refBoundingBox.Left, (refBoundingBox.Top + refBoundingBox.Bottom) / 2));
                    Point refP6 = refTransform.Transform(new Point(refBoundingBox.Right, (refBoundingBox.Top+ refBoundingBox.Bottom) / 2));
                    Point refP7 = refTransform.Transform(new Point((refBoundingBox.Left + refBoundingBox.Right) / 2, refBoundingBox.Top));
                    Point refP8 = refTransform.Transform(new Point((refBoundingBox.Left + refBoundingBox.Right) / 2, refBoundingBox.Bottom));

                    // Mapping both (0, 1) and the origin and subtracting cancels any translation,
                    // which leaves a vector that carries only the transform's rotation and scale.
                    Point refUpVector = refTransform.Transform(new Point(0, 1));
                    Point refZero = refTransform.Transform(new Point(0, 0));

                    Vector refUpVectorTransformed = new Vector(
                        refZero.X - refUpVector.X,
                        refZero.Y - refUpVector.Y);

                    // Signed angle in degrees from straight up to the transformed vector; identity
                    // gives (0, -1) and 0 degrees, while a 90-degree RotateTransform maps (0, 1)
                    // to (-1, 0), giving (1, 0) and 90 degrees.
                    double dTransformedUpVectorAngle = Vector.AngleBetween(new Vector(0, -1), refUpVectorTransformed);

                    // Every selection anchor receives the same rotation, so all thumbs on the
                    // outline are turned alike.
                    m_refSelectionTopLeftAnchorPositionDescription.XPosition = refP1.X;
                    m_refSelectionTopLeftAnchorPositionDescription.YPosition = refP1.Y;
                    m_refSelectionTopLeftAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionTopRightAnchorPositionDescription.XPosition = refP2.X;
                    m_refSelectionTopRightAnchorPositionDescription.YPosition = refP2.Y;
                    m_refSelectionTopRightAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionBottomRightAnchorPositionDescription.XPosition = refP4.X;
                    m_refSelectionBottomRightAnchorPositionDescription.YPosition = refP4.Y;
                    m_refSelectionBottomRightAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionBottomLeftAnchorPositionDescription.XPosition = refP3.X;
                    m_refSelectionBottomLeftAnchorPositionDescription.YPosition = refP3.Y;
                    m_refSelectionBottomLeftAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionTopCenterAnchorPositionDescription.XPosition = refP7.X;
                    m_refSelectionTopCenterAnchorPositionDescription.YPosition = refP7.Y;
                    m_refSelectionTopCenterAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionBottomCenterAnchorPositionDescription.XPosition = refP8.X;
                    m_refSelectionBottomCenterAnchorPositionDescription.YPosition = refP8.Y;
                    m_refSelectionBottomCenterAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionLeftCenterAnchorPositionDescription.XPosition = refP5.X;
                    m_refSelectionLeftCenterAnchorPositionDescription.YPosition = refP5.Y;
                    m_refSelectionLeftCenterAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;

                    m_refSelectionRightCenterAnchorPositionDescription.XPosition = refP6.X;
                    m_refSelectionRightCenterAnchorPositionDescription.YPosition = refP6.Y;
                    m_refSelectionRightCenterAnchorPositionDescription.Rotation = dTransformedUpVectorAngle;
                }
                else
                {
                    // Outside a collection manipulation every selection component is deactivated,
                    // but its last positions are kept.
                    m_refSelectionTopLeftThumbDescription.IsActive = false;
                    m_refSelectionTopRightThumbDescription.IsActive = false;
                    m_refSelectionBottomRightThumbDescription.IsActive = false;
                    m_refSelectionBottomLeftThumbDescription.IsActive = false;
                    m_refSelectionTopCenterThumbDescription.IsActive = false;
                    m_refSelectionBottomCenterThumbDescription.IsActive = false;
                    m_refSelectionLeftCenterThumbDescription.IsActive = false;
                    m_refSelectionRightCenterThumbDescription.IsActive = false;
                    m_refSelectionRotationThumbDescription.IsActive = false;

                    m_refSelectionZoneDescription.IsActive = false;
                    m_refSelectionQuickAccessThumbDescription.IsActive = false;
                }
            }


            // Runs after the selection components are updated, so the base pass works with this
            // call's positions and IsActive flags.
            base.UpdateComponents(refHost, nItemDepth, refTransformProvider);
        }

        /// <summary>
        /// Derives IsActive for the corner, edge and guidance-removal components from manager
        /// visibility and the pressed thumb; overridable, and called from the constructor and three
        /// event handlers.
        /// </summary>
        protected virtual void UpdateComponentsStatus()
        {
            if (m_refTopLeftThumbDescription != null)
            {
                // A thumb is active when the adorner is visible and either nothing is pressed or
                // it is the pressed thumb; for example, while the top-left corner is dragged, the
                // other three corners and the edges go inactive.
                bool bInAdorner = ManipulationManager.IsAdornerVisible;
                m_refTopLeftThumbDescription.IsActive =
                    bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refTopLeftThumbDescription.ThumbControl));
                m_refTopRightThumbDescription.IsActive =
                    bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refTopRightThumbDescription.ThumbControl));
                m_refBottomRightThumbDescription.IsActive =
                    bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refBottomRightThumbDescription.ThumbControl));
                m_refBottomLeftThumbDescription.IsActive =
                    bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refBottomLeftThumbDescription.ThumbControl));

                // Edge thumbs exist only when non-proportional resizing is allowed, which mirrors
                // the construction condition.
                if (m_bAllowNonProportional)
                {
                    m_refTopCenterThumbDescription.IsActive =
                        bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refTopCenterThumbDescription.ThumbControl));
                    m_refBottomCenterThumbDescription.IsActive =
                        bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refBottomCenterThumbDescription.ThumbControl));
                    m_refLeftCenterThumbDescription.IsActive =
                        bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refLeftCenterThumbDescription.ThumbControl));
                    m_refRightCenterThumbDescription.IsActive =
                        bInAdorner && ((m_refPressedThumb == null) || (m_refPressedThumb == m_refRightCenterThumbDescription.ThumbControl));
                }
            }

            // Guidance removal does not depend on adorner visibility or the pressed thumb, only on
            // IsGuidanceVisible.
            if (m_refGuidanceRemoveThumbDescription != null)
            {
                m_refGuidanceRemoveThumbDescription.IsActive = ManipulationManager.IsGuidanceVisible;
            }
        }

        #region Thumb visual
        /// <summary>
        /// Builds a corner or edge thumb bound to the collection manipulator and maps the alignment
        /// pair to a ResizeDirection; any pair not listed, such as Center with Center, leaves
        /// ResizeDirection unset.
        /// </summary>
        protected virtual FrameworkElement CreateResizeThumbControl(HorizontalAlignment eHorizontal,
                                                                            VerticalAlignment eVertical)
        {
            // Every resize and rotation thumb in this class is 20 by 20.
            var refThumb = new IntentResizeManipulationThumb(m_refServicesLocator, ManipulationManager.CollectionManipulator) { Width = 20, Height = 20 };
            // This subscription is what lets a press hide the sibling thumbs, and Dispose removes
            // it for the thumbs it knows about.
            refThumb.IsPressedChanged += OnThumbIsPressedChanged;
            // Corner thumbs keep the aspect ratio unless non-proportional resizing is allowed;
            // edge thumbs are created only in that allowed case, so they always get false here.
            refThumb.KeepRatio = !m_bAllowNonProportional;
            refThumb.KeepContentUnchanged = true;

            // The horizontal value picks the column and the vertical value picks the row; for
            // example, Right with Bottom gives eBottomRight.
            if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Top)
            {
                refThumb.ResizeDirection = ResizeDirections.eTopLeft;
            }
            else if (eHorizontal == HorizontalAlignment.Center && eVertical == VerticalAlignment.Top)
            {
                refThumb.ResizeDirection = ResizeDirections.eTop;
            }
            else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Top)
            {
                refThumb.ResizeDirection = ResizeDirections.eTopRight;
            }
            else if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Center)
            {
                refThumb.ResizeDirection = ResizeDirections.eLeft;
            }
            else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Center)
            {
                refThumb.ResizeDirection = ResizeDirections.eRight;
            }
            else if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Bottom)
            {
                refThumb.ResizeDirection = ResizeDirections.eBottomLeft;
            }
            else if (eHorizontal == HorizontalAlignment.Center && eVertical == VerticalAlignment.Bottom)
            {
                refThumb.ResizeDirection = ResizeDirections.eBottom;
            }
            else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Bottom)
            {
                refThumb.ResizeDirection = ResizeDirections.eBottomRight;
            }

            // The style is assigned last, after the direction and flags are set.
            refThumb.Style = ContainerAdornerController.s_refResizeThumbStyle;
            return refThumb;
        }

        /// <summary>
        /// Selection thumbs take their direction directly, are bound to the manager instead of its
        /// collection manipulator, and set neither KeepRatio nor KeepContentUnchanged.
        /// </summary>
        protected virtual FrameworkElement CreateSelectionResizeThumbControl(ResizeDirections eResizeDirection)
        {
            return new IntentResizeManipulationThumb(m_refServicesLocator, ManipulationManager) { Style = ContainerAdornerController.s_refResizeThumbStyle, Width = 20, Height = 20, ResizeDirection = eResizeDirection };
        }

        /// <summary>
        /// Rotation thumb for the selection outline, bound to the manager and using the shared
        /// rotate style.
        /// </summary>
        protected virtual FrameworkElement CreateSelectionRotationThumbControl()
        {
            return new IntentRotateManipulationThumb(m_refServicesLocator, ManipulationManager) { Style = ContainerAdornerController.s_refRotateThumbStyle, Width = 20, Height = 20 };
        }
        #endregion

        /// <summary>
        /// Removes the pressed handlers from the corner and edge thumbs, following the same null
        /// test and flag as their creation, before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (m_refTopLeftThumbDescription != null)
            {
                (m_refTopLeftThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                (m_refTopRightThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                (m_refBottomRightThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                (m_refBottomLeftThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;

                // Edge thumbs were created only under this flag, so their handlers are removed
                // under the same condition.
                if (m_bAllowNonProportional)
                {
                    (m_refTopCenterThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                    (m_refBottomCenterThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                    (m_refLeftCenterThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                    (m_refRightCenterThumbDescription.ThumbControl as IntentResizeManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
                }
            }

            // Base disposal runs after the handlers are detached.
            base.Dispose();
        }
    }
}
