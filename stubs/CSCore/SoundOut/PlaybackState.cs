// Stands in for CSCore's PlaybackState, StreamRoutingOptions and PlaybackStoppedEventArgs.
using System;

namespace CSCore.SoundOut
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused,
    }

    public enum StreamRoutingOptions
    {
        Disabled = 0,
    }

    public class PlaybackStoppedEventArgs : EventArgs
    {
    }
}
