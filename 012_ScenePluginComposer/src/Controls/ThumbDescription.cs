/*
 * Places one FrameworkElement thumb on an adorner canvas, centred on a single anchor's screen
 * position and optionally turned with its rotation. Each UpdateComponent call refreshes the anchor
 * through the transform provider. The first time the anchor resolves, it adds the control to the
 * canvas. It then sets the z-order from the item depth plus the component's offset and updates a
 * rotate-then-translate transform. The control comes off the canvas when the component is
 * inactive, the anchor cannot be resolved or an exception occurs, and the inherited
 * added-to-canvas flag keeps canvas membership in step across calls. All three properties share
 * one pattern: validate, run a hook, notify, then raise a typed old/new event.
 */
namespace Scene.Plugin.Composer.Controls
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using SellaNex.MVVM.ViewModel;
    using System.Windows.Input;
    using SellaNex.Composer.Controls;
    using SellaNex.Helpers;
    using SellaNex.ServicesLocator.Interfaces.Logger;

    using Scene.Plugin.Composer.View;
    #endregion

    public class ThumbDescription : ComponentDescription
    {
        #region Properties

        #region ThumbControl

        protected FrameworkElement m_refThumbControl;

        /// <summary>
        /// Gets or sets the ThumbControl.
        /// </summary>
        /// <value>The ThumbControl.</value>
        public FrameworkElement ThumbControl
        {
            get
            {
                return m_refThumbControl;
            }
            set
            {
                // Order matters: the field is stored before the hook, notification and event run,
                // so handlers already read the new control.
                FrameworkElement refOldValue = m_refThumbControl;
                if (this.ValidateThumbControlChange(refOldValue, value))
                {
                    m_refThumbControl = value;
                    this.HandleThumbControlChanged(refOldValue, m_refThumbControl);
                    this.NotifyPropertyChanged("ThumbControl");
                    this.RaiseThumbControlChanged(refOldValue, m_refThumbControl);
                }
            }
        }

        /// <summary>
        /// Raised after the generic property notification, with both the old and the new control.
        /// </summary>
        public event IFWPropertyChangedEventHandler<FrameworkElement> ThumbControlChanged;

        protected void RaiseThumbControlChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            if (this.ThumbControlChanged != null)
            {
                this.ThumbControlChanged(this, new IFWPropertyChangedEventArgs<FrameworkElement>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Reference inequality only, so assigning the same control again does nothing; derived
        /// classes can override this to veto a change.
        /// </summary>
        protected virtual bool ValidateThumbControlChange(FrameworkElement refOldValue, FrameworkElement refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook for derived classes, called before any notification goes out.
        /// </summary>
        protected virtual void HandleThumbControlChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
        }

        #endregion

        #region AnchorPosition

        protected AdornerPosition m_refAnchorPosition;

        /// <summary>
        /// Gets or sets the AnchorPosition.
        /// </summary>
        /// <value>The AnchorPosition.</value>
        public AdornerPosition AnchorPosition
        {
            get
            {
                return m_refAnchorPosition;
            }
            set
            {
                AdornerPosition refOldValue = m_refAnchorPosition;
                if (this.ValidateAnchorPositionChange(refOldValue, value))
                {
                    m_refAnchorPosition = value;
                    this.HandleAnchorPositionChanged(refOldValue, m_refAnchorPosition);
                    this.NotifyPropertyChanged("AnchorPosition");
                    this.RaiseAnchorPositionChanged(refOldValue, m_refAnchorPosition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<AdornerPosition> AnchorPositionChanged;

        protected void RaiseAnchorPositionChanged(AdornerPosition refOldValue, AdornerPosition refNewValue)
        {
            if (this.AnchorPositionChanged != null)
            {
                this.AnchorPositionChanged(this, new IFWPropertyChangedEventArgs<AdornerPosition>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAnchorPositionChange(AdornerPosition refOldValue, AdornerPosition refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAnchorPositionChanged(AdornerPosition refOldValue, AdornerPosition refNewValue)
        {
        }

        #endregion

        #region Rotate

        /// <summary>
        /// Starts true, so a constructor call with bRotate true leaves it unchanged and raises no
        /// Rotate events.
        /// </summary>
        protected bool m_refRotate = true;

        /// <summary>
        /// Gets or sets the Rotate.
        /// </summary>
        /// <value>The Rotate.</value>
        public bool Rotate
        {
            get
            {
                return m_refRotate;
            }
            set
            {
                bool refOldValue = m_refRotate;
                if (this.ValidateRotateChange(refOldValue, value))
                {
                    m_refRotate = value;
                    this.HandleRotateChanged(refOldValue, m_refRotate);
                    this.NotifyPropertyChanged("Rotate");
                    this.RaiseRotateChanged(refOldValue, m_refRotate);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> RotateChanged;

        protected void RaiseRotateChanged(bool refOldValue, bool refNewValue)
        {
            if (this.RotateChanged != null)
            {
                this.RotateChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRotateChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleRotateChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #endregion

        #region Public functions

        /// <summary>
        /// Initializes a new instance of the <see cref="ThumbDescription"/> class.
        /// </summary>
        /// <param name="refThumbControl">The ref thumb control.</param>
        /// <param name="refAnchorPosition">The ref anchor position.</param>
        /// <param name="bRotate">Whether the thumb follows the rotation.</param>
        public ThumbDescription(FrameworkElement refThumbControl, AdornerPosition refAnchorPosition, bool bRotate)
        {
            // Goes through the setters, so the validate and hook overrides run during
            // construction; a null control is accepted and makes every later update a no-op.
            this.ThumbControl = refThumbControl;
            this.AnchorPosition = refAnchorPosition;
            this.Rotate = bRotate;
        }

        #region Component interface implementation

        public override void UpdateComponent(ITransformProvider refTransformProvider, int nItemDepth, AdornersCanvas refCanvas)
        {
            try
            {
                // With no control there is nothing to place or remove, so the call ends silently.
                if (this.ThumbControl != null)
                {
                    if (this.IsActive == true)
                    {
                        // Must run before ScreenPosition and ScreenRotation are read; a true
                        // result guarantees ScreenPosition has a value, so the .Value reads below
                        // are safe.
                        if (this.AnchorPosition.UpdateScreenPosition(refTransformProvider))
                        {
                            // On first insertion the layout is forced so ActualWidth and
                            // ActualHeight are measured before they are used to centre the
                            // control; without it both could read 0 and the corner, not the
                            // centre, would sit on the anchor.
                            if (this.m_bIsAddedToCanvas == false)
                            {
                                refCanvas.Children.Add(this.ThumbControl);
                                m_bIsAddedToCanvas = true;
                                this.ThumbControl.InvalidateMeasure();
                                this.ThumbControl.InvalidateArrange();
                                this.ThumbControl.UpdateLayout();
                            }
                            // Example: DepthOffset 2 on an item at depth 10 gives z-index 12, so
                            // thumbs of deeper items draw above those of shallower ones.
                            Panel.SetZIndex(this.ThumbControl, this.DepthOffset + nItemDepth);

                            // With Rotate false the thumb stays upright, and angle-aware controls
                            // are also told 0.
                            double dRotation = (this.Rotate == true) ? this.AnchorPosition.ScreenRotation : 0;
                            // The group is built only when the control has no TransformGroup yet;
                            // the else branch relies on this layout, rotation at index 0 and
                            // translation at index 1.
                            if ((this.ThumbControl.RenderTransform == null) || (this.ThumbControl.RenderTransform is TransformGroup) == false)
                            {
                                TransformGroup refTransformGroup = new TransformGroup();
                                refTransformGroup.Children.Add(new RotateTransform(dRotation));
                                // Example: anchor at (100, 50) and a 20 by 10 thumb give a
                                // translation of (90, 45), which puts the thumb's centre on the
                                // anchor; the 0.5, 0.5 origin set next makes the rotation turn
                                // about that centre.
                                refTransformGroup.Children.Add(new TranslateTransform(this.AnchorPosition.ScreenPosition.Value.X - (this.ThumbControl.ActualWidth / 2), this.AnchorPosition.ScreenPosition.Value.Y - (this.ThumbControl.ActualHeight / 2)));
                                this.ThumbControl.RenderTransform = refTransformGroup;
                                this.ThumbControl.RenderTransformOrigin = new Point(0.5, 0.5);
                            }
                            else
                            {
                                // Reuses the existing transforms and changes only their values, so
                                // no new transform objects are created on each update.
                                RotateTransform refRotateTR = ((this.ThumbControl.RenderTransform as TransformGroup).Children[0] as RotateTransform);
                                TranslateTransform refTranslateTR = ((this.ThumbControl.RenderTransform as TransformGroup).Children[1] as TranslateTransform);
                                refRotateTR.Angle = dRotation;
                                refTranslateTR.X = this.AnchorPosition.ScreenPosition.Value.X - (this.ThumbControl.ActualWidth / 2);
                                refTranslateTR.Y = this.AnchorPosition.ScreenPosition.Value.Y - (this.ThumbControl.ActualHeight / 2);
                            }

                            // Controls that implement IAngularTransformClient get the same angle
                            // applied to the transform, for example so they can adjust their own
                            // content.
                            if (this.ThumbControl is IAngularTransformClient)
                            {
                                (this.ThumbControl as IAngularTransformClient).AppliedAngle = dRotation;
                            }
                        }
                        else
                        {
                            // The anchor cannot be placed, for example because the provider
                            // returned no position, so the control is taken off the canvas; a
                            // later update that resolves it adds it again.
                            if (this.m_bIsAddedToCanvas == true)
                            {
                                refCanvas.Children.Remove(this.ThumbControl);
                                this.m_bIsAddedToCanvas = false;
                            }
                        }
                    }
                    else
                    {
                        // Inactive components keep their control but take it off the canvas;
                        // reactivating re-adds it on the next update.
                        if (this.m_bIsAddedToCanvas == true)
                        {
                            refCanvas.Children.Remove(this.ThumbControl);
                            this.m_bIsAddedToCanvas = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the update is logged, and the control is removed if the
                // canvas still holds it. The flag is reset so the next successful update starts
                // again with a fresh insertion and layout pass.
                IFWLoggerHelper.WriteErrorEntry(null, "Fail to uptade adorner component.", e, IFWLogPriority.High);
                if ((refCanvas != null) && (this.ThumbControl != null) &&
                    refCanvas.Children.Contains(this.ThumbControl))
                    refCanvas.Children.Remove(this.ThumbControl);
                this.m_bIsAddedToCanvas = false;
            }

        }

        /// <summary>
        /// Only acts when the flag says the control was added, so calling it twice or before any
        /// update is harmless.
        /// </summary>
        public override void RemoveComponent(AdornersCanvas refCanvas)
        {
            if (this.ThumbControl != null)
            {
                if (this.m_bIsAddedToCanvas == true)
                {
                    refCanvas.Children.Remove(this.ThumbControl);
                    this.m_bIsAddedToCanvas = false;
                }
            }
        }

        public override bool NotifyKeyboardShortcut(Key refKey, ModifierKeys refModifier)
        {
            // Returns false for controls that do not implement IKeyShortcutClient; otherwise the
            // control's own answer says whether it handled the shortcut.
            return (this.ThumbControl is IKeyShortcutClient) && (this.ThumbControl as IKeyShortcutClient).NotifyShortcut(refKey, refModifier);
        }

        /// <summary>
        /// Disposes the control if it supports it, then clears it through the setter. That raises
        /// ThumbControlChanged with the old control, before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if ((this.ThumbControl != null) &&
                (this.ThumbControl is IDisposable))
                (this.ThumbControl as IDisposable).Dispose();
            this.ThumbControl = null;

            base.Dispose();
        }

        #endregion

        #endregion
    }
}
