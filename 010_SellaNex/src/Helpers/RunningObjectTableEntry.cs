using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Registers an object in the Windows running object table under a class moniker built from
    /// the object's class GUID, until disposed. The shell finds an IQueryCancelAutoPlay handler
    /// this way.
    /// </summary>
    internal class RunningObjectTableEntry : IDisposable
    {
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 1;

        private IRunningObjectTable m_refRunningObjectTable;
        private int m_nCookie;

        public RunningObjectTableEntry(object refObject)
        {
            Guid refClassId = refObject.GetType().GUID;
            IMoniker refMoniker;
            Marshal.ThrowExceptionForHR(CreateClassMoniker(ref refClassId, out refMoniker));
            Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out m_refRunningObjectTable));

            m_nCookie = m_refRunningObjectTable.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, refObject, refMoniker);
        }

        public void Dispose()
        {
            if (m_refRunningObjectTable != null)
            {
                m_refRunningObjectTable.Revoke(m_nCookie);
                m_refRunningObjectTable = null;
            }
        }

        [DllImport("ole32.dll")]
        private static extern int CreateClassMoniker([In] ref Guid rclsid, out IMoniker ppmk);

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable pprot);
    }
}
