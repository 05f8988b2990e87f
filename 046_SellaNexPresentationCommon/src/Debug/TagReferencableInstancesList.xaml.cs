/*
 * A WPF control that shows the listener's live instances, filtered by case-insensitive substrings
 * of class name and namespace, and optionally narrowed to instances the selected snapshot does not
 * already hold. Additions and removals in the listener's static collection are queued onto this
 * control's dispatcher and applied one item at a time. Filter and snapshot changes only set a
 * pending flag, which a 500 ms timer then turns into a full rebuild. Listener handlers and the
 * timer exist only between Loaded and Unloaded, so the list shows and updates nothing until the
 * control is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.SystemCore;
using SellaNex.Events;

namespace SellaNex.Presentation.Common.Debug
{
	/// <summary>
	/// Interaction logic for TagReferencableInstancesList.xaml
	/// </summary>
	public partial class TagReferencableInstancesList
	{
		#region Fields.

		#region Dependency properties.

		[Description("Gets or sets the ClassNameFilter property. This dependency property indicates the filter on class name.")]
		[Category("TagReferencableInstancesList Properties")]
		public string ClassNameFilter
		{
			get { return (string)GetValue(ClassNameFilterProperty); }
			set { SetValue(ClassNameFilterProperty, value); }
		}

		public static readonly DependencyProperty ClassNameFilterProperty =
			DependencyProperty.Register("ClassNameFilter", typeof(string), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata("", OnClassNameFilterChanged));

		/// <summary>
		/// Forwards to the overridable instance handler, which only flags a rebuild for the next
		/// timer tick.
		/// </summary>
		private static void OnClassNameFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TagReferencableInstancesList refTagReferencableInstancesList = (TagReferencableInstancesList)d;
			string strOldClassNameFilter = (string)e.OldValue;
			string strNewClassNameFilter = refTagReferencableInstancesList.ClassNameFilter;
			refTagReferencableInstancesList.OnClassNameFilterChanged(strOldClassNameFilter, strNewClassNameFilter);
		}

		[Description("Gets or sets the NameSpaceFilter property. This dependency property indicates the filter on namespace.")]
		[Category("TagReferencableInstancesList Properties")]
		public string NameSpaceFilter
		{
			get { return (string)GetValue(NameSpaceFilterProperty); }
			set { SetValue(NameSpaceFilterProperty, value); }
		}

		public static readonly DependencyProperty NameSpaceFilterProperty =
			DependencyProperty.Register("NameSpaceFilter", typeof(string), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata("", OnNameSpaceFilterChanged));

		private static void OnNameSpaceFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TagReferencableInstancesList refTagReferencableInstancesList = (TagReferencableInstancesList)d;
			string strOldNameSpaceFilter = (string)e.OldValue;
			string strNewNameSpaceFilter = refTagReferencableInstancesList.NameSpaceFilter;
			refTagReferencableInstancesList.OnNameSpaceFilterChanged(strOldNameSpaceFilter, strNewNameSpaceFilter);
		}

		[Description("Gets or sets the Instances property. This dependency property indicates the list of displayed instances.")]
		[Category("TagReferencableInstancesList Properties")]
		public IFWObservableCollectionEx<TagReferencableInstanceInfo> Instances
		{
			// Null until the first load calls UpdateAllInstances, and then replaced by a new
			// collection on every rebuild, so bindings must follow this property rather than keep
			// one collection.
			get { return (IFWObservableCollectionEx<TagReferencableInstanceInfo>)GetValue(InstancesProperty); }
			set { SetValue(InstancesProperty, value); }
		}

		public static readonly DependencyProperty InstancesProperty =
			DependencyProperty.Register("Instances", typeof(IFWObservableCollectionEx<TagReferencableInstanceInfo>), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata(null));


		[Description("Gets or sets the Snapshots property. This dependency property indicates the list of displayed Snapshots.")]
		[Category("TagReferencableSnapshotsList Properties")]
		public IFWObservableCollectionEx<TagInstancesSnapshot> Snapshots
		{
			// Each snapshot button click appends to this list; selecting an entry in it switches
			// the view to instances the snapshot does not already hold.
			get { return (IFWObservableCollectionEx<TagInstancesSnapshot>)GetValue(SnapshotsProperty); }
			set { SetValue(SnapshotsProperty, value); }
		}

		public static readonly DependencyProperty SnapshotsProperty =
			DependencyProperty.Register("Snapshots", typeof(IFWObservableCollectionEx<TagInstancesSnapshot>), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata(null));

		[Description("Gets or sets the SelectedInstance property. This dependency property indicates the instance being currently selected.")]
		[Category("TagReferencableInstancesList Properties")]
		public TagReferencableInstanceInfo SelectedInstance
		{
			get { return (TagReferencableInstanceInfo)GetValue(SelectedInstanceProperty); }
			set { SetValue(SelectedInstanceProperty, value); }
		}

		public static readonly DependencyProperty SelectedInstanceProperty =
			DependencyProperty.Register("SelectedInstance", typeof(TagReferencableInstanceInfo), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata(null, OnSelectedInstanceChanged));

		private static void OnSelectedInstanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TagReferencableInstancesList refTagReferencableInstancesList = (TagReferencableInstancesList)d;
			TagReferencableInstanceInfo refOldSelectedInstance = (TagReferencableInstanceInfo)e.OldValue;
			TagReferencableInstanceInfo refNewSelectedInstance = refTagReferencableInstancesList.SelectedInstance;
			refTagReferencableInstancesList.OnSelectedInstanceChanged(refOldSelectedInstance, refNewSelectedInstance);
		}

		[Description("Gets or sets the DisplayedInstancesCount property. This dependency property indicates the count of displayed instances.")]
		[Category("TagReferencableInstancesList Properties")]
		public int DisplayedInstancesCount
		{
			// Number of rows currently shown, after the filters and any snapshot are applied.
			get { return (int)GetValue(DisplayedInstancesCountProperty); }
			set { SetValue(DisplayedInstancesCountProperty, value); }
		}

		public static readonly DependencyProperty DisplayedInstancesCountProperty =
			DependencyProperty.Register("DisplayedInstancesCount", typeof(int), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata(0));

		[Description("Gets or sets the TotalInstancesCount property. This dependency property indicates the count of Total instances.")]
		[Category("TagReferencableInstancesList Properties")]
		public int TotalInstancesCount
		{
			get { return (int)GetValue(TotalInstancesCountProperty); }
			set { SetValue(TotalInstancesCountProperty, value); }
		}

		public static readonly DependencyProperty TotalInstancesCountProperty =
			DependencyProperty.Register("TotalInstancesCount", typeof(int), typeof(TagReferencableInstancesList), new FrameworkPropertyMetadata(0));

		#endregion Dependency properties.

		#region Regular fields.

		protected DispatcherTimer m_refDispatcherTimer;
		/// <summary>
		/// Set by filter and snapshot changes and cleared by the timer tick, so several changes
		/// within one 500 ms interval cause only one rebuild.
		/// </summary>
		protected bool m_bUpdatePending = false;

		#endregion Regular fields.

		#endregion Fields.

		#region Methods.

		public TagReferencableInstancesList()
		{
			InitializeComponent();

			// Created per control instead of as a metadata default, because a reference-type
			// default in dependency property metadata would be shared by every instance of the
			// control.
			Snapshots = new IFWObservableCollectionEx<TagInstancesSnapshot>();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			TagReferencableInstancesListener.Instances.ItemAdded -= OnInstancesItemAdded;
			TagReferencableInstancesListener.Instances.ItemRemoved -= OnInstancesItemRemoved;

			if (m_refDispatcherTimer != null)
			{
				m_refDispatcherTimer.Stop();
				m_refDispatcherTimer.Tick -= OnDispatcherTimerOnTick;
			}
		}

		protected void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// These handlers are detached on unload, so the static collection does not keep this
			// window reachable after it closes.
			TagReferencableInstancesListener.Instances.ItemAdded -= OnInstancesItemAdded;
			TagReferencableInstancesListener.Instances.ItemRemoved -= OnInstancesItemRemoved;
			// The removals just before these lines keep a control that is loaded more than once
			// from attaching each handler a second time.
			TagReferencableInstancesListener.Instances.ItemAdded += OnInstancesItemAdded;
			TagReferencableInstancesListener.Instances.ItemRemoved += OnInstancesItemRemoved;

			// A full rebuild picks up every instance the listener tracked while this control was
			// not loaded.
			UpdateAllInstances();

			// Prepare the dispatcher timer.
			if (m_refDispatcherTimer != null)
			{
				m_refDispatcherTimer.Stop();
				m_refDispatcherTimer.Tick -= OnDispatcherTimerOnTick;
			}
			// Any earlier timer was stopped and unhooked above, so only one timer ticks per
			// control.
			m_refDispatcherTimer = new DispatcherTimer();
			m_refDispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
			m_refDispatcherTimer.Tick += OnDispatcherTimerOnTick;
			m_refDispatcherTimer.Start();
		}

		private void OnDispatcherTimerOnTick(object sender, EventArgs eventArgs)
		{
			// Ticks with nothing pending do no work; the flag is cleared only after the rebuild
			// has run.
			if (m_bUpdatePending)
			{
				UpdateAllInstances();
				m_bUpdatePending = false;
			}
		}

		protected void OnInstancesItemAdded(object sender, IFWGenericEventArgs<object> genericEventArgs)
		{
			// Queues the work on this control's dispatcher, which the bound Instances collection
			// needs. The work runs later, so it uses the filters as they are at that time.
			Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
			{
				TagReferencableInstanceInfo refReferencableInfo = genericEventArgs.Param as TagReferencableInstanceInfo;

				// Check for filtering.
				if (!IsFiltered(refReferencableInfo))
				{
					Instances.Add(refReferencableInfo);
				}

				DisplayedInstancesCount = Instances.Count;
				UpdateCounts();
			}));
		}

		protected void OnInstancesItemRemoved(object sender, IFWGenericEventArgs<object> genericEventArgs)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
			{
				// Removal is attempted even if the item was hidden by the filters.
				TagReferencableInstanceInfo refReferencableInfo = genericEventArgs.Param as TagReferencableInstanceInfo;
				Instances.Remove(refReferencableInfo);

				// Clears the selection when the selected info leaves the list, so the selection
				// never refers to an instance that is gone.
				if (refReferencableInfo == SelectedInstance)
				{
					SelectedInstance = null;
				}

				UpdateCounts();
			}));
		}

		protected virtual void OnClassNameFilterChanged(string oldClassNameFilter, string newClassNameFilter)
		{
			m_bUpdatePending = true;
		}

		protected virtual void OnNameSpaceFilterChanged(string oldNameSpaceFilter, string newNameSpaceFilter)
		{
			m_bUpdatePending = true;
		}

		private void OnSnapshotsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			m_bUpdatePending = true;
		}

		private void OnSnapshotButtonClick(object sender, RoutedEventArgs e)
		{
			Snapshots.Add(new TagInstancesSnapshot());
		}

		protected void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Null when nothing is selected or the selected item is not an instance info.
			SelectedInstance = datInstances.SelectedItem as TagReferencableInstanceInfo;
		}

		/// <summary>
		/// Extension point; the base class does nothing when the selection changes.
		/// </summary>
		protected virtual void OnSelectedInstanceChanged(TagReferencableInstanceInfo oldSelectedInstance, TagReferencableInstanceInfo newSelectedInstance)
		{
		}

		protected void UpdateAllInstances()
		{
			// Assigning a new collection gives the binding a single property change, instead of
			// one notification for each item that would be removed or added.
			Instances = new IFWObservableCollectionEx<TagReferencableInstanceInfo>();

			// With no snapshot selected, every unfiltered instance is shown. Otherwise only
			// instances that the snapshot's IsExistingItem rejects are shown. For example, with A,
			// B and C tracked, A and B reported as existing, and empty filters, only C is listed.
			if (lstSnapshots.SelectedItem == null)
			{
				// Add the whole list.
				foreach (TagReferencableInstanceInfo refInstance in TagReferencableInstancesListener.Instances)
				{
					if (!IsFiltered(refInstance))
					{
						Instances.Add(refInstance);
					}
				}
			}
			else
			{
				// Add the items from the delta.
				TagInstancesSnapshot refSnap = lstSnapshots.SelectedItem as TagInstancesSnapshot;
				foreach (TagReferencableInstanceInfo refInstance in TagReferencableInstancesListener.Instances)
				{
					// Adds an instance only when it is neither already in the snapshot nor
					// filtered out.
					if (!(refSnap.IsExistingItem(refInstance) || IsFiltered(refInstance)))
					{
						Instances.Add(refInstance);
					}
				}
			}

			UpdateCounts();
		}

		protected void UpdateCounts()
		{
			DisplayedInstancesCount = Instances.Count;
			// The total counts every tracked instance, whatever the filters and snapshot.
			TotalInstancesCount = TagReferencableInstancesListener.Instances.Count;
		}

		/// <summary>
		/// Returns true to hide an instance. A blank or whitespace filter is ignored, and both
		/// sides are upper-cased, so matching is case-insensitive. When both filters are set, an
		/// instance must match both. For example, ClassNameFilter "view" keeps "MainViewModel" and
		/// hides "Repository".
		/// </summary>
		protected bool IsFiltered(TagReferencableInstanceInfo refReferencableInfo)
		{
			// Check for filtering.
			if (!String.IsNullOrWhiteSpace(ClassNameFilter) && !refReferencableInfo.ClassName.ToUpper().Contains(ClassNameFilter.ToUpper()))
			{
				return true;
			}

			if (!String.IsNullOrWhiteSpace(NameSpaceFilter) && !refReferencableInfo.Namespace.ToUpper().Contains(NameSpaceFilter.ToUpper()))
			{
				return true;
			}

			return false;
		}

		#endregion Methods.
	}
}
