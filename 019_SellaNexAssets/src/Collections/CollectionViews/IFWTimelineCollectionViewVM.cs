/*
 * Timeline collection view model: it keeps a date range (StartDate to EndDate), derives an
 * inclusive Duration from it, and keeps an IFWTimelineViewport frame inside that range. Changing
 * either date recomputes Duration and then coerces the viewport, and replacing the viewport moves
 * the frame-change handlers from the old instance to the new one. When the viewport's frame start
 * or frame duration changes, the viewport's center date is reported as a ReachedDate tree event,
 * at most once per calendar day in a row. The public methods either act on the viewport or find a
 * child visual whose timeline container matches a date, and several overrides only forward to the
 * base class while carrying the composer and interface attributes.
 */
using System;
using System.Linq;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers.Timeline;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Assets.Visuals;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
	/// <summary>
	/// Timeline collection view
	/// </summary>
	[IFWComposer(DisplayedName = "Timeline", IsBrowsable = true)]
	[IFWCollectionViewDefinition(Name = "Timeline", ContainerFamilyType = typeof(IIFWTimeLineContainerFamily))]
	public class IFWTimelineCollectionViewVM : IFWAbstractViewportCollectionViewVM<IFWTimelineViewport>
	{
		#region Properties

		/// <summary>
		/// Always returns the shared timeline icon from IFWCollectionIcons.
		/// </summary>
		public override IFWIcon Icon
		{
			get
			{
				return IFWCollectionIcons.Timeline;
			}
		}

		#region StartDate

		/// <summary>
		/// Start Date of the Timeline
		/// </summary>
		[IFWComposer(DisplayedName = "Start date", IsBrowsable = true, Category = "Overall timespan")]
		[IFWViewModelInterfaceProperty]
		public DateTime StartDate
		{
			get
			{
				return m_refStartDate;
			}
			// Setter pipeline: validate against the old value, store, run the handle hook, then
			// raise PropertyChanged and the typed event, so listeners see Duration and the
			// viewport already updated.
			set
			{
				DateTime oldValue = StartDate;

				if (ValidateStartDateChange(oldValue, value))
				{
					m_refStartDate = value;
					// HandleStartDateChanged recomputes Duration, so DurationChanged and the
					// Duration notifications fire before the StartDate notifications do.
					HandleStartDateChanged(oldValue, StartDate);

					this.NotifyPropertyChanged("StartDate");
					this.RaiseStartDateChanged(oldValue, StartDate);
				}
			}
		}

		/// <summary>
		/// Typed change event that carries both the old and the new StartDate; it is raised after
		/// PropertyChanged.
		/// </summary>
		public event IFWPropertyChangedEventHandler<DateTime> StartDateChanged;

		protected void RaiseStartDateChanged(DateTime refOldValue, DateTime refNewValue)
		{
			if (StartDateChanged != null)
			{
				StartDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Overrides that keep Duration and the viewport consistent should call the base, because
		/// CoerceViewport expects Viewport to be set.
		/// </summary>
		protected virtual void HandleStartDateChanged(DateTime refOldValue, DateTime refNewValue)
		{
			ComputeDuration();
			CoerceViewport();
		}

		/// <summary>
		/// Rejects only a value equal to the current one; it does not compare the date with
		/// EndDate.
		/// </summary>
		protected virtual bool ValidateStartDateChange(DateTime refOldValue, DateTime refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		#endregion

		#region EndDate

		/// <summary>
		/// End Date of the Timeline
		/// </summary>
		[IFWComposer(DisplayedName = "End date", IsBrowsable = true, Category = "Overall timespan")]
		[IFWViewModelInterfaceProperty]
		public DateTime EndDate
		{
			get
			{
				return m_refEndDate;
			}
			// Same pipeline as StartDate: an unchanged value is ignored, and a new value
			// recomputes Duration and coerces the viewport before notifying.
			set
			{
				DateTime oldValue = EndDate;

				if (ValidateEndDateChange(oldValue, value))
				{
					m_refEndDate = value;
					HandleEndDateChanged(oldValue, EndDate);

					this.NotifyPropertyChanged("EndDate");
					this.RaiseEndDateChanged(oldValue, EndDate);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DateTime> EndDateChanged;

		protected void RaiseEndDateChanged(DateTime refOldValue, DateTime refNewValue)
		{
			if (EndDateChanged != null)
			{
				EndDateChanged(this, new IFWPropertyChangedEventArgs<DateTime>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Runs after m_refEndDate is stored, so ComputeDuration and CoerceViewport already see the
		/// new EndDate.
		/// </summary>
		protected virtual void HandleEndDateChanged(DateTime refOldValue, DateTime refNewValue)
		{
			ComputeDuration();
			CoerceViewport();
		}

		protected virtual bool ValidateEndDateChange(DateTime refOldValue, DateTime refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		#endregion

		#region Duration

		/// <summary>
		/// Duration of the Timeline
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return m_refDuration;
			}
			// Normally written only by ComputeDuration, but the setter is public and follows the
			// same validate, handle and notify order as the dates.
			set
			{
				TimeSpan oldValue = Duration;

				if (ValidateDurationChange(oldValue, value))
				{
					m_refDuration = value;
					HandleDurationChanged(oldValue, Duration);

					this.NotifyPropertyChanged("Duration");
					this.RaiseDurationChanged(oldValue, Duration);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;

		protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
		{
			if (DurationChanged != null)
			{
				DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty hook that derived classes can override; changing Duration here does not coerce the
		/// viewport.
		/// </summary>
		protected virtual void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
		{

		}

		protected virtual bool ValidateDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Counts both end days. Example: 2020-01-01 to 2020-01-10 gives 9 days plus 1, which is 10
		/// days; the default dates 1950-01-01 to 2050-01-01 give 36525 plus 1, which is 36526 days.
		/// </summary>
		protected void ComputeDuration()
		{
			// The tick difference keeps any time of day, and it is negative when EndDate is
			// earlier than StartDate.
			var tmpDuration = TimeSpan.FromTicks(EndDate.Ticks - StartDate.Ticks);
			// Adds one day so that the day EndDate falls on is part of the span.
			tmpDuration = tmpDuration.Add(TimeSpan.FromDays(1));
			Duration = tmpDuration;
		}
		#endregion

		#region TimelineColor

		/// <summary>
		/// Gets or sets the fill color of the Timeline.
		/// </summary>
		[IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
		[IFWViewModelInterfaceProperty]
		public IFWColor TimelineColor
		{
			get
			{
				return m_refTimelineColor;
			}
			// The color is stored and announced only when ValidateTimelineColorChange accepts it,
			// which by default means only when it differs from the current value.
			set
			{
				IFWColor oldColor = TimelineColor;

				if (ValidateTimelineColorChange(oldColor, value))
				{
					m_refTimelineColor = value;
					HandleTimelineColorChanged(oldColor, TimelineColor);

					this.NotifyPropertyChanged("TimelineColor");
					RaiseTimelineColorChanged(oldColor, TimelineColor);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWColor> TimelineColorChanged;

		protected void RaiseTimelineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (TimelineColorChanged != null)
			{
				TimelineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTimelineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
		}

		protected virtual bool ValidateTimelineColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		#endregion

		#region TimelineGraduationColor

		/// <summary>
		/// Gets or sets the color of the timeline's graduations.
		/// </summary>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Timescale color", IsBrowsable = true, Category = "Appearance")]
		public IFWColor TimelineGraduationColor
		{
			get
			{
				return m_refTimelineGraduationColor;
			}
			// Same pipeline as TimelineColor, with its own overridable validate and handle hooks.
			set
			{
				IFWColor oldColor = TimelineGraduationColor;

				if (ValidateTimelineGraduationColorChange(oldColor, value))
				{
					m_refTimelineGraduationColor = value;
					HandleTimelineGraduationColorChanged(oldColor, TimelineGraduationColor);

					this.NotifyPropertyChanged("TimelineGraduationColor");
					RaiseTimelineGraduationColorChanged(oldColor, TimelineGraduationColor);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWColor> TimelineGraduationColorChanged;

		protected void RaiseTimelineGraduationColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (TimelineGraduationColorChanged != null)
			{
				TimelineGraduationColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleTimelineGraduationColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
		}

		protected virtual bool ValidateTimelineGraduationColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		#endregion TimelineGraduationColor

		#region TimescaleFont

		[IFWComposer(DisplayedName = "Timescale font", IsBrowsable = true, Category = "Appearance")]
		[IFWViewModelInterfaceProperty]
		public IFWTypeface TimescaleFont
		{
			get
			{
				return m_refTimescaleFont;
			}
			// Unlike the other properties, this setter compares the value itself and offers no
			// validate or handle hooks.
			set
			{
				IFWTypeface oldValue = m_refTimescaleFont;
				if (m_refTimescaleFont != value)
				{
					m_refTimescaleFont = value;

					NotifyPropertyChanged("TimescaleFont");
					RaiseTimescaleFontChanged(oldValue, m_refTimescaleFont);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWTypeface> TimescaleFontChanged;

		protected void RaiseTimescaleFontChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
		{
			if (TimescaleFontChanged != null)
			{
				TimescaleFontChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
			}
		}

		#endregion TimescaleFont

		#endregion Properties

		#region Fields

		/// <summary>
		/// Default range used until a date is set; these initializers do not go through the
		/// setters, so Duration is computed separately.
		/// </summary>
		protected DateTime m_refStartDate = new DateTime(1950, 1, 1);
		protected DateTime m_refEndDate = new DateTime(2050, 1, 1);
		protected TimeSpan m_refDuration = TimeSpan.Zero;

		protected IFWColor m_refTimelineColor = new IFWColor("#FF272727");
		protected IFWColor m_refTimelineGraduationColor = new IFWColor("#FFFFFFFF");
		protected IFWTypeface m_refTimescaleFont = IFWFontHelper.DefaultTypeface;
		/// <summary>
		/// Never initialized, so it starts at default(DateTime); the first date reported through
		/// RaiseReachedDate is always raised unless it is that same day.
		/// </summary>
		protected DateTime m_refLastReachedDate;

		#endregion Fields

		#region Constructor

		/// <summary>
		/// The viewport is created here, so the base class starts with a viewport.
		/// </summary>
		public IFWTimelineCollectionViewVM()
			: base()
		{
			Viewport = new IFWTimelineViewport();

			// Computes Duration from the default field dates. Those dates bypass the property
			// setters; the viewport assignment above has already computed it the same way.
			ComputeDuration();
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// Method to center on a specific date
		/// </summary>
		/// <param name="date">Date on which to center</param>
		[IFWComposer(DisplayedName = "Center on date", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Center the Timeline on the specified date.")]
		[IFWViewModelInterfaceMethod(Description = "Center the Timeline on the specified date.")]
		public void CenterOnDate([IFWComposer(DisplayedName = "Date")]
		[IFWViewModelInterfaceMethodArgument(DefaultValueResourceType = typeof(IFWCollectionParametersDefaultValues), Description = "The target date", DefaultValueResourceName = "DEFAULT_DATE")] DateTime date)
		{
			// Does nothing while no viewport is set; the viewport does the centering.
			if (Viewport != null)
			{
				Viewport.CenterOnDate(date);
			}
		}

		/// <summary>
		/// Scroll to an asset using its name
		/// </summary>
		[IFWComposer(DisplayedName = "Scroll to an asset", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Scroll to an asset using its Name property.")]
		[IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
		public override void ScrollToAsset([IFWComposer(DisplayedName = "Asset name")]
		[IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
		{
			// Only forwards to the base; the override carries the attributes that expose the
			// method.
			base.ScrollToAsset(strAssetName);
		}

		/// <summary>
		/// Change the timespan of the timeline.
		/// </summary>
		[IFWComposer(DisplayedName = "Set timespan", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Change the timespan of the timeline.")]
		[IFWViewModelInterfaceMethod(Description = "Change the timespan of the timeline")]
		public void SetTimeSpan([IFWComposer(DisplayedName = "Number of days")]
		[IFWViewModelInterfaceMethodArgument(DefaultValue = 45, Description = "Number of days")] int days)
		{
			// Passes the day count to the viewport unchanged; it is not clamped to Duration here.
			if (Viewport != null)
			{
				Viewport.SetTimeSpan(days);
			}
		}

		/// <summary>
		/// Open a copy of the asset outside its collection.
		/// </summary>
		[IFWComposer(DisplayedName = "Open asset", IsBrowsable = false, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
		[IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
		public override void OpenAsset(
			[IFWComposer(DisplayedName = "Asset name")]
		[IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string assetName,

			[IFWComposer(DisplayedName = "X")]
		[IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)] double x,

			[IFWComposer(DisplayedName = "Y")]
		[IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)] double y,

			[IFWComposer(DisplayedName = "Orientation")]
		[IFWComposerRangeConstraint(
		Min = 0.0,
		Max = 360.0,
		Precision = 1.0)]
		[IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)] double orientation)
		{
			base.OpenAsset(assetName, x, y, orientation);
		}

		/// <summary>
		/// Open the item (if any) at the specified date.
		/// </summary>
		[IFWComposer(DisplayedName = "Open item at date", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Open the item (if any) at the specified date.")]
		[IFWViewModelInterfaceMethod(Description = "Open the item (if any) at the specified date.")]
		public void OpenItemAtDate(
			[IFWComposer(DisplayedName = "Date")]
		[IFWViewModelInterfaceMethodArgument(DefaultValueResourceType = typeof(IFWCollectionParametersDefaultValues), Description = "The target date", DefaultValueResourceName = "DEFAULT_DATE")] DateTime date,

			[IFWComposer(DisplayedName = "X")]
		[IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)] double x,

			[IFWComposer(DisplayedName = "Y")]
		[IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)] double y,

			[IFWComposer(DisplayedName = "Orientation")]
		[IFWComposerRangeConstraint(
		Min = 0.0,
		Max = 360.0,
		Precision = 1.0)]
		[IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)] double orientation)
		{
			// Without a collection there are no child visuals to search, so the call does nothing.
			if (Collection == null)
			{
				return;
			}

            // Only the calendar day is compared: asking for 2020-03-05 14:00 matches an item that
            // starts on 2020-03-05 at 08:30.
            var searchedDate = date.Date;
			// Takes the first matching child in ChildrenVisuals order, and casts each child's
			// ContainerInterface to IFWTimeLineContainerVM.
			var childVisual = Collection.ChildrenVisuals.FirstOrDefault(child =>
				{
					//Only one time-line container per asset
                    var childDate = ((IFWTimeLineContainerVM)child.ContainerInterface).ItemStartDate;

                    return childDate.Date.Equals(searchedDate);
				});
			// If no item starts on that day, nothing is opened; otherwise the container opens the
			// item at the given position and orientation.
			if (childVisual != null)
			{
				((IFWTimeLineContainerVM)childVisual.ContainerInterface).OpenItem(x, y, orientation);
			}
		}

		/// <summary>
		/// Close all opened collection items.
		/// </summary>
		[IFWComposer(DisplayedName = "Close all opened collection items", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Close all opened collection items.")]
		[IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
		public override void CloseAllOpenedCollectionItems()
		{
			// Only forwards to the base; the override carries the attributes that expose the
			// method.
			base.CloseAllOpenedCollectionItems();
		}

		/// <summary>
		/// Handlers are detached from the old viewport before the base handling runs. The new
		/// viewport is coerced to the date range before handlers are attached, so the initial
		/// coercion does not raise ReachedDate. Duration is computed first, because the coercion
		/// limits the frame by it.
		/// </summary>
		protected override void HandleViewportChanged(IFWTimelineViewport refOldValue, IFWTimelineViewport refNewValue)
		{
			// Unsubscribing first stops a discarded viewport from still raising ReachedDate for
			// this view model.
			if (refOldValue != null)
			{
				refOldValue.TimeFrameStartChanged -= OnViewportTimeFrameStartChanged;
				refOldValue.RealTimeFrameDurationChanged -= OnViewportTimeFrameDurationChanged;
			}

			// The base handling runs after the old handlers are removed and before anything is
			// done to the new viewport.
			base.HandleViewportChanged(refOldValue, refNewValue);

			if (refNewValue != null)
			{
				// Recomputing here covers a viewport set before or after the dates change, because
				// CoerceViewport reads Duration.
				ComputeDuration();
				CoerceViewport();

				// Handlers are attached last, so the coercion above changes the frame without
				// raising ReachedDate.
				refNewValue.TimeFrameStartChanged += OnViewportTimeFrameStartChanged;
				refNewValue.RealTimeFrameDurationChanged += OnViewportTimeFrameDurationChanged;
			}
		}

		/// <summary>
		/// A scroll reports the new center date; RaiseReachedDate drops it if it is on the same day
		/// as the last one reported.
		/// </summary>
		protected virtual void OnViewportTimeFrameStartChanged(object sender, IFWPropertyChangedEventArgs<DateTime> args)
		{
			RaiseReachedDate(Viewport.GetCenterDate());
		}

		/// <summary>
		/// Zooming changes the center date in the same way as scrolling, so it goes through the
		/// same report.
		/// </summary>
		protected virtual void OnViewportTimeFrameDurationChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
		{
			RaiseReachedDate(Viewport.GetCenterDate());
		}

		/// <summary>
		/// Centers on the visual's item start date; a null visual or a container that is not a
		/// timeline container is ignored.
		/// </summary>
		protected override void CenterViewportOnVisual(IFWContainableVisualVM refVisual)
		{
			if (refVisual == null)
			{
				return;
			}

			IFWTimeLineContainerVM tmpTimelineContainer = refVisual.ContainerInterface as IFWTimeLineContainerVM;

			if (tmpTimelineContainer == null)
			{
				return;
			}

			CenterOnDate(tmpTimelineContainer.ItemStartDate);
		}

		/// <summary>
		/// Clamps the frame length, then its end, then its start. Example: range 2020-01-01 to
		/// 2020-01-10 (Duration 10 days) with a 45-day frame gives a 10-day frame; a start of 01-05
		/// ends past 01-10, so the start moves to 2019-12-31, which is before StartDate, so it
		/// becomes 2020-01-01.
		/// </summary>
		protected virtual void CoerceViewport()
		{
			// TimeFrameDuration is in whole days, and Duration.Days drops any fractional day when
			// the frame is shortened.
			if (Duration < TimeSpan.FromDays(Viewport.TimeFrameDuration))
			{
				Viewport.TimeFrameDuration = Duration.Days;
			}

			// Assignments to the viewport raise its frame events, so ReachedDate can be raised
			// here when the handlers are attached.
			if (Viewport.TimeFrameStart > EndDate)
			{
				Viewport.TimeFrameStart = EndDate - Viewport.RealTimeFrameDuration;
			}

			// Shifts the frame back so that its start plus its real duration lands exactly on
			// EndDate.
			if (Viewport.TimeFrameStart + Viewport.RealTimeFrameDuration > EndDate)
			{
				Viewport.TimeFrameStart = EndDate - Viewport.RealTimeFrameDuration;
			}

			// Runs last, so StartDate wins when the frame cannot fit both bounds.
			if (Viewport.TimeFrameStart < StartDate)
			{
				Viewport.TimeFrameStart = StartDate;
			}
		}

		/// <summary>
		/// Reduces the date to its day and routes it as a ReachedDate tree event, but only when
		/// that day differs from the last day reported.
		/// </summary>
		public void RaiseReachedDate(DateTime date)
		{
			var tmpDate = date.Date;

			// Repeated scrolls within one day raise nothing, and the stored day changes only when
			// an event is actually raised.
			if (!tmpDate.Equals(m_refLastReachedDate))
			{
				m_refLastReachedDate = tmpDate;
				RaiseEvent(new IFWReachedDateTreeEventArgs(this, tmpDate));
			}
		}

		#endregion

		#region Events

		#region ViewportChanged

		/// <summary>
		/// Event raised when the Viewport is changed
		/// </summary>
		[IFWComposer(DisplayedName = "Viewport is changed", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Raised when Viewport changed")]
		[IFWViewModelInterfaceEvent(Description = "Raised when Viewport changed")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public override event IFWViewportChangedTreeEventHandler ViewportChanged
		{
			// Handlers are stored in the tree-event registry under the VIEWPORT_CHANGED key rather
			// than in a delegate field.
			add
			{
				AddTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value);
			}
		}

		#endregion ViewportChanged

		#region Scrolled

		/// <summary>
		/// Event raised when the Collection is scrolled
		/// </summary>
		[IFWComposer(DisplayedName = "Is scrolled", IsBrowsable = true, Category = "Timeline", SubCategory = " ", Family = " ", Description = "Raised when this Collection has been scrolled.")]
		[IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public override event IFWTreeEventHandler Scrolled
		{
			// Handlers are registered under the scroll view model's ScrolledTreeEvent key, so this
			// event shares its routing.
			add
			{
				AddTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWAbstractScrollCollectionViewVM.ScrolledTreeEvent, value);
			}
		}

        #endregion

		/// <summary>
		/// Event raised when the specified date is reached
		/// </summary>
		[IFWComposer(Category = "Timeline", SubCategory = " ", Family = " ", DisplayedName = "Reached date", Description = "Raised when the specified date is reached.", IsBrowsable = true)]
		[IFWViewModelInterfaceEvent(Description = "Raised when the specified date is reached.")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public event IFWReachedDateTreeEventHandler ReachedDate
		{
			// Handlers are registered under REACHED_DATE, the same key as the
			// IFWReachedDateTreeEventArgs that RaiseReachedDate sends.
			add
			{
				AddTreeEventHandler(IFWReachedDateTreeEventArgs.REACHED_DATE, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWReachedDateTreeEventArgs.REACHED_DATE, value);
			}
		}
		#endregion Events
	}
}
