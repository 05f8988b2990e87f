using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SellaNex.Helpers;

namespace Scene.Plugin.Composer.Controls
{
	#region IFW Using Declarations
	using System.Windows.Controls;	
	using Scene.Plugin.Composer.View;
	#endregion

	/// <summary>
	/// Provide transform methods to transform from AdornerPosition to a canvas point with the correct rotation
	/// </summary>
	public abstract class TransformProvider : ITransformProvider
	{
		#region Protected Members

		/// <summary>
		/// The adorners canvas which contains the points (Adorners).
		/// </summary>
		protected AdornersCanvas m_refAdornersCanvas;

		/// <summary>
		/// The framework element on which we want to apply relative positioning.
		/// </summary>
		protected FrameworkElement m_refReferenceElement;

		#endregion Protected Members


		#region Public Methods
		
		/// <summary>
		/// Transform an AdornerPosition to a Point
		/// </summary>
		/// <param name="refPosition">Position.</param>
		/// <returns>A point (absolute coordinate) which can be use to set the position of an element in the AdornersCanvas.</returns>
		public abstract Point? TransformPosition(AdornerAnchorPosition refPosition);

		/// <summary>
		/// Transform an AdornerAbsolutePosition to a Point
		/// </summary>
		/// <param name="refAdornerAbsolutePosition"></param>
		/// <returns>A point (absolute coordinate) which can be used to set the position of an element in the Adorners Canvas.</returns>
		public abstract Point? TransformPosition(AdornerAbsolutePosition refAdornerAbsolutePosition);

		/// <summary>
		/// Transform an AdornerAnchorPosition to a rotation angle.
		/// </summary>
		/// <param name="refAdornerAnchorPosition"></param>
		/// <returns>A angle.</returns>
		public abstract double TransformRotation(AdornerAnchorPosition refAdornerAnchorPosition);

		/// <summary>
		/// Transform an AdornerAbsolutePosition to a rotation angle.
		/// </summary>
		/// <param name="refAdornerAbsolutePosition"></param>
		/// <returns>A angle.</returns>
		public abstract double TransformRotation(AdornerAbsolutePosition refAdornerAbsolutePosition);

		#endregion // Public Methods	

		#region Constructor

		/// <summary>
		/// The canvas is fixed for the provider's lifetime; the reference element is supplied later
		/// through InitializeForElement.
		/// </summary>
		public TransformProvider(AdornersCanvas refAdornersCanvas)
		{
			m_refAdornersCanvas = refAdornersCanvas;
		}
		#endregion Constructor

		/// <summary>
		/// Better way to set properly properties of TransformProvider (e.g. AdornerCanvas
		/// may be defined when we set reference element).
		/// </summary>
		/// <param name="refFrameworkElement"></param>
		public virtual void InitializeForElement(FrameworkElement refFrameworkElement)
		{
			// Must be called before any TransformPosition call; the derived providers read the
			// reference element and the transforms computed here.
			m_refReferenceElement = refFrameworkElement;
		}
	}
}
