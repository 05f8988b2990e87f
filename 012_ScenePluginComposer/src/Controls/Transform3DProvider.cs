using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using SellaNex.Helpers;
using Scene.Plugin.Composer.View;

namespace Scene.Plugin.Composer.Controls
{
	/// <summary>
	/// Tranforms from an adorner position to canvas position for panels in 3D 
	/// </summary>
	public class Transform3DProvider : TransformProvider
	{
		#region Protected Members


		/// <summary>
		/// The first ancestor viewport2DRoot of the reference element.
		/// </summary>
		protected FrameworkElement m_refViewport2DRoot;

		/// <summary>
		/// The Visual3d ancestor of m_refReferenceElement.
		/// </summary>
		protected Visual3D m_refVisual3DRoot;

		/// <summary>
		/// The transform matrix to transform coordinates from the reference element to the viewport2DRoot.
		/// </summary>
		protected GeneralTransform m_refReferenceToViewport2DRoot;

		/// <summary>
		/// The matrix to transform coordinates from Viewport2D to 3D space.
		/// </summary>
		protected GeneralTransform2DTo3D m_refViewport2DToSpace3DRoot;
		
		/// <summary>
		/// The matrix to transform 3D space coordinates to window coordinates.
		/// </summary>
		protected GeneralTransform3DTo2D m_refVisual3DToWindow;

		/// <summary>
		/// In 3d topLeft of the Viewport2D.
		/// </summary>
		protected Point3D m_refTopLeftIn3D;

		/// <summary>
		/// In 3d TopRight of the Viewport2D.
		/// </summary>
		protected Point3D m_refTopRightIn3D;

		/// <summary>
		/// In 3d BottomLeft of the Viewport2D.
		/// </summary>
		protected Point3D m_refBottomLeftIn3D;

		/// <summary>
		/// Vector to go from one point of the Viewport2D to the next one on the X.
		/// </summary>
		protected Vector3D m_refVectorXTo3D;

		/// <summary>
		/// Vector to go from one point of the Viewport2D to the next one on the Y.
		/// </summary>
		protected Vector3D m_refVectorYTo3D;

		/// <summary>
		/// Flag indicating if this TransformProvider has been initialized
		/// if false we can't use the other method.
		/// </summary>
		protected bool m_bHasBeenInitialized = false;

		#endregion Protected Members

		/// <summary>
		/// Contructor.
		/// </summary>
		/// <param name="refAdornersCanvas">The AdornersCanvas which contains the Adorner to transform.</param>
		public Transform3DProvider(AdornersCanvas refAdornersCanvas)
			: base(refAdornersCanvas)
		{
		}

		/// <summary>
		/// Caches every transform needed to map a point of the reference element to the adorners
		/// canvas through the 3D scene. The provider stays uninitialized while the Viewport2D root
		/// has no size yet or no ancestor chain is found, so calling again after layout is needed.
		/// </summary>
		public override void InitializeForElement(FrameworkElement refFrameworkElement)
		{
			base.InitializeForElement(refFrameworkElement);
			m_bHasBeenInitialized = false;
			try
			{
				// find the ViewPort2DVisual3D which contains the reference element
				var refViewport2DVisual3D = m_refReferenceElement.FindAncestor<Viewport2DVisual3D>();

				// check that we found it
				if (refViewport2DVisual3D != null)
				{
					// we get the framworkelement which is contains by this viewport2dvisual3d
					m_refViewport2DRoot = refViewport2DVisual3D.Visual as FrameworkElement;
					
					// if actualWidth or actualHeight is at 0 we do'nt have all the element inited
					// which can produce outOfboundException from GeometryTransform or errors on points
					if (m_refViewport2DRoot.ActualWidth != 0 && m_refViewport2DRoot.ActualHeight != 0)
					{
						// search the Viewport3D								
						var refViewport3D = refViewport2DVisual3D.FindAncestor<Viewport3D>();

						// search if Viewport3D is the parent of the viewportRoot
						foreach (Visual3D refVisual3D in refViewport3D.Children)
							if (refVisual3D.IsAncestorOf(m_refViewport2DRoot))
							{
								// The first Visual3D child of the Viewport3D that contains the 2D
								// root is used as the 3D root.
								m_refVisual3DRoot = refVisual3D;
							
								// create all GeometryTransform for conversion
								m_refReferenceToViewport2DRoot = m_refReferenceElement.TransformToAncestor(m_refViewport2DRoot);
								m_refViewport2DToSpace3DRoot = m_refViewport2DRoot.TransformToAncestor(m_refVisual3DRoot);
								// Screen coordinates are taken relative to the application's main
								// window, so the panel must be shown inside that window.
								m_refVisual3DToWindow = m_refVisual3DRoot.TransformToAncestor(Application.Current.MainWindow);

								// we determine the corners of the Viewport2D in 3D space
								m_refTopLeftIn3D = m_refViewport2DToSpace3DRoot.Transform(new Point(0, 0));
								// Only three corners are projected; the panel is taken as a flat
								// parallelogram in 3D, so the fourth corner follows from the other
								// three.
								m_refTopRightIn3D = m_refViewport2DToSpace3DRoot.Transform(new Point(m_refViewport2DRoot.ActualWidth, 0));
								m_refBottomLeftIn3D = m_refViewport2DToSpace3DRoot.Transform(new Point(0, m_refViewport2DRoot.ActualHeight));

								// calcul the vector needed to find a point in the 3D space corresponding to one point on the ViewPort2D
								m_refVectorXTo3D = (m_refTopRightIn3D - m_refTopLeftIn3D) / m_refViewport2DRoot.ActualWidth;
								// Per-pixel step vectors: for a 200 px wide root whose right
								// corner lies 4 units from the left corner along X, one pixel
								// moves 0.02 units along X.
								m_refVectorYTo3D = (m_refBottomLeftIn3D - m_refTopLeftIn3D) / m_refViewport2DRoot.ActualHeight;
								
								// Stop at the first match so that later children cannot overwrite
								// the transforms.
								m_bHasBeenInitialized = true; break;
							}
					}
				}
			}
			catch (Exception)
			{
				// Any failure while building the transforms leaves the provider uninitialized, so
				// the position methods return null instead of throwing.
				m_bHasBeenInitialized = false;
			}
		}

