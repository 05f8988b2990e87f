using System;
using System.Windows;
using System.Windows.Media;
using Scene.Plugin.Composer.View;

namespace Scene.Plugin.Composer.Controls
{
	using System.Windows.Controls;
	

	/// <summary>
	/// Transforms Adorner position to canvas position for panel in 2D.
	/// </summary>
	public class Transform2DProvider : TransformProvider
	{
		#region Protected Members

		/// <summary>
		/// Matrix to transform the reference element coordinates to the AdornersCanvas
		/// </summary>
		protected GeneralTransform m_refGeneralTransform;	
	
		#endregion Protected Members

		/// <summary>
		/// The rotation of the reference element.
		/// m_dCurrentAngle is used to compensate that angle when calculating
		/// the rotation of the adorners.
		/// </summary>
		protected double m_dCurrentAngle;

		/// <summary>
		/// Contructor.
		/// </summary>
		/// <param name="refAdornersCanvas">The AdornersCanvas which contains the Adorner to transform.</param>
		public Transform2DProvider(AdornersCanvas refAdornersCanvas)
			: base(refAdornersCanvas)
		{
		}

		/// <summary>
		/// Initialize values when the reference element changes 
		/// Calcul the matrixGeneralTransform from refference element to AdornerCanvas
		/// </summary>
		/// <param name="refFrameworkElement"></param>
		public override void InitializeForElement(FrameworkElement refFrameworkElement)
		{
			base.InitializeForElement(refFrameworkElement);
			// Throws if the element and the canvas share no common visual ancestor; there is no
			// catch here, unlike the 3D provider.
			m_refGeneralTransform = refFrameworkElement.TransformToVisual(m_refAdornersCanvas);

			// the current angle is the angle between the reference element's upward axis and the canvas upward axis
			Point p1 = m_refGeneralTransform.Transform(new Point(0, 1));
			// The two points map the element's local axis running from (0,1) to (0,0), which is
			// the element's upward direction in canvas space.
			Point p2 = m_refGeneralTransform.Transform(new Point(0, 0));
			Vector v = new Vector(p2.X - p1.X, p2.Y - p1.Y);
			// Signed angle in degrees from canvas "up" (0,-1): for an element rotated 90°
			// clockwise, its up axis maps to (1,0) and the result is 90.
			m_dCurrentAngle = Vector.AngleBetween(new Vector(0, -1), v);	
		}


		/// <summary>
		/// Return an absolute position (AdoernerAbsolutePosition).
		/// </summary>
		/// <param name="refPosition"></param>
		/// <returns></returns>
		public override Point? TransformPosition(AdornerAnchorPosition refPosition)
		{			
			// convert from position to point
			Point refPoint = new Point(
				(m_refReferenceElement.ActualWidth) * refPosition.XPosition + refPosition.XOffset,
				(m_refReferenceElement.ActualHeight) * refPosition.YPosition + refPosition.YOffset);

			try
			{
				// Anchor positions are fractions of the element size plus pixel offsets, e.g.
				// XPosition 0.5 with XOffset 10 on a 100 px wide element gives x = 60 before the
				// transform.
				return m_refGeneralTransform.Transform(refPoint);
			}
			catch(Exception)
			{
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
			// convert from position to point
			Point refPoint = new Point(refAdornerAbsolutePosition.XPosition, refAdornerAbsolutePosition.YPosition);

			try
			{
				return m_refGeneralTransform.Transform(refPoint);
			}
			catch (Exception)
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
			// Anchored adorners take the element's rotation so that they stay aligned with it.
			return m_dCurrentAngle;
		}
		

		/// <summary>
		/// Transform an absolute position to a angle rotation.
		/// </summary>		
		public override double TransformRotation(AdornerAbsolutePosition refAdornerAbsolutePosition)
		{
			// Absolute rotations are relative to the element, so the element's angle is added to
			// get the canvas angle.
			return refAdornerAbsolutePosition.Rotation + m_dCurrentAngle;
		}
	}
}
