/*
 * Hosts a single-client inbound named pipe on a dedicated thread. Each message is a 4-byte Int32
 * length followed by that many bytes, which are turned into an AnalyticsRecord and raised as
 * DataRecordReceived on the pipe thread. Any exception, including end of stream when the client
 * closes, tears the stream down. If a client had connected, it then raises ClientDisconnected, and
 * the loop creates a fresh pipe. Stop may be called from another thread, so the connection flag
 * and the pipe teardown share m_lcIsClientConnectedLock.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace IxreLio
{
	public enum RecordParamType
	{
		eBool,
		eInt,
		eLong,
		eDateTime,
		eTimeSpan,
		eFloat,
		eDouble,
		eString,
		eObject
	}

	public class DataRecordReceivedEventArgs : EventArgs
	{
		public AnalyticsRecord Record { get; protected set; }

		public DataRecordReceivedEventArgs( AnalyticsRecord refRecord )
		{
			Record = refRecord;
		}
	}

	public class PipeServerThreadHandler
	{
		public event EventHandler< DataRecordReceivedEventArgs > DataRecordReceived;
		protected void RaiseDataRecordReceived( AnalyticsRecord refRecord )
		{
			if ( DataRecordReceived != null )
				DataRecordReceived( this, new DataRecordReceivedEventArgs( refRecord ) );
		}

		public event EventHandler ClientDisconnected;
		protected void RaiseClientDisconnected()
		{
			if ( ClientDisconnected != null )
				ClientDisconnected( this, new EventArgs() );
		}

		protected RecordsManager m_refRecordManager;

		protected string m_strPipeName;
		protected NamedPipeServerStream m_refPipedStream;

		protected BinaryReader m_refBinaryReader;

		protected bool m_bIsClientConnected = false;
		protected object m_lcIsClientConnectedLock = new object(); // lock(yy), complete it with local Monitor.Enter / Exit

		public PipeServerThreadHandler( string strPipeName )
		{
			m_strPipeName = strPipeName;
		}

		private void ShutdownPipedStream()
		{
			lock ( m_lcIsClientConnectedLock )
			{
				if ( m_refPipedStream != null )
				{
					// If no client ever connected, Run is blocked in WaitForConnection. Connecting
					// a throwaway client, with a 1-second timeout, releases that wait so the
					// stream can be closed.
					if ( !m_refPipedStream.IsConnected && !m_bIsClientConnected )
					{
						// Force wait to stop in case no client shows up
						try
						{
							var refFakePipeClientStream = new NamedPipeClientStream( ".", m_strPipeName, PipeDirection.Out );
							refFakePipeClientStream.Connect( 1000 );
						}
						catch ( Exception ex )
						{
							Console.WriteLine( "EXCEPTION ?!? : " + ex.Message );
						}
					}

					m_refPipedStream.Close();
					m_refPipedStream.Dispose();
					m_refPipedStream = null;
				}
			} // lock

			if ( m_refBinaryReader != null )
			{
				m_refBinaryReader.Close();
				m_refBinaryReader.Dispose();
				m_refBinaryReader = null;
			}
		}

		public void Run()
		{
			bool bRun = true;
			while (bRun)
			{
				try
				{
					lock ( m_lcIsClientConnectedLock )
					{
						m_bIsClientConnected = false; // just to be sure, can loop multiple times if something fails during creation sequence
					}

					// Allows one server instance, so only one client is served per loop pass.
					m_refPipedStream = new NamedPipeServerStream( m_strPipeName, PipeDirection.In, 1 ); // PipeDirection.In, max 1 client at a time
					m_refBinaryReader = new BinaryReader( m_refPipedStream );

					Console.WriteLine( ">> SERVER_THREAD: waiting for client connection ..." );
					m_refPipedStream.WaitForConnection();

					Console.WriteLine( @"  done." );

					lock ( m_lcIsClientConnectedLock )
					{
						m_bIsClientConnected = true;
					}

					while ( true )
					{
						// Reads a little-endian 4-byte length. When the client closes the pipe,
						// this throws, and the generic catch treats that as a disconnect.
						int nFlatBufferSize = m_refBinaryReader.ReadInt32();

						var lsFlatBufferBytes = ReadFlatBufferBytes( nFlatBufferSize );

						// Send event to be handled by parent
						var refRecord = new AnalyticsRecord();
						refRecord.InitializeFromBuffer( lsFlatBufferBytes );

						RaiseDataRecordReceived( refRecord );
					} // while(true)
				}
				catch(ThreadAbortException ex)
				{
					bRun = false;
				}
				catch ( Exception ex )
				{
					// some crash
					ShutdownPipedStream();

					// A connected client gets a disconnect event. A failure before any connection
					// only recreates the pipe.
					if ( m_bIsClientConnected )
					{
						RaiseClientDisconnected();
					}
				}
			} // while(bRun)
		}

		/// <summary>
		/// Reads at most nSize bytes in chunks of up to 81920 bytes. For nSize 200000 it reads
		/// 81920, 81920, then 36160. For 0 it returns an empty array. If the stream ends early, the
		/// array holds fewer bytes than announced.
		/// </summary>
		private byte[] ReadFlatBufferBytes( int nSize )
		{
			if ( nSize < 0 )
				throw new InvalidDataException( "Invalid record size." );

			// Grow the buffer with the bytes that actually arrive instead of allocating the announced size up front
			using ( var refBuffer = new MemoryStream() )
			{
				var lsChunk = new byte[ Math.Min( nSize, 81920 ) ];
				int nRemaining = nSize;
				while ( nRemaining > 0 )
				{
					int nRead = m_refBinaryReader.Read( lsChunk, 0, Math.Min( lsChunk.Length, nRemaining ) );
					if ( nRead == 0 )
						break;
					refBuffer.Write( lsChunk, 0, nRead );
					nRemaining -= nRead;
				}
				return refBuffer.ToArray();
			}
		}

		public void Stop()
		{
			ShutdownPipedStream();
		}

		/// <summary>
		/// Reads the flag under the same lock that Run and ShutdownPipedStream use.
		/// </summary>
		public bool GetIsClientConnected()
		{
			lock ( m_lcIsClientConnectedLock )
			{
				return m_bIsClientConnected;
			}
		}
	}
}
