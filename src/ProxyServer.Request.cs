using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class ProxyServer : IDisposable
{
    private sealed partial class ConnectionAttempt
    {
        /// <summary>
        /// Reuses the owner's settings for this connection; the false argument and Protocol,
        /// NoCache and Token pass through unchanged.
        /// </summary>
        internal Task<TcpServerConnection> Connect()
        {
            return Owner.GetConnectionFactory().GetServerConnectionAsync(Owner, Session, false, Protocol, NoCache, Token);
        }

        internal async Task<bool> ProcessResponseAsync(TcpServerConnection connection)
        {
            Session.GetExchange().SetConnection(connection);
            // The timestamp is written before branching, so both outcomes below see it recorded.
            Session.GetTimeLine()[StringTable.GetString(928524091)] = DateTime.UtcNow;
            // When IsWebSocketUpgrade() holds, the response is handed to HandleWebSocketAsync and false tells the
            // caller not to continue; otherwise HandleSessionRequestAsync runs and true is returned.
            if (Session.GetExchange().GetRequest().IsWebSocketUpgrade())
            {
                // The CONNECT request is optional, so it is only signalled when present.
                if (Session.GetExchange().ConnectRequest != null)
                {
                    Session.GetExchange().ConnectRequest.SetTunnelKind(TunnelKind.WebSocket);
                }
                await Owner.HandleWebSocketAsync(Session, Session.GetClientStream(), connection, TokenSource, Token);
                return false;
            }
            await Owner.HandleSessionRequestAsync(Session);
            return true;
        }
    }

    private sealed class PrefixMatcher
    {
        public HttpHeader Source;

        internal bool MatchesPrefix(string prefix)
        {
            return Source.Value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Hand-written async state machine: State -1 means not started, 0 means waiting on SendAsync,
    /// -2 means finished.
    /// </summary>
    private sealed class SendStateMachine : IAsyncStateMachine
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public SessionEventArgs Session;
        public ProxyServer Server;
        private Task running;

        void IAsyncStateMachine.MoveNext()
        {
            // On the first call SendAsync is started; if it is still pending, MoveNext returns and
            // is re-entered by the builder when it completes.
            if (State == -1)
            {
                running = SendAsync();
                TaskAwaiter pending = running.GetAwaiter();
                if (!pending.IsCompleted)
                {
                    State = 0;
                    SendStateMachine machine = this;
                    Builder.AwaitUnsafeOnCompleted(ref pending, ref machine);
                    return;
                }
            }
            // Reached either directly after a synchronous finish or on resumption with State 0;
            // both read the same stored task.
            TaskAwaiter awaiter = running.GetAwaiter();
            State = -2;
            try
            {
                awaiter.GetResult();
            }
            catch (Exception ex)
            {
                // Failures from SendAsync go to the builder's task instead of escaping MoveNext.
                Builder.SetException(ex);
                return;
            }
            Builder.SetResult();
        }

        private async Task SendAsync()
        {
            CancellationToken token = Session.cancellationSource.Token;
            HttpRequest request = Session.GetExchange().GetRequest();
            // The body is built before SendRequestAsync runs, so it reflects the content as it stood before
            // that call.
            byte[] body = request.BuildBody();
            await Session.GetExchange().SendRequestAsync(Server.IsContinueEnabled(), Session.IsTransparent(), token);
            // The status line and headers are written only when IsExpectationSucceeded() holds, and always before any
            // body bytes.
            if (request.IsExpectationSucceeded())
            {
                HttpClientStream clientStream = Session.GetClientStream();
                HttpResponse response = Session.GetExchange().GetResponse();
                RecordWriter writer = new RecordWriter();
                writer.WriteStatusLine(response.GetHttpVersion(), response.StatusCode, response.GetStatusDescription());
                writer.WriteHeaders(response.Headers(), true, null, null);
                await clientStream.WriteHeadersAsync(writer, token);
                await Session.ClearResponseAsync(token);
            }
            if (request.HasContent())
            {
                if (request.IsBodyRead())
                {
                    await Session.GetExchange().GetConnection().GetStream().WriteBodyAsync(body, request.IsChunked(), token);
                }
                else if (!request.IsExpectationFailed())
                {
                    await Session.CopyRequestBodyAsync(Session.GetExchange().GetConnection().GetStream(), default(ReconnectMode), token);
                }
            }
            // Recorded after all writes have been awaited, so it marks when sending finished
            // rather than when it started.
            Session.GetTimeLine()[StringTable.GetString(928523771)] = DateTime.UtcNow;
            await Server.HandleResponseAsync(Session);
        }

        /// <summary>
        /// Empty because this machine is a class; the builder already holds it by reference.
        /// </summary>
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }
}
