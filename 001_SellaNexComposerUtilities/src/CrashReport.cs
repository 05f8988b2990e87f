/*
 * Finds the exception log file that the Enterprise Library logging configuration sets up, so
 * callers can read or delete it.
 */
using System;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace SellaNex.Composer.Utilities
{ 
    public class CrashReport
    {
        //Chemin du fichier logs
        private readonly string log_path;

        public CrashReport()
        {
            //récupérer le chemin du fichier log
            var config = ConfigurationSourceFactory.Create();
            var loggingSettings = LoggingSettings.GetLoggingSettings(config);

            // Only the listener named ExceptionFileTraceListener counts; if several match, the
            // last one wins, and if none matches, log_path stays null.
            foreach (TraceListenerData t in loggingSettings.TraceListeners)
            {
                if (t.Name == "ExceptionFileTraceListener")
                {
                    log_path = ((RollingFlatFileTraceListenerData)t).FileName;
                    // The %USERPROFILE% token is expanded by hand to the current user's profile
                    // folder.
                    log_path = log_path.Replace("%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                }
            }
        }

        public string ReadReport()
        {
            // File.Exists is false for a null path, so ReadReport returns null both when no
            // listener was found and when the file is missing.
            if (File.Exists(log_path))
                return File.ReadAllText(log_path);
            else
                return null;
        }

        public void Reset()
        {
            // File.Delete does nothing when the file is absent but throws when log_path is null.
            File.Delete(log_path);
        }

        public void Send(string strError, string comment)
        {
        }
    }
}
