/*
 * Exposes the process working set as a bindable string that a one-second DispatcherTimer
 * refreshes, and a command that forces garbage collection. Instance lazily creates one shared
 * object. The constructor is public, so further instances can also exist. Outside design mode the
 * constructor builds the command and starts the timer. Dispose unhooks and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SellaNex.MVVM.ViewModel;
using SellaNex.Base;
using System.ComponentModel;
using System.Diagnostics;

namespace SellaNex.Diagnostics
{
    public class IFWMemoryProfiler : IFWViewModel
    {
        public static IFWMemoryProfiler Instance
        {
            get
            {
                if ( m_refMemoryProfiler == null )
                    m_refMemoryProfiler = new IFWMemoryProfiler();

                return m_refMemoryProfiler;
            }
        }

        protected DispatcherTimer refMemoryTimer;
        protected static IFWMemoryProfiler m_refMemoryProfiler;
        protected IFWDelegateCommand m_cmdCallGCCommand;
        /// <summary>
        /// Placeholder text shown until the first tick, about one second after construction.
        /// </summary>
        private string m_strWorkingMemory = "WorkingMemory";

        public string WorkingMemory
        {
            get { return m_strWorkingMemory; }
            // Raises PropertyChanged on every assignment, even when the text is unchanged.
            set
            {
                m_strWorkingMemory = value;
                NotifyPropertyChanged( "WorkingMemory" );
            }
        }

        public IFWDelegateCommand CallGCCommand
        {
            get { return m_cmdCallGCCommand; }
            protected set
            {
                if ( m_cmdCallGCCommand != value )
                {
                    m_cmdCallGCCommand = value;
                    NotifyPropertyChanged( "CallGCCommand" );
                }
            }
        }

        public IFWMemoryProfiler()
        {
            // Reads Application.Current.MainWindow, so an Application must exist. In design mode
            // neither the command nor the timer is created, and CallGCCommand stays null.
            if ( !DesignerProperties.GetIsInDesignMode( Application.Current.MainWindow ) )
            {
                m_cmdCallGCCommand = new IFWDelegateCommand( ExecuteCallGCCommand );

                DispatcherTimer refTimer = new DispatcherTimer();
                refTimer.Interval = new TimeSpan( 0, 0, 1 );
                refTimer.Tick += OnMemoryTimerTick;
                refTimer.Start();
                refMemoryTimer = refTimer;
            }
        }

        public void ExecuteCallGCCommand( object parameter )
        {
            CallGC();
        }

        public void CallGC()
        {
            GC.Collect();
            GC.Collect();
        }

        private void OnMemoryTimerTick( object sender, EventArgs e )
        {
            // WorkingSet64 is in bytes, and the integer division gives whole KB. Example:
            // 157,286,400 bytes gives 153600, shown as "153,600 KB" with the current culture's
            // grouping.
            WorkingMemory = String.Format( "{0:n0} KB", Process.GetCurrentProcess().WorkingSet64 / 1024 );
        }

        /// <summary>
        /// Sets the command field directly, so no change notification is raised. The static
        /// instance is not cleared, so Instance keeps returning this disposed object.
        /// </summary>
        public override void Dispose()
        {
            if ( refMemoryTimer != null )
            {
                refMemoryTimer.Tick -= OnMemoryTimerTick;
                refMemoryTimer.Stop();
                refMemoryTimer = null;
            }
            m_cmdCallGCCommand = null;
        }
    }
}
