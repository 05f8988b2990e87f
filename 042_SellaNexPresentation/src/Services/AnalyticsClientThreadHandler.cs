/*
 * Delivers queued analytics records from the application to a separate data-transfer process over
 * a local named pipe. Run is meant for a dedicated thread: it makes sure the agent executable is
 * running, starting it from the application's own folder if no process of that name exists,
 * connects to the pipe, then keeps draining the queue that PushRecord fills from other threads.
 * Each record goes out as an Int32 length followed by the bytes from AnalyticsRecord.CreateBuffer.
 * Any failure other than a thread abort is logged, the pipe is torn down through
 * ShutdownPipedStream, and the whole connect-and-send cycle starts again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

using IxreLio;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Services
{
    public class AnalyticsClientThreadHandler
    {
        /// <summary>
        /// Pending records, shared between PushRecord callers and the Run thread; every access is
        /// under a lock on the list itself.
        /// </summary>
        protected List<AnalyticsRecord> m_lstRecordSets;
        protected NamedPipeClientStream m_refPipedStream;
        protected BinaryWriter m_refBinaryWriter;
        protected Process m_refAgentProcess;
        /// <summary>
        /// True when the configured McUrl contains "integration"; it adds the /integration argument
        /// when the agent is started.
        /// </summary>
        protected bool m_bIsSentOnIntegration;

        public AnalyticsClientThreadHandler()
        {
            m_lstRecordSets = new List<AnalyticsRecord>();
            var applicationConfig = IFWApplicationConfiguration.GetConfig();
            if (applicationConfig != null && applicationConfig.TelveFenServerConfiguration != null && !string.IsNullOrEmpty(applicationConfig.TelveFenServerConfiguration.McUrl))
            {
                m_bIsSentOnIntegration = applicationConfig.TelveFenServerConfiguration.McUrl.Contains("integration");
            }
        }

        public void Run()
        {
            bool bIsRunning = true;
            while (bIsRunning)
            {
                try
                {
                    bool bIsConnecting = true;
                    while (bIsConnecting)
                    {
                        // An agent that is already running is reused; a new one is started only
                        // when none exists.
                        var arrAgentProcesses = Process.GetProcessesByName("TelveFenDataTransfer");
                        if (arrAgentProcesses.Count() == 0)
                        {
                            string strAgentFolder = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                            string strAgentFullName = Path.Combine(strAgentFolder, "TelveFenDataTransfer.exe");
                            var refStartInfo = new ProcessStartInfo(strAgentFullName, "");
                            refStartInfo.Arguments = "/agent-start";
                            if (m_bIsSentOnIntegration) {
                                refStartInfo.Arguments += " /integration";
                            }
                            m_refAgentProcess = Process.Start(refStartInfo);
                            // Waits for the new process to reach an idle message loop before
                            // trying to connect to its pipe.
                            m_refAgentProcess.WaitForInputIdle();
                        }
                        else
                        {
                            m_refAgentProcess = arrAgentProcesses[0];
                        }

                        // Outbound-only client on the local machine. Each attempt waits up to 5000
                        // ms, and a failed attempt goes back to the process check, so this loop
                        // repeats until a connection is made.
                        m_refPipedStream = new NamedPipeClientStream(".", "IxreLioPipe", PipeDirection.Out);
                        try
                        {
                            m_refPipedStream.Connect(5000);
                            bIsConnecting = false;
                        }
                        catch (Exception)
                        {

                        }
                    }

                    m_refBinaryWriter = new BinaryWriter(m_refPipedStream);
                    List<AnalyticsRecord> lstAllRecordSets = null;
                    while (true)
                    {
                        lock (m_lstRecordSets)
                        {
                            // Works on a snapshot so that PushRecord is not blocked while records
                            // are written; records added meanwhile are picked up on the next pass.
                            lstAllRecordSets = m_lstRecordSets.ToList();
                        }

                        lock (m_refBinaryWriter)
                        {
                            if (lstAllRecordSets.Count() != 0)
                            {
                                foreach (var refRecordSet in lstAllRecordSets)
                                {
                                    // The length prefix lets the reader split the stream into
                                    // records, since a CreateBuffer frame does not carry its own
                                    // total size.
                                    byte[] arrBuffer =  refRecordSet.CreateBuffer();
                                    m_refBinaryWriter.Write(arrBuffer.Length);
                                    m_refBinaryWriter.Write(arrBuffer);

                                    lock (m_lstRecordSets)
                                    {
                                        // A record is removed only after its write has returned,
                                        // so if a write throws, the record stays queued and is
                                        // sent again after the reconnect.
                                        m_lstRecordSets.Remove(refRecordSet);
                                    }
                                }
                                m_refBinaryWriter.Flush();
                            }
                            else
                            {
                                // Polls every 100 ms while nothing is queued.
                                Thread.Sleep(100);
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Only a thread abort ends Run; every other exception leads to another
                    // connection attempt.
                    bIsRunning = false;
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error in analytics thread.", exc, IFWLogPriority.High);
                    ShutdownPipedStream();
                }
            }
        }

        public void PushRecord(AnalyticsRecord refRecord)
        {
            lock (m_lstRecordSets)
            {
                m_lstRecordSets.Add(refRecord);
            }
        }

        /// <summary>
        /// Closes the writer and the pipe. Run's next write then fails, which is logged and
        /// followed by a reconnect, so Run keeps going until its thread is aborted.
        /// </summary>
        public void Stop()
        {
            ShutdownPipedStream();
        }

        private void ShutdownPipedStream()
        {
            try
            {
                // Each field is set to null after it is disposed, so repeated calls from Stop and
                // from Run's error path skip what is already closed.
                lock (this)
                {
                    if (m_refBinaryWriter != null)
                    {
                        m_refBinaryWriter.Close();
                        m_refBinaryWriter.Dispose();
                        m_refBinaryWriter = null;
                    }

                    if (m_refPipedStream != null)
                    {
                        m_refPipedStream.Close();
                        m_refPipedStream.Dispose();
                        m_refPipedStream = null;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
            }
        }
    }
}
