/*
 * Enums for task priority (Background 0 rising to High 4), HTTP verbs and SSL/TLS protocol
 * versions.
 */
namespace WelbeBex.Xplat
{
    public enum AsyncTaskPriority : short { High = 4, System = 3, Default = 2, Low = 1, Background = 0 }

    public enum HTTPMethod { GET, POST, PUT, PATCH, DELETE }

    public enum HTTPSProtocol { SSLv3, TLSv1_0, TLSv1_1, TLSv1_2 }
}
