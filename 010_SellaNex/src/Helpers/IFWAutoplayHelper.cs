/*
 * Hooks the Windows shell's autoplay query so the process can allow or cancel autoplay through one
 * static switch. The first use of the static class builds a COM-visible IQueryCancelAutoPlay
 * object, which registers itself through a RunningObjectTableEntry. Each shell query then becomes
 * an AutoPlayAsked event. The handler here copies IsAutoplayAllowed into the event arguments, and
 * the resulting answer is returned to the shell.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace SellaNex.Helpers
{
    internal static class IFWAutoplayHelper
    {
        #region Fields

        private static QueryCancelAutoPlay m_refAutoplay;

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to false, so once the static constructor has run, each query is answered with
        /// cancel until this is set to true.
        /// </summary>
        public static bool IsAutoplayAllowed { get; set; }

        #endregion

        #region Constructors and finalizers

        /// <summary>
        /// Runs once, on first access to the class. The helper object is kept in a static field
        /// that is never cleared here, so its registration stays in place.
        /// </summary>
        static IFWAutoplayHelper()
        {
            m_refAutoplay = new QueryCancelAutoPlay();
            m_refAutoplay.AutoPlayAsked += OnAutoplayAsked;
        }

        #endregion

        #region Private methods

        private static void OnAutoplayAsked(object sender, AutoPlayEventArgs args)
        {
            args.IsAutoplayAllowed = IsAutoplayAllowed;
        }

        #endregion

        #region Private classes

        [ComVisible(true), ClassInterface(ClassInterfaceType.None),
         Guid("331F1768-05A9-4ddd-B86E-DAE34DDC998A")]
        private class QueryCancelAutoPlay : IQueryCancelAutoPlay, IDisposable
        {
            #region Properties

            public event AutoPlayEventHandler AutoPlayAsked;

            #endregion

            #region Constructors and Destructors

            public QueryCancelAutoPlay()
            {
                rotEntry = new RunningObjectTableEntry(this);
            }

            #endregion

            #region Public Methods

            public int AllowAutoPlay(string pszPath, AutorunContentType dwContentType, 
                string pszLabel, int dwSerialNumber)
            {
                // Arguments start with autoplay allowed, so if nothing subscribes, the query is
                // allowed.
                AutoPlayEventArgs aStartAP = new AutoPlayEventArgs(pszPath, dwContentType,
                                        pszLabel, dwSerialNumber);
                if (AutoPlayAsked != null)
                {
                    AutoPlayAsked(this, aStartAP);
                }

                // Per the IQueryCancelAutoPlay contract, 0 (S_OK) lets autoplay proceed and 1
                // (S_FALSE) cancels it.
                if (aStartAP.IsAutoplayAllowed)
                {
                    return 0;
                }

                return 1;
            }

            public void Dispose()
            {
                rotEntry.Dispose();
                rotEntry = null;
            }

            #endregion

            #region Fields

            private RunningObjectTableEntry rotEntry;

            #endregion
        }

        #endregion
    }

    public class AutoPlayEventArgs : EventArgs
    {
        #region Properties

        public string DrivePath { get; private set; }
        public AutorunContentType ContentType { get; private set; }
        public string DriveLabel { get; private set; }
        public int DriveSerial { get; private set; }
        public bool IsAutoplayAllowed { get; set; }

        #endregion

        #region Constructors

        public AutoPlayEventArgs(string pszPath, AutorunContentType dwContentType,
            string pszLabel, int dwSerialNumber)
        {
            DrivePath = pszPath;
            ContentType = dwContentType;
            DriveLabel = pszLabel;
            DriveSerial = dwSerialNumber;

            IsAutoplayAllowed = true;
        }

        #endregion
    }
}
