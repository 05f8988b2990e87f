using System.Diagnostics;
using System.Linq;
using NAudio.CoreAudioApi;

namespace DranoVo
{
    /// <summary>
    /// Mutes or unmutes the sound of the web pages. Awesomium plays them in its child processes
    /// (awesomium_process), each with its own audio session on the default output device.
    /// </summary>
    public class DranoVoAudioController
    {
        private const string c_strEngineProcessName = "awesomium_process";

        private bool m_bMute = false;

        /// <summary>
        /// Setting it mutes or unmutes every audio session of the engine processes running now.
        /// </summary>
        public bool Mute
        {
            get { return m_bMute; }
            set
            {
                m_bMute = value;

                var lstEngineProcessIds = Process.GetProcessesByName(c_strEngineProcessName).Select(item => (uint)item.Id).ToList();

                var refEnumerator = new MMDeviceEnumerator();
                var refSessions = refEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioSessionManager.Sessions;
                for (int i = 0; i < refSessions.Count; i++)
                {
                    if (lstEngineProcessIds.Contains(refSessions[i].GetProcessID))
                    {
                        refSessions[i].SimpleAudioVolume.Mute = value;
                    }
                }
            }
        }
    }
}
