// Stands in for CSCore's DataFlow, Role and DeviceState enumerations.
using System;

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow
    {
        Render = 0,
    }

    public enum Role
    {
        Multimedia = 1,
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
    }
}
