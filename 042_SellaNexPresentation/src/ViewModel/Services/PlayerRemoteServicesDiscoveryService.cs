/*
 * Sets up the Bonjour/Zeroconf discovery service for this player. At construction it takes an
 * instance name from the entry executable and process id, a fixed service type and the web
 * services port given by RemoteControlHelper.
 */
using System.Diagnostics;
using SellaNex.Network.RemoteServiceDiscovery;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using System.Reflection;

namespace SellaNex.Presentation.ViewModel.Services
{
    public class PlayerRemoteServicesDiscoveryService : IFWBonjourZeroconfRemoteServicesDiscoveryService
    {
        public const string KEY_PRESENTATIONNAME = "PresentationName";
        public const string KEY_USERACCOUNT = "UserAccount";
        public const string KEY_HOSTNAME = "HostName";
        public const string KEY_GUID = "GUID";
        public const string KEY_APPLICATIONVERSION = "ApplicationVersion";

        private const string BONJOUR_SERVICETYPE = "_telvefen._tcp";

        #region Constructor

        public PlayerRemoteServicesDiscoveryService()
            : base()
        {
            string strExecutableName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            // Example: executable "Player" in process 4120 gives "Player_4120", so two players on
            // one machine announce different names.
            Name = strExecutableName + "_" + Process.GetCurrentProcess().Id;
            Protocol = BONJOUR_SERVICETYPE;
            // The announced port comes from RemoteControlHelper, so discovery points to the same
            // port used by the web services.
            Port = RemoteControlHelper.GetWebservicesPort();
        }

        #endregion
    }
}
