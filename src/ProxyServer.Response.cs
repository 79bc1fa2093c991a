using System;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable

public sealed partial class ProxyServer : IDisposable
{
    /// <summary>
    /// Finishes one exchange: reads the response head, then either hands the exchange to the
    /// request's own follow-up path or writes the response back to the client.
    /// </summary>
    private async Task HandleResponseAsync(SessionEventArgs session)
    {
        CancellationToken cancellationToken = session.cancellationSource.Token;
        await session.GetExchange().ReceiveResponseAsync(cancellationToken);
        // A 100 status is only an interim reply, so the request is sent on and the next head read
        // in its place; only one such reply is skipped.
        if (session.GetExchange().GetResponse().StatusCode == 100)
        {
            await session.ClearResponseAsync(cancellationToken);
            await session.GetExchange().ReceiveResponseAsync(cancellationToken);
        }

        // This timestamp is set after any interim reply is passed, so it marks the arrival of the
        // final response.
        session.GetTimeLine()[StringTable.las(928523656)] = DateTime.UtcNow;
        HttpResponse response = session.GetExchange().GetResponse();
        session.SetReRequest(false);
        if (session.IsWinAuthEnabled())
        {
            if (response.StatusCode == 401)
            {
                await HandleUnauthorizedAsync(session);
            }
            else
            {
                WindowsAuthenticator.Invalidate(session.GetExchange().GetEntries());
            }
        }

        response.CacheHeaderState();
        if (!response.IsTransferred())
        {
            await RaiseBeforeResponseAsync(session);
        }

        // The response is read again because the calls above can replace it.
        response = session.GetExchange().GetResponse();
        HttpClientStream clientStream = session.GetClientStream();
        if (response.IsTransferred())
        {
            await clientStream.WriteResponseAsync(response, cancellationToken);
            if (session.GetExchange().HasConnection() && !session.GetExchange().CloseServerConnection)
            {
                await session.SyphonOutBodyAsync(false, cancellationToken);
            }

            // This path ends here, so the completion timestamp at the end is never written for it.
            return;
        }

        if (session.IsReRequest())
        {
            if (session.GetExchange().HasConnection())
            {
                await GetConnectionFactory().ReleaseAsync(session.GetExchange().GetConnection(), false);
            }

            await session.ClearResponseAsync(cancellationToken);
            RetryResult result = await HandleSessionRequestAsync(session, null, session.GetClientConnection().GetNegotiatedProtocol(), cancellationToken, session.cancellationSource);
            if (result.GetLatestConnection() != null)
            {
                session.GetExchange().SetConnection(result.GetLatestConnection());
            }

            return;
        }

        response.SetTransferred(true);
        if (!session.IsTransparent() && !session.IsSocks())
        {
            response.Headers().MoveValue();
        }

        await clientStream.WriteResponseAsync(response, cancellationToken);
        if (response.GetCachedHasContent())
        {
            if (response.IsBodySent())
            {
                await session.SyphonOutBodyAsync(false, cancellationToken);
            }
            else
            {
                HttpServerStream serverStream = session.GetExchange().GetConnection().GetStream();
                await serverStream.CopyBodyAsync(response, false, clientStream, ReconnectMode.None, false, session, cancellationToken);
            }

            response.SetBodyReceived(true);
        }

        // Written last, after the body has been forwarded or reconnect handling is done.
        session.GetTimeLine()[StringTable.las(928523664)] = DateTime.UtcNow;
    }
}
