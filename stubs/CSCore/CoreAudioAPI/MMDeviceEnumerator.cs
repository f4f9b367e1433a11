// Stands in for CSCore's MMDeviceEnumerator over the one silent output endpoint.
using System;
using System.Collections.Generic;

namespace CSCore.CoreAudioAPI
{
    public class MMDeviceEnumerator
    {
        public IEnumerable<MMDevice> EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            var endpoint = AudioEndpoint.Default;
            if ((endpoint.State & stateMask) != 0)
            {
                yield return new MMDevice(endpoint);
            }
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            if (AudioEndpoint.Default.State != DeviceState.Active)
            {
                throw new InvalidOperationException("No active audio endpoint.");
            }
            return new MMDevice(AudioEndpoint.Default);
        }

        /// <summary>
        /// The endpoint is never added, removed or changed, so the client is never called.
        /// </summary>
        public void RegisterEndpointNotificationCallback(IMMNotificationClient notificationClient)
        {
            if (notificationClient == null) throw new ArgumentNullException(nameof(notificationClient));
        }
    }
}
