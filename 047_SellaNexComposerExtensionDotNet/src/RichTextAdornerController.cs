/*
 * Adorner controller for a rich text element that overlays a RichTextContentManipulatorControl,
 * built from the manipulator's content, inside a rectangle tied to center, top-center and
 * left-center anchors. The overlay is active only while the element is selected and accepts hit
 * tests only while content is being edited. Presses, moves and releases on the move mask zone are
 * tracked so that a second release without movement switches the manipulator into content editing,
 * and selecting the element resets that click state. While editing, the adorned control's
 * RichTextBox is hidden, and leaving editing returns focus to the main window.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using System.Windows;
    using System.Windows.Controls;
    using Scene.Plugin.Composer.Controls;
    using Scene.Plugin.Composer.Manipulation;
    public class RichTextAdornerController : ContainerAdornerController
    {
        private const string RichText_PROPERTY_NAME = "RichText";
        private bool m_bMouseMoved;
        private bool m_bMouseDown;
        private Point ref_MouseDownPosition;
        private FrameworkElement m_refZoneContent;
        private bool m_bFirstClick = true;

        #region Constructors, Initialization

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------
        public RichTextAdornerController(VisualManipulator refManipulator)
            : base(refManipulator, true)
        {
            m_refCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0.5, 0, 0);
            this.AnchorPositions.Add(m_refCenterAnchorPositionDescription);

            // The top-center and left-center anchors are created only when the base has not
            // already provided them, so each is registered at most once.
            if (m_refTopCenterAnchorPositionDescription == null)
            {
                m_refTopCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0, 0, 0);
                this.AnchorPositions.Add(m_refTopCenterAnchorPositionDescription);
            }

            if (m_refLeftCenterAnchorPositionDescription == null)
            {
                m_refLeftCenterAnchorPositionDescription = new AdornerAnchorPosition(0, 0.5, 0, 0);
                this.AnchorPositions.Add(m_refLeftCenterAnchorPositionDescription);
            }

            RichTextContentManipulatorControl refRichTextControl
              = new RichTextContentManipulatorControl
              {
                  ViewModel = refManipulator.GetContent()
              };
            // The overlay starts out ignoring hit tests; HandleIsEditingContentChanged turns them
            // on while editing.
            refRichTextControl.IsHitTestVisible = false;

            m_refRichTextRectDescription = new RectDescription(refRichTextControl, m_refCenterAnchorPositionDescription, m_refTopCenterAnchorPositionDescription, m_refLeftCenterAnchorPositionDescription, true);
            this.Components.Add(m_refRichTextRectDescription);

            // Add control's specific event handlers
            m_refZoneContent = m_refMoveMaskZoneDescription.ZoneContent;
            // Preview events reach this controller before any bubbling MouseDown, MouseMove or
            // MouseUp handlers.
            m_refZoneContent.PreviewMouseDown += this.OnMouseDown;
            m_refZoneContent.PreviewMouseMove += this.OnMouseMove;
            m_refZoneContent.PreviewMouseUp += this.OnMouseUp;

            UpdateComponentsStatus();
        }

        #endregion

        protected AdornerAnchorPosition m_refCenterAnchorPositionDescription;
        protected RectDescription m_refRichTextRectDescription;

        #region Core Methods

        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsEditingContentChanged(refOldValue, refNewValue);
            if (m_refRichTextRectDescription != null && m_refRichTextRectDescription.ZoneContent != null)
            {
                // While editing, the overlay receives input; otherwise clicks pass through it to
                // the move mask zone.
                m_refRichTextRectDescription.ZoneContent.IsHitTestVisible = refNewValue;
            }
        }

        protected override void UpdateComponentsStatus()
        {
            base.UpdateComponentsStatus();
            if (m_refRichTextRectDescription != null)
            {
                m_refRichTextRectDescription.IsActive = this.IsSelected;
            }
        }

        public override void Dispose()
        {
            m_refZoneContent.PreviewMouseDown -= this.OnMouseDown;
            m_refZoneContent.PreviewMouseMove -= this.OnMouseMove;
            m_refZoneContent.PreviewMouseUp -= this.OnMouseUp;
            base.Dispose();
        }

        #endregion

        #region Update status methods

        /// <summary>
        /// Call after each move and mouse down is true, to determined if the state is mouse moved
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // PointToScreen needs a presentation source, so moves on a detached zone are ignored.
            if (PresentationSource.FromVisual(m_refZoneContent) == null)
            {
                return;
            }

            Point mousePos = m_refZoneContent.PointToScreen(System.Windows.Input.Mouse.GetPosition(m_refZoneContent));

            if (m_bMouseDown)
            {
                // A move away from the press point in any direction counts as movement.
                if (ref_MouseDownPosition.X != mousePos.X
                    || ref_MouseDownPosition.Y != mousePos.Y)
                {
                    /* bMouseMoved est le booléen qui stocke si la souris a bougé depuis le mouseDown*/
                    m_bMouseMoved = true;
                    // A drag also resets the first-click flag, so the release that ends it counts
                    // as a new first click rather than a second one.
                    m_bFirstClick = true;
                }
            }
        }

        /// <summary>
        /// Store MouseDown position
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (PresentationSource.FromVisual(m_refZoneContent) == null)
            {
                return;
            }

            // Stored in screen coordinates, the same space OnMouseMove compares in.
            this.ref_MouseDownPosition = m_refZoneContent.PointToScreen(System.Windows.Input.Mouse.GetPosition(m_refZoneContent));
            m_bMouseMoved = false;
            m_bMouseDown = true;
        }

        /// <summary>
        /// Internal activation on 2eme Breautorelease
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_refZoneContent.IsVisible)
            {
                // Trace from selection (first true, moved false): the first still release sets
                // first to false, and a second still release enters editing and sets first back to
                // true. If the pointer moves during the second press, moved and first both become
                // true, so that release only clears first again and a third still click is needed.
                if (!m_bMouseMoved && !m_bFirstClick)
                {
                    Manipulator.IsEditingContent = true;
                    m_bMouseMoved = false;
                    m_bFirstClick = true;
                }
                else
                {
                    if (m_bFirstClick)
                    {
                        m_bFirstClick = false;
                    }
                }
                m_bMouseDown = false;
            }
        }

        #endregion

        private void OnIsEditingContentChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            FrameworkElement refAdornedControl = this.GetAdornedControl();

            if (refAdornedControl != null)
            {
                // Search content TextBlock visualelement
                RichTextBox refDisplayRichTextBlock = refAdornedControl.FindDescendants<RichTextBox>();
                if (refDisplayRichTextBlock != null)
                {
                    // The display RichTextBox is hidden while editing so only the overlay shows
                    // the text, and it reappears when editing ends.
                    refDisplayRichTextBlock.Visibility = args.NewValue ? Visibility.Hidden : Visibility.Visible;   // Argument : ! Visibility.Hidden
                }
            }

            if (!args.NewValue)
            {
                // Ending an edit moves keyboard focus to the main window, away from the overlay.
                Application.Current.MainWindow.Focus();
            }
        }

        protected override void HandleManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
            base.HandleManipulatorChanged(refOldValue, refNewValue);

            // Handlers move from the old manipulator to the new one, so events from a replaced
            // manipulator no longer reach this controller.
            if (refOldValue != null)
            {
                refOldValue.IsEditingContentChanged -= OnIsEditingContentChanged;
                refOldValue.IsSelectedChanged -= OnIsSelectedChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.IsEditingContentChanged += OnIsEditingContentChanged;
                refNewValue.IsSelectedChanged += OnIsSelectedChanged;
            }
        }

        private void OnIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Only gaining selection resets the state, so the first release after selecting never
            // starts editing.
            if (args.NewValue)
            {
                m_bFirstClick = true;
                m_bMouseMoved = false;
            }
        }
    }
}
