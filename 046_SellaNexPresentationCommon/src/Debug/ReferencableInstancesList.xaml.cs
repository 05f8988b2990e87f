/*
 * Shows a filterable, live list of the objects tracked by StackReferencableInstancesListener,
 * along with how many are shown and how many are tracked. On Loaded the control subscribes to the
 * listener's ItemAdded and ItemRemoved events and rebuilds Instances. After that, each event is
 * queued to the dispatcher and applies a single add or remove, and additions are tested with
 * IsFiltered. Changing ClassNameFilter or NameSpaceFilter only sets a pending flag, and a 500 ms
 * DispatcherTimer does one full rebuild on its next tick, so several filter edits in a row cost
 * one rebuild. Data grid selection flows into SelectedInstance, which is cleared when its instance
 * is removed.
 */
#region NameSpace

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.SystemCore;

#endregion

namespace SellaNex.Presentation.Common.Debug
{
    public partial class ReferencableInstancesList : UserControl
    {
        #region Class attributes

        /// <summary>
        /// Created again on each Loaded and stopped on Unloaded; each tick polls m_bUpdatePending
        /// so that filter edits are batched into at most one rebuild per tick.
        /// </summary>
        protected DispatcherTimer m_refDispatcherTimer;
        /// <summary>
        /// Set by the filter change hooks and cleared by the timer tick once the rebuild has run.
        /// </summary>
        protected bool            m_bUpdatePending;

        #endregion

        #region Dependency POCO Properties

        /// <summary>
        /// Matched case-insensitively as a substring of each instance's ClassName; empty or
        /// whitespace disables it. Setting it does not rebuild the list at once, it only marks an
        /// update for the timer.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the ClassNameFilter property. This dependency property indicates the filter on class name.")]
        public string ClassNameFilter
        {
            get
            {
                return (string)GetValue(ClassNameFilterProperty);
            }
            set
            {
                SetValue(ClassNameFilterProperty, value);
            }
        }

        /// <summary>
        /// The empty default means IsFiltered lets every class name through until a filter is
        /// entered.
        /// </summary>
        public static readonly DependencyProperty ClassNameFilterProperty =
        DependencyProperty.Register("ClassNameFilter",
                                    typeof(string),
                                    typeof(ReferencableInstancesList),
                                    new FrameworkPropertyMetadata(
                                    "",
                                    new PropertyChangedCallback(OnClassNameFilterChanged)));

        /// <summary>
        /// The property system needs a static callback, so this one forwards to the virtual
        /// instance hook, which derived controls can override.
        /// </summary>
        private static void OnClassNameFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ReferencableInstancesList refReferencableInstancesList = (ReferencableInstancesList)d;
            String strOldClassNameFilter = (string)e.OldValue;
            String strNewClassNameFilter = refReferencableInstancesList.ClassNameFilter;
            refReferencableInstancesList.OnClassNameFilterChanged(strOldClassNameFilter, strNewClassNameFilter);
        }

        /// <summary>
        /// Matched the same way against each instance's Namespace and tested after the class
        /// filter; an instance is shown only if it passes both non-blank filters.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the NameSpaceFilter property. This dependency property indicates the filter on namespace.")]
        public string NameSpaceFilter
        {
            get
            {
                return (string)GetValue(NameSpaceFilterProperty);
            }
            set
            {
                SetValue(NameSpaceFilterProperty, value);
            }
        }

        public static readonly DependencyProperty NameSpaceFilterProperty =
        DependencyProperty.Register("NameSpaceFilter",
                                    typeof(string),
                                    typeof(ReferencableInstancesList),
                                    new FrameworkPropertyMetadata(
                                    "",
                                    new PropertyChangedCallback(OnNameSpaceFilterChanged)));

