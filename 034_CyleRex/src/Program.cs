using System;
using System.Linq;
using CyleRex;

namespace CyleRex
{
    public class Sample
    {
        // API Key, could be null, fill in your own
        string key = "";

        // Serial or device ID, could be null, fill in your own
        string deviceId = "";

        // Fake Guids, fill in your onw
        Guid userId = Guid.NewGuid();
        Guid licenseId = Guid.NewGuid();

        // Match server expectation and computation 
        // of the key so that it is valid, but should
        // be your own version of the player or the composer
        String version = "3.0.1.6541";

        
        #region Synchronous Call
        // Call the API synchronously, this is how you should call the api from background
        // threads in order not to impact the UI

        // This example shows how to send a crash reports to the server
        // and how to retrieved updates

        private void CallSync()
        {
            String protocol = "REST";
            // To use another protocol, just change the protocol name

            IFSClient client = new IFSClient(protocol);

            // This is a blocking call, so it belongs on a background thread, as the region comment
            // says.
            client.ApplicationReport(key, deviceId, userId, licenseId, 
                "PLAYER", version, "LAUNCH", 3, null);

            client.Close();
        }
        #endregion

        #region Asynchronous Call
        // Call the API asynchronously, this is how you should call the api from UI
        // threads in order not to block any UI events (buttons, keyboard, ...)

        // As an example of async calls, we will call ApplicationCrash status
        // this is how or where you should use it,
        // You should call ApplicationCrash, when an exception occurs in your own
        // Application

        private void CallAsync()
        {
            // Create a new IFSClient
            String protocol = "SOAP12";
            IFSClient client = new IFSClient(protocol);

            // The client goes in as the async state so the callback can end and close the same
            // instance.
            client.BeginApplicationReportCrash(key, deviceId, userId, licenseId,
                 "COMPOSER", version, "sysver", "sysarchi",
                "exp", "reporter@mail.example", "RAS",
                ApplicationReportCrashCallBack, client);

            // Continue in your code

        }

        private void ApplicationReportCrashCallBack(IAsyncResult result)
        {
            // AsyncState is the client passed to BeginApplicationReportCrash. End must come before
            // Close.
            IFSClient client = result.AsyncState as IFSClient;

            client.EndApplicationReportCrash(result);
            client.Close();

            // The call is finished, you can use it
        }

        private void GetUpdates()
        {
            IFSClient client = new IFSClient("REST");

            NetUpdates net = client.GetUpdates(key, deviceId, userId, licenseId,
                 "PLAYER", version);

            // The result is already returned here, so closing before the loop does not affect
            // iteration.
            client.Close();

            foreach (var update in net.Updates)
            {
                // Do something
            }
        }

        private void Activation()
        {
            IFSClient client = new IFSClient("REST");

            // The local key hides the field, so this.key is needed for the argument.
            byte[] key = client.LicenseActivation(this.key, deviceId, Environment.MachineName,
                 userId, licenseId, "PLAYER", version);

            client.Close();

            // A null result is the only failure signal checked here.
            if (key == null)
                Console.WriteLine("License Error");
        }

        private void Check()
        {
            IFSClient client = new IFSClient("REST");

            byte[] key = client.LicenseCheck(this.key, deviceId, 
                 userId, licenseId, "PLAYER", version);

            client.Close();

            // Same as Activation: null is treated as a licence error.
            if (key == null)
                Console.WriteLine("License Error");
        }

        #endregion
    }
}
