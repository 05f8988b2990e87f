/*
 * Tracks one shared external process and the tokens of every caller waiting on it. TryStartProcess
 * launches the process once on a task, then either begins asynchronous line reading or, if the
 * process already ended, leaves reading to the exit handler. Each line is forwarded to the current
 * tokens and buffered. On exit the buffered or synchronously read text becomes one result given to
 * every token; the record then leaves the helper's table and the process is disposed. Cancelling
 * the last token kills the process, which then takes that same exit path.
 */
using SellaNex.Base.Deferring;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SellaNex.Helpers
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class IFWProcessTaskInfo
    {
        /// <summary>
        /// Each buffer collects every line of its stream and also serves as a lock for the reading
        /// state.
        /// </summary>
        private StringBuilder m_refErrorData = new StringBuilder();
        private StringBuilder m_refOuputData = new StringBuilder();

        public String ProcessId { get; private set; }
        public String ProcessName { get; private set; }
        public Process Process { get; set; }
        public ProcessPriorityClass Priority { get; private set; }
        /// <summary>
        /// Callers still waiting; every access goes through a lock on the list itself.
        /// </summary>
        public List<IFWProcessCancellationToken> Tokens { get; private set; }
        private Boolean m_bIsProcessStarted = false;
        /// <summary>
        /// Set under both buffer locks once asynchronous reading has begun; the exit handler reads
        /// it to choose between waiting for pending lines and reading the streams to their end.
        /// </summary>
        private bool m_bOutputAsyncRead = false;

        public IFWProcessTaskInfo(String processName, String processId, Process process, ProcessPriorityClass priority)
        {
            ProcessId = processId;
            Process = process;
            ProcessName = processName;
            Priority = priority;
            Tokens = new List<IFWProcessCancellationToken>();
            // Hooked before start so an exit is caught even if the process ends at once.
            Process.Exited += OnProcessExited;
        }

        public void TryStartProcess()
        {
            // The flag is checked and set under the lock, so concurrent StartProcess calls sharing
            // this record launch the process only once.
            lock(this)
            {
                if (m_bIsProcessStarted)
                    return;
                m_bIsProcessStarted = true;
            }

            var taskFactory = IFWTaskManager.ExternalProcessTaskFactory;
            // Above-normal, high and real-time priorities run on the default task factory; all
            // others use the external process factory.
            if(Priority == ProcessPriorityClass.AboveNormal || Priority == ProcessPriorityClass.High || Priority == ProcessPriorityClass.RealTime)
                taskFactory = Task.Factory;
            taskFactory.StartNew(() =>
                {
                    // Kept locally because the exit handler nulls the Process property while this
                    // task may still be running.
                    var process = Process;
                    try
                    {
                        Process.OutputDataReceived += OnProcessOutputDataReceived;
                        Process.ErrorDataReceived += OnProcessErrorDataReceived;

                        Process.Start();
                    }
                    catch (Exception e)
                    {
                        // On a failed start the handlers are detached and every token is told of
                        // the failure before the process is disposed.
                        IFWLoggerHelper.WriteErrorEntry(null, "Error while starting process '" + ProcessId + "'.", e);
                        Process.Exited -= OnProcessExited;
                        Process.OutputDataReceived -= OnProcessOutputDataReceived;
                        Process.ErrorDataReceived -= OnProcessErrorDataReceived;

                        NotifyStartFailed();
                        Process.Dispose();
                        Process = null;

                        return;
                    }

                    try
                    {
                        // Any exception from here on, including one caused by an early exit, ends
                        // in the warning below rather than a failure notice.
                        process.PriorityClass = Priority;

                        // Holding both buffer locks keeps the exit handler from reading
                        // m_bOutputAsyncRead between the HasExited check and setting the flag, so
                        // either reading starts here or the exit handler drains the streams
                        // itself.
                        lock (m_refErrorData)
                        lock (m_refOuputData)
                        {
                            // A process that has already exited is read by the exit handler.
                            if (process.HasExited)
                                return;

                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();

                            m_bOutputAsyncRead = true;
                        }

                        // With asynchronous reading begun, this parameterless wait also lasts
                        // until the redirected output has been drained.
                        process.WaitForExit();
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteWarningEntry(null, "Process '" + ProcessId + "' exited before the end of init. \n" + e);
                    }
                });
        }

        /// <summary>
        /// Every token gets a Failed result with exit code 0 and null texts, is unhooked from
        /// cancellation, and the list is emptied.
        /// </summary>
        private void NotifyStartFailed()
        {
            IFWProcessHelper.RemoveProcessInfos(ProcessId);

            lock (Tokens)
            {
                var processTaskResult = new IFWProcessTaskResult(0, IFWProcessStatus.Failed, null, null);
                foreach (var cancellationToken in Tokens.ToList())
                {
                    if (cancellationToken.ProcessExitedHandler != null)
                        cancellationToken.ProcessExitedHandler(processTaskResult);
                    cancellationToken.Cancelled -= OnTokenCancelled;
                }
                Tokens.Clear();
            }
        }

        /// <summary>
        /// Handlers run on a copy taken under the lock, so a token cancelled from inside a handler
        /// does not change the list being iterated. A null Data, which ends the stream, still
        /// appends an empty line.
        /// </summary>
        private void OnProcessOutputDataReceived(object sender, DataReceivedEventArgs args)
        {
            List<IFWProcessCancellationToken> tokens = null;
            lock (Tokens)
            {
                tokens = Tokens.ToList();
            }

            foreach (var cancellationToken in tokens)
            {
                if (cancellationToken.ProcessOuputDataHandler != null)
                    cancellationToken.ProcessOuputDataHandler(args);
            }
            lock (m_refOuputData)
                m_refOuputData.AppendLine(args.Data);
        }

        private void OnProcessErrorDataReceived(object sender, DataReceivedEventArgs args)
        {
            List<IFWProcessCancellationToken> tokens = null;
            lock (Tokens)
            {
                tokens = Tokens.ToList();

            }

            foreach (var cancellationToken in tokens)
            {
                if (cancellationToken.ProcessErrorDataHandler != null)
                    cancellationToken.ProcessErrorDataHandler(args);
            }
            lock (m_refErrorData)
                m_refErrorData.AppendLine(args.Data);
        }

        /// <summary>
        /// The token is hooked to OnTokenCancelled before it is returned, so cancelling it detaches
        /// it from this record.
        /// </summary>
        public IFWProcessCancellationToken GetCancellationToken(Action<IFWProcessTaskResult> processExitedHandler, Action<DataReceivedEventArgs> processOutputDataHandler, Action<DataReceivedEventArgs> processErrorDataHandler)
        {
            lock (Tokens)
            {
                var cancellationToken = new IFWProcessCancellationToken(ProcessId, processExitedHandler, processOutputDataHandler, processErrorDataHandler);
                cancellationToken.Cancelled += OnTokenCancelled;
                Tokens.Add(cancellationToken);

                return cancellationToken;
            }
        }

        /// <summary>
        /// With two callers sharing a process, the first cancel only detaches its token; the second
        /// empties the list and kills the process, whose exit then runs with no tokens to notify. A
        /// failed kill, such as on a process that has already ended, is logged.
        /// </summary>
        private void OnTokenCancelled(object sender, EventArgs eventArgs)
        {
            lock (Tokens)
            {
                var cancellationToken = sender as IFWProcessCancellationToken;
                Tokens.Remove(cancellationToken);
                cancellationToken.Cancelled -= OnTokenCancelled;

                if (Tokens.Count == 0)
                {
                    try
                    {
                        Process.Kill();
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error while killing process '" + ProcessId + "'.", e);
                    }
                }
            }
        }

        private void OnProcessExited(object sender, EventArgs eventArgs)
        {
            try
            {
                // The record leaves the table before results are built, so a new StartProcess with
                // the same key starts a new process instead of joining this one.
                Process.Exited -= OnProcessExited;
                IFWProcessHelper.RemoveProcessInfos(ProcessId);
                int exitCode = Process.ExitCode;

                // Asynchronous output may still be pending when the exit is raised.
                bool bOutputAsyncRead;
                lock (m_refErrorData)
                    bOutputAsyncRead = m_bOutputAsyncRead;
                // Lets pending asynchronous lines arrive before the buffers are read.
                if (bOutputAsyncRead)
                    Process.WaitForExit();

                lock (Tokens)
                {
                    String errorData = null;
                    lock (m_refErrorData)
                    {
                        // Without asynchronous reading nothing has drained the redirected streams,
                        // so they are read to the end here.
                        if (!m_bOutputAsyncRead)
                        {
                            try
                            {
                                m_refErrorData.Append(Process.StandardError.ReadToEnd());
                            }
                            catch (Exception e)
                            {
                                IFWLoggerHelper.WriteErrorEntry(null, "Failed to read process standard error stream.", e);
                            }
                        }
                        errorData = m_refErrorData.ToString();
                    }

                    String outputData = null;
                    lock (m_refOuputData)
                    {
                        if (!m_bOutputAsyncRead)
                        {
                            try
                            {
                                m_refOuputData.Append(Process.StandardOutput.ReadToEnd());
                            }
                            catch (Exception e)
                            {
                                IFWLoggerHelper.WriteErrorEntry(null, "Failed to read process standard output stream.", e);
                            }
                        }
                        outputData = m_refOuputData.ToString();
                    }
                    var processTaskResult = new IFWProcessTaskResult(exitCode, IFWProcessStatus.Exited, errorData, outputData);
                    foreach (var cancellationToken in Tokens.ToList())
                    {
                        if (cancellationToken.ProcessExitedHandler != null)
                            cancellationToken.ProcessExitedHandler(processTaskResult);
                        cancellationToken.Cancelled -= OnTokenCancelled;
                    }
                    Tokens.Clear();

                    if (!String.IsNullOrWhiteSpace(errorData))
                    {
                        IFWLoggerHelper.WriteDebugEntry(null, "Process '" + ProcessId + "' finished with this output error :\n" + errorData);
                    }
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error while processing exit of process '" + ProcessId + "'.", e);
            }
            finally
            {
                // Runs even if building the result failed; afterwards this record's Process is
                // null.
                Process.OutputDataReceived -= OnProcessOutputDataReceived;
                Process.ErrorDataReceived -= OnProcessErrorDataReceived;

                Process.Close();
                Process.Dispose();
                Process = null;
            }
        }
    }
}
