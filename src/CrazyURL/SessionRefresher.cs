using System;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable

namespace CrazyURL;

public sealed partial class SessionRefresher : IDisposable
{
    /// <summary>
    /// Finishes one exchange: reads the response head, then either hands the exchange to the
    /// request's own follow-up path or writes the response back to the client.
    /// </summary>
    private async Task HandleResponseAsync(ConnectionRequest request)
    {
        CancellationToken cancellationToken = request.itx.Token;
        await request.iuz().aczh(cancellationToken);
        // A 100 status is only an interim reply, so the request is sent on and the next head read
        // in its place; only one such reply is skipped.
        if (request.iuz().acza().StatusCode == 100)
        {
            await request.juw(cancellationToken);
            await request.iuz().aczh(cancellationToken);
        }

        // This timestamp is set after any interim reply is passed, so it marks the arrival of the
        // final response.
        request.iuq()[StringTable.las(928523656)] = DateTime.UtcNow;
        HeaderStore headers = request.iuz().acza();
        request.jup(false);
        if (request.iut())
        {
            if (headers.StatusCode == 401)
            {
                await gse(request);
            }
            else
            {
                Logger2.imx(request.iuz().acyt());
            }
        }

        headers.fmu();
        if (!headers.fmk())
        {
            await gwy(request);
        }

        // The headers are read again because the calls above can replace the response.
        headers = request.iuz().acza();
        ProxyCredentials credentials = request.iun();
        if (headers.fmk())
        {
            await credentials.aacr(headers, cancellationToken);
            if (request.iuz().acyq() && !request.iuz().acyr())
            {
                await request.jva(false, cancellationToken);
            }

            // This path ends here, so the completion timestamp at the end is never written for it.
            return;
        }

        if (request.juo())
        {
            if (request.iuz().acyq())
            {
                await gsg().acqo(request.iuz().acyp(), false);
            }

            await request.juw(cancellationToken);
            ApiResult result = await gwr(request, null, request.ium().wot(), cancellationToken, request.itx);
            if (result.lff() != null)
            {
                request.iuz().aczf(result.lff());
            }

            return;
        }

        headers.fml(true);
        if (!request.ivh() && !request.ivi())
        {
            headers.fly().xvz();
        }

        await credentials.aacr(headers, cancellationToken);
        if (headers.flm())
        {
            if (headers.fmp())
            {
                await request.jva(false, cancellationToken);
            }
            else
            {
                RequestHandler handler = request.iuz().acyp().iof();
                await handler.rAhVqbXH9KquZ4U8ulqtHtxJK9jbUW(headers, false, credentials, ReconnectMode.None, false, request, cancellationToken);
            }

            headers.fmo(true);
        }

        // Written last, after the body has been forwarded or reconnect handling is done.
        request.iuq()[StringTable.las(928523664)] = DateTime.UtcNow;
    }
}