		/// <summary>
		/// Return an absolute position (AdoernerAbsolutePosition).
		/// </summary>
		/// <param name="refPosition"></param>
		/// <returns></returns>
		public override Point? TransformPosition(AdornerAnchorPosition refPosition)
		{
			// function work only if method initialize was call
			if (m_bHasBeenInitialized)
			{
				// convert from position to point
				var refPoint = new Point(
					(m_refReferenceElement.ActualWidth) * refPosition.XPosition + refPosition.XOffset,
					(m_refReferenceElement.ActualHeight) * refPosition.YPosition + refPosition.YOffset);

				// The point is mapped linearly on the panel plane instead of through the 2D-to-3D
				// transform for each point, then projected into the window and converted to canvas
				// coordinates through screen space.
				try
				{
					// convert the point to the viewport2DRoot
					Point p = m_refReferenceToViewport2DRoot.Transform(refPoint);

					// compute the point in 3D
					Point3D refPointIn3D = m_refTopLeftIn3D + p.X * m_refVectorXTo3D + p.Y * m_refVectorYTo3D;

					// find the point on screen
					Point pointOnScreen = m_refVisual3DToWindow.Transform(refPointIn3D);

					// draw it in the adorner canvas
					return m_refAdornersCanvas.PointFromScreen(
						Application.Current.MainWindow.PointToScreen(pointOnScreen));
				}
				catch(Exception)
				{
					// A null result tells callers that the adorner cannot be placed for now.
					return null;
				}
			}
			else
			{
				// Null until InitializeForElement has succeeded.
				return null;
			}
		}

		/// <summary>
		/// Return an absolute position (AdoernerAbsolutePosition).
		/// </summary>
		/// <param name="refAdornerAbsolutePosition"></param>
		/// <returns></returns>
		public override Point? TransformPosition(AdornerAbsolutePosition refAdornerAbsolutePosition)
		{
			// function work only if method initialize was call
			if (m_bHasBeenInitialized)
			{
				// convert from position to point
				var refPoint = new Point(refAdornerAbsolutePosition.XPosition, refAdornerAbsolutePosition.YPosition);

				// Absolute positions take the same chain as anchor positions, with no scaling by
				// the element size.
				try
				{
					// convert the point to the viewport2DRoot
					Point p = m_refReferenceToViewport2DRoot.Transform(refPoint);

					// compute the point in 3D
					Point3D refPointIn3D = m_refTopLeftIn3D + p.X * m_refVectorXTo3D + p.Y * m_refVectorYTo3D;

					// find the point on screen
					Point pointOnScreen = m_refVisual3DToWindow.Transform(refPointIn3D);

					// draw it in the adorner canvas
					return m_refAdornersCanvas.PointFromScreen(
						Application.Current.MainWindow.PointToScreen(pointOnScreen));
				}
				catch (Exception)
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		///  Transform a relative position to a angle rotation.
		/// </summary>
		/// <param name="refAdornerAnchorPosition"></param>
		/// <returns></returns>
		public override double TransformRotation(AdornerAnchorPosition refAdornerAnchorPosition)
		{
			// Anchored adorners get no rotation in 3D, unlike the 2D provider, which returns the
			// element's angle.
			return 0;
		}

		/// <summary>
		/// Transform an absolute position to a angle rotation.
		/// </summary>		
		public override double TransformRotation(AdornerAbsolutePosition refAdornerAbsolutePosition)
		{
			// The absolute rotation is passed through unchanged; the 3D tilt of the panel is not
			// compensated.
			return refAdornerAbsolutePosition.Rotation;
		}
	}
}