        /// <summary>
        /// Forwards to the virtual instance hook, as the class filter callback does.
        /// </summary>
        private static void OnNameSpaceFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ReferencableInstancesList refReferencableInstancesList = (ReferencableInstancesList) d;
            String strOldNameSpaceFilter = (string)e.OldValue;
            String strNewNameSpaceFilter = refReferencableInstancesList.NameSpaceFilter;
            refReferencableInstancesList.OnNameSpaceFilterChanged(strOldNameSpaceFilter, strNewNameSpaceFilter);
        }

        /// <summary>
        /// A full rebuild assigns a new collection instead of clearing the old one, so bindings see
        /// a property change. Incremental adds and removes go into whichever collection is current.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the Instances property. This dependency property indicates the list of displayed instances.")]
        public IFWObservableCollectionEx<StackReferencableInstanceInfo> Instances
        {
            get
            {
                return (IFWObservableCollectionEx<StackReferencableInstanceInfo>)GetValue(InstancesProperty);
            }
            set
            {
                SetValue(InstancesProperty, value);
            }
        }

        /// <summary>
        /// There is no default collection: it stays null until the first Loaded calls
        /// UpdateAllInstances, and the add and remove handlers rely on it existing by then.
        /// </summary>
        public static readonly DependencyProperty InstancesProperty =
             DependencyProperty.Register("Instances",
                                         typeof(IFWObservableCollectionEx<StackReferencableInstanceInfo>),
                                         typeof(ReferencableInstancesList),
                                         new FrameworkPropertyMetadata(
                                         null));

        /// <summary>
        /// Mirrors the data grid selection and is reset to null when the selected instance is
        /// removed from the listener.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the SelectedInstance property. This dependency property indicates the instance being currently selected.")]
        public StackReferencableInstanceInfo SelectedInstance
        {
            get
            {
                return (StackReferencableInstanceInfo)GetValue(SelectedInstanceProperty);
            }
            set
            {
                SetValue(SelectedInstanceProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedInstanceProperty =
             DependencyProperty.Register("SelectedInstance",
                                         typeof(StackReferencableInstanceInfo),
                                         typeof(ReferencableInstancesList),
                                         new FrameworkPropertyMetadata(
                                         null,
                                         new PropertyChangedCallback(OnSelectedInstanceChanged)));

        /// <summary>
        /// Forwards old and new selection to the virtual hook.
        /// </summary>
        private static void OnSelectedInstanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ReferencableInstancesList refReferencableInstancesList = (ReferencableInstancesList)d;
            StackReferencableInstanceInfo refOldReferencableInstanceInfo = (StackReferencableInstanceInfo)e.OldValue;
            StackReferencableInstanceInfo refNewReferencableInstanceInfo = refReferencableInstancesList.SelectedInstance;
            refReferencableInstancesList.OnSelectedInstanceChanged(refOldReferencableInstanceInfo, refNewReferencableInstanceInfo);
        }

        /// <summary>
        /// Number of entries in Instances, that is, tracked instances that pass the current
        /// filters.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the DisplayedInstancesCount property. This dependency property indicates the count of displayed instances.")]
        public int DisplayedInstancesCount
        {
            get
            {
                return (int)GetValue(DisplayedInstancesCountProperty);
            }
            set
            {
                SetValue(DisplayedInstancesCountProperty, value);
            }
        }

        public static readonly DependencyProperty DisplayedInstancesCountProperty =
             DependencyProperty.Register("DisplayedInstancesCount",
                                         typeof(int),
                                         typeof(ReferencableInstancesList),
                                         new FrameworkPropertyMetadata(
                                         0));

        /// <summary>
        /// Number of instances the listener tracks, regardless of filters.
        /// </summary>
        [Category("ReferencableInstancesList Properties"), Description("Gets or sets the TotalInstancesCount property. This dependency property indicates the count of Total instances.")]
        public int TotalInstancesCount
        {
            get
            {
                return (int)GetValue(TotalInstancesCountProperty);
            }
            set
            {
                SetValue(TotalInstancesCountProperty, value);
            }
        }

        public static readonly DependencyProperty TotalInstancesCountProperty =
             DependencyProperty.Register("TotalInstancesCount",
                                         typeof(int),
                                         typeof(ReferencableInstancesList),
                                         new FrameworkPropertyMetadata(
                                         0));

        #endregion

        public ReferencableInstancesList()
        {
            InitializeComponent();
            // Subscribing to the listener and starting the timer wait for Loaded so that they
            // happen once the control is in the visual tree. Unloaded undoes both, and the next
            // Loaded sets them up again.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Removing the handlers before adding them keeps a single subscription even if Loaded
        /// fires twice with no Unloaded in between.
        /// </summary>
        protected void OnLoaded(Object sender, RoutedEventArgs routedEventArgs)
        {
            StackReferencableInstancesListener.Instances.ItemAdded    -= OnInstancesItemAdded;
            StackReferencableInstancesListener.Instances.ItemRemoved  -= OnInstancesItemRemoved;
            StackReferencableInstancesListener.Instances.ItemAdded    += OnInstancesItemAdded;
            StackReferencableInstancesListener.Instances.ItemRemoved  += OnInstancesItemRemoved;

            // A full rebuild picks up instances that were tracked while the control was unloaded
            // and received no events.
            UpdateAllInstances();

            // A timer left from an earlier Loaded is stopped before it is replaced, so only one
            // timer ticks.
            if (m_refDispatcherTimer != null)
            {
                m_refDispatcherTimer.Stop();
            }
            m_refDispatcherTimer           = new DispatcherTimer();
            m_refDispatcherTimer.Interval  = TimeSpan.FromMilliseconds(500);
            m_refDispatcherTimer.Tick     += OnDispatcherTimerOnTick;
            m_refDispatcherTimer.Start();
        }

        /// <summary>
        /// Detaches from the static listener so its events no longer reach this control. The timer
        /// is only stopped, and the next OnLoaded replaces it.
        /// </summary>
        private void OnUnloaded(Object sender, RoutedEventArgs routedEventArgs)
        {
            StackReferencableInstancesListener.Instances.ItemAdded    -= OnInstancesItemAdded;
            StackReferencableInstancesListener.Instances.ItemRemoved  -= OnInstancesItemRemoved;
            if (m_refDispatcherTimer != null)
            {
                m_refDispatcherTimer.Stop();
            }
        }

        private void OnDispatcherTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Most ticks do nothing; the rebuild runs only when a filter has changed since the
            // last one.
            if (m_bUpdatePending == true)
            {
                UpdateAllInstances();
                m_bUpdatePending = false;
            }
        }

        protected void OnInstancesItemAdded(object sender, Events.IFWGenericEventArgs<object> genericEventArgs)
        {
            // The work is queued to the control's dispatcher at DataBind priority rather than run
            // inside the listener's event. The event arguments are captured by the closure for
            // when the action runs.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                StackReferencableInstanceInfo refAddedItem = genericEventArgs.Param as StackReferencableInstanceInfo;
                // The filters are read as they stand when the queued action runs, not when the
                // event fired.
                if (IsFiltered(refAddedItem) == false)
                {
                    Instances.Add(refAddedItem);
                }
                DisplayedInstancesCount = Instances.Count;
                UpdateCounts();
            }));
        }

        protected void OnInstancesItemRemoved(object sender, Events.IFWGenericEventArgs<object> genericEventArgs)
        {
            // Removal is also queued. It is attempted whatever the filters, since an item that was
            // filtered out was never added to Instances.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                StackReferencableInstanceInfo refRemovedItem = genericEventArgs.Param as StackReferencableInstanceInfo;
                Instances.Remove(refRemovedItem);
                // Reference comparison; clearing the selection stops SelectedInstance pointing at
                // an instance that is no longer listed.
                if (refRemovedItem == SelectedInstance)
                {
                    SelectedInstance = null;
                }
                UpdateCounts();
            }));
        }

        /// <summary>
        /// The base hooks only flag a rebuild, which the timer carries out within about one 500 ms
        /// interval.
        /// </summary>
        protected virtual void OnClassNameFilterChanged(string oldClassNameFilter, string newClassNameFilter)
        {
            m_bUpdatePending = true;
        }

        protected virtual void OnNameSpaceFilterChanged(string oldNameSpaceFilter, string newNameSpaceFilter)
        {
            m_bUpdatePending = true;
        }

        /// <summary>
        /// A cleared selection, or an item that is not a StackReferencableInstanceInfo, becomes
        /// null through the as cast.
        /// </summary>
        protected void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedInstance = datInstances.SelectedItem as StackReferencableInstanceInfo;
        }

        /// <summary>
        /// Empty in the base class; derived controls can override it to react to selection changes.
        /// </summary>
        protected virtual void OnSelectedInstanceChanged(StackReferencableInstanceInfo oldSelectedInstance, StackReferencableInstanceInfo newSelectedInstance)
        {

        }

        /// <summary>
        /// Builds a fresh collection from every instance the listener currently holds, keeping
        /// those IsFiltered does not reject, then refreshes both counts.
        /// </summary>
        protected void UpdateAllInstances()
        {
            Instances = new IFWObservableCollectionEx<StackReferencableInstanceInfo>();
            foreach (var currentRefReferencableInstanceInfo in StackReferencableInstancesListener.Instances)
            {
                if (IsFiltered(currentRefReferencableInstanceInfo) == false)
                {
                    Instances.Add(currentRefReferencableInstanceInfo);
                }
            }
            UpdateCounts();
        }

        /// <summary>
        /// For example, 40 tracked instances of which 7 match the filters give
        /// DisplayedInstancesCount 7 and TotalInstancesCount 40.
        /// </summary>
        protected void UpdateCounts()
        {
            DisplayedInstancesCount = Instances.Count;
            TotalInstancesCount     = StackReferencableInstancesListener.Instances.Count;
        }

        /// <summary>
        /// Returns true when the instance should be hidden. Both checks compare upper-cased text by
        /// substring, so ClassNameFilter "view" keeps a class named MainViewModel and hides one
        /// named Settings.
        /// </summary>
        protected bool IsFiltered(StackReferencableInstanceInfo refReferencableInfo)
        {
            // A null, empty or whitespace filter is skipped entirely, rather than matching
            // everything by substring.
            if (string.IsNullOrWhiteSpace(ClassNameFilter) == false)
            {
                if (! refReferencableInfo.ClassName.ToUpper().Contains(ClassNameFilter.ToUpper()))
                {
                    return true;
                }
            }
            if (string.IsNullOrWhiteSpace(NameSpaceFilter) == false)
            {
                if (!refReferencableInfo.Namespace.ToUpper().Contains(NameSpaceFilter.ToUpper()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
