/*
 * Places a WPF element on an adorner canvas as a rectangle whose position, size, scale and
 * rotation follow four anchor points. Each frame, UpdateComponent converts the anchors to screen
 * coordinates through the transform provider and sizes the element from the distances between
 * them. It then applies a scale, rotate and translate transform group to the element. The element
 * is added to the canvas only while the component is active and all anchors resolve, and removed
 * otherwise. A shared added-to-canvas flag keeps adds and removes paired across UpdateComponent,
 * RemoveComponent and Dispose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Composer.Controls;
using SellaNex.MVVM.ViewModel;
using Scene.Plugin.Composer.View;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// The element's center sits on CenterPosition. Half its height is the screen distance to
    /// TopCenterPosition, and half its width the distance to LeftCenterPosition. The distance to
    /// CenterScalePosition gives a uniform scale.
    /// </summary>
    public class RectDescription : ComponentDescription
    {
        #region Constructors

        /// <summary>
        /// Every value is assigned through its property setter, so the change hooks,
        /// NotifyPropertyChanged and the typed events all run during construction.
        /// </summary>
        public RectDescription(FrameworkElement refContent, AdornerAnchorPosition refCenterPosition,
                               AdornerAnchorPosition refTopCenterPosition, AdornerAnchorPosition refLeftCenterPosition, bool bRotate)
        {
            ZoneContent = refContent;
            CenterPosition = refCenterPosition;
            // The scale anchor is built once from the center's coordinates plus the extra
            // arguments 0 and 1. Assigning a new CenterPosition later does not rebuild it, because
            // HandleCenterPositionChanged is empty.
            CenterScalePosition = new AdornerAnchorPosition(CenterPosition.XPosition, CenterPosition.YPosition, 0, 1);
            TopCenterPosition = refTopCenterPosition;
            LeftCenterPosition = refLeftCenterPosition;
            // Rotate starts as true, so the setter's equality check lets only a false argument
            // through to raise RotateChanged here.
            Rotate = bRotate;
        }

        #endregion

        #region Properties

        #region ZoneContent Property
        protected FrameworkElement m_refZoneContent;
        public FrameworkElement ZoneContent
        {
            get
            {
                return m_refZoneContent;
            }
            set
            {
                // Every property here follows the same order: validate, store, run the virtual
                // hook, raise NotifyPropertyChanged, then the typed event carrying both old and
                // new values. Subclasses see the stored value in the hook before any listener
                // does.
                FrameworkElement refOldValue = m_refZoneContent;
                if (ValidateZoneContentChange(refOldValue, value))
                {
                    m_refZoneContent = value;
                    HandleZoneContentChanged(refOldValue, m_refZoneContent);
                    NotifyPropertyChanged("ZoneContent");
                    RaiseZoneContentChanged(refOldValue, m_refZoneContent);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<FrameworkElement> ZoneContentChanged;
        protected void RaiseZoneContentChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            // Raises nothing when no handler is attached. The event args carry both the previous
            // and the new value.
            if (ZoneContentChanged != null)
                ZoneContentChanged(this, new IFWPropertyChangedEventArgs<FrameworkElement>(refOldValue, refNewValue));
        }
        /// <summary>
        /// By default a change is accepted only when the values differ. For reference types this is
        /// reference inequality, so assigning the same instance again is a no-op that fires no
        /// notifications.
        /// </summary>
        protected virtual bool ValidateZoneContentChange(FrameworkElement refOldValue, FrameworkElement refRequestedValue)
        { return refOldValue != refRequestedValue; }
        /// <summary>
        /// Override point for subclasses. It runs after the field is updated but before any
        /// notification.
        /// </summary>
        protected virtual void HandleZoneContentChanged(FrameworkElement refOldValue, FrameworkElement refNewValue) { }
        #endregion

        #region CenterPosition Property
        protected AdornerAnchorPosition m_refCenterPosition;
        public AdornerAnchorPosition CenterPosition
        {
            get
            {
                return m_refCenterPosition;
            }
            set
            {
                AdornerAnchorPosition refOldValue = m_refCenterPosition;
                if (ValidateCenterPositionChange(refOldValue, value))
                {
                    m_refCenterPosition = value;
                    HandleCenterPositionChanged(refOldValue, m_refCenterPosition);
                    NotifyPropertyChanged("CenterPosition");
                    RaiseCenterPositionChanged(refOldValue, m_refCenterPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AdornerAnchorPosition> CenterPositionChanged;
        protected void RaiseCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue)
        {
            if (CenterPositionChanged != null)
                CenterPositionChanged(this, new IFWPropertyChangedEventArgs<AdornerAnchorPosition>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateCenterPositionChange(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue) { }
        #endregion

        #region CenterScalePosition Property
        protected AdornerAnchorPosition m_refCenterScalePosition;
        public AdornerAnchorPosition CenterScalePosition
        {
            get
            {
                return m_refCenterScalePosition;
            }
            set
            {
                AdornerAnchorPosition refOldValue = m_refCenterScalePosition;
                if (ValidateCenterScalePositionChange(refOldValue, value))
                {
                    m_refCenterScalePosition = value;
                    HandleCenterScalePositionChanged(refOldValue, m_refCenterScalePosition);
                    NotifyPropertyChanged("CenterScalePosition");
                    RaiseCenterScalePositionChanged(refOldValue, m_refCenterScalePosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AdornerAnchorPosition> CenterScalePositionChanged;
        protected void RaiseCenterScalePositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue)
        {
            if (CenterScalePositionChanged != null)
                CenterScalePositionChanged(this, new IFWPropertyChangedEventArgs<AdornerAnchorPosition>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateCenterScalePositionChange(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleCenterScalePositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue) { }
        #endregion

        #region TopCenterPosition Property
        protected AdornerAnchorPosition m_refTopCenterPosition;
        public AdornerAnchorPosition TopCenterPosition
        {
            get
            {
                return m_refTopCenterPosition;
            }
            set
            {
                AdornerAnchorPosition refOldValue = m_refTopCenterPosition;
                if (ValidateTopCenterPositionChange(refOldValue, value))
                {
                    m_refTopCenterPosition = value;
                    HandleTopCenterPositionChanged(refOldValue, m_refTopCenterPosition);
                    NotifyPropertyChanged("TopCenterPosition");
                    RaiseTopCenterPositionChanged(refOldValue, m_refTopCenterPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AdornerAnchorPosition> TopCenterPositionChanged;
        protected void RaiseTopCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue)
        {
            if (TopCenterPositionChanged != null)
                TopCenterPositionChanged(this, new IFWPropertyChangedEventArgs<AdornerAnchorPosition>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateTopCenterPositionChange(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleTopCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue) { }
        #endregion

        #region LeftCenterPosition Property
        protected AdornerAnchorPosition m_refLeftCenterPosition;
        public AdornerAnchorPosition LeftCenterPosition
        {
            get
            {
                return m_refLeftCenterPosition;
            }
            set
            {
                AdornerAnchorPosition refOldValue = m_refLeftCenterPosition;
                if (ValidateLeftCenterPositionChange(refOldValue, value))
                {
                    m_refLeftCenterPosition = value;
                    HandleLeftCenterPositionChanged(refOldValue, m_refLeftCenterPosition);
                    NotifyPropertyChanged("LeftCenterPosition");
                    RaiseLeftCenterPositionChanged(refOldValue, m_refLeftCenterPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AdornerAnchorPosition> LeftCenterPositionChanged;
        protected void RaiseLeftCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue)
        {
            if (LeftCenterPositionChanged != null)
                LeftCenterPositionChanged(this, new IFWPropertyChangedEventArgs<AdornerAnchorPosition>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateLeftCenterPositionChange(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleLeftCenterPositionChanged(AdornerAnchorPosition refOldValue, AdornerAnchorPosition refNewValue) { }
        #endregion

        #region Rotate Property
        /// <summary>
        /// This default is overwritten by the constructor, which always assigns Rotate.
        /// </summary>
        protected bool m_refRotate = true;
        public bool Rotate
        {
            get
            {
                return m_refRotate;
            }
            set
            {
                bool refOldValue = m_refRotate;
                if (ValidateRotateChange(refOldValue, value))
                {
                    m_refRotate = value;
                    HandleRotateChanged(refOldValue, m_refRotate);
                    NotifyPropertyChanged("Rotate");
                    RaiseRotateChanged(refOldValue, m_refRotate);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> RotateChanged;
        protected void RaiseRotateChanged(bool refOldValue, bool refNewValue)
        {
            if (RotateChanged != null)
                RotateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        protected virtual bool ValidateRotateChange(bool refOldValue, bool refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleRotateChanged(bool refOldValue, bool refNewValue) { }
        #endregion
        #endregion

        #region Functions

        /// <summary>
        /// Called with the current transform provider and the item's depth. It either lays out
        /// ZoneContent on refCanvas or takes it off. Without content it does nothing, not even a
        /// removal.
        /// </summary>
        public override void UpdateComponent(ITransformProvider refTransformProvider, int nItemDepth, AdornersCanvas refCanvas)
        {

            if (ZoneContent == null)
                return;

            // An inactive component is taken off the canvas before any anchor is recomputed, so
            // its screen positions stay as they were last updated.
            if (!IsActive)
            {
                if (m_bIsAddedToCanvas)
                {
                    refCanvas.Children.Remove(ZoneContent);
                    m_bIsAddedToCanvas = false;
                }
                return;
            }

            bool bPositionAreValid = true;

            // The non-short-circuit &= runs UpdateScreenPosition on all four anchors even after
            // one fails. Layout proceeds only if every one succeeded, so each ScreenPosition.Value
            // read below is assumed to be present.
            bPositionAreValid &= CenterPosition.UpdateScreenPosition(refTransformProvider);
            bPositionAreValid &= CenterScalePosition.UpdateScreenPosition(refTransformProvider);
            bPositionAreValid &= TopCenterPosition.UpdateScreenPosition(refTransformProvider);
            bPositionAreValid &= LeftCenterPosition.UpdateScreenPosition(refTransformProvider);

            if (bPositionAreValid)
            {
                if (!m_bIsAddedToCanvas)
                {
                    refCanvas.Children.Add(ZoneContent);
                    m_bIsAddedToCanvas = true;
                }

                // Stacking order is the component's DepthOffset added to the item depth passed by
                // the caller.
                Panel.SetZIndex(ZoneContent, DepthOffset +
                                                  nItemDepth);

                // With Rotate off, the angle is 0 and the rectangle stays axis-aligned on screen
                // whatever the center anchor's rotation.
                double rRotation = Rotate ? CenterPosition.ScreenRotation : 0;

                // Euclidean screen distance between the center and the scale anchor. For example,
                // a center at (100,100) and a scale anchor at (100,102) give 2.
                double rScaleFactor = Math.Sqrt((CenterScalePosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X)*(CenterScalePosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X) + (CenterScalePosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y)*(CenterScalePosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y));
                // A zero distance would make the divisions below produce infinities, so coincident
                // anchors fall back to a scale of 1.
                rScaleFactor = rScaleFactor == 0 ? 1 : rScaleFactor;

                // These are half-extents measured from the center. For example, a top center at
                // (100,60) gives rHeight 40, and a left center at (50,100) gives rWidth 50, both
                // with the center at (100,100).
                double rHeight = Math.Sqrt((TopCenterPosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X) * (TopCenterPosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X) + (TopCenterPosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y) * (TopCenterPosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y));
                double rWidth = Math.Sqrt((LeftCenterPosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X) * (LeftCenterPosition.ScreenPosition.Value.X - CenterPosition.ScreenPosition.Value.X) + (LeftCenterPosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y) * (LeftCenterPosition.ScreenPosition.Value.Y - CenterPosition.ScreenPosition.Value.Y));

                // The full extents are divided by the scale so that, after the ScaleTransform, the
                // rendered size matches the anchors. With the numbers above, the width is 100/2 =
                // 50 and the height 80/2 = 40, both drawn at twice that size.
                ZoneContent.Width = (rWidth*2) / rScaleFactor;
                ZoneContent.Height = (rHeight*2) / rScaleFactor;

                // The group is created only when the element has no TransformGroup yet. Later
                // calls update the same transform objects in place instead of allocating new ones.
                if (ZoneContent.RenderTransform == null || !(ZoneContent.RenderTransform is TransformGroup))
                {
                    TransformGroup tgRotateScaleTranslate = new TransformGroup();
                    tgRotateScaleTranslate.Children.Add(new ScaleTransform(rScaleFactor, rScaleFactor));
                    tgRotateScaleTranslate.Children.Add(new RotateTransform(rRotation));
                    // The offset moves the element's unscaled top-left so its middle lands on the
                    // center. With the example, it is 100 − 50/2 = 75 and 100 − 40/2 = 80.
                    tgRotateScaleTranslate.Children.Add(new TranslateTransform(CenterPosition.ScreenPosition.Value.X - (rWidth/rScaleFactor), CenterPosition.ScreenPosition.Value.Y - (rHeight/rScaleFactor)));
                    ZoneContent.RenderTransform = tgRotateScaleTranslate;
                    // Scaling and rotating about the element's middle leave that point fixed. The
                    // local middle (25,20) plus the offset (75,80) therefore ends exactly at the
                    // center anchor (100,100).
                    ZoneContent.RenderTransformOrigin = new Point(0.5,0.5);
                }
                else
                {
                    // The children are read by index, so this relies on the group holding scale,
                    // rotate and translate in that order, as built in the branch above.
                    var rScaleTransform = (ZoneContent.RenderTransform as TransformGroup).Children[0] as ScaleTransform;
                    var rRotateTransform = (ZoneContent.RenderTransform as TransformGroup).Children[1] as RotateTransform;
                    var rTranslateTransform = (ZoneContent.RenderTransform as TransformGroup).Children[2] as TranslateTransform;
                    rScaleTransform.ScaleX = rScaleFactor;
                    rScaleTransform.ScaleY = rScaleFactor;
                    rRotateTransform.Angle = rRotation;
                    rTranslateTransform.X = CenterPosition.ScreenPosition.Value.X - (rWidth/rScaleFactor);
                    rTranslateTransform.Y = CenterPosition.ScreenPosition.Value.Y - (rHeight/rScaleFactor);
                }
                // Content that implements IAngularTransformClient is told the angle actually
                // applied, which is 0 when Rotate is off.
                if (ZoneContent is IAngularTransformClient)
                    (ZoneContent as IAngularTransformClient).AppliedAngle = rRotation;
            }
            else
            {
                // If any anchor could not be resolved this frame, the element is removed. The next
                // call where all anchors resolve adds it again.
                if (m_bIsAddedToCanvas)
                {
                    refCanvas.Children.Remove(ZoneContent);
                    m_bIsAddedToCanvas = false;
                }
            }
        }

        /// <summary>
        /// Removes the element only if it is currently on the canvas. Clearing the flag lets a
        /// later UpdateComponent add it back.
        /// </summary>
        public override void RemoveComponent(AdornersCanvas refCanvas)
        {
            if (ZoneContent != null && m_bIsAddedToCanvas)
            {
                refCanvas.Children.Remove(ZoneContent);
                m_bIsAddedToCanvas = false;
            }
        }

        /// <summary>
        /// Content that does not implement IKeyShortcutClient reports the shortcut as unhandled.
        /// Otherwise the client's own answer is returned.
        /// </summary>
        public override bool NotifyKeyboardShortcut(Key refKey, ModifierKeys refModifier)
        {
            return ZoneContent is IKeyShortcutClient && (ZoneContent as IKeyShortcutClient).NotifyShortcut(refKey, refModifier);
        }

        /// <summary>
        /// Disposes the content first when it supports IDisposable, then clears the property.
        /// </summary>
        public override void Dispose()
        {
            if(ZoneContent != null && ZoneContent is IDisposable)
                (ZoneContent as IDisposable).Dispose();
            // Going through the setter raises ZoneContentChanged with the disposed element as the
            // old value. Afterwards UpdateComponent returns early because there is no content.
            ZoneContent = null;
            base.Dispose();
        }

        #endregion
    }
}
