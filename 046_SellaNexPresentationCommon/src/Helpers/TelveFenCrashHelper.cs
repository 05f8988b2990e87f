/*
 * Maps crash reports to friendly titles, messages and ids by searching the report's exception text
 * for known substrings. A static table of CrashHelperInfo entries is filled on first use under a
 * lock. Every public lookup calls Initialize and then scans the table in insertion order, so the
 * first entry whose pattern appears wins. One entry also tells the caller to skip the default
 * crash window and run its own action instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SellaNex.Helpers;

namespace SellaNex.Presentation.Common.Helpers
{
    public class TelveFenCrashHelper
    {
        #region _STATIC_

        #region Fields

        /// <summary>
        /// Set only once the table is fully filled; it guards the lock-free early return in
        /// Initialize.
        /// </summary>
        private static bool s_bHasBeenInitialized = false;
        private static readonly object s_refInitializeLock = new object();
        /// <summary>
        /// Read in the order entries are added, and the lookups return on the first hit, so an
        /// earlier pattern takes precedence when a text contains several.
        /// </summary>
        private static List<CrashHelperInfo> s_refCrashInfos;
        #endregion

        #region Initialize

        /// <summary>
        /// The first test avoids taking the lock once setup is done. The second, inside the lock,
        /// stops a thread that was waiting on the lock from building the table again.
        /// </summary>
        private static void Initialize()
        {
            if (s_bHasBeenInitialized)
            {
                return;
            }

            lock (s_refInitializeLock)
            {
                if (s_bHasBeenInitialized)
                {
                    return;
                }

                s_refCrashInfos = new List<CrashHelperInfo>();

                s_refCrashInfos.Add(
                    new CrashHelperInfo(
                        "OutOfMemoryException"
                        , "Out of memory"
                        , "TelveFen crashed because it ran out of memory. Increasing device RAM – if possible – can help. Otherwise, reduce the size of media (images, videos, etc.) in your experience.")
                    );

                s_refCrashInfos.Add(
                    new CrashHelperInfo(
                        "IsXLinqNonIdempotentProperty"
                        , "Obsolete .NET Framework"
                        , "TelveFen crashed because the .NET Framework currently installed on your PC is out of date. Updating .NET will solve this issue. Please download the upgrade [url=http://www.microsoft.com/en-us/download/details.aspx?id=3556]here[/url]."
                    )
                );

                // This entry passes false for the default window and supplies a fallback that
                // tries to open a help page and then shuts the WPF application down.
                s_refCrashInfos.Add(
                    new CrashHelperInfo(
                        "PerformanceCounterLib.GetStringTable"
                        , "Error in Microsoft Surface SDK"
                        , "TelveFen crashed because of a bug in the Microsoft operating system.\nReinstall TelveFen with admin rights; this will fix the problem.\n\nTelveFen will open a webpage explaining how to resolve this problem and exit."
                        , false
                        , () =>
                              {
                                  // Opening the page is wrapped so that a failure is only logged
                                  // and the shutdown below still runs.
                                  try
                                  {
                                      Process.Start("http://support.example/kb/how-to/fix-critical-error-when-attempting-to-run-composer-after-installation");
                                  }
                                  catch (Exception ex)
                                  {
                                      IFWLoggerHelper.WriteErrorEntry(null, "Error opening PerformanceCounter KB page !", ex);
                                  }

                                  Application.Current.Shutdown();
                              }
                        )
                    );

                s_refCrashInfos.Add(
                    new CrashHelperInfo(
                        "0x88980406"
                        , "Graphic card error"
                        , "TelveFen crashed because of a graphic card issue. Please ensure your PC is using the latest driver for its graphic card."
                    )
                );

                // Set last, so a caller that skips the lock never sees the flag before all entries
                // are added.
                s_bHasBeenInitialized = true;
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Returns the Message of the first matching entry, or null when the report has no
        /// exception text or nothing matches. The title and id lookups below scan the same way.
        /// </summary>
        public static string GetErrorMessageFor(IFWCrashInformations crashInformations)
        {
            Initialize();

            if (crashInformations.Exception != null)
            {
                foreach (CrashHelperInfo refCrashInto in s_refCrashInfos)
                {
                    if (refCrashInto.Match(crashInformations.Exception))
                    {
                        return refCrashInto.Message;
                    }
                }
            }

            return null;
        }

        public static string GetErrorTitleFor(IFWCrashInformations crashInformations)
        {
            Initialize();

            if (crashInformations.Exception != null)
            {
                foreach (CrashHelperInfo refCrashInto in s_refCrashInfos)
                {
                    if (refCrashInto.Match(crashInformations.Exception))
                    {
                        return refCrashInto.Title;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Id is the search pattern itself: a text containing "OutOfMemoryException" yields
        /// "OutOfMemoryException".
        /// </summary>
        public static string GetErrorIdFor(IFWCrashInformations crashInformations)
        {
            Initialize();

            if (crashInformations.Exception != null)
            {
                foreach (CrashHelperInfo refCrashInto in s_refCrashInfos)
                {
                    if (refCrashInto.Match(crashInformations.Exception))
                    {
                        return refCrashInto.Id;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true with a null action when nothing matches, so the caller shows its default
        /// window. For text containing "PerformanceCounterLib.GetStringTable" it returns false and
        /// hands out the page-opening shutdown action.
        /// </summary>
        public static bool GetUseDefaultCrashWindow(IFWCrashInformations crashInformations, out Action fallbackAction)
        {
            Initialize();
            fallbackAction = null;
            if (crashInformations.Exception != null)
            {
                foreach (CrashHelperInfo refCrashInto in s_refCrashInfos)
                {
                    if (refCrashInto.Match(crashInformations.Exception))
                    {
                        fallbackAction = refCrashInto.FallbackAction;
                        return refCrashInto.UseDefaultCrashWindow;
                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Immutable description of one known crash. The pattern is also exposed as Id, the window
        /// flag defaults to true and the fallback defaults to null.
        /// </summary>
        internal class CrashHelperInfo
        {
            #region Properties

            public string Title { get; private set; }
            public string Id { get; private set; }
            public string Message { get; private set; }
            public bool UseDefaultCrashWindow { get; private set; }
            public Action FallbackAction { get; private set; }
            #endregion

            #region Fields
            private readonly string _pattern;
            #endregion

            #region ctor
            public CrashHelperInfo(string searchedPattern, string title, string message, bool useDefaultCrashWindow = true, Action fallbackAction = null)
            {
                Id = searchedPattern;
                Title = title;
                Message = message;
                _pattern = searchedPattern;
                UseDefaultCrashWindow = useDefaultCrashWindow;
                FallbackAction = fallbackAction;
            }
            #endregion

            #region Public methods

            /// <summary>
            /// Case-sensitive substring test on the whole exception text. A null text would throw,
            /// which is why every caller tests for null first.
            /// </summary>
            public bool Match(string exception)
            {
                if (exception.Contains(_pattern))
                {
                    return true;
                }

                return false;
            }
            #endregion
        }

        #endregion
    }
}
