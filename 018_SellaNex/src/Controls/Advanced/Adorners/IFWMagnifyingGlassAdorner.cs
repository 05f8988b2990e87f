/*
 * Hosts magnifying-glass content built from a DataTemplate on a single Canvas over the adorned
 * element, and adds itself to that element's adorner layer during construction. Touch input and
 * left-button mouse input drive MultitouchGestureManager in three steps: down when capture is
 * gained, move while captured, and up when capture is lost. Touch gestures are reported against
 * the adorner, while mouse gestures are reported against the content element. The adorner's own
 * command bindings handle the MultitouchGestureCommands Translate and Scale commands. Translate
 * moves the content, and Scale multiplies the glass's ZoomFactor but is only allowed while the
 * result stays within MinZoomFactor..MaxZoomFactor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;
using SellaNex.Input;
using Microsoft.Surface.Presentation.Input;

namespace SellaNex.Controls.Advanced.Adorners
{
    /// <summary>
	/// Represents the magnifying glass Adorner.
    /// </summary>
	public class IFWMagnifyingGlassAdorner : Adorner
	{
		/// <summary>
		/// The adorner's only visual child; every content element built from the template is placed
		/// on it.
		/// </summary>
		protected Canvas m_refCanvas;
		/// <summary>
		/// Glass whose ZoomFactor the Scale command changes; when null, scale commands are still
		/// allowed and marked handled but change nothing.
		/// </summary>
		protected IFWMagnifyingGlass m_refMagnifyingGlass;
		/// <summary>
		/// Null until a template yields a FrameworkElement; the translate and mouse gesture calls
		/// act on this element.
		/// </summary>
		protected FrameworkElement m_refMagnifyingGlassContent;//the view place
		/// <summary>
		/// Given to each content element as its DataContext when it is loaded.
		/// </summary>
		protected object m_refDataContext;

        #region Constructors
        public IFWMagnifyingGlassAdorner( FrameworkElement refAdornedElement, //The element being adorned
            IFWMagnifyingGlass refMagnifyingGlass,
            Object refDataContext,
            DataTemplate refDataTemplate)
			: base(refAdornedElement)
        {
            // Creating the collection with this adorner as parent makes every visual added to it a
            // visual child of the adorner.
            VisualCollection baseAdornerLayerChildren = new VisualCollection(this);

            // Both fields must be set before CreateMagnifyingGlass runs, because it assigns
            // m_refDataContext to the new content.
            m_refMagnifyingGlass = refMagnifyingGlass;
            m_refDataContext = refDataContext;
            
            m_refCanvas = new Canvas();
            baseAdornerLayerChildren.Add(m_refCanvas);

            // Must follow the canvas creation, since the loaded content is added to m_refCanvas.
            CreateMagnifyingGlass(refDataTemplate);

			// where to display it ?
            AdornerLayer refAdornerLayer = AdornerLayer.GetAdornerLayer(refAdornedElement);
            // GetAdornerLayer returns null when no adorner layer exists above the element, so the
            // element must already be in a tree that has one, or this call fails.
            refAdornerLayer.Add(this);

        }
        #endregion

        #region Create Magnifying Glass
        /// <summary>
        /// Create the magnifying glass container canva
        /// </summary>
        protected virtual void CreateMagnifyingGlass(DataTemplate refDataTemplate)
        {
            DataTemplate refCurrentDataTemplate = refDataTemplate;

            // With no template supplied, the theme dictionary is merged into the adorner's own
            // Resources and "MagnifyingGlassDataTemplate" is looked up; if the lookup also fails,
            // nothing is loaded and any existing content stays.
            if (refCurrentDataTemplate == null)
            {
                if (!Resources.MergedDictionaries.Contains(new ResourceDictionary { Source = new Uri("pack://application:,,,/IFWControls;component/Themes/Generic.xaml") }))
                {
                    Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/IFWControls;component/Themes/Generic.xaml") });
                }

                refCurrentDataTemplate = TryFindResource("MagnifyingGlassDataTemplate") as DataTemplate;
            }

			// load content of magnifying glass
            if (refCurrentDataTemplate != null)
            {
                // Before new content is added, the previous content loses its bindings and touch
                // handlers and is taken off the canvas, so the canvas holds at most one content
                // element.
                if (m_refMagnifyingGlassContent != null && m_refCanvas.Children.Contains(m_refMagnifyingGlassContent))
                {
                    m_refMagnifyingGlassContent.CommandBindings.Clear();
                    m_refMagnifyingGlassContent.InputBindings.Clear();

                    m_refMagnifyingGlassContent.PreviewTouchDown -= OnMagnifyingGlassContentPreviewTouchDown;
                    m_refMagnifyingGlassContent.PreviewTouchUp -= OnMagnifyingGlassContentPreviewTouchUp;

                    m_refCanvas.Children.Remove(m_refMagnifyingGlassContent);
                }

                // LoadContent builds a new element tree on each call; a template whose root is not
                // a FrameworkElement adds nothing.
                var refMagnifyingGlassContent = refCurrentDataTemplate.LoadContent() as FrameworkElement;
                if (refMagnifyingGlassContent != null)
                {
                    m_refMagnifyingGlassContent = refMagnifyingGlassContent;

					// Associate commands to allow magnifying glass translating and scaling
                    //Translate
                    CommandBinding refTranslateCommandBinding = new CommandBinding(MultitouchGestureCommands.Translate, ExecuteTranslateMagnifyingGlassCommand);
                    // The bindings are registered on the adorner, an ancestor of the content, so
                    // the commands are handled here whether they are raised on the content or on
                    // the adorner.
                    CommandBindings.Add(refTranslateCommandBinding);

                    //Scale
                    CommandBinding refScaleCommandBinding = new CommandBinding(MultitouchGestureCommands.Scale, ExecuteScaleMagnifyingGlassCommand, CanExecuteScaleMagnifyingGlassCommand);
                    // The CanExecute handler refuses any scale step that would move ZoomFactor
                    // outside the glass's range.
                    CommandBindings.Add(refScaleCommandBinding);
                    
                    //Set the data context on the magnifying glass content.
                    m_refMagnifyingGlassContent.DataContext = m_refDataContext;
                    m_refCanvas.Children.Add(m_refMagnifyingGlassContent);
                }
            }
        }

        /// <summary>
        /// Gets the content of the magnifying glass.
        /// </summary>
        public FrameworkElement Content
        {
            get
            {
                return m_refMagnifyingGlassContent;
            }
        }
        #endregion

        #region Measure and Arrange Overrides & Helpers
        /// <summary>
        /// There is always exactly one visual child, the canvas; GetVisualChild ignores its index
        /// and always returns it.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_refCanvas;
        }

        /// <summary>
        /// The canvas is laid out over the adorned element's own bounds at the origin, so content
        /// canvas coordinates are relative to that element's top-left corner; finalSize is returned
        /// as given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect refRect = new Rect(AdornedElement.RenderSize);
            m_refCanvas.Arrange(refRect);
            return finalSize;
        }

        /// <summary>
        /// The adorner asks for exactly the size the canvas reports.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            m_refCanvas.Measure(constraint);
            return m_refCanvas.DesiredSize;
        }
        #endregion

        #region Touch/Mouse Handling Methods
        #region isTouch Methods
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            OnInputDeviceEnter(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }

        /// <summary>
        /// A touch starts feeding the gesture manager only once the adorner has captured it, not at
        /// TouchDown.
        /// </summary>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            MultitouchGestureManager.ProcessTouchDown(this, e.TouchDevice);
            OnGotInputDeviceCapture(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            // Moves reach the gesture manager only for touches the adorner has captured, which
            // matches the capture-based down in OnGotTouchCapture.
            if (TouchesCaptured.Contains(e.TouchDevice))
            {
                MultitouchGestureManager.ProcessTouchMove(this, e.TouchDevice);
            }

            OnInputDeviceMove(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            OnInputDeviceLeave(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            // Ends the gesture begun in OnGotTouchCapture before the shared hook and the base
            // handler run.
            MultitouchGestureManager.ProcessTouchUp(this, e.Device);
            OnLostInputDeviceCapture(e);
            base.OnLostTouchCapture(e);
        }
        #endregion
        #region IsMouse Methods
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The mouse handlers run the shared hooks only when
            // IFWInputHelpers.MouseEventIsNotATouch returns true.
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }

            // Marked handled whether or not the branch ran, so mouse enter never routes past the
            // adorner.
            e.Handled = true;
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {

                FindName("grdRootOfMagnifyingGlass");
                // Mouse gestures are reported against the content element, whereas touch gestures
                // use the adorner.
                MultitouchGestureManager.ProcessTouchDown(m_refMagnifyingGlassContent, e.Device);
                System.Console.WriteLine("Down");
                OnGotInputDeviceCapture(e);
                
            }

            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // When the check fails, neither the base handler nor the hook runs and the event is
            // not marked handled here.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchUp(m_refMagnifyingGlassContent, e.Device);
                System.Console.WriteLine("\nUp");
                base.OnLostMouseCapture(e);
                OnLostInputDeviceCapture(e);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.ChangedButton == MouseButton.Left) && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                // Taking capture raises GotMouseCapture, and OnGotMouseCapture is where the
                // gesture starts; OnInputDeviceDown runs afterwards.
                this.CaptureMouse();
                OnInputDeviceDown(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Moves count only while the left button is held and the adorner owns the capture
            // taken in OnMouseDown.
            if (e.LeftButton == MouseButtonState.Pressed && e.Device.GetCaptured() == this && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                System.Console.Write("-");
                MultitouchGestureManager.ProcessTouchMove(m_refMagnifyingGlassContent, e.Device);
                OnInputDeviceMove(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                // Releasing capture raises LostMouseCapture, which ends the gesture in
                // OnLostMouseCapture.
                this.ReleaseMouseCapture();
                OnInputDeviceUp(e);
            }

            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
            }

            e.Handled = true;
        }
        #endregion
        #region Input Event Methods
        /// <summary>
        /// Overridable hooks shared by the touch and mouse paths; by default each one only marks
        /// the event handled.
        /// </summary>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            e.Handled = true;
        }

        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Move and leave are marked handled only when this adorner holds the device's capture,
            // so moves from other devices keep routing.
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }
		#endregion
        #endregion

		#region Private methods
		#region Commands methods
		#region Translate Magnifying glass command handling methods
		/// <summary>
		/// Called when a translation occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		protected void ExecuteTranslateMagnifyingGlassCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Parameters that are not MultitouchGestureEventArgs leave the command unhandled, so
			// it keeps routing.
			if (e.Parameter is MultitouchGestureEventArgs refMultitouchGestureEventArgs)
			{
				MultitouchGestureCommands.ApplyTranslateRotateScaleToFrameworkElement(m_refMagnifyingGlassContent, refMultitouchGestureEventArgs, true, false, false, true);
				e.Handled = true;
			}
		}
		#endregion
		#region Scale Magnifying glass command handling methods
		/// <summary>
		/// Called when a Scale magnifying glass occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		protected void ExecuteScaleMagnifyingGlassCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is MultitouchGestureEventArgs refMultitouchGestureEventArgs)
			{
				if (refMultitouchGestureEventArgs.HasAffineTransformation2D())
				{
					// Only the X scale is used; for example, ZoomFactor 2 with fScaleX 1.25
					// becomes 2.5.
					double fScale = refMultitouchGestureEventArgs.AffineTransformation2D.fScaleX;

					if (m_refMagnifyingGlass != null)
					{
						m_refMagnifyingGlass.ZoomFactor *= fScale;
					}

					e.Handled = true;
				}
			}

		}

		/// <summary>
		/// Can magnifying glass execute be performed?
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		protected void CanExecuteScaleMagnifyingGlassCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// The default is allowed, covering a non-gesture parameter, a gesture without an
			// affine transform, and a null glass.
			bool bCanExecute = true;

			if (e.Parameter is MultitouchGestureEventArgs refMultitouchGestureEventArgs)
			{
				if (refMultitouchGestureEventArgs.HasAffineTransformation2D())
				{
					double fScale = refMultitouchGestureEventArgs.AffineTransformation2D.fScaleX;

					if (m_refMagnifyingGlass != null)
					{
						// Both bounds are inclusive and an out-of-range step is refused, not
						// clamped: ZoomFactor 4 with fScaleX 1.5 against MaxZoomFactor 5 gives 6,
						// so the step is rejected and the zoom stays at 4.
						bCanExecute = (m_refMagnifyingGlass.ZoomFactor * fScale <= m_refMagnifyingGlass.MaxZoomFactor &&
							m_refMagnifyingGlass.ZoomFactor * fScale >= m_refMagnifyingGlass.MinZoomFactor);
					}
				}
			}

			e.CanExecute = bCanExecute;
		}
		#endregion
		#endregion
		#endregion
		#region Magnifying Glass Content Events Handlers
        protected void OnMagnifyingGlassContentPreviewTouchDown(object sender, TouchEventArgs e)
        {
        }

        protected void OnMagnifyingGlassContentPreviewTouchUp(object sender, TouchEventArgs e)
        {
        }
		#endregion

        #region Detach & Destroy
        /// <summary>
        /// Needs the same adorner layer as construction; the content's bindings are cleared and it
        /// is taken off the canvas after the adorner leaves the layer.
        /// </summary>
        public void Detach()
        {
            var refAdornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            refAdornerLayer.Remove(this);

            //m_refCanvas remove children
            if (m_refMagnifyingGlassContent != null)
            {
                m_refMagnifyingGlassContent.InputBindings.Clear();
                m_refMagnifyingGlassContent.CommandBindings.Clear();

                if (m_refCanvas.Children.Contains(m_refMagnifyingGlassContent))
                {
                    m_refCanvas.Children.Remove(m_refMagnifyingGlassContent);
                }
            }
        }
        #endregion
    }
}
