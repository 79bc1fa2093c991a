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
    private async Task HandleResponseAsync(SessionEventArgs request)
    {
        CancellationToken cancellationToken = request.cancellationSource.Token;
        await request.GetExchange().ReceiveResponseAsync(cancellationToken);
        // A 100 status is only an interim reply, so the request is sent on and the next head read
        // in its place; only one such reply is skipped.
        if (request.GetExchange().GetResponse().StatusCode == 100)
        {
            await request.ClearResponseAsync(cancellationToken);
            await request.GetExchange().ReceiveResponseAsync(cancellationToken);
        }

        // This timestamp is set after any interim reply is passed, so it marks the arrival of the
        // final response.
        request.GetTimeLine()[StringTable.las(928523656)] = DateTime.UtcNow;
        HttpResponse headers = request.GetExchange().GetResponse();
        request.SetReRequest(false);
        if (request.IsWinAuthEnabled())
        {
            if (headers.StatusCode == 401)
            {
                await HandleUnauthorizedAsync(request);
            }
            else
            {
                WindowsAuthenticator.Invalidate(request.GetExchange().GetEntries());
            }
        }

        headers.Refresh();
        if (!headers.IsTransferred())
        {
            await RaiseBeforeResponseAsync(request);
        }

        // The headers are read again because the calls above can replace the response.
        headers = request.GetExchange().GetResponse();
        HttpClientStream credentials = request.GetClientStream();
        if (headers.IsTransferred())
        {
            await credentials.WriteResponseAsync(headers, cancellationToken);
            if (request.GetExchange().HasConnection() && !request.GetExchange().CloseServerConnection)
            {
                await request.SyphonOutBodyAsync(false, cancellationToken);
            }

            // This path ends here, so the completion timestamp at the end is never written for it.
            return;
        }

        if (request.IsReRequest())
        {
            if (request.GetExchange().HasConnection())
            {
                await GetConnectionFactory().ReleaseAsync(request.GetExchange().GetConnection(), false);
            }

            await request.ClearResponseAsync(cancellationToken);
            RetryResult result = await HandleSessionRequestAsync(request, null, request.GetClientConnection().GetNegotiatedProtocol(), cancellationToken, request.cancellationSource);
            if (result.GetLatestConnection() != null)
            {
                request.GetExchange().SetConnection(result.GetLatestConnection());
            }

            return;
        }

        headers.SetTransferred(true);
        if (!request.IsTransparent() && !request.IsSocks())
        {
            headers.Headers().MoveValue();
        }

        await credentials.WriteResponseAsync(headers, cancellationToken);
        if (headers.IsCompleted())
        {
            if (headers.IsSynced())
            {
                await request.SyphonOutBodyAsync(false, cancellationToken);
            }
            else
            {
                HttpServerStream handler = request.GetExchange().GetConnection().GetStream();
                await handler.CopyBodyAsync(headers, false, credentials, ReconnectMode.None, false, request, cancellationToken);
            }

            headers.SetCloned(true);
        }

        // Written last, after the body has been forwarded or reconnect handling is done.
        request.GetTimeLine()[StringTable.las(928523664)] = DateTime.UtcNow;
    }
}
