/*
 * Base for thumbs that rotate the selected elements by dragging around a centre point. It tracks
 * the adorned model's orientation design property in a read-only dependency property, holds a
 * reference on it and listens to its value changes. Whether that property is bound is mirrored
 * into IsOrientationPropertyBound, which enables or disables the thumb. On mouse down every
 * selected unlocked rotate thumb prepares through InitializeRotation. Each later mouse move while
 * pressed turns the cursor position into one absolute angle that PerformRotation applies to all of
 * them.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Represents a thumb with which you can rotate
    /// an element that is specified by the <see cref="AdornedItem"/> property.
    /// </summary>
    public abstract class RotateManipulationThumb : ManipulationThumb
    {
        /// <summary>
        /// Snap step, in degrees, used while Left Shift is held.
        /// </summary>
        protected const int m_dDefaultStep = 15;
        /// <summary>
        /// Starting angle that is added to the swept angle on each move, so it is in degrees here.
        /// </summary>
        protected double m_dOrigineAngle;
        /// <summary>
        /// Start vector and centre are in the parent adorned element's coordinates. The swept angle
        /// is measured from the start vector to the current cursor-minus-centre vector.
        /// </summary>
        protected Vector m_vctStartVector;
        protected Point m_ptCenterPoint;

        #region Properties

        #region IsOrientationPropertyBound
        
        /// <summary>
        /// Only SetIsOrientationPropertyBound can write this value through the key, and every
        /// change runs the callback that toggles IsEnabled.
        /// </summary>
        private static readonly DependencyPropertyKey IsOrientationPropertyBoundPropertyKey = DependencyProperty.RegisterReadOnly("IsOrientationPropertyBound",
            typeof(bool), typeof(RotateManipulationThumb), new FrameworkPropertyMetadata(false, OnIsOrientationPropertyBoundChanged));

       
        public static readonly DependencyProperty IsOrientationPropertyBoundProperty = IsOrientationPropertyBoundPropertyKey.DependencyProperty;

        public bool IsOrientationPropertyBound
        {
            get { return (bool)GetValue(IsOrientationPropertyBoundProperty); }
        }

        protected void SetIsOrientationPropertyBound(bool value)
        {
            SetValue(IsOrientationPropertyBoundPropertyKey, value);
        }

        private static void OnIsOrientationPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RotateManipulationThumb target = ((RotateManipulationThumb)d);
            bool oldIsOrientationPropertyBound = (bool)e.OldValue;
            bool newIsOrientationPropertyBound = target.IsOrientationPropertyBound;
            target.OnIsOrientationPropertyBoundChanged(oldIsOrientationPropertyBound, newIsOrientationPropertyBound);
        }

        /// <summary>
        /// A bound orientation disables the thumb, and losing the binding enables it again.
        /// </summary>
        protected virtual void OnIsOrientationPropertyBoundChanged(bool oldIsOrientationPropertyBound, bool newIsOrientationPropertyBound)
        {
            IsEnabled = !newIsOrientationPropertyBound;
        } 
        #endregion

        #region DesignOrientationProperty
        /// <summary>
        /// Holds the adorned model's orientation design property; writes go through
        /// SetDesignOrientationProperty.
        /// </summary>
        private static readonly DependencyPropertyKey DesignOrientationPropertyPropertyKey = DependencyProperty.RegisterReadOnly("DesignOrientationProperty",
            typeof(DesignPropertyVM), typeof(RotateManipulationThumb), new FrameworkPropertyMetadata(null, OnDesignOrientationPropertyChanged));

        public static readonly DependencyProperty DesignOrientationPropertyProperty = DesignOrientationPropertyPropertyKey.DependencyProperty;

        public DesignPropertyVM DesignOrientationProperty
        {
            get { return (DesignPropertyVM)GetValue(DesignOrientationPropertyProperty); }
        }

        protected void SetDesignOrientationProperty(DesignPropertyVM value)
        {
            SetValue(DesignOrientationPropertyPropertyKey, value);
        }

        private static void OnDesignOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RotateManipulationThumb target = ((RotateManipulationThumb)d);
            DesignPropertyVM oldDesignOrientationProperty = (DesignPropertyVM)e.OldValue;
            DesignPropertyVM newDesignOrientationProperty = target.DesignOrientationProperty;
            target.OnDesignOrientationPropertyChanged(oldDesignOrientationProperty, newDesignOrientationProperty);
        }

        /// <summary>
        /// Moves the thumb's "RtMat_DOP" reference and its ValueChanged handler from the old
        /// property to the new one, so only the current property keeps this thumb subscribed. It
        /// then recomputes the bound flag.
        /// </summary>
        protected virtual void OnDesignOrientationPropertyChanged(DesignPropertyVM oldDesignOrientationProperty, DesignPropertyVM newDesignOrientationProperty)
        {
            if (oldDesignOrientationProperty != null)
            {
                oldDesignOrientationProperty.ValueChanged -= OnDesignOrientationPropertyValueChanged;
                oldDesignOrientationProperty.RemoveReference("RtMat_DOP");
            }

            if (newDesignOrientationProperty != null)
            {
                newDesignOrientationProperty.AddReference("RtMat_DOP");
                newDesignOrientationProperty.ValueChanged += OnDesignOrientationPropertyValueChanged;
            }

            SetIsOrientationPropertyBound(IsBoundProperty(newDesignOrientationProperty));
        }

        /// <summary>
        /// Recomputes the bound flag whenever the orientation value changes, so the flag follows
        /// the property's current value.
        /// </summary>
        protected void OnDesignOrientationPropertyValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsOrientationPropertyBound(IsBoundProperty(DesignOrientationProperty));
        }
        #endregion
        
        #endregion

        /// <summary>
        /// Prepares every selected rotate thumb that is not locked, not just this one, so a single
        /// drag rotates the whole selection.
        /// </summary>
        protected override void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDownEvent(sender, e);

            List<RotateManipulationThumb> lstManipulationThumbs = ManipulationThumb.GetSelectedNewManipulationThumbs<RotateManipulationThumb>();

            foreach (RotateManipulationThumb manipThumb in lstManipulationThumbs)
            {
                if (!manipThumb.IsLocked)
                    manipThumb.InitializeRotation(e);
            }
        }

        protected override void OnMouseMoveEvent(object sender, MouseEventArgs e)
        {
            // Moves without the button pressed are ignored.
            if (!IsPressed)
            {
                return;
            }

            base.OnMouseMoveEvent(sender, e);

            if (AdornedItem != null)
            {
                Point ptCurrentPoint = e.GetPosition(m_refParentAdornedElement);
                Vector vctCursorVector = Point.Subtract(ptCurrentPoint, m_ptCenterPoint);
                // Vector.AngleBetween returns -180 to 180 degrees, and negative results are moved
                // into the 0 to 360 range, so -50 becomes 310.
                double dAngle = Vector.AngleBetween(m_vctStartVector, vctCursorVector);

                if (dAngle < 0)
                {
                    dAngle += 360;
                }

                // The sum is truncated to whole degrees. With Left Shift it is also rounded down
                // to a multiple of 15 by integer division: a start of 30 plus 310 gives 340, which
                // snaps to 330.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    dAngle = ((int)(m_dOrigineAngle + dAngle) / m_dDefaultStep) * m_dDefaultStep;
                }
                else
                {
                    dAngle = (int)(m_dOrigineAngle + dAngle);
                }

                // Only values above 360 wrap: 350 plus 20 gives 370 and then 10, while exactly 360
                // is kept.
                if (dAngle > 360)
                {
                    dAngle %= 360;
                }

                // The one angle computed from this thumb's drag is applied to every selected
                // unlocked thumb.
                List<RotateManipulationThumb> lstManipulationThumbs = ManipulationThumb.GetSelectedNewManipulationThumbs<RotateManipulationThumb>();

                foreach (RotateManipulationThumb manipThumb in lstManipulationThumbs)
                {
                    if (!manipThumb.IsLocked)
                        manipThumb.PerformRotation(dAngle);
                }
            }
        }

        /// <summary>
        /// Re-resolves the orientation property whenever the adorned model changes.
        /// </summary>
        protected override void OnVisualModelChanged(SellaNex.Presentation.Model.Common.CompositeModel oldAdornedItemModel, SellaNex.Presentation.Model.Common.CompositeModel newAdornedItemModel)
        {
            base.OnVisualModelChanged(oldAdornedItemModel, newAdornedItemModel);

            UpdateDesignOrientationProperty();
        }

        protected abstract void UpdateOrientationProperty(double dOrientation, bool bUndoable);

        protected abstract void InitializeRotation(MouseEventArgs e);

        protected abstract void PerformRotation(double dAngle);

        /// <summary>
        /// Clears the property first, so the old one is released even when no model is present,
        /// then looks up the orientation under the ContainerInterface/Orientation binding path. The
        /// result is stored before the temporary "RoMnT_MDP" references on the container and the
        /// property are removed. That way the property already carries this thumb's "RtMat_DOP"
        /// reference when those are dropped.
        /// </summary>
        protected void UpdateDesignOrientationProperty()
        {
            SetDesignOrientationProperty(null);

            if (VisualModel == null)
            {
                return;
            }

            IDesignCompositeManager designCompositeManager = ServicesLocator.Resolve<IDesignCompositeManager>();
            DesignLocalCompositeVM designContainer = designCompositeManager.GetDesignComposite(VisualModel, "RoMnT_MDP");

            if (designContainer != null)
            {
                DesignPropertyVM orientationProperty = designContainer.GetPropertyForBindingPath("ContainerInterface/Orientation", "RoMnT_MDP");
                SetDesignOrientationProperty(orientationProperty);
                designContainer.RemoveReference("RoMnT_MDP");

                if (orientationProperty != null)
                {
                    orientationProperty.RemoveReference("RoMnT_MDP");
                }
            }
        }
    }
}
