/*
 * Builds and maintains the interactive adorner around one manipulated item: corner and edge
 * anchors, a border and a mask move zone, resize thumbs, a rotate thumb and a quick access
 * control. The move, resize and rotate parts are created only when the host manager reports that
 * items support that kind of manipulation. Selection changes, IsSelected and IsEditingContent
 * changes and thumb press changes all lead to UpdateComponentsStatus, the one place that sets each
 * component's IsActive and DepthOffset. The currently pressed thumb is kept in a shared field so
 * that during a drag only that thumb stays active. Styles are loaded once for the type, and
 * Dispose removes every handler the constructor attached.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using SellaNex.Composer.Controls;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.Composer.Utilities;
using WPFShape = System.Windows.Shapes.Path;
using WPFColor = System.Windows.Media.Color;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Extension.DotNet
{
	public class ContainerAdornerController : ManipulatorAdornerController
	{
		#region Constants

		/// <summary>
		/// DepthOffset given to each component while this controller is selected; components of an
		/// unselected controller get 0 instead.
		/// </summary>
		public const Int32 c_nSelectionDepthOffset = 100000;

		#endregion

		/// <summary>
		/// Runs once for the type before first use, so every instance shares the same six styles.
		/// If the loaded resource is not a ResourceDictionary, all styles stay null. A missing key
		/// also yields null, and the created controls then get a null Style.
		/// </summary>
		static ContainerAdornerController()
		{
			ResourceDictionary d = Application.LoadComponent(new Uri("/SellaNex.Composer.Extension.DotNet;component/Resources/ManipulatorControls/RD_ThumbsControl.xaml", UriKind.RelativeOrAbsolute)) as ResourceDictionary;
			if (d != null)
			{
				s_refMoveMaskThumbStyle = d["IntentMoveManipulationThumb_Mask_Style"] as Style;
				s_refMoveBorderThumbStyle = d["IntentMoveManipulationThumb_Border_Style"] as Style;
				s_refResizeThumbStyle = d["IntentResizeManipulationThumb_Default_Style"] as Style;
				s_refRotateThumbStyle = d["IntentRotateManipulationThumb_Default_Style"] as Style;
				s_refCollectionGuidanceAddStyle = d["Collection_Guidance_Add_Style"] as Style;
				s_refCollectionGuidanceRemoveStyle = d["Collection_Guidance_Remove_Style"] as Style;
			}
		}

		#region Constructors

		/// <summary>
		/// Registers anchors first, because the zones and thumbs built next refer to them, and ends
		/// by calling UpdateComponentsStatus so components start in a consistent state before any
		/// event fires. Anchor coordinates are fractions of the item's width and height, so (1.0,
		/// 0.0) is the right edge at the top.
		/// </summary>
		public ContainerAdornerController(VisualManipulator refManipulator, Boolean bAllowNonProportionnal)
			: base(refManipulator)
		{
			// Dispose removes this handler; without that, the selection service would keep this
			// controller alive and keep calling it.
			m_refServicesLocator.Resolve<ISelectionService>().SelectionChanged += OnSelectionChanged;
			m_bAllowNonProportional = bAllowNonProportionnal;

			// Ancres
			m_refTopLeftAnchorPositionDescription = new AdornerAnchorPosition(0.0, 0.0, 0, 0);
			m_refTopRightAnchorPositionDescription = new AdornerAnchorPosition(1.0, 0.0, 0, 0);
			m_refBottomRightAnchorPositionDescription = new AdornerAnchorPosition(1.0, 1.0, 0, 0);
			m_refBottomLeftAnchorPositionDescription = new AdornerAnchorPosition(0.0, 1.0, 0, 0);
			// The top-center anchor is created even when edge resizing is off, because the rotate
			// thumb is placed on it.
			m_refTopCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0.0, 0, 0);

			this.AnchorPositions.Add(m_refTopLeftAnchorPositionDescription);
			this.AnchorPositions.Add(m_refTopRightAnchorPositionDescription);
			this.AnchorPositions.Add(m_refBottomRightAnchorPositionDescription);
			this.AnchorPositions.Add(m_refBottomLeftAnchorPositionDescription);
			this.AnchorPositions.Add(m_refTopCenterAnchorPositionDescription);

			// pour la move info il faut creer un polygon a partir de NW, NE, SE, SW, NW (repetition du premier)
			List<AdornerPosition> lstZonePositions = new List<AdornerPosition>();
			// Order matters here: the points go clockwise around the item so the outline drawn
			// from them does not cross itself.
			lstZonePositions.Add(m_refTopLeftAnchorPositionDescription);
			lstZonePositions.Add(m_refTopRightAnchorPositionDescription);
			lstZonePositions.Add(m_refBottomRightAnchorPositionDescription);
			lstZonePositions.Add(m_refBottomLeftAnchorPositionDescription);
			lstZonePositions.Add(m_refTopLeftAnchorPositionDescription);

			if (m_refManipulator.HostManager.ItemsSupportMove)
			{
				// Creation de la zone
				m_refMoveBorderZoneDescription = new ZoneDescription(CreateBorderPathControl(), lstZonePositions.ToList());
				m_refMoveMaskZoneDescription = new ZoneDescription(CreateMaskPathControl(), lstZonePositions.ToList());

				this.Components.Add(m_refMoveBorderZoneDescription);
				this.Components.Add(m_refMoveMaskZoneDescription);
			}

			// Corner thumbs use diagonal cursors matching their corner: NWSE for top-left and
			// bottom-right, NESW for top-right and bottom-left.
			if (m_refManipulator.HostManager.ItemsSupportResize)
			{
				m_refTopLeftThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Left, VerticalAlignment.Top), m_refTopLeftAnchorPositionDescription, Cursors.SizeNWSE, true);
				m_refTopRightThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Right, VerticalAlignment.Top), m_refTopRightAnchorPositionDescription, Cursors.SizeNESW, true);
				m_refBottomRightThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Right, VerticalAlignment.Bottom), m_refBottomRightAnchorPositionDescription, Cursors.SizeNWSE, true);
				m_refBottomLeftThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Left, VerticalAlignment.Bottom), m_refBottomLeftAnchorPositionDescription, Cursors.SizeNESW, true);

				this.Components.Add(m_refTopLeftThumbDescription);
				this.Components.Add(m_refTopRightThumbDescription);
				this.Components.Add(m_refBottomRightThumbDescription);
				this.Components.Add(m_refBottomLeftThumbDescription);

				// Edge thumbs exist only in non-proportional mode. KeepRatio is then false on
				// every resize thumb, corners included, so each one can change width and height on
				// its own.
				if (m_bAllowNonProportional)
				{
					m_refBottomCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 1.0, 0, 0);
					m_refLeftCenterAnchorPositionDescription = new AdornerAnchorPosition(0.0, 0.5, 0, 0);
					m_refRightCenterAnchorPositionDescription = new AdornerAnchorPosition(1.0, 0.5, 0, 0);

					this.AnchorPositions.Add(m_refBottomCenterAnchorPositionDescription);
					this.AnchorPositions.Add(m_refLeftCenterAnchorPositionDescription);
					this.AnchorPositions.Add(m_refRightCenterAnchorPositionDescription);

					m_refTopCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Center, VerticalAlignment.Top), m_refTopCenterAnchorPositionDescription, Cursors.SizeNS, true);
					m_refBottomCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Center, VerticalAlignment.Bottom), m_refBottomCenterAnchorPositionDescription, Cursors.SizeNS, true);
					m_refLeftCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Left, VerticalAlignment.Center), m_refLeftCenterAnchorPositionDescription, Cursors.SizeWE, true);
					m_refRightCenterThumbDescription = new ResizeThumbDescription(CreateResizeThumbControl(HorizontalAlignment.Right, VerticalAlignment.Center), m_refRightCenterAnchorPositionDescription, Cursors.SizeWE, true);

					this.Components.Add(m_refTopCenterThumbDescription);
					this.Components.Add(m_refBottomCenterThumbDescription);
					this.Components.Add(m_refLeftCenterThumbDescription);
					this.Components.Add(m_refRightCenterThumbDescription);
				}
			}

			if (m_refManipulator.HostManager.ItemsSupportRotate)
			{
				// Depends on the top-center anchor added unconditionally above.
				m_refRotateThumbDescription = new ThumbDescription(CreateRotateThumbControl(), m_refTopCenterAnchorPositionDescription, true);
				this.Components.Add(m_refRotateThumbDescription);
			}

			// Quick acces icon
			QuickAccessRequestorControl view = new QuickAccessRequestorControl();
			view.ServicesLocator = base.Manipulator.ServicesLocator;

			m_refQuickAccessThumbDescription = new ThumbDescription(view, m_refTopRightAnchorPositionDescription, true);
			this.Components.Add(m_refQuickAccessThumbDescription);

			// Etat actif
			UpdateComponentsStatus();
		}

		#endregion

		#region Event Handlers

		protected void OnSelectionChanged(Object sender, EventArgs e)
		{
			// Selection can change elsewhere, for example when a second item is added. That
			// changes the item count that UpdateComponentsStatus checks.
			UpdateComponentsStatus();
		}

		protected override void HandleIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
		{
			// Base state is updated first, so UpdateComponentsStatus reads the new IsSelected
			// value.
			base.HandleIsSelectedChanged(refOldValue, refNewValue);

			UpdateComponentsStatus();
		}

		protected override void HandleIsEditingContentChanged(Boolean refOldValue, Boolean refNewValue)
		{
			// Base handling runs first, then component states are recomputed from the updated base
			// state.
			base.HandleIsEditingContentChanged(refOldValue, refNewValue);

			UpdateComponentsStatus();
		}

		#endregion

		#region Methods

		/// <summary>
		/// A thumb is active only if one item is manipulated, this controller is selected, and
		/// either no thumb is pressed or this thumb is the pressed one. For example, while the
		/// bottom-right thumb is dragged, the other corners, the edges and the rotate thumb go
		/// inactive. On release, m_refPressedThumb becomes null and they all return.
		/// </summary>
		protected virtual void UpdateComponentsStatus()
		{
			Boolean bMoreThanOneItem = false;

			// If Manipulator or HostManager is null, the flag stays false. A missing processor or
			// info list is counted as more than one item, which turns thumbs off.
			if (this.Manipulator != null && this.Manipulator.HostManager != null)
			{
				if (this.Manipulator.HostManager.ManipulationProcessor != null && this.Manipulator.HostManager.ManipulationProcessor.ManipulatedManipulationInfos != null)
				{
					bMoreThanOneItem = Enumerable.Count(this.Manipulator.HostManager.ManipulationProcessor.ManipulatedManipulationInfos) > 1;
				}
				else
				{
					bMoreThanOneItem = true;
				}
			}

			// The corner thumbs are created together, so a non-null top-left thumb means all four
			// exist.
			if (m_refTopLeftThumbDescription != null)
			{
				m_refTopLeftThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refTopLeftThumbDescription.ThumbControl);
				m_refTopRightThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refTopRightThumbDescription.ThumbControl);
				m_refBottomRightThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refBottomRightThumbDescription.ThumbControl);
				m_refBottomLeftThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refBottomLeftThumbDescription.ThumbControl);

				// Calcul du depthoffset
				m_refTopLeftThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
				m_refTopRightThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
				m_refBottomRightThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
				m_refBottomLeftThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);

				// This branch runs only inside the corner-thumb branch, so resizing is supported
				// and the edge thumbs were created along with the anchors.
				if (m_bAllowNonProportional)
				{
					m_refTopCenterThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refTopCenterThumbDescription.ThumbControl);
					m_refBottomCenterThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refBottomCenterThumbDescription.ThumbControl);
					m_refLeftCenterThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refLeftCenterThumbDescription.ThumbControl);
					m_refRightCenterThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refRightCenterThumbDescription.ThumbControl);

					// Calcul du depthoffset
					m_refTopCenterThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
					m_refBottomCenterThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
					m_refLeftCenterThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
					m_refRightCenterThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
				}
			}

			if (m_refRotateThumbDescription != null)
			{
				m_refRotateThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected && (m_refPressedThumb == null || m_refPressedThumb == m_refRotateThumbDescription.ThumbControl);

				// Calcul du depthoffset
				m_refRotateThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
			}

			if (m_refQuickAccessThumbDescription != null)
			{
				// Unlike the thumbs, this control ignores the pressed thumb and stays active while
				// another thumb is dragged.
				m_refQuickAccessThumbDescription.IsActive = !bMoreThanOneItem && this.IsSelected;

				// Calcul du depthoffset
				m_refQuickAccessThumbDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);
			}

			if (m_refMoveBorderZoneDescription != null)
			{
				// The border zone depends only on selection, not on the item count, so a
				// multi-item selection can still be moved from it.
				m_refMoveBorderZoneDescription.IsActive = this.IsSelected;

				// Calcul du depthoffset
				m_refMoveBorderZoneDescription.DepthOffset = (this.IsSelected ? ContainerAdornerController.c_nSelectionDepthOffset : 0);

				// On garde les zones move armées pour le drag&Drop
				m_refMoveMaskZoneDescription.IsActive = true;
			}
		}

		/// <summary>
		/// Flagged as the main move thumb, unlike the border control. Both report press changes to
		/// OnThumbIsPressedChanged, so pressing a move zone also turns off the resize and rotate
		/// thumbs.
		/// </summary>
		protected virtual FrameworkElement CreateMaskPathControl()
		{
			IntentMoveManipulationThumb refControl = new IntentMoveManipulationThumb(m_refServicesLocator, base.Manipulator);
			refControl.IsPressedChanged += OnThumbIsPressedChanged;
			refControl.IsMainMoveManipulationThumb = true;
			refControl.DataContext = Manipulator;
			refControl.Style = s_refMoveMaskThumbStyle;

			return refControl;
		}
		/// <summary>
		/// Same as the mask control, but marked as not the main move thumb and given the border
		/// style.
		/// </summary>
		protected virtual FrameworkElement CreateBorderPathControl()
		{
			IntentMoveManipulationThumb refControl = new IntentMoveManipulationThumb(m_refServicesLocator, base.Manipulator);
			refControl.IsPressedChanged += OnThumbIsPressedChanged;
			refControl.IsMainMoveManipulationThumb = false;
			refControl.DataContext = Manipulator;
			refControl.Style = s_refMoveBorderThumbStyle;

			return refControl;
		}

		/// <summary>
		/// Maps the nine alignment pairs to a resize direction. Only the eight edge and corner
		/// pairs are handled, so (Center, Center) leaves ResizeDirection at its default.
		/// </summary>
		protected virtual FrameworkElement CreateResizeThumbControl(HorizontalAlignment eHorizontal, VerticalAlignment eVertical)
		{
			IntentResizeManipulationThumb refControl = new IntentResizeManipulationThumb(m_refServicesLocator, base.Manipulator);
			refControl.Width = 20;
			refControl.Height = 20;
			refControl.IsPressedChanged += OnThumbIsPressedChanged;

			refControl.DataContext = Manipulator;
			// With non-proportional mode off, every thumb keeps the aspect ratio. In that mode
			// only corner thumbs are ever created.
			refControl.KeepRatio = !m_bAllowNonProportional;

			// Affectation du ResizeDirection en fonction des alignements
			if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Top)
			{
				refControl.ResizeDirection = ResizeDirections.eTopLeft;
			}
			else if (eHorizontal == HorizontalAlignment.Center && eVertical == VerticalAlignment.Top)
			{
				refControl.ResizeDirection = ResizeDirections.eTop;
			}
			else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Top)
			{
				refControl.ResizeDirection = ResizeDirections.eTopRight;
			}

				// Center Left
			else if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Center)
			{
				refControl.ResizeDirection = ResizeDirections.eLeft;
			}
			else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Center)
			{
				refControl.ResizeDirection = ResizeDirections.eRight;
			}

				// Bottom
			else if (eHorizontal == HorizontalAlignment.Left && eVertical == VerticalAlignment.Bottom)
			{
				refControl.ResizeDirection = ResizeDirections.eBottomLeft;
			}
			else if (eHorizontal == HorizontalAlignment.Center && eVertical == VerticalAlignment.Bottom)
			{
				refControl.ResizeDirection = ResizeDirections.eBottom;
			}
			else if (eHorizontal == HorizontalAlignment.Right && eVertical == VerticalAlignment.Bottom)
			{
				refControl.ResizeDirection = ResizeDirections.eBottomRight;
			}

			// Affectation du style
			refControl.Style = s_refResizeThumbStyle;

			return refControl;
		}

		/// <summary>
		/// Rotate thumb with the same fixed 20 by 20 size and press tracking as the resize thumbs.
		/// </summary>
		protected virtual FrameworkElement CreateRotateThumbControl()
		{
			IntentRotateManipulationThumb refControl = new IntentRotateManipulationThumb(m_refServicesLocator, base.Manipulator);
			refControl.Width = 20;
			refControl.Height = 20;
			refControl.IsPressedChanged += OnThumbIsPressedChanged;

			refControl.DataContext = Manipulator;

			// Affectation du style
			refControl.Style = s_refRotateThumbStyle;

			return refControl;
		}

		
		/// <summary>
		/// The sender must be an IntentManipulationThumb, as every subscription in this class is.
		/// Only one pressed thumb is remembered, and any release clears it. The recompute that
		/// follows turns off every thumb except the one being dragged.
		/// </summary>
		protected void OnThumbIsPressedChanged(object sender, EventArgs e)
		{
			if ((sender as IntentManipulationThumb).IsPressed)
			{
				m_refPressedThumb = sender as IntentManipulationThumb;
			}
			else
			{
				m_refPressedThumb = null;
			}

			UpdateComponentsStatus();
		}

		/// <summary>
		/// Returns the four corner screen positions clockwise from top-left, or null while any
		/// corner has no screen position yet. Callers must handle null.
		/// </summary>
		public override List<Point> GetBounds()
		{
			List<Point> lstBounds = null;

			if (m_refTopLeftAnchorPositionDescription != null && m_refTopLeftAnchorPositionDescription.ScreenPosition.HasValue &&
				m_refTopRightAnchorPositionDescription != null && m_refTopRightAnchorPositionDescription.ScreenPosition.HasValue &&
				m_refBottomLeftAnchorPositionDescription != null && m_refBottomLeftAnchorPositionDescription.ScreenPosition.HasValue &&
				m_refBottomRightAnchorPositionDescription != null && m_refBottomRightAnchorPositionDescription.ScreenPosition.HasValue)
			{
				lstBounds = new List<Point>();
				lstBounds.Add(m_refTopLeftAnchorPositionDescription.ScreenPosition.Value);
				lstBounds.Add(m_refTopRightAnchorPositionDescription.ScreenPosition.Value);
				lstBounds.Add(m_refBottomRightAnchorPositionDescription.ScreenPosition.Value);
				lstBounds.Add(m_refBottomLeftAnchorPositionDescription.ScreenPosition.Value);
			}

			return lstBounds;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Mirrors the constructor's subscriptions, using the same null checks that show which
		/// components were created. Base disposal runs last, after this class's handlers are gone.
		/// </summary>
		public override void Dispose()
		{
			m_refServicesLocator.Resolve<ISelectionService>().SelectionChanged -= OnSelectionChanged;

			if (m_refTopLeftThumbDescription != null)
			{
				(m_refTopLeftThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
				(m_refTopRightThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
				(m_refBottomRightThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
				(m_refBottomLeftThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;

				if (m_bAllowNonProportional)
				{
					(m_refTopCenterThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
					(m_refBottomCenterThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
					(m_refLeftCenterThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
					(m_refRightCenterThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
				}
			}

			if (m_refRotateThumbDescription != null)
			{
				(m_refRotateThumbDescription.ThumbControl as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
			}

			if (m_refMoveBorderZoneDescription != null)
			{
				(m_refMoveBorderZoneDescription.ZoneContent as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
				(m_refMoveMaskZoneDescription.ZoneContent as IntentManipulationThumb).IsPressedChanged -= OnThumbIsPressedChanged;
			}

			base.Dispose();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Static and public: shared by all instances and set only by the static constructor in
		/// this class.
		/// </summary>
		public static Style s_refMoveMaskThumbStyle;
		public static Style s_refMoveBorderThumbStyle;
		public static Style s_refResizeThumbStyle;
		public static Style s_refRotateThumbStyle;
		public static Style s_refCollectionGuidanceAddStyle;
		public static Style s_refCollectionGuidanceRemoveStyle;

		/// <summary>
		/// Fixed at construction. It decides whether edge anchors and edge thumbs exist, and the
		/// constructor, UpdateComponentsStatus and Dispose all branch on it.
		/// </summary>
		protected Boolean m_bAllowNonProportional;

		// Anchor description
		protected AdornerAnchorPosition m_refTopLeftAnchorPositionDescription;
		protected AdornerAnchorPosition m_refTopRightAnchorPositionDescription;
		protected AdornerAnchorPosition m_refBottomLeftAnchorPositionDescription;
		protected AdornerAnchorPosition m_refBottomRightAnchorPositionDescription;
		protected AdornerAnchorPosition m_refTopCenterAnchorPositionDescription;
		protected AdornerAnchorPosition m_refBottomCenterAnchorPositionDescription;
		protected AdornerAnchorPosition m_refLeftCenterAnchorPositionDescription;
		protected AdornerAnchorPosition m_refRightCenterAnchorPositionDescription;

		// Thumb description
		protected ThumbDescription m_refTopLeftThumbDescription;
		protected ThumbDescription m_refTopRightThumbDescription;
		protected ThumbDescription m_refBottomLeftThumbDescription;
		protected ThumbDescription m_refBottomRightThumbDescription;
		protected ThumbDescription m_refTopCenterThumbDescription;
		protected ThumbDescription m_refBottomCenterThumbDescription;
		protected ThumbDescription m_refLeftCenterThumbDescription;
		protected ThumbDescription m_refRightCenterThumbDescription;
		protected ThumbDescription m_refRotateThumbDescription;
		protected ThumbDescription m_refQuickAccessThumbDescription;

		// Zone description
		protected ZoneDescription m_refMoveMaskZoneDescription;
		protected ZoneDescription m_refMoveBorderZoneDescription;

		/// <summary>
		/// The thumb currently held down, or null. Set only by OnThumbIsPressedChanged and read by
		/// UpdateComponentsStatus to keep only the dragged thumb active.
		/// </summary>
		protected IntentManipulationThumb m_refPressedThumb;

		#endregion
	}
}
