/*
 * Execute takes a request and a handler for its result and returns an operation handle that can be
 * cancelled and queried; response body types fill themselves from raw bytes.
 */
namespace WelbeBex.Xplat
{
    using System;

    public interface IHTTPExecutor
    {
        string UserAgent { get; }
        IHTTPOperation Execute(HTTPRequest request, Action<HTTPExecutorResult> resultHandler);
    }

    public interface IHTTPOperation
    {
        void Cancel();
        bool IsCancelled { get; }
    }

    public interface IHTTPResponseBodyType
    {
        void Deserialize(byte[] bytes);
    }
}
