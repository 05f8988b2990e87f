/*
 * Shows a TransferWindow progress dialog on its own STA background thread with its own dispatcher,
 * so the dialog keeps repainting while the calling thread is busy, as in MainWindow's upload loop.
 * Show centers it over the main window and blocks until the window exists. It also hooks the main
 * window's Activated event to bring the dialog to the front. Closing the window shuts down its
 * dispatcher, clears the shared fields and unhooks that handler. Public methods take syncObj and
 * forward work to the dialog's dispatcher. Only one dialog exists at a time.
 */
using System;

using System.Threading;

namespace IxreLio
{
	public class WaitingDialogHandler
	{
		AutoResetEvent threadWaiter;
		TransferWindow currentWindow = null;
		System.Windows.Threading.Dispatcher waitingDispatcher = null;
		Thread waitingWindowThread;

		object syncObj = new object();

		public WaitingDialogHandler()
		{
			threadWaiter = new AutoResetEvent( false );
		}

		public void Show()
		{
			// NaN is kept when there is no main window or when PointToScreen throws.
			double locationX = double.NaN; // location = (-1, -1) = automatic
			double locationY = double.NaN;

			try
			{
				if ( System.Windows.Application.Current != null
					&& System.Windows.Application.Current.MainWindow != null )
				{
					// The main window's center, converted to screen coordinates.
					var point = System.Windows.Application.Current.MainWindow.PointToScreen( new System.Windows.Point( System.Windows.Application.Current.MainWindow.ActualWidth / 2.0, 
						System.Windows.Application.Current.MainWindow.ActualHeight / 2.0 ) );
					locationX = point.X;
					locationY = point.Y;
				}
			}
			catch( Exception ex )
			{
			}

			lock ( syncObj )
			{
				if ( currentWindow != null )
					return;

				waitingWindowThread = new Thread( () => 
				{
					int nWindowThreadId = Thread.CurrentThread.ManagedThreadId;

					currentWindow = new TransferWindow();
					currentWindow.ShowInTaskbar = false;
					waitingDispatcher = currentWindow.Dispatcher;

					currentWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
					currentWindow.Show();

					if ( currentWindow.WindowStartupLocation == System.Windows.WindowStartupLocation.Manual )
					{
						// The dialog is centered on that point after Show, once its actual size is
						// known. For a center of (800, 500) and a 300×120 window, Top is 440 and
						// Left is 650.
						currentWindow.Top = locationY - currentWindow.ActualHeight / 2.0;
						currentWindow.Left = locationX - currentWindow.ActualWidth / 2.0;
					}

					currentWindow.Closed += ( (object sender2, EventArgs e2) =>
					{
						// Hope for the main dispatcher to not have closed at this time...
						currentWindow.Dispatcher.InvokeShutdown();
						// These fields are cleared so a later Show can create a new window and
						// other calls become no-ops.
						currentWindow = null;
						waitingWindowThread = null;
						waitingDispatcher = null;
						if ( System.Windows.Application.Current != null
							&& System.Windows.Application.Current.Dispatcher != null )
						{
							System.Windows.Application.Current.Dispatcher.BeginInvoke( new Action( () =>
							{
								if ( System.Windows.Application.Current.MainWindow != null )
								{
									System.Windows.Application.Current.MainWindow.Activated -= Current_Activated;
								}
							} ) );
						}
					} );

					// Signals only after currentWindow and waitingDispatcher are set, so Show
					// resumes with valid fields. Dispatcher.Run then pumps messages until
					// InvokeShutdown.
					threadWaiter.Set();

					System.Windows.Threading.Dispatcher.Run();
				} );
				waitingWindowThread.SetApartmentState( ApartmentState.STA );
				// As a background thread, it does not keep the process alive.
				waitingWindowThread.IsBackground = true;
				waitingWindowThread.Start();

				threadWaiter.WaitOne();

				if ( System.Windows.Application.Current != null
					&& System.Windows.Application.Current.Dispatcher != null
					&& System.Windows.Application.Current.MainWindow != null )
				{
					System.Windows.Application.Current.MainWindow.Activated += Current_Activated;
				}

			} // lock
		}

		void Current_Activated( object sender, EventArgs e )
		{
			// The fields are copied to locals because the Closed handler can null them on the
			// dialog thread at any moment.
			var window = currentWindow;
			var dispatcher = waitingDispatcher;
			if ( window != null && dispatcher != null )
				dispatcher.BeginInvoke( new Action( () =>
				{
					window.Activate();
				} ) );
		}

		public void Close()
		{
			lock ( syncObj )
			{
				if ( currentWindow != null )
				{
					// Invoke is synchronous, so by the time Close returns, the Closed handler has
					// run and the fields are null.
					waitingDispatcher.Invoke( new Action( () =>
					{
						currentWindow.Close();
					} ) );
				}
			} // lock
		}

		public void Pause()
		{
			lock ( syncObj )
			{
				if ( waitingDispatcher != null )
				{
					// Pause hides the window and Resume shows it again. Both are posted
					// asynchronously and do nothing once the dialog is gone.
					waitingDispatcher.BeginInvoke( new Action( () =>
					{
						if ( currentWindow != null )
							currentWindow.Hide();
					} ) );
				}
			} // lock
		}

		public void Resume()
		{
			lock ( syncObj )
			{
				if ( waitingDispatcher != null )
				{
					waitingDispatcher.BeginInvoke( new Action( () =>
					{
						if ( currentWindow != null )
							currentWindow.Show();
					} ) );
				}
			} // lock
		}

		public void SetProgress( double progress )
		{
			lock ( syncObj )
			{
				if ( currentWindow != null )
				{
					// The value is posted without waiting. MainWindow passes a fraction from 0 to
					// 1.
					waitingDispatcher.BeginInvoke( new Action( () =>
					{
						currentWindow.Progress = progress;
					} ) );
				}
			} // lock
		}

		public void SetTopMost( bool isTopMost )
		{
			lock ( syncObj )
			{
				if ( currentWindow != null )
				{
					waitingDispatcher.BeginInvoke( new Action( () =>
					{
						currentWindow.Topmost = isTopMost;
					} ) );
				}
			} // lock
		}
	}
}
