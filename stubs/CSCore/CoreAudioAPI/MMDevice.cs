// Stands in for CSCore's MMDevice, an audio endpoint device.
namespace CSCore.CoreAudioAPI
{
    public class MMDevice
    {
        internal MMDevice(AudioEndpoint endpoint)
        {
            Endpoint = endpoint;
        }

        internal AudioEndpoint Endpoint { get; }

        public string DeviceID => Endpoint.ID;

        public string FriendlyName => Endpoint.FriendlyName;

        public DeviceState DeviceState => Endpoint.State;
    }
}
