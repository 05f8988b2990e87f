using System;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Class of information on application crash
    /// </summary>
    public class IFWCrashInformations
    {
        /// <summary>
        /// Unique ID of exception
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Type of application crash
        /// </summary>
        public IFWCrashType CrashType { get; set; }

        /// <summary>
        /// Crash date
        /// </summary>
        public DateTime CrashTime { get; set; }

        /// <summary>
        /// Time in seconds between start of application and crash
        /// </summary>
        public long RunningTime { get; set; }

        /// <summary>
        /// Name of the product
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Version of the product
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Version of the system 
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// Architecture of the system
        /// </summary>
        public string SystemArch { get; set; }

        /// <summary>
        /// Name of the computer
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// Exception of application crash
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Path of crash log
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// Runtime file that was running
        /// </summary>
        public string RuntimeFile { get; set; }


        /// <summary>
        /// Additional information to system (CPU name, memory : availability, usage, video controller, ...)
        /// </summary>
        public string SystemInfos { get; set; }

        /// <summary>
        /// Details about crash
        /// </summary>
        public string Details { get; set; }
    }
}
