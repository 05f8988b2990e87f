/*
 * Holds a group container's position (X, Y, Z), orientation, two view angles and hit-test
 * visibility, and exposes composer-visible actions that change these values either at once or
 * through scheduled animation tasks. Every property setter runs the same chain in the same order:
 * a virtual Validate check, the field write, a virtual Handle hook, NotifyPropertyChanged, and
 * then a typed changed event that carries the old and new values. Animated actions build
 * IFWDoubleAnimationTask objects that name their target property by string and pass them to the
 * scheduler resolved from ServicesLocator. Actions that touch several properties wrap their
 * registrations in a batch. Scaling, resizing, showing and hiding are forwarded unchanged to the
 * base class, and the Shown and Hidden events are stored as tree events.
 */
using System;
using System.ComponentModel;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Containers.Containers.Events;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// <para>Base class for group containers that have a position, an orientation and a size.</para>
    /// </summary>
    /// <primary>true</primary>
    public abstract class IFWAbstractGroupContainerVM : IFWSizedContainerVM, ContainerFamilies.IIFWGroupContainerFamily, IIFWContainerWithPosition, IIFWContainerWithOrientation, IIFWContainerWithSize
    {
        #region Properties

        #region IsHitTestVisible


        /// <summary>
        /// <para>Is this asset visible to interactivity ?</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Description = "Indicates if the asset is visible to interactivity", DisplayedName = "Visible to interactivity", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool IsHitTestVisible
        {
            get
            {
                // Returns the backing field directly. The field starts as true, so a new container
                // responds to interactivity until something sets it to false.
                return m_refIsHitTestVisible;
            }
            // The order of steps matters here. The field is written before
            // HandleIsHitTestVisibleChanged runs, so an override that reads IsHitTestVisible
            // already sees the new value. The generic PropertyChanged notification then goes out
            // before the typed IsHitTestVisibleChanged event.
            set
            {
                // The current value is captured before the write, so both the validation and the
                // event can report the value being replaced.
                bool refOldValue = m_refIsHitTestVisible;

                // Under the default validation, assigning the current value does nothing: no hook,
                // no notification and no event. For example, calling EnableHitTestVisible on a
                // container that is already hit-test visible raises nothing at all.
                if (ValidateIsHitTestVisibleChange(refOldValue, value))
                {
                    m_refIsHitTestVisible = value;
                    // The hook runs once the field holds the new value but before any listener
                    // hears of the change. This lets a derived class bring dependent state up to
                    // date first.
                    HandleIsHitTestVisibleChanged(refOldValue, m_refIsHitTestVisible);
                    // The notification uses the literal property name. It must match the
                    // property's name for bindings on IsHitTestVisible to pick up the change.
                    NotifyPropertyChanged("IsHitTestVisible");
                    // This is raised last, with the same old and new values that were passed to
                    // the hook.
                    RaiseIsHitTestVisibleChanged(refOldValue, m_refIsHitTestVisible);
                }
            }
        }

        /// <summary>
        /// <para>Called when the IsHitTestVisible property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<bool> IsHitTestVisibleChanged;

        /// <summary>
        /// <para>Override to validate the IsHitTestVisible property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateIsHitTestVisibleChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            // Plain inequality is enough for a bool. An override can return false to veto a
            // change, and the setter then leaves the field and all listeners untouched.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// <para>Override to handle the IsHitTestVisible value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleIsHitTestVisibleChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an IsHitTestVisibleChanged event.</para>
        /// <param name="refOldValue">Old value of the IsHitTestVisible property</param>
        /// <param name="refNewValue">New value of the IsHitTestVisible property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseIsHitTestVisibleChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // With no subscribers the event args are never built, and the method returns without
            // doing anything.
            if (null != IsHitTestVisibleChanged)
            {
                // The sender is this container. The args carry both values, so subscribers do not
                // need to cache the previous state themselves.
                IsHitTestVisibleChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region X


        /// <summary>
        /// <para>Value of the x position.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "X", Category = "Position, size & orientation", IsBrowsable = true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        public virtual double X
        {
            get
            {
                // m_refX starts as double.NaN, so reading X before any assignment yields NaN
                // rather than 0. Code that does arithmetic on X, such as an offset move, should
                // allow for that.
                return m_refX;
            }
            // This follows the same validate, write, hook, notify, raise chain as
            // IsHitTestVisible, but for a double. The property is virtual, so a derived class that
            // overrides it skips this chain unless it calls the base setter.
            set
            {
                double refOldValue = m_refX;

                // Change detection goes through IFWMathHelper.Equal rather than ==, so that helper
                // decides whether a tiny difference counts as a change. A rejected value is
                // dropped silently. Whether the first assignment over the initial NaN passes also
                // depends on how that helper compares NaN.
                if (ValidateXChange(refOldValue, value))
                {
                    m_refX = value;
                    // Override HandleXChanged for reactions that must happen before the
                    // PropertyChanged and XChanged listeners run.
                    HandleXChanged(refOldValue, m_refX);
                    NotifyPropertyChanged("X");
                    // XChanged fires after PropertyChanged. Because MoveTo assigns X before Y, any
                    // handler running at this point still sees the previous Y.
                    RaiseXChanged(refOldValue, m_refX);
                }
            }
        }

        /// <summary>
        /// <para>Called when the X property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> XChanged;

        /// <summary>
        /// <para>Override to validate the X property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateXChange(double refOldValue, Double refRequestedValue)
        {
            // Returns true when the helper reports the two doubles as different. For instance,
            // moving from 10.0 to 12.5 passes, while reassigning 10.0 is rejected and raises
            // nothing.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the X value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleXChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an XChanged event.</para>
        /// <param name="refOldValue">Old value of the X property</param>
        /// <param name="refNewValue">New value of the X property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseXChanged(double refOldValue, Double refNewValue)
        {
            // Handlers are invoked synchronously inside the X setter. A slow handler therefore
            // delays whatever the caller does next, including the Y assignment in MoveTo.
            if (null != XChanged)
            {
                // The generic args type is double here, matching the XChanged event's handler
                // type.
                XChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Y


        /// <summary>
        /// <para>Value of the y position.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(DisplayedName = "Y", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [Browsable(true)]
        public virtual double Y
        {
            get
            {
                // Like X, Y starts as double.NaN until a value is stored.
                return m_refY;
            }
            // Mirrors the X setter step for step. Keep the two in step when editing either,
            // because MoveTo, AnimatedMoveTo, AnimatedMoveBy and ShowAtLocation all treat X and Y
            // as a pair.
            set
            {
                double refOldValue = m_refY;

                // If Y is rejected here, a change already made to X is left in place. Nothing
                // rolls back the pair, so after MoveTo only one axis may have moved and raised
                // events.
                if (ValidateYChange(refOldValue, value))
                {
                    m_refY = value;
                    // HandleYChanged sees the new Y alongside whatever X currently holds. During
                    // MoveTo, that X is already the new one.
                    HandleYChanged(refOldValue, m_refY);
                    // The name passed must stay "Y". The animation tasks and the
                    // ImpactedProperties lists also refer to this property by that same string.
                    NotifyPropertyChanged("Y");
                    // YChanged is the last step of the chain. A handler that assigns Y again from
                    // here re-enters the setter with the freshly stored value as the old one.
                    RaiseYChanged(refOldValue, m_refY);
                }
            }
        }

        /// <summary>
        /// <para>Called when the Y property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> YChanged;

        /// <summary>
        /// <para>Override to validate the Y property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateYChange(double refOldValue, Double refRequestedValue)
        {
            // Uses the same tolerance-based test as ValidateXChange. An override here affects only
            // Y, so X and Y can end up with different acceptance rules.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the Y value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleYChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an YChanged event.</para>
        /// <param name="refOldValue">Old value of the Y property</param>
        /// <param name="refNewValue">New value of the Y property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseYChanged(double refOldValue, Double refNewValue)
        {
            // Same pattern as RaiseXChanged: without subscribers nothing is allocated or called.
            if (null != YChanged)
            {
                // Subscribers receive the old and new Y values. To learn the current X they must
                // read the property.
                YChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Z


        /// <summary>
        /// <para>Value of the z position.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWComposer(DisplayedName = "Z", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWEditable(true)]
        [IFWShowHeader(true)]
        public virtual double Z
        {
            get
            {
                // Unlike X and Y, m_refZ has no initialiser and so starts at 0.
                return m_refZ;
            }
            // Z uses the same change chain, but no method in this class assigns it. The backing
            // fields are protected, so a derived class can also write m_refZ directly, which skips
            // validation, the hook and both notifications.
            set
            {
                double refOldValue = m_refZ;

                // Validation can only accept or reject the requested value; it cannot alter it.
                // Any clamping of Z therefore belongs in an override of the property itself.
                if (ValidateZChange(refOldValue, value))
                {
                    m_refZ = value;
                    // HandleZChanged receives the stored field value, which equals the requested
                    // value because nothing transforms it between the validation and the write.
                    HandleZChanged(refOldValue, m_refZ);
                    // Bound views learn of the new Z here, before typed ZChanged subscribers do.
                    NotifyPropertyChanged("Z");
                    // The typed event repeats the same change for code that wants the old value as
                    // well as the new one.
                    RaiseZChanged(refOldValue, m_refZ);
                }
            }
        }

        /// <summary>
        /// <para>Called when the Z property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> ZChanged;

        /// <summary>
        /// <para>Override to validate the Z property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateZChange(double refOldValue, Double refRequestedValue)
        {
            // An override that always returns true would make every assignment raise events, even
            // reassigning the same Z.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the Z value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleZChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an ZChanged event.</para>
        /// <param name="refOldValue">Old value of the Z property</param>
        /// <param name="refNewValue">New value of the Z property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseZChanged(double refOldValue, Double refNewValue)
        {
            // Skipped entirely when no handler is attached to ZChanged.
            if (null != ZChanged)
            {
                // The args carry the value before and after this one change. Earlier changes are
                // not batched into them.
                ZChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Width & Height validation

        /// <summary>
        /// <para>Override to validate the Width property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateWidthChange(double refOldValue, Double refRequestedValue)
        {
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to validate the Height property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateHeightChange(double refOldValue, Double refRequestedValue)
        {
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        #endregion

        #region Orientation


        /// <summary>
        /// <para>Value of the orientation.</para>
        /// </summary>
        /// <primary>true</primary>
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Orientation", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual double Orientation
        {
            get
            {
                // Orientation starts at 0. The setter stores any accepted value as given, with no
                // wrap to a single turn, so assigning 450 leaves Orientation at 450.
                return m_refOrientation;
            }
            // RotateTo, RotateBy and MoveRotateResize hand the name "Orientation" to their
            // animation tasks. Renaming this property means updating those strings and the
            // ImpactedProperties lists together.
            set
            {
                double refOldValue = m_refOrientation;

                // The default rule rejects a value the helper considers equal to the current one,
                // so rotating to the current angle raises nothing.
                if (ValidateOrientationChange(refOldValue, value))
                {
                    m_refOrientation = value;
                    // Derived classes react to a rotation here. Whether animation tasks drive this
                    // setter on each step is decided by IFWDoubleAnimationTask.
                    HandleOrientationChanged(refOldValue, m_refOrientation);
                    // The notification name must match the property name exactly, including its
                    // capital letter.
                    NotifyPropertyChanged("Orientation");
                    // OrientationChanged is raised after PropertyChanged, as with every property
                    // in this class.
                    RaiseOrientationChanged(refOldValue, m_refOrientation);
                }
            }
        }

        /// <summary>
        /// <para>Called when the orientation property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> OrientationChanged;

        /// <summary>
        /// <para>Override to validate the Orientation property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateOrientationChange(double refOldValue, Double refRequestedValue)
        {
            // Same acceptance rule as the position properties. An override could, for example,
            // reject a value it considers out of range.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the Orientation value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleOrientationChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an OrientationChanged event.</para>
        /// <param name="refOldValue">Old value of the Orientation property</param>
        /// <param name="refNewValue">New value of the Orientation property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseOrientationChanged(double refOldValue, Double refNewValue)
        {
            // Without subscribers the method returns without building any event args.
            if (null != OrientationChanged)
            {
                // Subscribers get the old and new angles as stored, so a jump from 350 to 370 is
                // reported as those two numbers.
                OrientationChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region VerticalViewAngle


        /// <summary>
        /// <para>Vertical view angle, used to  compute the field of view. This angle is high for fish eye objectives.</para>
        /// </summary>
        /// <primary>true</primary>
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Vertical view angle", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual double VerticalViewAngle
        {
            get
            {
                // Starts at 0. The setter enforces no range, so negative or very large angles are
                // accepted as long as they differ from the current one.
                return m_refVerticalViewAngle;
            }
            // Follows the standard chain. No action in this class animates this property, so it
            // changes only through assignment or a derived class.
            set
            {
                double refOldValue = m_refVerticalViewAngle;

                // Acceptance depends only on IFWMathHelper.Equal and whatever an override of
                // ValidateVerticalViewAngleChange adds.
                if (ValidateVerticalViewAngleChange(refOldValue, value))
                {
                    m_refVerticalViewAngle = value;
                    // The hook is where a derived class can recompute anything that depends on the
                    // vertical angle, because the field is already updated by this point.
                    HandleVerticalViewAngleChanged(refOldValue, m_refVerticalViewAngle);
                    // Views bound to VerticalViewAngle refresh here.
                    NotifyPropertyChanged("VerticalViewAngle");
                    // Typed subscribers are told last, with the old and new angles.
                    RaiseVerticalViewAngleChanged(refOldValue, m_refVerticalViewAngle);
                }
            }
        }

        /// <summary>
        /// <para>Called when the VerticalViewAngle  property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> VerticalViewAngleChanged;

        /// <summary>
        /// <para>Override to validate the VerticalViewAngle property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateVerticalViewAngleChange(double refOldValue, Double refRequestedValue)
        {
            // With the default rule, setting 60 over 60 is rejected, while setting 60 over 45 is
            // accepted.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the VerticalViewAngle value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleVerticalViewAngleChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an VerticalViewAngleChanged event.</para>
        /// <param name="refOldValue">Old value of the VerticalViewAngle  property</param>
        /// <param name="refNewValue">New value of the VerticalViewAngle  property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseVerticalViewAngleChanged(double refOldValue, Double refNewValue)
        {
            // No subscribers means no allocation and no call.
            if (null != VerticalViewAngleChanged)
            {
                // The sender is this container. The args hold the previous and newly stored
                // angles.
                VerticalViewAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HorizontalViewAngle


        /// <summary>
        /// <para>Horizontal view angle, used to  compute the field of view. this angle is high for fish eye objectives.</para>
        /// </summary>
        /// <primary>true</primary>
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Horizontal view angle", Category = "Position, size & orientation", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual double HorizontalViewAngle
        {
            get
            {
                // Starts at 0, independently of the vertical angle. The two are stored, validated
                // and notified separately, and no code here keeps them in proportion.
                return m_refHorizontalViewAngle;
            }
            // Same chain as VerticalViewAngle. Changing one angle does not touch the other, so any
            // coupling has to live in the Handle hooks of a derived class.
            set
            {
                double refOldValue = m_refHorizontalViewAngle;

                // A rejected value leaves both the field and all listeners untouched.
                if (ValidateHorizontalViewAngleChange(refOldValue, value))
                {
                    m_refHorizontalViewAngle = value;
                    // Override HandleHorizontalViewAngleChanged for work that must precede the
                    // notifications.
                    HandleHorizontalViewAngleChanged(refOldValue, m_refHorizontalViewAngle);
                    // The property-name string must match this property's name for bindings to
                    // update.
                    NotifyPropertyChanged("HorizontalViewAngle");
                    // This is the last step, so by the time typed subscribers run, PropertyChanged
                    // listeners have already reacted.
                    RaiseHorizontalViewAngleChanged(refOldValue, m_refHorizontalViewAngle);
                }
            }
        }

        /// <summary>
        /// <para>Called when the HorizontalViewAngle property has been changed.</para>
        /// </summary>
        /// <primary>true</primary>
        public event IFWPropertyChangedEventHandler<double> HorizontalViewAngleChanged;

        /// <summary>
        /// <para>Override to validate the HorizontalViewAngle property to change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual Boolean ValidateHorizontalViewAngleChange(double refOldValue, Double refRequestedValue)
        {
            // Uses the same helper-based inequality as the other double properties in this class.
            return (false == IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// <para>Override to handle the HorizontalViewAngle value change.</para>
        /// </summary>
        /// <primary>true</primary>
        protected virtual void HandleHorizontalViewAngleChanged(double refOldValue, Double refNewValue)
        {
        }

        /// <summary>
        /// <para>Raises an HorizontalViewAngleChanged event.</para>
        /// <param name="refOldValue">Old value of the HorizontalViewAngle property</param>
        /// <param name="refNewValue">New value of the HorizontalViewAngle property</param>
        /// </summary>
        /// <primary>true</primary>
        protected void RaiseHorizontalViewAngleChanged(double refOldValue, Double refNewValue)
        {
            // Does nothing when the event has no subscribers.
            if (null != HorizontalViewAngleChanged)
            {
                // Raised synchronously on the thread that assigned the property.
                HorizontalViewAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Is the asset visiblie to interactivity
        /// </summary>
        protected bool m_refIsHitTestVisible = true;

        /// <summary>
        /// Value of the x position.
        /// </summary>
        protected Double m_refX = double.NaN;

        /// <summary>
        /// Value of the y position.
        /// </summary>
        protected Double m_refY = double.NaN;

        /// <summary>
        /// Value of the z position.
        /// </summary>
        protected Double m_refZ;

        /// <summary>
        /// Value of the orientation.
        /// </summary>
        protected Double m_refOrientation;

        /// <summary>
        /// Value of the vertical view angle.
        /// </summary>
        protected Double m_refVerticalViewAngle;

        /// <summary>
        /// Value of the horizontal view angle.
        /// </summary>
        protected Double m_refHorizontalViewAngle;

        #endregion

        #region ActionApis

        #region MoveTo

        /// <summary>
        /// <para>Moves this asset to a given location.</para>
        /// <param name="dX">X coordinate</param>
        /// <param name="dY">Y coordinate</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Container", SubCategory = " ", Family = " ", DisplayedName = "Move to", Description = "Move this asset to a specified location.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        public void MoveTo(
            [IFWComposer(DisplayedName = "X")]
            [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)]
            double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Y")]
            double dY)
        {
            // Sets X immediately, with no animation task. XChanged and its PropertyChanged are
            // raised here, before Y is touched.
            X = dX;
            // Assigned second, so Y listeners already see the final X. If either value matches the
            // current one, only the other property raises events.
            Y = dY;  
        }

        #endregion

        #region MoveRotateResize

        /// <summary>
        /// <para>Moves, Resizes and Rotates this asset to a given location, size and orienatation.</para>
        /// <param name="dX">X coordinate</param>
        /// <param name="dY">Y coordinate</param>
        /// <param name="dAngle">Orientation angle</param>
        /// <param name="dWidth">Width</param>
        /// <param name="dHeight">Height</param>
        /// <param name="dDuration">Duration</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Position, size & orientation", SubCategory = " ", Family = " ", DisplayedName = "Move, resize & rotate", Description = "Move, resize and rotate this asset to a specified position, size and orientation.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y", "Orientation", "Width", "Height" })]
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        public void MoveRotateResize(
            [IFWComposer(DisplayedName = "X")]
            [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)]
            double dX,
            [IFWComposer(DisplayedName = "Y")]
            [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)]
            double dY,
            [IFWComposer(DisplayedName = "Angle")]
            [IFWComposerRangeConstraint(Min = -720, Max = 720, Precision = 1.0)]
            [IFWViewModelInterfaceMethodArgument(Description = "Specified angle", DefaultValue = 0.0)]
            double dAngle,
            [IFWComposer(DisplayedName = "Width")]
            [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
            double dWidth,
            [IFWComposer(DisplayedName = "Height")]
            [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
            double dHeight,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            bool bResetAtEnd)
        {
            // Starts a batch of task registrations, which StopBatchTasksRegistrations at the end
            // closes. The five AddTask calls in between form the batch. There is no try/finally,
            // so if a task constructor or AddTask throws, the stop call is not reached.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The arguments after the target object are, in order: property name, target value,
            // duration in ticks, tweening, running count, repeat behaviour, a combining function
            // (null here, while AnimatedMoveBy passes an adding lambda), repeat delay in ticks and
            // the reset flag. TimeSpan.FromSeconds turns the 0.5 s default into 5,000,000 ticks,
            // at 100 ns per tick.
            var refTaskPositionX = new IFWDoubleAnimationTask(0L, this,
                "X",
                dX,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Y gets the same duration, tweening, repeat and reset settings as X, so both axes are
            // given identical timing.
            var refTaskPositionY = new IFWDoubleAnimationTask(0L, this,
                "Y",
                dY,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Width and Height are not declared in this class, yet the tasks name them by string.
            // These strings must match the inherited property names, as the ImpactedProperties
            // list on the attribute also assumes.
            var refTaskWidth = new IFWDoubleAnimationTask(0L, this,
                "Width",
                dWidth,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Built exactly like the Width task. A dHeight of 0 is allowed by the attribute's 0 to
            // 10000 range.
            var refTaskHeight = new IFWDoubleAnimationTask(0L, this,
                "Height",
                dHeight,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Orientation receives dAngle. The -720 to 720 range exists only in the attribute, so
            // callers outside the composer can pass any value.
            var refTaskOrientation = new IFWDoubleAnimationTask(0L, this,
                "Orientation",
                dAngle,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Tasks are added in the order X, Y, Width, Height, Orientation. Each call resolves
            // the scheduler again through ServicesLocator rather than holding a reference.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionX);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionY);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskWidth);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskHeight);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskOrientation);

            // Closes the batch opened at the top of the method. It must come after the last
            // AddTask so that all five tasks fall inside the batch.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        #endregion

        #region AnimatedMoveTo

        /// <summary>
        /// <para>Moves this asset to a given location with an animation.</para>
        /// <param name="dX">target X coordinate</param>
        /// <param name="dY">target Y coordinate</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Move this asset to a specified location.")]
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Position", Family = " ", DisplayedName = "Move to", Description = "Move this asset to a specified location.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y" })]
        public void AnimatedMoveTo(
            [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "X")]
            double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Y")]
            double dY,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Uses the same batch pattern as MoveRotateResize, limited to the two position tasks.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The target is absolute: the combining function is null, so dX is the destination.
            // For example, X at 100 with dX 300 and dDuration 2 gives a task of 20,000,000 ticks
            // that heads to 300.
            var refTaskPositionX = new IFWDoubleAnimationTask(0L, this,
                "X",
                dX,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Built like the X task, with dY as Y's destination.
            var refTaskPositionY = new IFWDoubleAnimationTask(0L, this,
                "Y",
                dY,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Both tasks are registered inside the batch, X first.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionX);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionY);

            // Ends the batch. Moving this line above either AddTask would leave that task outside
            // the batch.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        #endregion

        #region AnimatedMoveBy

        /// <summary>
        /// <para>Moves this asset by a given offset.</para>
        /// <param name="dX">X offset</param>
        /// <param name="dY">Y offset</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Position", Family = " ", DisplayedName = "Move by", Description = "Move this asset by a specified offset.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y" })]
        [IFWViewModelInterfaceMethod(Description = "Move this asset by a given offset.")]
        public void AnimatedMoveBy(
            [IFWViewModelInterfaceMethodArgument(Description = "X offset", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "X offset")]
            double dX,
            [IFWViewModelInterfaceMethodArgument(Description = "Y offset", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Y offset")]
            double dY,
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Batched like AnimatedMoveTo. The only difference is the combining function on each
            // task.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // The lambda adds its two arguments, so dX acts as an offset from a start value. With
            // X at 100, dX 50 heads toward 150 and dX -50 toward 50. IFWDoubleAnimationTask
            // decides which start value it supplies, including on repeats.
            var refTaskPositionX = new IFWDoubleAnimationTask(0L, this,
                "X",
                dX,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                (dStartValue, dOffset) => dStartValue + dOffset,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Y gets its own copy of the same lambda, so each axis is offset on its own. For
            // example, dX 0 with dY 20 moves only vertically.
            var refTaskPositionY = new IFWDoubleAnimationTask(0L, this,
                "Y",
                dY,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                (dStartValue, dOffset) => dStartValue + dOffset,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Registered in X then Y order, inside the batch opened above.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionX);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskPositionY);

            // Closes the batch after both offset tasks are added.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }
        #endregion

        #region RotateTo

        /// <summary>
        /// <para>Rotates this asset to a given orientation.</para>
        /// <param name="dAngle">Angle</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Orientation", Family = " ", DisplayedName = "Rotate to", Description = "Rotate this asset to a specified orientation.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Orientation" })]
        [IFWViewModelInterfaceMethod(Description = "Rotate this asset to a specified orientation.")]
        public void RotateTo(
            [IFWViewModelInterfaceMethodArgument(Description = "Specified angle", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Angle")]
            [IFWComposerRangeConstraint(Min = -720, Max = 720, Precision = 1.0)]
            double dAngle,
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // A single task needs no batch, so RotateTo adds it directly without the Start and
            // Stop pair. The null combining function makes dAngle the absolute target: rotating
            // from 30 with dAngle 90 ends at 90.
            var refTaskAngle = new IFWDoubleAnimationTask(0L, this,
                "Orientation",
                dAngle,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                null,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // The scheduler is resolved afresh, and the task is added on its own.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskAngle);
        }

        #endregion

        #region RotateBy

        /// <summary>
        /// <para>Rotates this asset by a given angle.</para>
        /// <param name="dAngle">Angle</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Orientation", Family = " ", DisplayedName = "Rotate by", Description = "Rotate this asset by a given angle.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Orientation" })]
        [IFWViewModelInterfaceMethod(Description = "Rotate this asset by a given angle.")]
        public void RotateBy(
            [IFWViewModelInterfaceMethodArgument(Description = "Specified angle offset", DefaultValue = 0.0)]
            [IFWComposer(DisplayedName = "Angle offset")]
            [IFWComposerRangeConstraint(Min = -360, Max = 360, Precision = 1.0)]
            double dAngle,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWComposer(DisplayedName = "Reset at end")]
            bool bResetAtEnd)
        {
            // Rotates by an offset, using the same adding lambda as AnimatedMoveBy. Orientation 30
            // with dAngle 45 aims at 75, and dAngle -45 at -15. The composer limits the offset to
            // -360 to 360, narrower than RotateTo's -720 to 720.
            var refTaskAngle = new IFWDoubleAnimationTask(0L, this,
                "Orientation",
                dAngle,
                TimeSpan.FromSeconds(dDuration).Ticks,
                eTweeningTypes,
                nRunningCount,
                eRepeatBehavior,
                (dStartValue, dOffset) => dStartValue + dOffset,
                TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                bResetAtEnd);

            // Added without a batch, like RotateTo.
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTaskAngle);
        }
        #endregion

        #region Visibility Actions

        /// <summary>
        /// <para>Show this asset.</para>
        /// <param name="dX">X coordinate</param>
        /// <param name="dY">Y coordinate</param>
        /// <param name="animationType">The animation type</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "X", "Y", "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Visibility", Family = " ", DisplayedName = "Show at location", Description = "Show this asset centered at a specified location with or without animation.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Show this asset centered at a specified location with or without animation.")]
        public void ShowAtLocation(
            [IFWComposer(DisplayedName = "X")]
            [IFWViewModelInterfaceMethodArgument(Description = "X position", DefaultValue = 0.0)]
            double dX,
            [IFWComposer(DisplayedName = "Y")]
            [IFWViewModelInterfaceMethodArgument(Description = "Y position", DefaultValue = 0.0)]
            double dY,
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
            [IFWComposer(DisplayedName = "Animation type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            IFWVisibilityAnimationType animationType,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWComposer(DisplayedName = "Reset at end")]
            bool bResetAtEnd)
        {
            // Compares the requested location with the current one using IFWMathHelper.Equal with
            // a 0.1 tolerance. OpeningState becomes Opening only if either axis differs. For
            // example, X at 100 with dX 100.05 and an unchanged Y leaves OpeningState as it was.
            if ((false == IFWMathHelper.Equal(dX, X, 0.1)) || (false == IFWMathHelper.Equal(dY, Y, 0.1)))
            {
                // Set before MoveTo, so any listener reacting to XChanged or YChanged already sees
                // the Opening state.
                OpeningState = IFWClosableState.Opening;
            }

            // The move is immediate and unanimated. Only the Show call below uses dDuration and
            // the other animation settings.
            MoveTo(dX, dY);
            // Calls the overridable Show, so a derived override of Show also applies when showing
            // at a location.
            Show(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        /// <summary>
        /// <para>Enable HitTest Visibility.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Container", SubCategory = "Interactivity", Family = " ", DisplayedName = "Set as visible to interactivity", Description = "The selected asset will respond to touch, gesture or other interactivity events.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "The selected asset will respond to touch, gesture or other interactivity events.")]
        public void EnableHitTestVisible()
        {
            // Goes through the property so that validation and the change events run. If the value
            // is already true, nothing is raised.
            IsHitTestVisible = true;
        }

        /// <summary>
        /// <para>Disable HitTest Visibility.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Container", SubCategory = "Interactivity", Family = " ", DisplayedName = "Set as not visible to interactivity", Description = "The selected asset will not be visible to touch, gesture or other interactivity events. Interactivity events will pass through to the asset below it.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "The selected asset will not be visible to touch, gesture or other interactivity events. Interactivity events will pass through to the asset below it.")]
        public void DisableHitTestVisible()
        {
            // Setting false lets interactivity events pass through to what lies below. If the
            // value is already false, the default validation rejects the assignment and raises
            // nothing.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// <para>Toggle Hittest visibiliy</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Toggle whether the selected asset will be visible to touch, gesture or other interactivity events.")]
        [IFWComposer(Category = "Container", SubCategory = "Interactivity", Family = " ", DisplayedName = "Toggle visibility to interactivity", Description = "Toggle whether the selected asset will be visible to touch, gesture or other interactivity events.", IsBrowsable = true)]
        public void ToggleIsHitTestVisible()
        {
            // Reads and then writes through the property. The requested bool always differs from
            // the current one, so the default validation always accepts it and each call raises
            // IsHitTestVisibleChanged, unless an override of ValidateIsHitTestVisibleChange
            // refuses the change.
            IsHitTestVisible = !IsHitTestVisible;
        }

        #endregion

        #region AnimatedScale

        /// <summary>
        /// <para>Scales this asset by a specified scale factor.</para>
        /// <param name="dScaleFactor">Specified scale factor</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Size", Family = " ", DisplayedName = "Resize by factor", Description = "Resize this asset by a specified factor.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Scale this asset by a specified factor.")]
        public override void ScaleBy(
            [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0.5, Max = 10, Precision = 0.1)]
            [IFWComposer(DisplayedName = "Scale factor")]
            double dScaleFactor,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // The behaviour comes entirely from the base class. This override carries this class's
            // attribute set, including the 0.5 to 10 scale-factor range, which nothing here
            // enforces.
            base.ScaleBy(dScaleFactor, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region AnimatedScaleTo

        /// <summary>
        /// <para>Scales this asset to a specified scale factor.</para>
        /// <param name="dScaleFactor">Specified scale factor</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Scale this asset to a specified factor.")]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Size", Family = " ", DisplayedName = "Resize to factor", Description = "Resize this asset to a specified factor.", IsBrowsable = true)]
        public override void ScaleTo(
            [IFWComposer(DisplayedName = "Scale factor")]
            [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0.5, Max = 10, Precision = 0.1)]
            double dScaleFactor,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            [IFWComposer(DisplayedName = "Reset at end")]
            bool bResetAtEnd)
        {
            // Differs from ScaleBy only in the base method it calls. All seven arguments pass
            // through unchanged and in the same order.
            base.ScaleTo(dScaleFactor, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region Animated Resize

        /// <summary>
        /// <para>Resizes this asset to a given width and height.</para>
        /// <param name="dWidth">The width</param>
        /// <param name="dHeight">The height</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Resize this asset.")]
        [IFWComposer(Category = "Position, size & orientation", SubCategory = "Size", Family = " ", DisplayedName = "Set size", Description = "Set the size of this asset.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
        public override void Resize(
            [IFWComposer(DisplayedName = "Width")]
            [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
            double dWidth,
            [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 1.0)]
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
            [IFWComposer(DisplayedName = "Height")]
            double dHeight,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            [IFWComposer(DisplayedName = "Running count")]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Forwards all eight arguments to the base Resize. No clamping to the 0 to 10000
            // attribute range happens here.
            base.Resize(dWidth, dHeight, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region AnimatedShow

        /// <summary>
        /// <para>Shows this asset.</para>
        /// <param name="animationType">The animation type</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Visibility", Family = " ", DisplayedName = "Show", Description = "Show this asset with or without animation.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Show this asset with or without animation.")]
        public override void Show(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            [IFWComposer(DisplayedName = "Animation type")]
            IFWVisibilityAnimationType animationType,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // ShowAtLocation calls Show, so it reaches this base implementation too, unless a
            // further subclass overrides Show.
            base.Show(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region AnimatedToggleVisibility

        /// <summary>
        /// <para>If this asset is hidden then shows it, else hides it.</para>
        /// <param name="animationType">The animation type</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Show this asset if hidden, hide it if shown.")]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Visibility", Family = " ", DisplayedName = "Toggle Visibility", Description = "Show this asset if hidden, hide it if shown.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        public override void ToggleVisibility(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            [IFWComposer(DisplayedName = "Animation type")]
            IFWVisibilityAnimationType animationType,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // The base ToggleVisibility decides whether to show or to hide. This override only
            // passes the arguments along.
            base.ToggleVisibility(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region AnimatedHide
        /// <summary>
        /// <para>Hides this asset.</para>
        /// <param name="animationType">The animation type</param>
        /// <param name="dDuration">Duration of the animation in seconds</param>
        /// <param name="eTweeningTypes">Tweening type, defaults to None</param>
        /// <param name="nRunningCount">Running Count, defaults to 1</param>
        /// <param name="eRepeatBehavior">Repeat Behavior, defaults to None</param>
        /// <param name="dDelayBeforeRepeat">Delay Before Repeat, defaults to 0</param>
        /// <param name="bResetAtEnd">Reset at End, defaults to false</param>
        /// </summary>
        /// <primary>true</primary>
        [IFWViewModelInterfaceMethod(Description = "Hide this asset with or without animation.")]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Visibility", Family = " ", DisplayedName = "Hide", Description = "Hide this asset with or without animation.", IsBrowsable = true)]
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "IsVisible" })]
        public override void Hide(
            [IFWViewModelInterfaceMethodArgument(Description = "Animation type", DefaultValue = IFWVisibilityAnimationType.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eAnimationArgument)]
            [IFWComposer(DisplayedName = "Animation type")]
            IFWVisibilityAnimationType animationType,
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            double dDuration,
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            [IFWComposer(DisplayedName = "Tweening type")]
            IFWTweeningTypes eTweeningTypes,
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposer(DisplayedName = "Running count")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.None)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            [IFWComposer(DisplayedName = "Repeat behavior")]
            IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd)
        {
            // Mirrors Show: every argument goes to the base unchanged, including animationType,
            // whose composer default is None.
            base.Hide(animationType, dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior, dDelayBeforeRepeat, bResetAtEnd);
        }

        #endregion

        #region events

        /// <summary>
        /// Explicit interface implementation. Subscribers that reach WidthChanged through
        /// IIFWGroupContainerFamily are attached to the class's own inherited WidthChanged event,
        /// so both ways of subscribing share one subscriber list.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> ContainerFamilies.IIFWGroupContainerFamily.WidthChanged
        {
            // A handler added through the interface is raised whenever the inherited WidthChanged
            // is raised.
            add { WidthChanged += value; }
            // As with any C# event, removal only works with the same delegate instance that was
            // added.
            remove { WidthChanged -= value; }
        }

        /// <summary>
        /// Forwards the interface's HeightChanged to the inherited event in the same way as
        /// WidthChanged.
        /// </summary>
        event IFWPropertyChangedEventHandler<double> ContainerFamilies.IIFWGroupContainerFamily.HeightChanged
        {
            // Adds the handler to the inherited HeightChanged event.
            add { HeightChanged += value; }
            // Removes the handler from the inherited HeightChanged event. Passing a different
            // delegate instance removes nothing.
            remove { HeightChanged -= value; }
        }

        #endregion

        #endregion

        #region MoveToRequestedEvent

        /// <summary>
        /// MoveToRequested routed event
        /// </summary>
        /// <primary> true </primary>
        public event IFWMoveToRequestedEventHandler MoveToRequested;

        /// <summary>
        /// Raise the MoveToRequested asset.
        /// </summary>
        /// <param name="dX">X axis destination</param>
        /// <param name="dY">Y axis destination</param>
        /// <param name="dDuration">Duration of the movement in seconds</param>
        /// <primary> true </primary>
        protected void RaiseMoveToRequested(double dX, double dY, double dDuration)
        {
            // Raises MoveToRequested with the destination and duration only if a handler is
            // attached, and handlers run synchronously. This method does not move the asset
            // itself; any movement is left to the handlers.
            if (MoveToRequested != null)
                MoveToRequested(this, new IFWMoveToRequestedEventArgs(dX, dY, dDuration));
        }

        #endregion

        #region ShownEvent

        /// <summary>
        /// <para>Raised when this asset has been shown.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Visibility", SubCategory = "", Family = " ", DisplayedName = "Is shown", Description = "Raised when this asset has been shown.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset becomes visible.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public override event IFWTreeEventHandler Shown
        {
            // Shown has no delegate field of its own. Handlers are stored under ShownTreeEvent
            // through the tree-event helpers, and the attribute marks the event for bubbling
            // routing.
            add
            {
                // Registers the handler under the ShownTreeEvent key.
                AddTreeEventHandler(ShownTreeEvent, value);
            }
            remove
            {
                // Unsubscribing must pass the same handler under the same ShownTreeEvent key that
                // was used when adding it.
                RemoveTreeEventHandler(ShownTreeEvent, value);
            }
        }

        #endregion

        #region HiddenEvent

        /// <summary>
        /// <para>Raised when this asset has been hidden.</para>
        /// </summary>
        /// <primary>true</primary>
        [IFWComposer(Category = "Visibility", SubCategory = "", Family = " ", DisplayedName = "Is hidden", Description = "Raised when this asset has been hidden.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this asset is hidden.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public override event IFWTreeEventHandler Hidden
        {
            // Hidden works like Shown but uses the separate HiddenTreeEvent key, so handlers of
            // the two events never mix.
            add
            {
                // Registers the handler under the HiddenTreeEvent key.
                AddTreeEventHandler(HiddenTreeEvent, value);
            }
            remove
            {
                // Removes the handler from the HiddenTreeEvent key. It must be the same handler
                // that was added.
                RemoveTreeEventHandler(HiddenTreeEvent, value);
            }
        }

        #endregion
    }
}
