// Stands in for CSCore's PropertyKey, which names a changed device property in IMMNotificationClient.
namespace CSCore.Win32
{
    public struct PropertyKey
    {
    }
}
