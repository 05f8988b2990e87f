/*
 * A WCF client proxy for the commerce activity service, built on ClientBase so every call goes
 * through the base class's Channel. Each activity method replaces the caller's key with the result
 * of KeyHelper.MakePublicKey. That result is computed over the key concatenated with a session or
 * device identifier and a date, and is then forwarded unchanged with the other arguments. The
 * batch call also makes sure the activities share one path id before sending.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CyleRex
{
    public class IFSCommerceClient : ClientBase<IIFSServicesCommerceClient>, IIFSServicesCommerceClient, IIFSServicesCommerceHost
    {

		#region Constructors
        /// <summary>
        /// With no arguments, ClientBase takes its endpoint from configuration for the contract
        /// type.
        /// </summary>
        public IFSCommerceClient() { }

        public IFSCommerceClient(String endpointConfigurationName)
            : base(endpointConfigurationName) { }

        
        public IFSCommerceClient(String endpointConfigurationName, String remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        
        public IFSCommerceClient(String endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        
        public IFSCommerceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }
		#endregion

        #region Activities

        public Guid ActivityStartSession(String key, String deviceId, DateTime dateUTC, String username, String password, Guid? licenceId)
        {
            // The three parts are joined with no separator, and the DateTime is rendered in the
            // current culture's default format, so the hashed text depends on the machine's
            // culture.
            String s = String.Format("{0}{1}{2}", key, deviceId, dateUTC);
            key = KeyHelper.MakePublicKey(s);
            return Channel.ActivityStartSession(key, deviceId, dateUTC, username, password, licenceId);

        }

        public void ActivityLog(String key, Guid sessionId, NetActivity activity)
        {
            String s = String.Format("{0}{1}{2}", key, sessionId, activity.DateUTC);
            key = KeyHelper.MakePublicKey(s);
            Channel.ActivityLog(key, sessionId, activity);
        }

        /// <summary>
        /// A null or empty list throws at activities[0] before anything is sent, and only the first
        /// activity's date feeds the key.
        /// </summary>
        public void ActivityLogs(String key, Guid sessionId, List<NetActivity> activities)
        {
            String s = String.Format("{0}{1}{2}", key, sessionId, activities[0].DateUTC);
            key = KeyHelper.MakePublicKey(s);
            // Only the first item is checked: when it has no PathId, every item, including any
            // that already had one, is given the same new Guid, and the caller's objects are
            // changed in place.
            if (!activities[0].PathId.HasValue)
            {
                Guid pathId = Guid.NewGuid();
                foreach (var activity in activities)
                {
                    activity.PathId = pathId;
                }
            }
            Channel.ActivityLogs(key, sessionId, activities);
        }
        #endregion
    }
}
