/*
 * Starts an external process once per path and argument pair and lets any number of callers share
 * it. Each call gets its own token from the shared record. The record removes itself from the
 * table through RemoveProcessInfos when the process exits or fails to start, so a later call with
 * the same pair launches a fresh process.
 */
using System;
using System.Collections.Concurrent;

namespace SellaNex.Helpers
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public static class IFWProcessHelper
    {
        private static readonly ConcurrentDictionary<String, IFWProcessTaskInfo> _processesTaskInfos = new ConcurrentDictionary<String, IFWProcessTaskInfo>();

        public static IFWProcessCancellationToken StartProcess(String processPath, String arguments,
            Action<IFWProcessTaskResult> processResultHandler,
            Action<System.Diagnostics.DataReceivedEventArgs> processOutputDataHandler,
            Action<System.Diagnostics.DataReceivedEventArgs> processErrorDataHandler,
            System.Diagnostics.ProcessPriorityClass priority = System.Diagnostics.ProcessPriorityClass.BelowNormal)
        {
            // The key is path and arguments joined by an underscore, so "C:\a.exe" with "-x" gives
            // "C:\a.exe_-x"; calls with identical pairs share one process and its output.
            var processId = processPath + "_" + arguments;
            // The lookup and the token registration are made under the table lock that removal also
            // takes, so an entry whose process has ended and been removed is never joined, and a
            // token registered before the removal is told the result.
            IFWProcessTaskInfo processTaskInfo;
            IFWProcessCancellationToken token;
            lock (_processesTaskInfos)
            {
                // The factory only builds the process and does not start it. Both streams are
                // redirected so their lines can be forwarded to tokens, and EnableRaisingEvents is
                // needed for the Exited event to fire.
                processTaskInfo = _processesTaskInfos.GetOrAdd(processId, id =>
                    {
                        var process = new System.Diagnostics.Process
                        {
                            StartInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = processPath,
                                WorkingDirectory = System.IO.Path.GetDirectoryName(processPath),
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                Arguments = arguments,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true
                            },
                            EnableRaisingEvents = true
                        };
                        return new IFWProcessTaskInfo(System.IO.Path.GetFileName(processPath), id, process, priority);
                    });

                token = processTaskInfo.GetCancellationToken(processResultHandler, processOutputDataHandler, processErrorDataHandler);
            }
            // Runs outside the lock and on every call; the record's own started flag lets only the
            // first call launch the process.
            processTaskInfo.TryStartProcess();
            return token;
        }


        internal static void RemoveProcessInfos(String processId)
        {
            IFWProcessTaskInfo processTaskInfo;
            lock (_processesTaskInfos)
                _processesTaskInfos.TryRemove(processId, out processTaskInfo);
        }
    }
}
