/*
 * Starts the program in one of two modes chosen by the command line. Without /agent-start it opens
 * MainWindow for manual export and upload, unless another process with the same fixed name is
 * already running. With /agent-start it runs a background agent. A pipe server thread receives
 * records, and its events are posted to the UI dispatcher, where RecordsManager stores each
 * record. After a client disconnects, the sending handler tries to upload pending files. OnExit
 * stops both handlers and starts a watcher thread that kills the process if the worker threads
 * outlive a five-second grace period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Diagnostics;

namespace IxreLio
{
    /// <summary>
    /// Interaction logic for IxreLioApp
    /// </summary>
    public partial class IxreLioApp : Application
    {
		public string[] CommandLineArguments { get; protected set; }

		protected string m_strAnalyticsServerUrl = null;
		protected bool m_bIsRunningAgent = false;

		protected PipeServerThreadHandler m_refServerThreadHandler;
		protected RecordsSendingThreadHandler m_refSendingThreadHandler;

		protected Thread m_refServerThread;
		protected Thread m_refSendingThread;

		protected RecordsManager m_refRecordsManager = null;

		protected void OnServerEntryReceived(object sender, DataRecordReceivedEventArgs e)
		{
			// The event is raised on the pipe server thread, so the work is posted to the UI
			// dispatcher. This keeps these RecordsManager calls on one thread.
			System.Windows.Application.Current.Dispatcher.BeginInvoke( new Action( () =>
			{
				m_refRecordsManager.RegisterRecord( e.Record );
			} ) );
		}

		protected void OnServerClientDisconnected(object sender, EventArgs e)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke( new Action( () =>
			{
				// Records are managed first and sending is attempted second, so the sender sees
				// the files that ManageRecordsAndFiles has just produced.
				m_refRecordsManager.ManageRecordsAndFiles();
				m_refSendingThreadHandler.TryToSendPendingRecordFiles();
			} ) );
		}

		/// <summary>
		/// The constructor always overwrites this initial value.
		/// </summary>
		protected string m_strAnalyticsRecordsFolder = @"C:\Temp5\";

        /// <summary>
        /// Initializes a new instance of the <see cref="IxreLioApp"/> class.
        /// </summary>
		public IxreLioApp()
        {
			// Directory.CreateDirectory also creates any missing parent folders, so one call is
			// enough for the whole nested path.
			m_strAnalyticsRecordsFolder = Path.GetFullPath( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
				@"SellaNex", @"TelveFen5", @"Analytics" ) );
			if ( !Directory.Exists( m_strAnalyticsRecordsFolder ) )
			{
				Directory.CreateDirectory( m_strAnalyticsRecordsFolder );
			}
		}

		protected override void OnStartup( StartupEventArgs e )
	    {
		    base.OnStartup( e );

			// e args
			this.CommandLineArguments = e.Args;

			m_strAnalyticsServerUrl = GenerateAnalyticsTelveFenUrl();

			// Each argument is lowered before an exact whole-token match, so "/Agent-Start" counts
			// and "/agent-start=1" does not.
			bool bRunAgent = CommandLineArguments.Select( item => item.ToLower() ).Contains( "/agent-start" );
			if ( !bRunAgent )
			{
				// Make sure not to run if already running

				var lsPIds = System.Diagnostics.Process.GetProcessesByName( "TelveFenDataTransfer" ).Select( item => item.Id ).ToList();
				// The current process is removed so that only other instances count.
				lsPIds.Remove( System.Diagnostics.Process.GetCurrentProcess().Id );
				if ( lsPIds.Count() > 0 )
				{
					System.Windows.MessageBox.Show( @"TelveFen Data Transfer is already running." + '\n' +
						@"To run it manually, exit any running instance of TelveFen Composer and/or Player, reboot, and try again." );
					// m_bIsRunningAgent is still false here, so OnExit skips the thread cleanup.
					this.Shutdown();
				}
				else
				{
					MainWindow refWindow = new MainWindow()
					{
						AnalyticsServerUrl = m_strAnalyticsServerUrl,
						AnalyticsRecordsFolder = m_strAnalyticsRecordsFolder,
					};
					refWindow.Show();
				}
			} // !RunAgent
			else
			{
				// Here starts the agent

				bool bStartAgent = true;

				// Optional
				bool bPurgeIfNoRecordsPending = CommandLineArguments.Select( item => item.ToLower() ).Contains( "/purge-pending" );
				if ( bPurgeIfNoRecordsPending )
				{
					// Both .bin and .tmp files count as pending records. If the folder holds
					// neither, the agent is not started.
					int nNbRecordFiles = Directory.GetFiles( m_strAnalyticsRecordsFolder, @"*.bin" ).Count()
						+ Directory.GetFiles( m_strAnalyticsRecordsFolder, @"*.tmp" ).Count();

					if ( nNbRecordFiles == 0 )
					{
						bStartAgent = false;
						this.Shutdown();
					}
				}

				if ( bStartAgent )
				{
					m_bIsRunningAgent = true;

					// Both handlers are subscribed and the manager is started before the server
					// thread runs, so no record arrives before m_refRecordsManager exists.
					m_refServerThreadHandler = new PipeServerThreadHandler( "IxreLioPipe" );
					m_refServerThreadHandler.DataRecordReceived += OnServerEntryReceived;
					m_refServerThreadHandler.ClientDisconnected += OnServerClientDisconnected;

					m_refRecordsManager = new RecordsManager( m_strAnalyticsRecordsFolder, m_refServerThreadHandler );
					m_refRecordsManager.Start();

					m_refServerThread = new Thread( m_refServerThreadHandler.Run );
					m_refServerThread.Start();

					m_refSendingThreadHandler = new RecordsSendingThreadHandler( m_refRecordsManager, m_strAnalyticsServerUrl );

					m_refSendingThread = new Thread( m_refSendingThreadHandler.Run );
					m_refSendingThread.Start();
				}
			}

	    }

		protected override void OnExit( ExitEventArgs e )
		{
			base.OnExit( e );

			if ( m_bIsRunningAgent )
			{
				m_refServerThreadHandler.Stop();
				// Stop closes the pipe first. The abort then makes Run catch ThreadAbortException
				// and leave its loop instead of reopening the pipe.
				m_refServerThread.Abort();

				m_refSendingThreadHandler.Stop();

				// Clever way to wait for threads to stop before exit completes, with emergency kill after 5 seconds
				Thread shutdownThread = new Thread( () =>
				{
					// The watcher loop waits for both threads to finish. If either thread is still
					// alive more than 5 seconds after this timestamp, it kills the process.
					DateTime refAgentAppAbortDateTime = DateTime.Now;

					while ( true )
					{
						// For example, if the sending thread ends at 2 s, control falls to the
						// else branch. It breaks if the server thread is also dead, and otherwise
						// it keeps polling until 5 s and then kills the process.
						if ( m_refSendingThread.IsAlive && ( DateTime.Now - refAgentAppAbortDateTime ).TotalSeconds <= 5 )
						{
							Thread.Sleep( 100 );
						}
						else
						{
							if ( !m_refServerThread.IsAlive && !m_refSendingThread.IsAlive )
							{
								break; // exit loop
							}
							else
							{
								if ( ( DateTime.Now - refAgentAppAbortDateTime ).TotalSeconds > 5 )
								{
									Process.GetCurrentProcess().Kill(); // emergency exit, make sure external process is gone
								}
								else
								{
									Thread.Sleep( 100 );
								}
							}
						}
					} // while(true)
				} );
				shutdownThread.Start();

			} // m_bIsRunningAgent
		}

		/// <summary>
		/// Reads CommandLineArguments, so it must only be called after OnStartup has assigned them.
		/// </summary>
		protected string GenerateAnalyticsTelveFenUrl()
		{
			string strAnalyticsTelveFenUrl = "";

			// Select remote server
			bool bIsIntegrationEnv = CommandLineArguments.Select( item => item.ToLower() ).Contains( "/integration" );
			if ( bIsIntegrationEnv )
			{
				strAnalyticsTelveFenUrl = @"http://analytics-integration.example/analytics/records";
			}
			else
			{
				strAnalyticsTelveFenUrl = @"https://analytics.example/analytics/records";
			}

			return strAnalyticsTelveFenUrl;
		}
    }
}
