/*
 * Collects formatted log lines in an observable string collection and offers static shortcuts that
 * forward to a logger service taken from a services locator. Create must run first: it builds the
 * single instance, sets its four category switches and stores it, and every static shortcut reads
 * Instance, which throws until then. Each Write method checks its category switch, prefixes the
 * message with the local time, category and priority, and appends it to Messages through
 * RegisterMessage. The static shortcuts don't call this instance's Write methods directly; they go
 * through whatever service the locator returned at construction.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Utilities
{
    public class Logger : IFWViewModel, IIFWLoggerService
    {
        /// <summary>
        /// référence sur l'instance singleton de la classe Logger
        /// </summary>
        private static Logger refFnstance;

        /// <summary>
        /// Instance locale du localisateur de service
        /// </summary>
        private IIFWServicesLocator m_refIIFWServicesLocator;

        /// <summary>
        /// Instance locale du service de log
        /// </summary>
        private IIFWLoggerService m_refIIFWLoggerService;

        /// <summary>
        /// Throws rather than returning null, so a missing Create call shows up as an exception at
        /// the first static shortcut. Only Create sets the value, and a second Create replaces the
        /// earlier instance.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                if (refFnstance == null)
                {
                    throw new Exception("Logger not initialized, use Create() method for that");
                }
                return refFnstance;
            }
            private set
            {
                refFnstance = value;
            }
        }

        /// <summary>
        /// Returns the new instance typed as the service interface. The constructor asks the
        /// locator for an IIFWLoggerService during this call.
        /// </summary>
        public static IIFWLoggerService Create(IIFWServicesLocator locator, bool hasToLogErrors, bool hasToLogWarnings, bool hasToLogGeneral, bool hasToLogDebug)
        {
            Instance = new Logger(locator) { HasToLogErrors = hasToLogErrors, HasToLogWarnings = hasToLogWarnings, HasToLogGeneralInfos = hasToLogGeneral, HasToLogDebugInfos = hasToLogDebug };
            return Instance;
        }


        /// <summary>
        /// Each of the four switches defaults to true. Create is the only caller of the private
        /// constructor, and it always sets all four.
        /// </summary>
        private bool m_bHasToLogWarnings = true;
        public bool HasToLogWarnings
        {
            get { return m_bHasToLogWarnings; }
            set { m_bHasToLogWarnings = value; }
        }

        private bool m_bHasToLogErrors = true;
        public bool HasToLogErrors
        {
            get { return m_bHasToLogErrors; }
            set { m_bHasToLogErrors = value; }
        }

        private bool m_bHasToLogDebugInfos = true;
        public bool HasToLogDebugInfos
        {
            get { return m_bHasToLogDebugInfos; }
            set { m_bHasToLogDebugInfos = value; }
        }

        private bool m_bHasToLogGeneralInfos = true;
        public bool HasToLogGeneralInfos
        {
            get { return m_bHasToLogGeneralInfos; }
            set { m_bHasToLogGeneralInfos = value; }
        }

        /// <summary>
        /// RegisterMessage only ever appends to this collection. It is replaced only through the
        /// Messages setter.
        /// </summary>
        private IFWObservableCollection<string> m_refMessages = new IFWObservableCollection<string>();

        /// <summary>
        /// Resolves the inner logger service once and keeps it for the static shortcuts. A null
        /// locator makes this line throw NullReferenceException.
        /// </summary>
        private Logger(IIFWServicesLocator locator) : base()
        {
            this.m_refIIFWServicesLocator = locator;
            this.m_refIIFWLoggerService = this.m_refIIFWServicesLocator.Resolve<IIFWLoggerService>();
        }


        /// <summary>
        /// The setter swaps the whole collection. Later entries go to the new one, and the old one
        /// keeps what it already held.
        /// </summary>
        public IFWObservableCollection<string> Messages 
        {
            get
            {
                return m_refMessages;
            }
            set
            {
                m_refMessages = value;
            }
        }

        public void WriteGeneralEntry(string message, IFWLogPriority priority)
        {
            if (HasToLogGeneralInfos)
            {
                // Example: message "ready" with priority Medium gives "[<local
                // time>][General][Medium] ready". The time is formatted by the current culture.
                string log = "[" + DateTime.Now.ToLocalTime() + "][General][" + priority.ToString() + "] " + message;
                RegisterMessage(log);
            }
        }


        public void WriteDebugEntry(string message, IFWLogPriority priority)
        {
            if (HasToLogDebugInfos)
            {
                string log = "[" + DateTime.Now.ToLocalTime() + "][Debug][" + priority.ToString() + "] " + message;
                RegisterMessage(log);
            }
        }

        public void WriteWarningEntry(string message, IFWLogPriority priority)
        {
            if (HasToLogWarnings)
            {
                string log = "[" + DateTime.Now.ToLocalTime() + "][Warning][" + priority.ToString() + "] " + message;
                RegisterMessage(log);
            }
        }
        public void WriteErrorEntry(string message, IFWLogPriority priority)
        {
            if (HasToLogErrors)
            {
                string log = "[" + DateTime.Now.ToLocalTime() + "][Error][" + priority.ToString() + "] " + message;
                RegisterMessage(log);
            }
        }


        /// <summary>
        /// The prefix is built once, so the message line and the exception line carry the same
        /// timestamp. A null ex adds only the first line.
        /// </summary>
        public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
        {
            if (HasToLogErrors)
            {
                string log = "[" + DateTime.Now.ToLocalTime() + "][Error][" + priority.ToString() + "] ";
                RegisterMessage(log + message);
                if(ex != null)
                {
                    RegisterMessage(log + ex.Message + ", " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// All accepted entries enter Messages here. A derived class can call it to append without
        /// passing through the category switches.
        /// </summary>
        protected void RegisterMessage(string strMessage)
        {
            this.Messages.Add(strMessage);
        }

        /// <summary>
        /// Info and the one-argument Log differ only in priority: Info uses Low and Log uses
        /// Medium.
        /// </summary>
        public static void Info(string message)
        {
           Logger.Instance.m_refIIFWLoggerService.WriteGeneralEntry(message, IFWLogPriority.Low);
        }

        public static void Log(string message)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteGeneralEntry(message, IFWLogPriority.Medium);
        }

        public static void Log(string message, IFWLogPriority priority)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteGeneralEntry(message, priority);
        }

        public static void Debug(string message)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteDebugEntry(message, IFWLogPriority.Low);
        }

        public static void Debug(string message, IFWLogPriority priority)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteDebugEntry(message, priority);
        }

        public static void Warn(string message)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteWarningEntry(message, IFWLogPriority.Low);
        }

        public static void Warn(string message, IFWLogPriority priority)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteWarningEntry(message, priority);
        }

        /// <summary>
        /// The one-argument Debug, Warn and Error overloads all default to Low priority. No static
        /// shortcut takes an Exception, so the three-argument WriteErrorEntry is reached only by
        /// calling it on an instance or on the service.
        /// </summary>
        public static void Error(string message)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteErrorEntry(message, IFWLogPriority.Low);
        }

        public static void Error(string message, IFWLogPriority priority)
        {
            Logger.Instance.m_refIIFWLoggerService.WriteErrorEntry(message, priority);
        }

    }

}
