// Stands in for HockeyApp's HockeyApp namespace, which BPMListController imports and uses nothing from.
namespace HockeyApp
{
    internal static class Namespace
    {
    }
}
