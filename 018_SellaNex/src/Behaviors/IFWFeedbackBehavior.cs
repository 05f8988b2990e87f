using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// This class is an abstract implementation for feedback behvior. A feedback behavior commonly adds an adorner to a specific control, that has feedback behaviors behavior attached to.
    /// It provides two abstract events to initialise adorner (on contact down event) and update the adorner (on contact move event).
    /// It also provides basic tools to check whether feedback should be displayed.
    /// Direction checking, minimum displacement checking, support for multi contact.
    /// You may override all these behaviors to provide custom functionnality.
    /// </summary>
    public abstract class IFWFeedbackBehavior : Behavior<FrameworkElement>
    {
        #region Member objects
        /// <summary>
        /// Store references to current adorners for a feedback behavior, regarding contacts
        /// </summary>
        public Dictionary<int, IFWFeedbackAdorner> FeedbackAdorners { get; protected set; }
        #endregion

        #region Dependency properties
        /// <summary>
        /// ClearOnLostContact Dependency Property
        /// </summary>
        public static readonly DependencyProperty ClearOnLostContactProperty = DependencyProperty.RegisterAttached(
            "ClearOnLostContact",
            typeof(bool),
            typeof(IFWFeedbackManagerBehavior),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the ClearOnLostContact property.  This dependency property indicates whether the adorner of a contact is cleared when the contact is lost.
        /// </summary>
        public bool ClearOnLostContact
        {
            // Registered as attached on IFWFeedbackManagerBehavior but set here on the behavior
            // itself; the getter and setter rely on that registration.
            get { return (bool)GetValue(ClearOnLostContactProperty); }
            set { SetValue(ClearOnLostContactProperty, value); }
        }

        /// <summary>
        /// Registers a dependency property as backing store for the MaxContactFeedback property.
        /// </summary>
        public static readonly DependencyProperty MaxContactFeedbackProperty = DependencyProperty.RegisterAttached(
            "MaxContactFeedback",
            typeof(int),
            typeof(IFWFeedbackManagerBehavior),
            new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Gets or sets the MaxContactFeedback property.  This dependency property indicates the maximum touch contacts to handle.
        /// </summary>
        public int MaxContactFeedback
        {
            // Default is 1; the drag behavior enforces a single adorner on its own without reading
            // this value.
            get { return (int)GetValue(MaxContactFeedbackProperty); }
            set { SetValue(MaxContactFeedbackProperty, value); }
        }

        /// <summary>
        /// MinDisplacement Dependency Property
        /// </summary>
        public static readonly DependencyProperty MinDisplacementProperty = DependencyProperty.Register(
            "MinDisplacement",
            typeof(double),
            typeof(IFWFeedbackBehavior),
            new FrameworkPropertyMetadata((double)0));

        /// <summary>
        /// Gets or sets the MinDisplacement property.  This dependency property indicates the minimum displacement before displaying adorner
        /// </summary>
        public double MinDisplacement
        {
            // Zero (default) makes every contact valid on its first move; any positive value
            // delays display until the contact has moved that far.
            get { return (double)GetValue(MinDisplacementProperty); }
            set { SetValue(MinDisplacementProperty, value); }
        }

        /// <summary>
        /// Direction Dependency Property
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            "Direction",
            typeof(IFWFeedbackDirection),
            typeof(IFWFeedbackBehavior),
            new FrameworkPropertyMetadata(IFWFeedbackDirection.Any));

        /// <summary>
        /// Gets or sets the Direction property.
        /// </summary>
        public IFWFeedbackDirection Direction
        {
            // Only consulted by CheckDirection while a contact is still below MinDisplacement.
            get { return (IFWFeedbackDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// DirectionThreshold Dependency Property
        /// </summary>
        public static readonly DependencyProperty DirectionThresholdProperty = 
            DependencyProperty.Register( "DirectionThreshold", typeof(double), typeof(IFWFeedbackBehavior),
            new FrameworkPropertyMetadata((double)30));

        /// <summary>
        /// Gets or sets the DirectionThreshold property.  This dependency property indicates the minimum direction threshold if subject to setup directional feedback.
        /// </summary>
        public double DirectionThreshold
        {
            // Tolerance in the same units as touch positions; default 30 allows 30 units of drift
            // off the chosen axis.
            get { return (double)GetValue(DirectionThresholdProperty); }
            set { SetValue(DirectionThresholdProperty, value); }
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Abstract method to instantiate a new IFWFeedbackAdorner object for the current contact
        /// </summary>
        public abstract IFWFeedbackAdorner InitializeAdorner(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs);

        /// <summary>
        /// Abstract method to get null-offseted position for the current contact
        /// </summary>
        protected abstract Point GetPosition(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs);

        /// <summary>
        /// Abstract method to update the currently known stored adorner viz the new contact event provided by touch event arguments
        /// </summary>
        protected abstract void UpdateAdorner(IFWFeedbackAdorner refAdorner, Point ptNewPosition);
        #endregion

        #region Methods
        /// <summary>
        /// This method is hooked by feedback manager behavior when contact changed is invoked
        /// It basically corresponds to OnTouchMoveEvent
        /// This method calls abstract method UpdateAdorner which are overriden by inheriting class.
        /// </summary>
        public virtual void OnContactChanged(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs) 
        {
            // Only contacts that already have an adorner, created by InitializeAdorner on touch
            // down, are processed.
            IFWFeedbackAdorner refCurrentAdorner = null;
            if ((FeedbackAdorners != null) && FeedbackAdorners.TryGetValue(refTouchEventArgs.TouchDevice.Id, out refCurrentAdorner))
            {
                // Position comes from the derived class, so it shares the coordinate space used
                // for StartPoint.
                Point ptNewPosition = GetPosition(refManagerBehavior, refTouchEventArgs);

                //minimum displacement evaluation
                //check if feedback is allowed to start displaying, discard current contact behavior otherwhise (this might only occur one time for each contact)
                if (MinDisplacement > 0)
                {
                    // Once valid, an adorner is not measured again, so the distance test runs only
                    // until it first passes.
                    if (!(refCurrentAdorner.IsValid))
                    {
                        //validate displacement, compute new diff
                        double dDiff = Math.Sqrt((ptNewPosition.X - refCurrentAdorner.StartPoint.X) * (ptNewPosition.X - refCurrentAdorner.StartPoint.X) + (ptNewPosition.Y - refCurrentAdorner.StartPoint.Y) * (ptNewPosition.Y - refCurrentAdorner.StartPoint.Y));
                        // Euclidean distance from start: start (0,0) and move to (3,4) gives 5,
                        // which passes a MinDisplacement of 5.
                        if (dDiff < MinDisplacement)
                        {
                            //contact invalidated because threshold not reached, remove element
                            if (!(CheckDirection(refCurrentAdorner, ptNewPosition)))
                            {
                                // A contact drifting off the allowed direction before reaching the
                                // distance loses its adorner for good; it will not return on later
                                // moves.
                                refManagerBehavior.RemoveAdornersForContact(this, refTouchEventArgs.TouchDevice.Id);
                                // Removed from the manager first and then from this dictionary, so
                                // both stay in step.
                                FeedbackAdorners.Remove(refTouchEventArgs.TouchDevice.Id);
                            }
                        }
                        else
                        {
                            //mark as valid to display feedback
                            refCurrentAdorner.IsValid = true;
                        }
                    }
                }
                else
                {
                    // With no minimum displacement, the adorner becomes valid, and so visible, on
                    // its first move.
                    refCurrentAdorner.IsValid = true;
                }

                // Runs even right after removal or while still invalid; derived classes must check
                // IsValid, as the drag behavior does.
                UpdateAdorner(refCurrentAdorner, ptNewPosition);
            }
        }

        /// <summary>
        /// Direction checker, virtual method so that it could be overriden by inheriting class
        /// If you want more specific behaviors for direction, you can override this method easily.
        /// For each direction, this methods test if refContactPosition, in respect to the refContactPosition origin.
        /// The DirectionThreshold property is used to test whether the certain direction is respected.
        /// </summary>
        protected virtual bool CheckDirection(IFWFeedbackAdorner refAdorner, Point ptNewPosition)
        {
            // Returns true when the new position stays within DirectionThreshold of the allowed
            // path; an unknown Direction value returns false.
            switch (Direction)
            {
                case IFWFeedbackDirection.Horizontal:
                    // Horizontal only bounds Y: start Y 100 with threshold 30 accepts Y from 70 to
                    // 130, any X.
                    if (ptNewPosition.Y <= (refAdorner.StartPoint.Y + DirectionThreshold))
                    {
                        if (ptNewPosition.Y >= (refAdorner.StartPoint.Y - DirectionThreshold))
                        {
                            return true;
                        }
                    }
                    break;
                case IFWFeedbackDirection.Vertical:
                    // Vertical only bounds X within plus or minus the threshold, any Y.
                    if (ptNewPosition.X <= (refAdorner.StartPoint.X + DirectionThreshold))
                    {
                        if (ptNewPosition.X >= (refAdorner.StartPoint.X - DirectionThreshold))
                        {
                            return true;
                        }
                    }
                    break;
                case IFWFeedbackDirection.Left:
                    // Left also accepts up to the threshold of rightward motion: start X 100 with
                    // threshold 30 allows X up to 130.
                    if (ptNewPosition.Y <= (refAdorner.StartPoint.Y + DirectionThreshold))
                    {
                        if (ptNewPosition.Y >= (refAdorner.StartPoint.Y - DirectionThreshold))
                        {
                            if (ptNewPosition.X <= (refAdorner.StartPoint.X + DirectionThreshold))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case IFWFeedbackDirection.Right:
                    // Right accepts any X at or beyond start X minus the threshold, with Y within
                    // the band.
                    if (ptNewPosition.Y <= (refAdorner.StartPoint.Y + DirectionThreshold))
                    {
                        if (ptNewPosition.Y >= (refAdorner.StartPoint.Y - DirectionThreshold))
                        {
                            if (ptNewPosition.X >= (refAdorner.StartPoint.X - DirectionThreshold))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case IFWFeedbackDirection.Up:
                    // Up means decreasing Y in WPF screen coordinates, with up to the threshold of
                    // downward slack.
                    if (ptNewPosition.X <= (refAdorner.StartPoint.X + DirectionThreshold))
                    {
                        if (ptNewPosition.X >= (refAdorner.StartPoint.X - DirectionThreshold))
                        {
                            if (ptNewPosition.Y <= (refAdorner.StartPoint.Y + DirectionThreshold))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case IFWFeedbackDirection.Down:
                    // Down means increasing Y, with up to the threshold of upward slack.
                    if (ptNewPosition.X <= (refAdorner.StartPoint.X + DirectionThreshold))
                    {
                        if (ptNewPosition.X >= (refAdorner.StartPoint.X - DirectionThreshold))
                        {
                            if (ptNewPosition.Y >= (refAdorner.StartPoint.Y - DirectionThreshold))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case IFWFeedbackDirection.Any:
                    // Any accepts every position, so with Any an adorner is never dropped before
                    // the distance is reached.
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This method is hooked by feedback manager behavior when contact is lost.
        /// If it finds an IFWFeedbackAdorner for that specific contact, this method will remove this as soon as ClearOnLostContact property is true (default)
        /// otherwhise, this method is left blank.
        /// </summary>
        public virtual void OnLostContact(IFWFeedbackManagerBehavior refManagerBehavior, TouchEventArgs refTouchEventArgs)
        {
            // Nothing to clear when no adorner was ever created for this behavior.
            if (FeedbackAdorners != null)
            {
                //if feedback adorner has been created, clear it
                if (FeedbackAdorners.ContainsKey(refTouchEventArgs.TouchDevice.Id))
                {
                    if (ClearOnLostContact)
                    {
                        // Only the dictionary entry is removed here; detaching the adorner from
                        // its layer is left to the manager.
                        FeedbackAdorners.Remove(refTouchEventArgs.TouchDevice.Id);
                    }
                }
            }
        }

        /// <summary>
        /// This method clears all kwown adorners and their references onto the feedback behavior
        /// </summary>
        public virtual void ClearFeedbackAdorners()
        {
            if (FeedbackAdorners != null)
            {
                // Clears references only; the adorners themselves are not removed from any layer
                // here.
                FeedbackAdorners.Clear();
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Hooks the manager behavior, give attached object as feedback behavior, when attached
        /// </summary>
        protected override void OnAttached()
        {
            // Registration with the manager is what routes touch events here; without it no
            // callbacks ever arrive.
            IFWFeedbackManagerBehavior.AddFeedbackBehavior(AssociatedObject, this);
        }

        /// <summary>
        /// Remove element from feedback manager behavior, when detaching
        /// </summary>
        protected override void OnDetaching()
        {
            // Unregisters with the same element and behavior pair used on attach.
            IFWFeedbackManagerBehavior.RemoveFeedbackBehavior(AssociatedObject, this);
        }
        #endregion
    }
}
