/*
 * Makes a borderless window movable and resizable through parts of its own template.
 * OnApplyTemplate looks up eight edge and corner Thumbs and a move Border by name, wires their
 * drags, and lets the Thumbs take input only when IWindowContent content allows resizing.
 * OnContentChanged repeats that check for later content. Each resize first goes through
 * CheckResizeMode. The window then copies its size, position and keyboard focus into that content,
 * and its close button hides such content instead of closing when the content asks for that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SellaNex.Controls.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Presentation.Common.Controls
{
    public class FloatingWindow : IFWWindow
    {
        #region Properties

        /// <summary>
        /// Template parts found in OnApplyTemplate. Each stays null when the template lacks that
        /// part, so every use checks for null first.
        /// </summary>
        protected Thumb m_refLeftAnchor;
        protected Thumb m_refTopAnchor;
        protected Thumb m_refBottomAnchor;
        protected Thumb m_refRightAnchor;

        protected Thumb m_refLeftTopAnchor;
        protected Thumb m_refLeftBottomAnchor;
        protected Thumb m_refRightTopAnchor;
        protected Thumb m_refRightBottomAnchor;

        protected Border m_refMoveAnchor;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Changes this type's defaults to hide the taskbar entry and drop the standard frame, so
        /// the template's anchors and move border provide the only chrome.
        /// </summary>
        static FloatingWindow()
        {
            ShowInTaskbarProperty.OverrideMetadata(typeof(FloatingWindow),
                new FrameworkPropertyMetadata(false));

            WindowStyleProperty.OverrideMetadata(typeof(FloatingWindow),
                new FrameworkPropertyMetadata(WindowStyle.None));
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The "as" casts give null for a missing or wrongly typed part, so a template may omit
            // any anchor.
            this.m_refLeftAnchor = GetTemplateChild("PART_LeftAnchor") as Thumb;
            this.m_refTopAnchor = GetTemplateChild("PART_TopAnchor") as Thumb;
            this.m_refBottomAnchor = GetTemplateChild("PART_BottomAnchor") as Thumb;
            this.m_refRightAnchor = GetTemplateChild("PART_RightAnchor") as Thumb;
            this.m_refLeftTopAnchor = GetTemplateChild("PART_LeftTopAnchor") as Thumb;
            this.m_refLeftBottomAnchor = GetTemplateChild("PART_LeftBottomAnchor") as Thumb;
            this.m_refRightTopAnchor = GetTemplateChild("PART_RightTopAnchor") as Thumb;
            this.m_refRightBottomAnchor = GetTemplateChild("PART_RightBottomAnchor") as Thumb;
            this.m_refMoveAnchor = GetTemplateChild("PART_MoveAnchor") as Border;

            if (this.m_refLeftAnchor != null)
            {
                // Left edge: the right edge stays fixed and the width is clamped at MinWidth. With
                // ActualWidth 300 and MinWidth 200, a drag of -50 gives max(200,350)-300 = 50, so
                // Left moves 50 left and Width grows by 50. A drag of +150 gives max(200,150)-300
                // = -100, so Left moves 100 right and Width stops at 200.
                this.m_refLeftAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth - e.HorizontalChange) - ActualWidth;
                    Left -= width;
                    Width += width;
                };
            }

            if (this.m_refRightAnchor != null)
            {
                // Right edge: Left stays put, so only the width changes, clamped at MinWidth. With
                // ActualWidth 300, a drag of +40 adds 40.
                this.m_refRightAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange) - ActualWidth;
                    Width += width;
                };
            }

            if (this.m_refTopAnchor != null)
            {
                // Top edge works like the left edge on the vertical axis: Top moves by the
                // opposite of the height change, so the bottom edge stays fixed.
                this.m_refTopAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double height = Math.Max(MinHeight, ActualHeight - e.VerticalChange) - ActualHeight;
                    Top -= height;
                    Height += height;
                };
            }

            if (this.m_refBottomAnchor != null)
            {
                // Bottom edge works like the right edge: only Height changes, clamped at
                // MinHeight.
                this.m_refBottomAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double height = Math.Max(MinHeight, ActualHeight + e.VerticalChange) - ActualHeight;
                    Height += height;
                };
            }

            if (this.m_refLeftTopAnchor != null)
            {
                // Each corner combines the rules of its two edges. The two axes are clamped
                // independently, so one can stop at its minimum while the other keeps following
                // the drag.
                this.m_refLeftTopAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth - e.HorizontalChange) - ActualWidth;
                    Left -= width;
                    Width += width;

                    double height = Math.Max(MinHeight, ActualHeight - e.VerticalChange) - ActualHeight;
                    Top -= height;
                    Height += height;
                };
            }

            if (this.m_refLeftBottomAnchor != null)
            {
                this.m_refLeftBottomAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth - e.HorizontalChange) - ActualWidth;
                    Left -= width;
                    Width += width;

                    double height = Math.Max(MinHeight, ActualHeight + e.VerticalChange) - ActualHeight;
                    Height += height;
                };
            }

            if (this.m_refRightTopAnchor != null)
            {
                this.m_refRightTopAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange) - ActualWidth;
                    Width += width;

                    double height = Math.Max(MinHeight, ActualHeight - e.VerticalChange) - ActualHeight;
                    Top -= height;
                    Height += height;
                };
            }

            if (this.m_refRightBottomAnchor != null)
            {
                this.m_refRightBottomAnchor.DragDelta += (s, e) =>
                {
                    this.CheckResizeMode();
                    double width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange) - ActualWidth;
                    Width += width;

                    double height = Math.Max(MinHeight, ActualHeight + e.VerticalChange) - ActualHeight;
                    Height += height;
                };
            }

            // A press on the move border starts a window drag.
            if (this.m_refMoveAnchor != null)
                m_refMoveAnchor.MouseLeftButtonDown += MoveAnchor_MouseLeftButtonDown;

            // Content may be set before the template is applied, while the anchor fields are still
            // null, so the resize permission is applied again here. Anchors stay drawn but ignore
            // input when CanResize is false.
            IWindowContent windContent = Content as IWindowContent;
            if (windContent != null)
            {
                if (this.m_refLeftAnchor != null) this.m_refLeftAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refTopAnchor != null) this.m_refTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refBottomAnchor != null) this.m_refBottomAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightAnchor != null) this.m_refRightAnchor.IsHitTestVisible = windContent.CanResize;

                if (this.m_refLeftTopAnchor != null) this.m_refLeftTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refLeftBottomAnchor != null) this.m_refLeftBottomAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightTopAnchor != null) this.m_refRightTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightBottomAnchor != null) this.m_refRightBottomAnchor.IsHitTestVisible = windContent.CanResize;
            }

            // Same hide-or-close rule as the OK button of FloatingPseudoPanelWindow.
            if (GetTemplateChild("PART_CloseButton") is Button closeButton)
                closeButton.Click += (s, e) =>
                {
                    if (Content is IWindowContent closeContent && closeContent.HideToClose)
                        closeContent.IsVisible = false;
                    else
                        Close();
                };
        }

        /// <summary>
        /// DragMove needs the left button still down. Any exception it throws is caught here, so a
        /// press that ends early does not escape the event handler.
        /// </summary>
        private void MoveAnchor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Subclasses may override this. This version opens nothing and returns false.
        /// </summary>
        protected virtual bool OpenContextMenu(UIElement popupButton, Point ptMouse)
        {
            return false;
        }

        /// <summary>
        /// Before the template is applied, all anchor fields are null and nothing changes here.
        /// Content that is not IWindowContent leaves the anchors with their previous setting.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            IWindowContent windContent = newContent as IWindowContent;
            if (windContent != null)
            {
                if (this.m_refLeftAnchor != null) this.m_refLeftAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refTopAnchor != null) this.m_refTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refBottomAnchor != null) this.m_refBottomAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightAnchor != null) this.m_refRightAnchor.IsHitTestVisible = windContent.CanResize;

                if (this.m_refLeftTopAnchor != null) this.m_refLeftTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refLeftBottomAnchor != null) this.m_refLeftBottomAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightTopAnchor != null) this.m_refRightTopAnchor.IsHitTestVisible = windContent.CanResize;
                if (this.m_refRightBottomAnchor != null) this.m_refRightBottomAnchor.IsHitTestVisible = windContent.CanResize;
            }
        }

        /// <summary>
        /// Called at the start of every drag step. While SizeToContent is active, Width and Height
        /// may be unset. Copying the rendered size into them first gives the handlers' Width += and
        /// Height += real numbers to start from, and switching to Manual keeps the window from
        /// snapping back to its content size.
        /// </summary>
        protected void CheckResizeMode()
        {
            if (this.SizeToContent != SizeToContent.Manual)
            {
                Width = ActualWidth;
                Height = ActualHeight;
                SizeToContent = SizeToContent.Manual;
            }
        }

        /// <summary>
        /// Keeps the content's Width and Height equal to the rendered window size after every size
        /// change, including drag resizes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            IWindowContent windContent = Content as IWindowContent;
            if (windContent != null)
            {
                windContent.Width = ActualWidth;
                windContent.Height = ActualHeight;
            }
        }

        /// <summary>
        /// Keeps the content's Top and Left equal to the window position after moves.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            IWindowContent windContent = Content as IWindowContent;
            if (windContent != null)
            {
                windContent.Top = Top;
                windContent.Left = Left;
            }
        }

        /// <summary>
        /// The new value of this property is a bool, so the content's IsFocused follows whether
        /// keyboard focus is anywhere inside the window.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            IWindowContent windContent = Content as IWindowContent;
            if (windContent != null)
                windContent.IsFocused = (bool)e.NewValue;
        }

        /// <summary>
        /// The window takes focus when focus lies outside it, or when a TextBox holds focus and the
        /// click lands on something else, so clicking elsewhere takes focus from an active text
        /// box. This applies only when the content is IWindowContent.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            IWindowContent windContent = Content as IWindowContent;
            if (windContent != null)
            {
                if ((!IsKeyboardFocusWithin) || ((Keyboard.FocusedElement is TextBox) && (e.OriginalSource != Keyboard.FocusedElement)))
                    Focus();
            }
        }

        #endregion Constructors
    }
}
