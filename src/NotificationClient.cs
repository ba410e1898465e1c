using System;
using System.Reflection;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using log4net;

namespace NotificationThread
{
    /// <summary>
    /// Receives Windows' endpoint notifications and hands them to the handlers, on the notifying
    /// thread. Added and removed endpoints are reported as state changes to Active and NotPresent.
    /// An unset handler is skipped.
    /// </summary>
    public class NotificationClient : IMMNotificationClient
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region handlers
        /// <summary>
        /// Called with the flow, the role and the id of the new default endpoint.
        /// </summary>
        public Action<DataFlow, Role, string> ChangedEndPoint { get; set; }

        /// <summary>
        /// Called with the endpoint id and its new state.
        /// </summary>
        public Action<string, DeviceState> StateChanged { get; set; }
        #endregion handlers

        #region IMMNotificationClient
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            log.Debug("State of " + deviceId + " changed to " + newState);
            RaiseStateChanged(deviceId, newState);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            log.Debug("Device added: " + pwstrDeviceId);
            RaiseStateChanged(pwstrDeviceId, DeviceState.Active);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            log.Debug("Device removed: " + deviceId);
            RaiseStateChanged(deviceId, DeviceState.NotPresent);
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            log.Debug("Default " + flow + " device for " + role + " changed to " + defaultDeviceId);
            Action<DataFlow, Role, string> handler = ChangedEndPoint;
            if (handler != null)
            {
                handler(flow, role, defaultDeviceId);
            }
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
        #endregion IMMNotificationClient

        private void RaiseStateChanged(string deviceId, DeviceState state)
        {
            Action<string, DeviceState> handler = StateChanged;
            if (handler != null)
            {
                handler(deviceId, state);
            }
        }
    }
}
