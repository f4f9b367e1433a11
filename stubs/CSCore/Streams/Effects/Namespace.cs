// Stands in for CSCore's CSCore.Streams.Effects namespace, which CSCorePlayer imports and uses nothing from.
namespace CSCore.Streams.Effects
{
    internal static class Namespace
    {
    }
}
