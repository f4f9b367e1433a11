// Stands in for CSCore's MediaFoundationException, the error of its Media Foundation decoders.
using System;

namespace CSCore.MediaFoundation
{
    public class MediaFoundationException : Exception
    {
    }
}
