/*
 * Adorner controller for a text element that overlays a TextContentManipulatorControl, built from
 * the manipulator's content, in a rectangle tied to center, top-center and left-center anchors.
 * The overlay is active while the element is selected and accepts hit tests only while editing.
 * Mouse handlers on the move mask zone, attached only when that zone exists, count clicks: a
 * second release without movement selects the design composite through ISelectionService and turns
 * on content editing. That path is blocked while the Text property holds a binding value. Entering
 * editing hides the adorned control's TextBlock and TextBox, and selecting the element resets the
 * click state.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Scene.Plugin.Composer.Controls;
    using Scene.Plugin.Composer.Manipulation;
    public class TextAdornerController : ContainerAdornerController
    {
        private const string TEXT_PROPERTY_NAME = "Text";
        private bool m_bMouseDown;
        private Point m_refMouseDownPosition;
        private FrameworkElement m_refZoneContent;

        #region Constructors, Initialization

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------
        public TextAdornerController(VisualManipulator refManipulator)
            : base(refManipulator, true)
        {
            m_refCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0.5, 0, 0);
            this.AnchorPositions.Add(m_refCenterAnchorPositionDescription);

            // Anchors the base already supplies are reused; only missing ones are created and
            // registered.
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

            TextContentManipulatorControl refTextControl
              = new TextContentManipulatorControl
              {
                  ViewModel = refManipulator.GetContent()
              };
            // Hit testing on the overlay is enabled only by HandleIsEditingContentChanged, while
            // editing.
            refTextControl.IsHitTestVisible = false;

            m_refTextRectDescription = new RectDescription(refTextControl, m_refCenterAnchorPositionDescription, m_refTopCenterAnchorPositionDescription, m_refLeftCenterAnchorPositionDescription, true);
            this.Components.Add(m_refTextRectDescription);

            // Add design specific event handlers
            if (m_refMoveMaskZoneDescription != null)
            {
                // The zone is kept in a field so Dispose can detach from the same element. It
                // stays null when there is no move mask zone, and Dispose checks for that.
                m_refZoneContent = m_refMoveMaskZoneDescription.ZoneContent;
                m_refZoneContent.PreviewMouseDown += this.OnMouseDown;
                m_refZoneContent.PreviewMouseMove += this.OnMouseMove;
                m_refZoneContent.PreviewMouseUp += this.OnMouseUp;
            }

            UpdateComponentsStatus();
        }

        #endregion

        protected AdornerAnchorPosition m_refCenterAnchorPositionDescription;
        protected RectDescription m_refTextRectDescription;

        #region Core Methods

        protected override void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsEditingContentChanged(refOldValue, refNewValue);
            if (m_refTextRectDescription != null && m_refTextRectDescription.ZoneContent != null)
            {
                // While editing, the overlay takes input; otherwise clicks fall through to the
                // move mask zone and its preview handlers.
                m_refTextRectDescription.ZoneContent.IsHitTestVisible = refNewValue;
            }
        }

        protected override void UpdateComponentsStatus()
        {
            base.UpdateComponentsStatus();
            if (m_refTextRectDescription != null)
            {
                // The overlay is shown only for a selected element.
                m_refTextRectDescription.IsActive = this.IsSelected;
            }
        }

        public override void Dispose()
        {
            if (m_refZoneContent != null)
            {
                m_refZoneContent.PreviewMouseDown -= this.OnMouseDown;
                m_refZoneContent.PreviewMouseMove -= this.OnMouseMove;
                m_refZoneContent.PreviewMouseUp -= this.OnMouseUp;
            }
            base.Dispose();
        }


        #endregion

        #region Update status methods
        bool m_bMouseMoved;

        /// <summary>
        /// Call after each move and mouse down is true, to determined if the state is mouse moved
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // PointToScreen needs a presentation source, so moves on a zone that is not in a
            // visual tree are ignored.
            if (PresentationSource.FromVisual(m_refZoneContent) == null)
            {
                return;
            }

            Point mousePos = m_refZoneContent.PointToScreen(Mouse.GetPosition(m_refZoneContent));

            if (m_bMouseDown)
            {
                // A move in any direction away from the press point counts as movement.
                if (m_refMouseDownPosition.X != mousePos.X
                    || m_refMouseDownPosition.Y != mousePos.Y)
                {
                    /* bMouseMoved est le booléen qui stocke si la souris a bougé depuis le mouseDown*/
                    m_bMouseMoved = true;
                    // A drag counts as a fresh first click, so the release that ends it does not
                    // start editing.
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
            this.m_refMouseDownPosition = m_refZoneContent.PointToScreen(Mouse.GetPosition(m_refZoneContent));
            m_bMouseMoved = false;
            m_bMouseDown = true;
        }
        bool m_bFirstClick = true; //HACK! Because rollback and begin edit directly when the second click is on Manipulator.IsEditingContent = true;
        /// <summary>
        /// Internal activation on 2eme Breautorelease
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Trace with an unbound Text property: the first still release only sets the
            // first-click flag to false, and the next still release selects the composite and
            // enters editing. With a bound Text property the condition is always false, so the
            // flag stays false and clicks never start editing. The same holds when Manipulator or
            // its DesignComposite is null.
            if (!IsTextPropertyBound() && !m_bMouseMoved && !m_bFirstClick
                && this.Manipulator != null && this.Manipulator.DesignComposite != null)
            {
                // Selection happens before IsEditingContent is set, so editing starts on a
                // selected composite.
                this.Manipulator.ServicesLocator.Resolve<ISelectionService>().Select(this.Manipulator.DesignComposite, true);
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
            // Cleared on every release, so moves made after the button is up are not counted as
            // drags.
            m_bMouseDown = false;
        }

        #endregion

        private void OnIsEditingContentChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            FrameworkElement refAdornedControl = GetAdornedControl();

            // Either display element may be absent; each one found is hidden while editing and
            // shown again afterwards, leaving only the overlay visible.
            if (refAdornedControl != null)
            {
                // Search content TextBlock visualelement
                TextBlock refDisplayTextBlock = refAdornedControl.FindDescendants<TextBlock>();
                if (refDisplayTextBlock != null)
                {
                    refDisplayTextBlock.Visibility = args.NewValue ? Visibility.Hidden : Visibility.Visible;   // Argument : ! Visibility.Hidden
                }
                // Search content TextBox visualelement
                TextBox refDisplayTextBox = refAdornedControl.FindDescendants<TextBox>();
                if (refDisplayTextBox != null)
                {
                    refDisplayTextBox.Visibility = args.NewValue ? Visibility.Hidden : Visibility.Visible;   // Argument : ! Visibility.Hidden
                }
            }
        }

        protected override void HandleManipulatorChanged(VisualManipulator refOldValue, VisualManipulator refNewValue)
        {
            base.HandleManipulatorChanged(refOldValue, refNewValue);

            // Subscriptions follow the manipulator: the old one is detached before the new one is
            // attached, so a replaced manipulator no longer drives the click state or the
            // visibility.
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
            // Gaining selection resets the state, so the release right after selecting is always a
            // first click.
            if (args.NewValue)
            {
                m_bFirstClick = true;
                m_bMouseMoved = false;
            }
        }

        /// <summary>
        /// Returns true only when the visual has a Text property whose Value is a
        /// DesignBindingValueVM. A missing visual, a missing property or a null value gives false.
        /// The method is virtual, so subclasses can change what counts as bound.
        /// </summary>
        protected virtual bool IsTextPropertyBound()
        {
            bool bIsPropertyBound = false;

            if (Visual != null)
            {
                DesignPropertyVM refProperty = Visual.GetProperty(TEXT_PROPERTY_NAME);
                if (refProperty != null)
                {
                    bIsPropertyBound = refProperty.Value != null && refProperty.Value is DesignBindingValueVM;
                }
            }

            return bIsPropertyBound;
        }
    }
}
