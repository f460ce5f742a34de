/*
 * gRPC client interceptor that adds four metadata entries to duplex streaming calls: the
 * configured key under k2, and a fresh random GUID under each of k1, k3 and k4 on every call.
 * Other call types fall through to the base Interceptor unchanged.
 */
using System;
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace Mivatix.Utility.Model.gRPC.Utilities
{
    public class AuthorizationHeaderInterceptor : Interceptor
    {
        string _key { get; set; }
        public AuthorizationHeaderInterceptor(string key)
        {
            _key = key;
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context, AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
        {
            var headers = new Metadata();
            headers.Add(new Metadata.Entry("k1", System.Guid.NewGuid().ToString()));
            headers.Add(new Metadata.Entry("k2", _key));
            headers.Add(new Metadata.Entry("k3", System.Guid.NewGuid().ToString()));
            headers.Add(new Metadata.Entry("k4", System.Guid.NewGuid().ToString()));
            // WithHeaders replaces the options' headers, so the call carries these four entries in
            // place of any metadata set on the original options.
            var context2 = new ClientInterceptorContext<TRequest, TResponse>(
                context.Method,
                context.Host,
                context.Options.WithHeaders(headers));
            return base.AsyncDuplexStreamingCall(context2, continuation);
        }
    }
}
