using System;
using System.Linq;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Attributes;
using SellaNex.Maths;
using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Helpers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Collections.CollectionAssetViews.Events;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Defines the methods and properties of a
    /// <see cref="IFWAbstractFocusCollectionViewVM"/> object
    /// </summary>
    public abstract class IFWAbstractFocusCollectionViewVM : IFWAbstractIndexCollectionViewVM
	{
		#region DeclarationsAndConstructor

		#region MovedToPrevious member
		/// <summary>
		/// Represents the <see cref="MovedToPrevious"/> tree event
		/// </summary>
        public static IFWTreeEvent MovedToPreviousTreeEvent = new IFWDispatchableTreeEvent(
            "MovedToPrevious", IFWRoutingMode.Direct, IFWDispatchingModes.VISUAL);
		#endregion

        #region MovedToNext member
        /// <summary>
        /// Represents the <see cref="MovedToNext"/> tree event
        /// </summary>
        public static IFWTreeEvent MovedToNextTreeEvent = new IFWDispatchableTreeEvent(
            "MovedToNext", IFWRoutingMode.Direct, IFWDispatchingModes.VISUAL);
        #endregion

        #region Members

        //The minimum value for recenter time
        private const double c_dRECENTER_TIME_MINIMUM = 0.25;
        //The maximum value for recenter time
        private const double c_dRECENTER_TIME_MAXIMUM = 10.0;

        /// <summary>
        /// Default recenter time, inside the [0.25, 10.0] range the setter enforces. The field is
        /// protected, so a direct write from a subclass skips that check and every notification.
        /// </summary>
        protected double m_refRecenterTime = 0.8;

	    #endregion

        #endregion

		#region Properties

		#region ScrollBy member
		/// <summary>
		/// Gets or sets a value indicating how many item should be scrolled at 
		/// a time.
		/// </summary>
		[IFWViewModelInterfacePropertyAttribute]
		[IFWComposerAttribute(DisplayedName = "Scroll by", IsBrowsable = true,
			Category = "Collection behavior")]
		[IFWComposerRangeConstraintAttribute(Min = 1.0, Max = 10.0, Precision = 1.0)]
		public override Int32 ScrollBy
		{
			get
			{
				return base.ScrollBy;
			}
			set
			{
				base.ScrollBy = value;
			}
		}

		#endregion

		#region InitialScrollEffect member
		/// <summary>
		/// Gets or sets a value indicating whether this 
		/// collection should appear with a scroll backward effect.
		/// </summary>
		[IFWViewModelInterfacePropertyAttribute]
		[IFWComposerAttribute(DisplayedName = "Initial scroll effect", IsBrowsable = true,
			Category = "Collection behavior")]
		public override Boolean InitialScrollEffect
		{
			get
			{
				return base.InitialScrollEffect;
			}
			set
			{
				base.InitialScrollEffect = value;
			}
		}
		#endregion

		#region RecenterTime member

        /// <summary>
        /// Occurs when the RecenterTime property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> RecenterTimeChanged = null;

        /// <summary>
        /// Raises the RecenterTimeChanged event
        /// </summary>
        /// <param name="refOldValue">The old recenter time value</param>
        /// <param name="refNewValue">The new recenter time value</param>
        protected void RaiseRecenterTimeChanged(Double refOldValue, Double refNewValue)
        {
            // The null check stops the raise from throwing when no handler is attached.
            if (RecenterTimeChanged != null)
            {
                RecenterTimeChanged(this, new IFWPropertyChangedEventArgs<Double>(
                    refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called after the RecenterTime change has been applied
        /// </summary>
        /// <param name="refOldValue">The old recenter time value</param>
        /// <param name="refNewValue">The new recenter time value</param>
        protected virtual void HandleRecenterTimeChanged(Double refOldValue,
            Double refNewValue)
        {
        }

        /// <summary>
        /// Validates the recenter time change
        /// </summary>
        /// <param name="refOldValue">The recenter time old value</param>
        /// <param name="refRequestedValue">The recenter time new value</param>
        /// <returns>True if the requested value is within range and differs from the old value</returns>
        protected virtual Boolean ValidateRecenterTimeChange(Double refOldValue,
            Double refRequestedValue)
        {
            // Both bounds are inclusive. For example, 0.25 and 10.0 pass, 0.2 and 10.5 are logged
            // and refused. The same constants feed the composer range attribute, so the editor
            // limit and this check stay in step.
            if (refRequestedValue < c_dRECENTER_TIME_MINIMUM ||
                refRequestedValue > c_dRECENTER_TIME_MAXIMUM)
            {
                // An out-of-range request is only logged; it does not throw, so callers cannot
                // tell from the setter alone that the value was ignored.
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator,
                    "Recenter time is not within the interval [" +
                    c_dRECENTER_TIME_MINIMUM + "," + c_dRECENTER_TIME_MAXIMUM + "]",
                    IFWLogPriority.High);
                return false;
            }
            // A value equal to the current one, as judged by IFWMathHelper.Equal, returns false
            // without logging. Setting the same time twice therefore raises no change
            // notifications.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Gets or sets the recenter time.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(DisplayedName = "Recenter time", IsBrowsable = true,
            Category = "Collection behavior")]
        [IFWComposerRangeConstraintAttribute(Min = c_dRECENTER_TIME_MINIMUM,
            Max = c_dRECENTER_TIME_MAXIMUM, Precision = 0.1)]
        public virtual Double RecenterTime
        {
            get
            {
                return m_refRecenterTime;
            }
            set
            {
                Double dOldValue = m_refRecenterTime;
                // Order matters here: the field is written first, then the override hook, then the
                // binding notification, then the typed event. Handlers and bindings reading
                // RecenterTime therefore already see the new value, and the hook runs before any
                // outside listener.
                if (ValidateRecenterTimeChange(dOldValue, value))
                {
                    m_refRecenterTime = value;
                    HandleRecenterTimeChanged(dOldValue, m_refRecenterTime);
                    this.NotifyPropertyChanged("RecenterTime");
                    RaiseRecenterTimeChanged(dOldValue, m_refRecenterTime);
                }
            }
        }
		#endregion

		#region SoftMoveSpeed member
		/// <summary>
		/// Gets or sets the soft move speed.
		/// </summary>
		[IFWViewModelInterfacePropertyAttribute]
		[IFWComposerAttribute(DisplayedName = "Soft move speed", IsBrowsable = true,
			Category = "Collection behavior")]
		[IFWComposerRangeConstraintAttribute(Min = 0.0, Max = 1.0, Precision = 0.05)]
		public override Double SoftMoveSpeed
		{
			get
			{
				return base.SoftMoveSpeed;
			}
			set
			{
				base.SoftMoveSpeed = value;
			}
		}
		#endregion

        #region SelectedIndex member
        /// <summary>
        /// Gets or sets the index of the element that is being highlighted by the
        /// control
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Category = "Appearance",
            DisplayedName = "Index in focus",
            Description = "Indicate item index in focus.", IsBrowsable = true)]
        [IFWComposerRangeConstraintAttribute(Min = 1.0, Precision = 1.0)]
        public override Int32 SelectedIndex
        {
            get
            {
                return base.SelectedIndex;
            }
            set
            {
                base.SelectedIndex = value;
            }
        }
        #endregion

        #region Moved to previous
        /// <summary>
        /// Occurs when the collection is moved to the previous item
        /// </summary>
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when this Collection is moved to the previous item.")]
        [IFWViewModelInterfaceTreeEventAttribute(
            RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ",
            Family = " ", DisplayedName = "Moved to previous",
            Description = "Raised when this Collection is moved to the previous item.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedToPrevious
        {
			// Handlers are stored in the tree event system under MovedToPreviousTreeEvent rather
			// than in a delegate field. That event is a public static field shared by all
			// instances and can be reassigned.
			add
			{
				base.AddTreeEventHandler(MovedToPreviousTreeEvent, value);
			}

			remove
			{
				base.RemoveTreeEventHandler(MovedToPreviousTreeEvent, value);
			}
        }

		/// <summary>
		/// Raises the Moved to previous event
		/// </summary>
		public void RaiseMovedToPrevious()
		{
			base.RaiseEvent(new IFWTreeEventArgs(
				MovedToPreviousTreeEvent, this));
		}
		#endregion

        #region GoToPrevious requested
        /// <summary>
        /// Occurs when going to the previous item is requested
        /// </summary>
        public event EventHandler GoToPreviousRequested;

        /// <summary>
        /// Raises the GoToPreviousRequested event
        /// </summary>
        protected void RaiseGoToPreviousRequested()
        {
            if (GoToPreviousRequested != null)
            {
                // The event is raised with null arguments rather than EventArgs.Empty, so handlers
                // must not dereference the second parameter.
                GoToPreviousRequested(this, null);
            }
        }
        #endregion

        #region Moved to next
        /// <summary>
        /// Occurs when the collection is moved to the next item
        /// </summary>
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when this Collection is moved to the next item.")]
        [IFWViewModelInterfaceTreeEventAttribute(
            RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ",
            Family = " ", DisplayedName = "Moved to next",
            Description = "Raised when this Collection is moved to the next item.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler MovedToNext
        {
            add
            {
                base.AddTreeEventHandler(MovedToNextTreeEvent, value);
            }

            remove
            {
                base.RemoveTreeEventHandler(MovedToNextTreeEvent, value);
            }
        }

		/// <summary>
		/// Raises the Moved to next event
		/// </summary>
		public void RaiseMovedToNext()
		{
			base.RaiseEvent(new IFWTreeEventArgs(
				MovedToNextTreeEvent, this));
		}
        #endregion

        #region GoToNext requested
        /// <summary>
        /// Occurs when going to the next item is requested
        /// </summary>
        public event EventHandler GoToNextRequested;

        /// <summary>
        /// Raises the GoToNextRequested event
        /// </summary>
        protected void RaiseGoToNextRequested()
        {
            if (GoToNextRequested != null)
            {
                // As with the previous request, handlers receive null instead of an EventArgs
                // instance.
                GoToNextRequested(this, null);
            }
        }
        #endregion

        #region ReachedIndex
        [IFWViewModelInterfaceTreeEventAttribute(
            RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ",
            Family = " ", DisplayedName = "Reached index",
            Description = "Raised when the index in parameter has been reached.", IsBrowsable = true)]
        [IFWViewModelInterfaceEventAttribute(
            Description = "Raised when the index in parameter has been reached.")]
        public virtual event IFWReachedIndexTreeEventHandler ReachedIndex
        {
            add
            {
                base.AddTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }

            remove
            {
                base.RemoveTreeEventHandler(IFWReachedIndexTreeEventArgs.REACHED_INDEX, value);
            }
        }

        /// <summary>
        /// The reached index is carried in IFWReachedIndexTreeEventArgs and dispatched under
        /// REACHED_INDEX, the same key the add and remove accessors use.
        /// </summary>
        public void RaiseReachedIndex(Int32 nReachedIndex)
        {
            this.RaiseEvent(new IFWReachedIndexTreeEventArgs(this, nReachedIndex));
        }
        #endregion

        #endregion

        #region Public methods
        #region Child management
        /// <summary>
        /// The base binding runs first; the focus-specific handlers are then attached only to
        /// containers that implement IIFWFocusedContainerFamily. Other containers are bound without
        /// them.
        /// </summary>
        protected override void BindToChildVisualContainer(IFWContainerVM refContainer)
        {
            base.BindToChildVisualContainer(refContainer);
            IIFWFocusedContainerFamily refFocusedContainer = refContainer as IIFWFocusedContainerFamily;
            if (refFocusedContainer != null)
            {
                // These three subscriptions must match the three removals in
                // UnbindFromChildVisualContainer. Any handler left attached keeps this view model
                // reachable from the child and keeps reacting to its requests.
                refFocusedContainer.ScrollIntoFocusRequested += 
                    OnChildScrollIntoFocusRequested;
                refFocusedContainer.GoToPreviousRequested += 
                    OnContainerInterfaceGoToPreviousRequested;
                refFocusedContainer.GoToNextRequested +=
                    OnContainerInterfaceGoToNextRequested;
            }
        }

        /// <summary>
        /// Handlers are detached before the base unbind, the reverse of the binding order, so the
        /// child is released only once nothing here listens to it.
        /// </summary>
        protected override void UnbindFromChildVisualContainer(IFWContainerVM refContainer)
        {
            IIFWFocusedContainerFamily refFocusedContainer = refContainer as IIFWFocusedContainerFamily;
            if (refFocusedContainer != null)
            {
                refFocusedContainer.ScrollIntoFocusRequested -=
                    OnChildScrollIntoFocusRequested;
                refFocusedContainer.GoToPreviousRequested -=
                    OnContainerInterfaceGoToPreviousRequested;
                refFocusedContainer.GoToNextRequested -=
                    OnContainerInterfaceGoToNextRequested;
            }
            base.UnbindFromChildVisualContainer(refContainer);
        }
        #endregion

        #region Event management
        /// <summary>
        /// A child's request is routed through the virtual Previous method, so an override of
        /// Previous also governs navigation asked for by children.
        /// </summary>
        protected virtual void OnContainerInterfaceGoToPreviousRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.Previous();
        }
        protected virtual void OnContainerInterfaceGoToNextRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.Next();
        }
        /// <summary>
        /// Only senders that are IFWContainerVM are forwarded; any other sender is silently
        /// ignored. The scroll request targets the child's Visual, not the view model itself.
        /// </summary>
        protected virtual void OnChildScrollIntoFocusRequested(Object sender, EventArgs eventArgs)
        {
            IFWContainerVM vm = sender as IFWContainerVM;
            if (vm == null)
                return;
            RaiseScrollToVisualRequested(vm.Visual);
        }
        #endregion

        [IFWViewModelInterfaceMethodAttribute(Description = "Go to the previous item.")]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ",
            Family = " ", DisplayedName = "Previous", Description = "Go to the previous item.", IsBrowsable = true)]
        public virtual void Previous()
        {
            this.RaiseGoToPreviousRequested();
        }

        [IFWViewModelInterfaceMethodAttribute(Description = "Go to the next item.")]
        [IFWComposerAttribute(Category = "Collection", SubCategory = " ",
            Family = " ", DisplayedName = "Next", Description = "Go to the next item.", IsBrowsable = true)]
        public virtual void Next()
        {
            this.RaiseGoToNextRequested();
        }

        #endregion
    }
}
