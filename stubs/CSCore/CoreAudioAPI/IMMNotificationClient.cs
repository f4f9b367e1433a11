// Stands in for CSCore's IMMNotificationClient, the receiver of audio endpoint notifications.
using CSCore.Win32;

namespace CSCore.CoreAudioAPI
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState deviceState);

        void OnDeviceAdded(string deviceId);

        void OnDeviceRemoved(string deviceId);

        void OnDefaultDeviceChanged(DataFlow dataFlow, Role role, string deviceId);

        void OnPropertyValueChanged(string deviceId, PropertyKey key);
    }
}
