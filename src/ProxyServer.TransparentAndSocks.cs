/*
 * Accepts transparent and SOCKS client connections and passes each to ConnectRelayAsync with a
 * destination port. For SOCKS, HandleSocksClientAsync runs a version 4 or version 5 handshake in a
 * pooled buffer. It writes each reply by overwriting bytes of the request it has just read. A
 * short or malformed message ends the handshake without relaying. Each handler creates its own
 * cancellation source and passes both the source and its token onward.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class ProxyServer
{
    async Task RaiseAfterResponseAsync(SessionEventArgs session)
    {
        // Handlers run only when at least one is subscribed, and both dispatch and error reporting
        // go through RequestDispatcher with ErrorHandler.
        if (AfterResponse != null) await RequestDispatcher.InvokeAsync(AfterResponse, this, session, ErrorHandler!);
    }

    internal bool HasRequestQueue()
    {
        return requestQueue != null;
    }

    private Task HandleTransparentClientAsync(TransparentEndPoint endPoint, TcpClientConnection client)
    {
        CancellationTokenSource cancelSource = new CancellationTokenSource();
        CancellationToken cancelToken = cancelSource.Token;
        // Transparent clients have no handshake, so the endpoint's own port is used as the
        // destination port.
        return ConnectRelayAsync(endPoint, client, endPoint.Port, cancelSource, cancelToken);
    }

    async Task HandleSocksClientAsync(SocksEndPoint endPoint, TcpClientConnection client)
    {
        CancellationTokenSource cancelSource = new();
        CancellationToken cancelToken = cancelSource.Token;
        Stream stream = client.GetStream();
        byte[] buffer = GetBufferPool().GetBytes();
        int port = 0;
        try
        {
            int received = await stream.ReadAsync(buffer, 0, buffer.Length, cancelToken);
            // Three bytes is the shortest version 5 greeting: version, method count and one
            // method.
            if (received < 3) return;
            if (buffer[0] == 4)
            {
                // A version 4 connect needs at least 9 bytes: version, command 1, two port bytes,
                // four address bytes and a terminator. The port is big-endian, so bytes 0x01 and
                // 0xBB give 256 + 187 = 443.
                if (received < 9 || buffer[1] != 1) return;
                port = (buffer[2] << 8) + buffer[3];
                // The 8-byte reply keeps the request's port and address bytes and replaces only
                // the leading version byte with 0 and the status with 90.
                buffer[0] = 0;
                buffer[1] = 90;
                await stream.WriteAsync(buffer, 0, 8, cancelToken);
            }
            else if (buffer[0] == 5)
            {
                int methodCount = buffer[1];
                if (received < methodCount + 2) return;
                // The value 255 means no acceptable method. Method 0 is picked only when no
                // CredentialCheck is set, method 2 whenever it is offered, and the first
                // acceptable entry in the client's list wins.
                int chosenMethod = 255, methodIndex = 0;
                while (methodIndex < methodCount)
                {
                    int method = buffer[methodIndex + 2];
                    if (method == 0 && this.CredentialCheck == null)
                    {
                        chosenMethod = 0;
                        break;
                    }
                    if (method == 2)
                    {
                        chosenMethod = 2;
                        break;
                    }
                    methodIndex++;
                }
                buffer[1] = (byte)chosenMethod;
                await stream.WriteAsync(buffer, 0, 2, cancelToken);
                if (chosenMethod == 255) return;
                if (chosenMethod == 2)
                {
                    // The sub-negotiation layout is version 1, name length, name, password length
                    // and password.
                    received = await stream.ReadAsync(buffer, 0, buffer.Length, cancelToken);
                    if (received < 3 || buffer[0] != 1) return;
                    int userNameLength = buffer[1];
                    if (received < 3 + userNameLength) return;
                    string? userName = System.Text.Encoding.ASCII.GetString(buffer, 2, userNameLength);
                    int passwordLength = buffer[2 + userNameLength];
                    if (received < 3 + userNameLength + passwordLength) return;
                    string? password = System.Text.Encoding.ASCII.GetString(buffer, 3 + userNameLength, passwordLength);
                    bool authorized = true;
                    if (this.CredentialCheck != null)
                    {
                        authorized = await this.CredentialCheck(null, userName, password);
                    }
                    buffer[1] = authorized ? (byte)0 : (byte)1;
                    await stream.WriteAsync(buffer, 0, 2, cancelToken);
                    if (!authorized) return;
                    userName = null;
                    password = null;
                }
                received = await stream.ReadAsync(buffer, 0, buffer.Length, cancelToken);
                // Ten bytes is the smallest request, an IPv4 one, and command 1 is the only one
                // accepted.
                if (received < 10 || buffer[1] != 1) return;
                int portOffset;
                byte addressType = buffer[3];
                switch (addressType)
                {
                    case 1:
                        // For IPv4 the 4-byte header plus 4 address bytes puts the port at offset
                        // 8.
                        portOffset = 8;
                        break;
                    case 3:
                        // The name's length sits at offset 4, so the port follows the name; an
                        // 11-byte name puts it at offset 16.
                        portOffset = buffer[4] + 5;
                        var address = new ByteString(buffer.AsMemory(5, buffer[4]));
                        var domain = HeaderEncoding.ToText(address);
                        break;
                    case 4:
                        // Four header bytes plus 16 IPv6 address bytes put the port at offset 20.
                        portOffset = 20;
                        break;
                    default:
                        return;
                }
                if (received < portOffset + 2) return;
                port = (buffer[portOffset] << 8) + buffer[portOffset + 1];
                buffer[1] = 0;
                // The reply echoes the whole request with byte 1 set to 0 for success.
                await stream.WriteAsync(buffer, 0, received, cancelToken);
            }
            else
            {
                return;
            }
        }
        finally
        {
            // The finally block returns the buffer to the pool on every exit, including early
            // returns and exceptions.
            GetBufferPool().SetBytes(buffer);
        }
        // This line is reached only after a completed handshake, because every rejection returns
        // before it.
        await ConnectRelayAsync(endPoint, client, port, cancelSource, cancelToken);
    }
}
