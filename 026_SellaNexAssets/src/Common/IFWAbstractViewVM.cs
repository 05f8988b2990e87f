/*
 * Abstract base for view view-models in a tree of assets. It holds the view's show-feedback state,
 * style, on-screen flag, parent visual, measured size, counted tap listeners, listened gesture
 * names and snapshot requests. Most properties use the same setter order: a virtual Validate
 * check, then the field write, a virtual Handle hook, NotifyPropertyChanged, and finally a typed
 * changed event. ShowFeedback and InheritedShowFeedback both feed UpdateResultingShowFeedback,
 * which decides ResultingShowFeedback. Style, tap, gesture and snapshot notifications go through
 * the tree event mechanism (RaiseEvent / AddTreeEventHandler), and the other changes use plain
 * delegate fields. Dispose clears ParentVisual first, so the subscription to the parent's
 * IsVisibleChanged is removed before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.States;
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using System.ComponentModel;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Common
{
	/// <summary>
	/// Derived classes must implement ManageTapRecognition and ManageDoubleTapRecognition, and the
	/// constructor is protected. Every setter hook below is virtual, so an override that skips the
	/// base call also skips the work shown here, such as moving the parent subscription or
	/// recomputing the resulting feedback.
	/// </summary>
	[IFWTerminalTreeViewModel]
	public abstract class IFWAbstractViewVM : IFWAbstractLibraryItem
	{
		/// <summary>
		/// These are the two values EvaluateControlCreationPriority works with: zero, and the
		/// largest int. This class returns the deferred value, and a subclass may override it to
		/// return the immediate one.
		/// </summary>
		public const int c_nControlCreationPriorityImmediate = 0;
		public const int c_nControlCreationPriorityDeferred = int.MaxValue;

		protected IFWAbstractViewVM()
		{
		}

		/// <summary>
		/// These events are static, so one instance of each is shared by every view. Tapped and
		/// DoubleTapped are dispatchable with eDispatchedUntilUsed mode, while StyleChanged is a
		/// plain direct event.
		/// </summary>
		public static IFWTreeEvent StyleChangedTreeEvent = new IFWTreeEvent("StyleChanged", IFWRoutingMode.Direct);
		public static IFWTreeEvent TappedTreeEvent = new IFWDispatchableTreeEvent("Tapped", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedUntilUsed);
		public static IFWTreeEvent DoubleTappedTreeEvent = new IFWDispatchableTreeEvent("DoubleTapped", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedUntilUsed);
		/// <summary>
		/// Starts true, so TakeSnapshot raises SnapshotRequested until something turns snapshots
		/// off.
		/// </summary>
		protected bool m_refIsSnapshotEnabled = true;
		/// <summary>
		/// Set to true by the first accepted ShowFeedback assignment and never cleared in this
		/// class. From then on, UpdateResultingShowFeedback ignores InheritedShowFeedback.
		/// </summary>
		protected bool m_bShowFeedbackHasBeenSet = false;
		protected bool m_refInheritedShowFeedback = true;
		/// <summary>
		/// The Handle hook runs before the notifications. It recomputes ResultingShowFeedback, so
		/// listeners to ResultingShowFeedbackChanged hear about it before
		/// InheritedShowFeedbackChanged fires.
		/// </summary>
		public bool InheritedShowFeedback
		{
			get { return m_refInheritedShowFeedback; }
			set
			{
				var refOldValue = m_refInheritedShowFeedback;
				if(ValidateInheritedShowFeedbackChange(refOldValue, value))
				{
					m_refInheritedShowFeedback = value;
					HandleInheritedShowFeedbackChanged(refOldValue, m_refInheritedShowFeedback);
					NotifyPropertyChanged("InheritedShowFeedback");
					RaiseInheritedShowFeedbackChanged(refOldValue, m_refInheritedShowFeedback);
				}
			}
		}
		protected bool m_refShowFeedback = true;
		/// <summary>
		/// ValidateShowFeedbackChange always returns true, so assigning the current value still
		/// goes through. On a fresh instance, setting ShowFeedback = true changes nothing visible,
		/// but it still marks the local value as set, switches resolution to local mode, and fires
		/// ShowFeedbackChanged with old equal to new.
		/// </summary>
		public virtual bool ShowFeedback
		{
			get { return m_refShowFeedback; }
			set
			{
				var refOldValue = m_refShowFeedback;
				if(ValidateShowFeedbackChange(refOldValue, value))
				{
					m_refShowFeedback = value;
					HandleShowFeedbackChanged(refOldValue, m_refShowFeedback);
					NotifyPropertyChanged("ShowFeedback");
					RaiseShowFeedbackChanged(refOldValue, m_refShowFeedback);
				}
			}
		}
		protected bool m_refResultingShowFeedback = true;
		/// <summary>
		/// The setter is protected, and this class writes it only from UpdateResultingShowFeedback.
		/// That keeps it derived from the other two feedback properties.
		/// </summary>
		public bool ResultingShowFeedback
		{
			get { return m_refResultingShowFeedback; }
			protected set
			{
				var refOldValue = m_refResultingShowFeedback;
				if(ValidateResultingShowFeedbackChange(refOldValue, value))
				{
					m_refResultingShowFeedback = value;
					HandleResultingShowFeedbackChanged(refOldValue, m_refResultingShowFeedback);
					NotifyPropertyChanged("ResultingShowFeedback");
					RaiseResultingShowFeedbackChanged(refOldValue, m_refResultingShowFeedback);
				}
			}
		}


		protected IFWStyleInfos m_refStyle;
		/// <summary>
		/// Compared by reference, so a distinct but equivalent style object still counts as a
		/// change. The change goes out both as a property notification and as the StyleChanged tree
		/// event.
		/// </summary>
		public IFWStyleInfos Style
		{
			get { return m_refStyle; }
			set
			{
				if(!ReferenceEquals(m_refStyle, value))
				{
					m_refStyle = value;
					NotifyPropertyChanged("Style");
					RaiseStyleChanged();
				}
			}
		}

		protected bool m_refIsOnScreen = false;
		/// <summary>
		/// Has no virtual Validate step: the inequality test is inline, so repeated assignments of
		/// the same value are always dropped. The Handle hook runs before listeners are notified.
		/// </summary>
		public bool IsOnScreen
		{
			get { return m_refIsOnScreen; }
			set
			{
				bool loRefOldValue = m_refIsOnScreen;
				if(m_refIsOnScreen != value)
				{
					m_refIsOnScreen = value;
					this.HandleIsOnScreenChanged(loRefOldValue, m_refIsOnScreen);
					this.NotifyPropertyChanged("IsOnScreen");
					this.RaiseIsOnScreenChanged(loRefOldValue, m_refIsOnScreen);
				}
			}
		}

		/// <summary>
		/// Like the other typed events here, this is a private delegate with explicit add/remove.
		/// The Raise method skips the call when nobody is subscribed.
		/// </summary>
		private IFWPropertyChangedEventHandler<bool> mIsOnScreenChanged;
		public event IFWPropertyChangedEventHandler<bool> IsOnScreenChanged
		{
			add { mIsOnScreenChanged += value; }
			remove { mIsOnScreenChanged -= value; }
		}
		protected void RaiseIsOnScreenChanged(bool refOldValue, bool refNewValue)
		{
			if(mIsOnScreenChanged != null)
			{
				mIsOnScreenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleIsOnScreenChanged(bool refOldValue, bool refNewValue)
		{
		}

		[IFWComposer(Description = "Indicates if snapshot of this view can be taken or not", DisplayedName = "Enable snapshots", Category = "Snapshot", IsBrowsable = false)]
		[IFWViewModelInterfaceProperty]
		public virtual bool IsSnapshotEnabled
		{
			get { return m_refIsSnapshotEnabled; }
			set
			{
				var refOldValue = m_refIsSnapshotEnabled;
				if(ValidateIsSnapshotEnabledChange(refOldValue, value))
				{
					m_refIsSnapshotEnabled = value;
					HandleIsSnapshotEnabledChanged(refOldValue, m_refIsSnapshotEnabled);
					NotifyPropertyChanged("IsSnapshotEnabled");
					RaiseIsSnapshotEnabledChanged(refOldValue, m_refIsSnapshotEnabled);
				}
			}
		}
		private IFWPropertyChangedEventHandler<bool> mIsSnapshotEnabledChanged;
		public event IFWPropertyChangedEventHandler<bool> IsSnapshotEnabledChanged
		{
			add { mIsSnapshotEnabledChanged += value; }
			remove { mIsSnapshotEnabledChanged -= value; }
		}
		protected void RaiseIsSnapshotEnabledChanged(bool refOldValue, bool refNewValue)
		{
			if(mIsSnapshotEnabledChanged != null)
			{
				mIsSnapshotEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		/// <summary>
		/// Rejects assignments that would not change the value, so hooks and events fire only on
		/// real transitions.
		/// </summary>
		protected virtual bool ValidateIsSnapshotEnabledChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleIsSnapshotEnabledChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// The parent's IsVisibleChanged is subscribed through HandleParentVisualChanged.
		/// Reassigning this field directly bypasses that bookkeeping.
		/// </summary>
		protected IFWVisualVM m_refParentVisual;
		[System.ComponentModel.Browsable(false)]
		public IFWVisualVM ParentVisual
		{
			get { return m_refParentVisual; }
			set
			{
				var refOldValue = m_refParentVisual;
				if(ValidateParentVisualChange(refOldValue, value))
				{
					m_refParentVisual = value;
					HandleParentVisualChanged(refOldValue, m_refParentVisual);
					NotifyPropertyChanged("ParentVisual");
					RaiseParentVisualChanged(refOldValue, m_refParentVisual);
				}
			}
		}
		private IFWPropertyChangedEventHandler<IFWVisualVM> mParentVisualChanged;
		public event IFWPropertyChangedEventHandler<IFWVisualVM> ParentVisualChanged
		{
			add { mParentVisualChanged += value; }
			remove { mParentVisualChanged -= value; }
		}
		protected void RaiseParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
		{
			if(mParentVisualChanged != null)
			{
				mParentVisualChanged(this, new IFWPropertyChangedEventArgs<IFWVisualVM>(refOldValue, refNewValue));
			}
		}
		/// <summary>
		/// Reference comparison: assigning the same parent again does not resubscribe, so the
		/// handler is never attached twice to one parent.
		/// </summary>
		protected virtual bool ValidateParentVisualChange(IFWVisualVM refOldValue, IFWVisualVM refRequestedValue)
		{
			return !ReferenceEquals(refOldValue, refRequestedValue);
		}
		/// <summary>
		/// Moves the IsVisibleChanged subscription from the old parent to the new one, so only the
		/// current parent's visibility reaches OnParentVisualIsVisibleChanged. Without the removal,
		/// a former parent would keep calling this view and keep it reachable.
		/// </summary>
		protected virtual void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
		{
			if(refOldValue != null)
			{
				refOldValue.IsVisibleChanged -= this.OnParentVisualIsVisibleChanged;
			}
			if(refNewValue != null)
			{
				refNewValue.IsVisibleChanged += this.OnParentVisualIsVisibleChanged;
			}
		}

		/// <summary>
		/// IsTapBehaviorActive is derived from this count. Its change is announced only on the 0→1
		/// and 1→0 transitions in AddTapListener and RemoveTapListener.
		/// </summary>
		protected int m_nTapListenersCount = 0;
		public bool IsTapBehaviorActive
		{
			get { return m_nTapListenersCount > 0; }
		}
		private IFWPropertyChangedEventHandler<bool> mIsTapBehaviorActiveChanged;
		public event IFWPropertyChangedEventHandler<bool> IsTapBehaviorActiveChanged
		{
			add { mIsTapBehaviorActiveChanged += value; }
			remove { mIsTapBehaviorActiveChanged -= value; }
		}
		protected void RaiseIsTapBehaviorActiveChanged(bool refOldValue, bool refNewValue)
		{
			if(mIsTapBehaviorActiveChanged != null)
			{
				mIsTapBehaviorActiveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Defaults to false through its field, which is declared after the property. Validation
		/// drops assignments that keep the same value.
		/// </summary>
		public bool CanRaiseOpenItemCommand
		{
			get { return m_refCanRaiseOpenItemCommand; }
			set
			{
				var refOldValue = m_refCanRaiseOpenItemCommand;
				if(ValidateCanRaiseOpenItemCommandChange(refOldValue, value))
				{
					m_refCanRaiseOpenItemCommand = value;
					HandleCanRaiseOpenItemCommandChanged(refOldValue, m_refCanRaiseOpenItemCommand);
					NotifyPropertyChanged("CanRaiseOpenItemCommand");
					RaiseCanRaiseOpenItemCommandChanged(refOldValue, m_refCanRaiseOpenItemCommand);
				}
			}
		}
		protected bool m_refCanRaiseOpenItemCommand = false;
		private IFWPropertyChangedEventHandler<bool> mCanRaiseOpenItemCommandChanged;
		public event IFWPropertyChangedEventHandler<bool> CanRaiseOpenItemCommandChanged
		{
			add { mCanRaiseOpenItemCommandChanged += value; }
			remove { mCanRaiseOpenItemCommandChanged -= value; }
		}
		protected void RaiseCanRaiseOpenItemCommandChanged(bool refOldValue, bool refNewValue)
		{
			if(mCanRaiseOpenItemCommandChanged != null)
			{
				mCanRaiseOpenItemCommandChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateCanRaiseOpenItemCommandChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleCanRaiseOpenItemCommandChanged(bool refOldValue, bool refNewValue)
		{
		}

		private IFWPropertyChangedEventHandler<bool> mInheritedShowFeedbackChanged;
		public event IFWPropertyChangedEventHandler<bool> InheritedShowFeedbackChanged
		{
			add { mInheritedShowFeedbackChanged += value; }
			remove { mInheritedShowFeedbackChanged -= value; }
		}
		protected void RaiseInheritedShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			if(mInheritedShowFeedbackChanged != null)
			{
				mInheritedShowFeedbackChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateInheritedShowFeedbackChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		/// <summary>
		/// When a parent pushes a new inherited value, the resulting value is recomputed. It only
		/// changes if ShowFeedback has never been set locally.
		/// </summary>
		protected virtual void HandleInheritedShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			UpdateResultingShowFeedback();
		}

		private IFWPropertyChangedEventHandler<bool> mShowFeedbackChanged;
		public event IFWPropertyChangedEventHandler<bool> ShowFeedbackChanged
		{
			add { mShowFeedbackChanged += value; }
			remove { mShowFeedbackChanged -= value; }
		}
		protected void RaiseShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			if(mShowFeedbackChanged != null)
			{
				mShowFeedbackChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateShowFeedbackChange(bool refOldValue, bool refRequestedValue)
		{
			return true;
		}
		/// <summary>
		/// Marks the local value as authoritative before recomputing, so this and every later
		/// ShowFeedback assignment overrides the inherited value.
		/// </summary>
		protected virtual void HandleShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			m_bShowFeedbackHasBeenSet = true;
			UpdateResultingShowFeedback();
		}

		private IFWPropertyChangedEventHandler<bool> mResultingShowFeedbackChanged;
		public event IFWPropertyChangedEventHandler<bool> ResultingShowFeedbackChanged
		{
			add { mResultingShowFeedbackChanged += value; }
			remove { mResultingShowFeedbackChanged -= value; }
		}
		protected void RaiseResultingShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			if(mResultingShowFeedbackChanged != null)
			{
				mResultingShowFeedbackChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateResultingShowFeedbackChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleResultingShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// Written only through the protected setter, mainly by UpdateSize.
		/// ValidateActualWidthChange drops values that IFWMathHelper.Equal considers equal to the
		/// current width.
		/// </summary>
		protected double m_refActualWidth;
		public virtual double ActualWidth
		{
			get { return m_refActualWidth; }
			protected set
			{
				var refOldValue = m_refActualWidth;
				if(ValidateActualWidthChange(refOldValue, value))
				{
					m_refActualWidth = value;
					HandleActualWidthChanged(refOldValue, m_refActualWidth);
					NotifyPropertyChanged("ActualWidth");
					RaiseActualWidthChanged(refOldValue, m_refActualWidth);
				}
			}
		}
		private IFWPropertyChangedEventHandler<double> mActualWidthChanged;
		public event IFWPropertyChangedEventHandler<double> ActualWidthChanged
		{
			add { mActualWidthChanged += value; }
			remove { mActualWidthChanged -= value; }
		}
		protected void RaiseActualWidthChanged(double refOldValue, double refNewValue)
		{
			if(mActualWidthChanged != null)
			{
				mActualWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateActualWidthChange(double refOldValue, double refRequestedValue)
		{
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}
		protected virtual void HandleActualWidthChanged(double refOldValue, double refNewValue)
		{
		}

		/// <summary>
		/// Mirrors ActualWidth: same protected setter, same IFWMathHelper.Equal check, and same
		/// hook and event order.
		/// </summary>
		protected double m_refActualHeight;
		public virtual double ActualHeight
		{
			get { return m_refActualHeight; }
			protected set
			{
				var refOldValue = m_refActualHeight;
				if(ValidateActualHeightChange(refOldValue, value))
				{
					m_refActualHeight = value;
					HandleActualHeightChanged(refOldValue, m_refActualHeight);
					NotifyPropertyChanged("ActualHeight");
					RaiseActualHeightChanged(refOldValue, m_refActualHeight);
				}
			}
		}
		private IFWPropertyChangedEventHandler<double> mActualHeightChanged;
		public event IFWPropertyChangedEventHandler<double> ActualHeightChanged
		{
			add { mActualHeightChanged += value; }
			remove { mActualHeightChanged -= value; }
		}
		protected void RaiseActualHeightChanged(double refOldValue, double refNewValue)
		{
			if(mActualHeightChanged != null)
			{
				mActualHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateActualHeightChange(double refOldValue, double refRequestedValue)
		{
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}
		protected virtual void HandleActualHeightChanged(double refOldValue, double refNewValue)
		{
		}

		/// <summary>
		/// Stays null until the first successful AddGestureListener. The setter compares by
		/// reference, so adding names to the same collection raises no ListenedGesturesChanged;
		/// only the collection's own notifications report those additions.
		/// </summary>
		protected IFWObservableCollection<string> m_refListenedGestures = null;
		public IFWObservableCollection<string> ListenedGestures
		{
			get { return m_refListenedGestures; }
			set
			{
				var refOldValue = m_refListenedGestures;
				if(ValidateListenedGesturesChange(refOldValue, value))
				{
					m_refListenedGestures = value;
					HandleListenedGesturesChanged(refOldValue, m_refListenedGestures);
					NotifyPropertyChanged("ListenedGestures");
					RaiseListenedGesturesChanged(refOldValue, m_refListenedGestures);
				}
			}
		}
		private IFWPropertyChangedEventHandler<IFWObservableCollection<string>> mListenedGesturesChanged;
		public event IFWPropertyChangedEventHandler<IFWObservableCollection<string>> ListenedGesturesChanged
		{
			add { mListenedGesturesChanged += value; }
			remove { mListenedGesturesChanged -= value; }
		}
		protected void RaiseListenedGesturesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
		{
			if(mListenedGesturesChanged != null)
			{
				mListenedGesturesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<string>>(refOldValue, refNewValue));
			}
		}
		protected virtual bool ValidateListenedGesturesChange(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refRequestedValue)
		{
			return !ReferenceEquals(refOldValue, refRequestedValue);
		}
		protected virtual void HandleListenedGesturesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
		{
		}
		/// <summary>
		/// True in this class, so AddGestureListener accepts any name without consulting the view
		/// infos. A subclass returning false limits gestures to those declared in its
		/// IFWViewInfos.GestureInfos.
		/// </summary>
		public virtual bool AllowAnyGesture
		{
			get { return true; }
		}

		/// <summary>
		/// Handlers are stored by the tree event mechanism under the shared StyleChangedTreeEvent,
		/// not in a delegate field of this instance.
		/// </summary>
		public event IFWTreeEventHandler StyleChanged
		{
			add { AddTreeEventHandler(StyleChangedTreeEvent, value); }
			remove { RemoveTreeEventHandler(StyleChangedTreeEvent, value); }
		}

		protected void RaiseStyleChanged()
		{
			RaiseEvent(new IFWTreeEventArgs(StyleChangedTreeEvent, this));
		}

		/// <summary>
		/// A plain event, raised only from TakeSnapshot and only while IsSnapshotEnabled is true.
		/// </summary>
		public event EventHandler SnapshotRequested;
		protected void RaiseSnapshotRequested()
		{
			if(SnapshotRequested != null)
			{
				SnapshotRequested(this, EventArgs.Empty);
			}
		}

		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		[IFWComposer(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", IsBrowsable = true)]
		[IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
		public virtual event IFWSnapshotTakenTreeEventHandler SnapshotTaken
		{
			add { AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
			remove { RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
		}
		/// <summary>
		/// The public overload packs the snapshot data into new event args. The protected overload
		/// forwards args a subclass has already built.
		/// </summary>
		public void RaiseSnapshotTaken(object snapshot, Uri snapshotUri, string snapshotSourceName, double width, double height, double x, double y, double orientation)
		{
			RaiseEvent(new IFWSnapshotTakenTreeEventArgs(this, snapshot, snapshotUri, snapshotSourceName, width, height, x, y, orientation));
		}
		protected void RaiseSnapshotTaken(IFWSnapshotTakenTreeEventArgs args)
		{
			RaiseEvent(args);
		}

		private IFWTapDetectionEventHandler mTapDetected;
		public event IFWTapDetectionEventHandler TapDetected
		{
			add { mTapDetected += value; }
			remove { mTapDetected -= value; }
		}
		/// <summary>
		/// Every handler receives the same args object, and the value returned is its Handled flag
		/// after all handlers have run. With no subscriber the result is false, meaning unhandled.
		/// </summary>
		protected bool RaiseTapDetected(double x, double y)
		{
			if(mTapDetected != null)
			{
				var loArgs = new IFWTapDetectionEventArgs(x, y);
				mTapDetected(this, loArgs);
				return loArgs.Handled;
			}
			return false;
		}
		private IFWTapDetectionEventHandler mDoubleTapDetected;
		public event IFWTapDetectionEventHandler DoubleTapDetected
		{
			add { mDoubleTapDetected += value; }
			remove { mDoubleTapDetected -= value; }
		}
		protected bool RaiseDoubleTapDetected(double x, double y)
		{
			if(mDoubleTapDetected != null)
			{
				var loArgs = new IFWTapDetectionEventArgs(x, y);
				mDoubleTapDetected(this, loArgs);
				return loArgs.Handled;
			}
			return false;
		}	

		[IFWViewModelInterfaceEvent(Description = "Raised when this item is tapped once")]
		[IFWComposer(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is tapped", Description = "Raised when this item is tapped once", IsBrowsable = true)]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		public virtual event IFWTappedTreeEventHandler Tapped
		{
			add { AddTreeEventHandler(TappedTreeEvent, value); }
			remove { RemoveTreeEventHandler(TappedTreeEvent, value); }
		}
		/// <summary>
		/// The last two constructor arguments are always zero here; only the x and y of the tap are
		/// carried.
		/// </summary>
		public virtual void RaiseTapped(double x, double y)
		{
			RaiseEvent(new IFWTappedTreeEventArgs(TappedTreeEvent, this, x, y, 0.0, 0.0));
		}

		[IFWComposer(Category = "Touch and Gestures", SubCategory = " ", Family = " ", DisplayedName = "Is double-tapped", Description = "Raised when this item is tapped twice.", IsBrowsable = true)]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		[IFWViewModelInterfaceEvent(Description = "Raised when this item is tapped twice.")]
		public virtual event IFWTappedTreeEventHandler DoubleTapped
		{
			add { AddTreeEventHandler(DoubleTappedTreeEvent, value); }
			remove { RemoveTreeEventHandler(DoubleTappedTreeEvent, value); }
		}
		public virtual void RaiseDoubleTapped(double x, double y)
		{
			RaiseEvent(new IFWTappedTreeEventArgs(DoubleTappedTreeEvent, this, x, y, 0.0, 0.0));
		}

		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
		[IFWViewModelInterfaceEvent(Description = "Raised when a gesture is performed")]
		[IFWComposer(Category = "Touch and Gestures", SubCategory = "Gestures", Family = " ", DisplayedName = "Gesture detected", Description = "Raised when a gesture is performed.", IsBrowsable = false)]
		public virtual event IFWGestureDetectedTreeEventHandler GestureDetected
		{
			add { AddTreeEventHandler(IFWGestureDetectedTreeEventArgs.GestureDetectedTreeEvent, value); }
			remove { RemoveTreeEventHandler(IFWGestureDetectedTreeEventArgs.GestureDetectedTreeEvent, value); }
		}
		public void RaiseGestureDetected(string gestureName)
		{
			RaiseEvent(new IFWGestureDetectedTreeEventArgs(this, gestureName));
		}

		/// <summary>
		/// Picks the local value once it has been set, and otherwise the inherited one. For
		/// example, with a fresh instance, setting InheritedShowFeedback to false gives Resulting
		/// false. Setting ShowFeedback to true then gives Resulting true, and a later change to the
		/// inherited value leaves Resulting at true.
		/// </summary>
		protected virtual void UpdateResultingShowFeedback()
		{
			ResultingShowFeedback = m_bShowFeedbackHasBeenSet ? ShowFeedback : InheritedShowFeedback;
		}
		protected virtual void UpdateChildrenInheritedShowFeedbackProperties()
		{
		}

		/// <summary>
		/// Empty hook, reached through the subscription made in HandleParentVisualChanged.
		/// Subclasses override it to react to the parent visual showing or hiding.
		/// </summary>
		protected virtual void OnParentVisualIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
		}

		/// <summary>
		/// Each switch assigns a freshly built state object to State. The loading state is built
		/// with false, and the error state carries the given message.
		/// </summary>
		public void SwitchStateToNominal()
		{
			State = new IFWNominalStateVM();
		}

		public void SwitchStateToLoading()
		{
			State = new IFWLoadingStateVM(false);
		}

		public void SwitchStateToError(string strErrorMessage)
		{
			State = new IFWErrorStateVM(strErrorMessage);
		}

		/// <summary>
		/// Marks the activity as coming from the visual part of the composite by passing
		/// IFWCompositePartTypes.Visual.
		/// </summary>
		override public void RaiseActivityNotified()
		{
			RaiseEvent(new IFWActivityNotifiedEventArgs(ActivityNotifiedTreeEvent, this, IFWCompositePartTypes.Visual));
		}

		[IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
		[IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the asset for export.", IsBrowsable = true)]
		public virtual void TakeSnapshot()
		{
			// When snapshots are disabled the call does nothing and reports nothing to the caller.
			if(this.IsSnapshotEnabled)
			{
				this.RaiseSnapshotRequested();
			}
		}

		/// <summary>
		/// Width is assigned before height, each with its own validation and events. A handler of
		/// ActualWidthChanged therefore still reads the previous ActualHeight.
		/// </summary>
		public virtual void UpdateSize(double dWidth, double dHeight)
		{
			ActualWidth = dWidth;
			ActualHeight = dHeight;
		}

		/// <summary>
		/// Calls are counted, not tracked per caller. Three AddTapListener calls need three
		/// RemoveTapListener calls before tap behaviour turns off.
		/// </summary>
		public void AddTapListener()
		{
			++m_nTapListenersCount;
			if(m_nTapListenersCount == 1)
			{
				NotifyPropertyChanged("IsTapBehaviorActive");
				RaiseIsTapBehaviorActiveChanged(false, true);
			}
		}

		public void RemoveTapListener()
		{
			// Checked before decrementing, so an unbalanced removal throws and the count never
			// goes below zero.
			if(m_nTapListenersCount <= 0)
			{
				throw new Exception("Error : No tap listener was added, or all the listeners have already been unregistered !");
			}

			--m_nTapListenersCount;
			if(m_nTapListenersCount == 0)
			{
				NotifyPropertyChanged("IsTapBehaviorActive");
				RaiseIsTapBehaviorActiveChanged(true, false);
			}
		}
		public abstract void ManageTapRecognition(double x, double y);
		public abstract void ManageDoubleTapRecognition(double x, double y);

		/// <summary>
		/// Returns the deferred priority unless a subclass overrides it.
		/// </summary>
		public virtual int EvaluateControlCreationPriority()
		{
			return c_nControlCreationPriorityDeferred;
		}

		/// <summary>
		/// The check applies only when AllowAnyGesture is false. The gesture name is matched
		/// against the view's declared gesture infos using invariant case-insensitive comparison.
		/// An unknown name is logged as a medium-priority warning, naming the parent visual when it
		/// has a non-blank name, and is not added.
		/// </summary>
		public void AddGestureListener(string gestureName)
		{
			// If gesture type of gesture is unsupported by view...
			if(!AllowAnyGesture)
			{
				var loViewInfos = Infos as IFWViewInfos;
				var loGestureInfos = loViewInfos.GestureInfos.FirstOrDefault((g) => g.Name.Equals(gestureName, StringComparison.InvariantCultureIgnoreCase));
				if(loGestureInfos == null)
				{
					string strError = "Gesture '" + gestureName + "' cannot be managed";
					if((ParentVisual != null) && (!String.IsNullOrWhiteSpace(ParentVisual.Name)))
					{
						strError += " on visual '" + ParentVisual.Name + "'.";
					}
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strError, IFWLogPriority.Medium);
					return;
				}
			}

			// Creating the collection through the property fires ListenedGesturesChanged with an
			// old value of null, so listeners learn the collection now exists before the first
			// name is added.
			if(ListenedGestures == null)
			{
				ListenedGestures = new IFWObservableCollection<string>();
			}

			ListenedGestures.Add(gestureName);
		}

		/// <summary>
		/// Does nothing if no gesture was ever added, because the collection is still null.
		/// </summary>
		public void RemoveGestureListener(string gestureName)
		{
			if(ListenedGestures != null)
			{
				ListenedGestures.Remove(gestureName);
			}
		}

		/// <summary>
		/// Clearing ParentVisual through its setter runs HandleParentVisualChanged, which removes
		/// the IsVisibleChanged subscription. This must happen before base disposal.
		/// </summary>
		override public void Dispose()
		{
			ParentVisual = null;
			base.Dispose();
		}
	}
}
