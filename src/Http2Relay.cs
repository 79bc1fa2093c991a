/*
 * Relays HTTP/2 frames between two connected streams in both directions, parsing each frame so
 * that requests and responses can be rebuilt, inspected and re-encoded on the way through.
 * RunPumpAsync starts one ProcessingFrameAsync loop per direction; the loop reading stream A marks
 * its traffic as requests and the one reading stream B marks its traffic as responses. Both loops
 * share one dictionary from stream id to session, and two FrameSizeLimits objects that each loop
 * reads as its own limits and writes as the other's. HEADERS frames are always decoded and
 * re-encoded through WriteHeadersFrameAsync, while DATA and other frames are either forwarded
 * unchanged or buffered and sent whole by WriteMessageAsync once the stream ends. When either loop
 * stops, the shared token is cancelled and both loops are awaited.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Static holder for the relay loop, its frame writers and the two nested helper types; it keeps no
/// state between calls to RunPumpAsync.
/// </summary>
internal static class Http2Relay
{
    #region Private Members

    /// <summary>
    /// Bytes of the HTTP/2 client connection preface, as defined by the HTTP/2 standard.
    /// </summary>
    public static readonly byte[] AsciiPreamble = Encoding.ASCII.GetBytes("PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n");
    #endregion

    #region Public Methods

    /// <summary>
    /// Runs both directions at once and returns only after both have finished; an exception from
    /// either loop surfaces from the final WhenAll.
    /// </summary>
    internal static async Task RunPumpAsync(
    Stream appStreamA,
    Stream appStreamB,
    Func<SessionEventArgs> getSession,
    Func<SessionEventArgs, Task> localTunnelBHandler,
    Func<SessionEventArgs, Task> localTunnelAHandler,
    CancellationTokenSource cts,
    Guid guid,
    ErrorCallback tunnelingHandler)
    {
        // limitsA governs frames read from A and is filled from SETTINGS read from B; limitsB is
        // the reverse.
        FrameSizeLimits limitsA = new FrameSizeLimits();
        FrameSizeLimits limitsB = new FrameSizeLimits();

        // Shared by both loops, so a session created when HEADERS arrive from one side is found
        // again when the matching frames arrive from the other.
        ConcurrentDictionary<int, SessionEventArgs> streamIdClientSessions = new();

        // The A-side loop passes true as isLocalInitiative, so its frames are treated as requests
        // and localTunnelBHandler is called once their headers are complete.
        Task processingTaskTunnelA = ProcessingFrameAsync(appStreamA, appStreamB, limitsA, limitsB, getSession, streamIdClientSessions, localTunnelBHandler, guid, true, cts.Token, tunnelingHandler);
        Task processingTaskTunnelB = ProcessingFrameAsync(appStreamB, appStreamA, limitsB, limitsA, getSession, streamIdClientSessions, localTunnelAHandler, guid, false, cts.Token, tunnelingHandler);

        // The first loop to end, whether from end of input, a fatal reset or an exception, decides
        // when the other is stopped.
        await Task.WhenAny(processingTaskTunnelA, processingTaskTunnelB);

        // Cancelling stops the other loop's pending read, or makes it leave after its current
        // frame.
        cts.Cancel();

        // Awaits both so neither loop outlives the call, and rethrows any exception either one
        // raised.
        await Task.WhenAll(new[] { processingTaskTunnelA, processingTaskTunnelB });
    }

    /// <summary>
    /// Reads one frame at a time from fromStream and either forwards it to toStream, re-encodes it
    /// or holds it back while a body is buffered; it returns on end of input, a short read, a
    /// connection-level reset or cancellation, and throws on a frame that is too large or a bad
    /// SETTINGS payload.
    /// </summary>
    private static async Task ProcessingFrameAsync(
    Stream fromStream,
    Stream toStream,
    FrameSizeLimits localLimits,
    FrameSizeLimits peerLimits,
    Func<SessionEventArgs> getSession,
    ConcurrentDictionary<int, SessionEventArgs> streamIdClientSessions,
    Func<SessionEventArgs, Task> tunnelHandlerWhenHasHeaders,
    Guid guid,
    bool isLocalInitiative,
    CancellationToken cancellationToken,
    ErrorCallback tunnelingHandler)
    {
        // Size of the header table the current decoder was built with; zero forces a decoder to be
        // built on the first HEADERS frame.
        int decoderTableSize = 0;
        ByteBufferPool hpackDecoder = null;
        // Reused for every frame this loop writes; StreamId is set only from the frame just read,
        // so re-encoded headers and data go out on that frame's stream id.
        FrameHeaderWriter frameHeaderWriter = new FrameHeaderWriter();
        // The fixed 9-byte HTTP/2 frame header, reused for both reading and writing.
        byte[] frameHeader = new byte[9];
        byte[] buffer = null;

        while (true)
        {
            SessionEventArgs matchTarget = null;

            // Fewer than 9 bytes means the stream ended mid-header or was closed, and the loop
            // stops.
            int readFrameResult = await ReadFullyAsync(fromStream, frameHeader, 0, 9, cancellationToken);
            if (readFrameResult != 9)
            {
                break;
            }

            // 24-bit big-endian payload length followed by type, flags and a 31-bit stream id with
            // the reserved top bit masked off; for example bytes 00 00 0C 01 04 00 00 00 03 give
            // length 12, type 1, flags 0x04 and stream 3.
            int readSize = (frameHeader[0] << 16) + (frameHeader[1] << 8) + frameHeader[2];
            FrameKind readFrameType = (FrameKind)frameHeader[3];
            FrameFlags readFrameFlags = (FrameFlags)frameHeader[4];
            int frameId = ((frameHeader[5] & 0x7F) << 24) + (frameHeader[6] << 16) + (frameHeader[7] << 8) + frameHeader[8];

            frameHeaderWriter.Length = readSize;
            frameHeaderWriter.Type = readFrameType;
            frameHeaderWriter.Flags = readFrameFlags;
            frameHeaderWriter.StreamId = frameId;

            // The payload buffer only grows, to the current maximum frame size for this side, and
            // is also reused as the chunk buffer when a whole message is written out.
            if (buffer == null || buffer.Length < localLimits.GetLargeBufferSize())
                buffer = new byte[localLimits.GetLargeBufferSize()];

            // Checked before reading so the payload can never overrun the buffer.
            if (readSize > localLimits.GetLargeBufferSize())
                throw new ProxyHttpException("Frame size exceeds maximum: " + readSize.ToString(), null, null);

            // A zero-length payload reads nothing and returns 0, which equals readSize, so empty
            // frames pass this check.
            readFrameResult = await ReadFullyAsync(fromStream, buffer, 0, readSize, cancellationToken);
            if (readFrameResult != readSize)
            {
                break;
            }

            // Every frame is forwarded unchanged unless a branch below clears this flag.
            bool forwardFrame = true;
            bool endStream = false;
            BufferedContent content = null;

            // Frames that carry a stream's content look up the session already tied to their
            // stream id.
            if (readFrameType == FrameKind.Data || readFrameType == FrameKind.Headers || readFrameType == FrameKind.PushPromise)
            {
                if (streamIdClientSessions.TryGetValue(frameId, out matchTarget) == false)
                {
                    // A PUSH_PROMISE read from the A side on a stream with no session is rejected.
                    if (readFrameType == FrameKind.PushPromise & isLocalInitiative)
                        throw new ProxyHttpException(StringTable.Decode(928527397), null, matchTarget);
                }
            }

            // DATA on a stream with no session skips this block and is forwarded unchanged.
            if (readFrameType == FrameKind.Data && matchTarget != null)
            {
                // The length passed to the session is the whole payload, including any pad-length
                // byte and padding.
                if (isLocalInitiative)
                {
                    matchTarget.OnRequestData(buffer, 0, readFrameResult);
                }
                else
                {
                    matchTarget.OnResponseData(buffer, 0, readFrameResult);
                }

                content = isLocalInitiative ? matchTarget.GetExchange().GetRequest() : matchTarget.GetExchange().GetResponse();

                bool isPadded = (readFrameFlags & FrameFlags.Padded) != 0;
                bool dataEndStream = (readFrameFlags & FrameFlags.EndStream) != 0;
                if (dataEndStream)
                    endStream = true;

                // isReady is set when this message's headers were held back, so its DATA frames
                // are held back too and the body is sent later by WriteMessageAsync.
                if (content.isReady)
                    forwardFrame = false;

                // Payload bytes are copied into the message's buffer only while a writeCompletion
                // is set on it.
                if (content.writeCompletion != null)
                {
                    MemoryStream dataBuffer = content.buffer;
                    int processedSize = 0;
                    int dataLength = readSize;
                    // With the Padded flag the first byte is the pad length; for readSize 100 and
                    // a pad length of 10, 89 bytes are kept starting at offset 1.
                    if (isPadded)
                    {
                        processedSize += 1;
                        dataLength -= 1;
                        dataLength -= buffer[0];
                    }
                    dataBuffer.Write(buffer, processedSize, dataLength);
                }
            }
            else if (readFrameType == FrameKind.Headers || readFrameType == FrameKind.PushPromise)
            {
                bool

                    endHeaders = (readFrameFlags & FrameFlags.EndHeaders) != 0,
                    isPadded = (readFrameFlags & FrameFlags.Padded) != 0,
                    hasPriority = (readFrameFlags & FrameFlags.Priority) != 0,
                    localEndStream = (readFrameFlags & FrameFlags.EndStream) != 0;
                if (localEndStream)
                    endStream = true;

                // Offset into the payload where the header block begins, moved past the pad-length
                // byte and then past the promised stream id or the five priority bytes.
                int processedSize = 0;

                if (isPadded)
                {
                    processedSize = 1;
                }

                // PUSH_PROMISE carries the promised stream id after the optional pad-length byte;
                // its top bit is not masked here.
                if (readFrameType == FrameKind.PushPromise)
                {
                    //Push promise.
                    int promiseId = (buffer[processedSize++] << 24) + (buffer[processedSize++] << 16) + (buffer[processedSize++] << 8) + buffer[processedSize++];
                    // If neither id is known yet, one new session is made, marked as pushed and
                    // registered under both the carrying and the promised stream id, so later
                    // frames on either id reach it.
                    if (streamIdClientSessions.TryGetValue(frameId, out matchTarget) == false)
                    {
                        matchTarget = getSession();
                        matchTarget.SetPushed(true);
                        streamIdClientSessions.TryAdd(frameId, matchTarget);
                        streamIdClientSessions.TryAdd(promiseId, matchTarget);
                    }
                    Debug.WriteLine(StringTable.Decode(928527571) + frameId.ToString() + StringTable.Decode(928724042) + promiseId.ToString() + StringTable.Decode(928527612) + guid.ToString());

                    content = matchTarget.GetExchange().GetRequest();
                }
                else
                {
                    // HEADERS on a new stream id creates and registers a session; a second HEADERS
                    // frame on the same id reuses it.
                    if (streamIdClientSessions.TryGetValue(frameId, out matchTarget) == false)
                    {
                        matchTarget = getSession();
                        streamIdClientSessions.TryAdd(frameId, matchTarget);
                    }

                    content = isLocalInitiative ? matchTarget.GetExchange().GetRequest() : matchTarget.GetExchange().GetResponse();
                    if (hasPriority == true)
                    {
                        // The five bytes are packed big-endian into knownLength;
                        // WriteHeadersFrameAsync writes the same five bytes back in the same order
                        // before the header block, so they pass through unchanged.
                        long knownLength = ((long)buffer[processedSize++] << 32) + ((long)buffer[processedSize++] << 24) + (buffer[processedSize++] << 16) + (buffer[processedSize++] << 8) + buffer[processedSize++];
                        content.knownLength = knownLength;
                    }
                }

                // For readSize 20, Padded with pad length 3 and no priority, processedSize is 1
                // and the header block is 20 - 1 - 3 = 16 bytes.
                int headerBlockLength = readSize - processedSize;
                if (isPadded)
                {
                    headerBlockLength -= buffer[0];
                }

                // Ordinary headers, and any pseudo-header not recognised by PseudoHeaders, are
                // added to the request when reading from A and to the response when reading from
                // B.
                PseudoHeaders pseudoHeaders = new PseudoHeaders((name, value) =>
                {
                    NamedItemCollection headers = isLocalInitiative ? matchTarget.GetExchange().GetRequest().Headers() : matchTarget.GetExchange().GetResponse().Headers();
                    headers.Add(new HttpHeader(name, value));
                });

                try
                {
                    // The decoder is rebuilt only when the allowed table size has grown, so an
                    // unchanged or smaller setting keeps the existing decoder.
                    if (hpackDecoder == null || decoderTableSize < localLimits.GetBufferSize())
                    {
                        decoderTableSize = localLimits.GetBufferSize();
                        hpackDecoder = new ByteBufferPool(8192, decoderTableSize);
                    }

                    // Decode reports each decoded header to pseudoHeaders.OnHeader, which keeps
                    // the pseudo-header values and passes the rest to the callback above.
                    hpackDecoder.Decode(new BinaryReader(new MemoryStream(buffer, processedSize, headerBlockLength)), pseudoHeaders);
                    hpackDecoder.Complete();

                    HttpRequest httpRequest = content as HttpRequest;
                    if (httpRequest != null)
                    {
                        ByteString method = pseudoHeaders.GetMethodValue();
                        ByteString path = pseudoHeaders.GetPathValue();
                        // A request with an empty method or path is rejected; the exception is
                        // caught below and reported like any decode failure.
                        if (method.GetLength() == 0 || path.GetLength() == 0)
                            throw new Exception(StringTable.Decode(928527501));

                        httpRequest.SetHttpVersion(HttpVersion.Version20);
                        httpRequest.SetMethod(HeaderEncoding.ToText(method));
                        // Any scheme that is not exactly the HTTPS scheme, including a missing
                        // one, marks the request as not secure.
                        httpRequest.SetSecure(pseudoHeaders.GetProtocolName() == ProxyServer.HttpsScheme);
                        httpRequest.SetAuthority(pseudoHeaders.GetAuthorityValue());
                        httpRequest.SetPath(path);
                    }
                    else
                    {
                        HttpResponse httpResponse = (HttpResponse)content;
                        httpResponse.SetHttpVersion(HttpVersion.Version20);

                        string statusCodeString = HttpHeader.GetEncoding().GetString(pseudoHeaders.GetStatusValue().GetSpan());
                        // A missing or non-numeric status fails TryParse and leaves the status
                        // code at 0.
                        int.TryParse(statusCodeString, out int statusCode);
                        httpResponse.StatusCode = statusCode;
                        httpResponse.SetReasonPhrase(string.Empty);
                    }
                }
                catch (Exception exception)
                {
                    // Decode and validation failures are reported but do not stop the loop; the
                    // frame is still handled below with whatever was decoded.
                    tunnelingHandler?.Invoke(new ProxyHttpException("Tunneling do abort and exception throw.", exception, matchTarget));
                }

                // Headers that do not end in this frame are decoded but nothing is written or
                // handed to the handler yet.
                if (endHeaders)
                {
                    // The handler receives the session and can reach this completion through
                    // content.readCompletion while it runs.
                    TaskCompletionSource<bool> readCompletion = new TaskCompletionSource<bool>();
                    content.readCompletion = readCompletion;
                    Task readTask = tunnelHandlerWhenHasHeaders(matchTarget);
                    content.readTask = readTask;
                    // If the handler's task finishes first, the re-encoded headers go to the peer
                    // at once; otherwise the headers are held back and the whole message is
                    // written when the stream ends.
                    if (object.ReferenceEquals(readTask, await Task.WhenAny(readCompletion.Task, readTask)))
                    {
                        content.readCompletion = null;
                        readCompletion.SetResult(true);
                        await WriteHeadersFrameAsync(peerLimits, frameHeaderWriter, frameHeader, content, endStream, toStream, matchTarget.IsPushed());
                    }
                    else
                    {
                        content.isReady = true;
                    }
                    // Headers count as transferred whether they were written now or held back.
                    content.SetTransferred(true);
                }

                // HEADERS and PUSH_PROMISE frames are never forwarded as read, only as re-encoded
                // by WriteHeadersFrameAsync.
                forwardFrame = false;
            }
            else if (readFrameType == FrameKind.Settings)
            {
                // Each setting is exactly six bytes: a 16-bit id and a 32-bit value, both
                // big-endian.
                if ((readSize % 6) != 0)
                    throw new ProxyHttpException(StringTable.Decode(928527171), null, null);

                int settingsId, settingsValue;
                // The loop reads this frame's payload only; the ACK flag is not checked, and the
                // frame is still forwarded unchanged afterwards.
                for (int totalProcessedSize = 0; totalProcessedSize < readSize;)
                {
                    settingsId = (buffer[totalProcessedSize++] << 8) + buffer[totalProcessedSize++];
                    settingsValue = (buffer[totalProcessedSize++] << 24) + (buffer[totalProcessedSize++] << 16) + (buffer[totalProcessedSize++] << 8) + buffer[totalProcessedSize++];

                    // Setting 0x01 is the header table size and 0x05 the maximum frame size; both
                    // are stored in the limits the other loop reads with, and that this loop
                    // encodes outgoing headers with.
                    if (settingsId == 0x01)
                        peerLimits.SetBufferSize(settingsValue);
                    else if (settingsId == 0x05)
                    {
                        // 16384 to 16777215 is the range the HTTP/2 standard allows for the
                        // maximum frame size; other setting ids are ignored.
                        if (settingsValue < 16384 || settingsValue > 16777215)
                            throw new ProxyHttpException("Invalid max frame size: " + settingsValue.ToString(), null, null);
                        peerLimits.SetLargeBufferSize(settingsValue);
                    }
                }
            }

            // The first four payload bytes are the big-endian error code.
            if (readFrameType == FrameKind.RstStream)
            {
                int resetReason = (buffer[0] << 24) + (buffer[1] << 16) + (buffer[2] << 8) + buffer[3];
                // A reset on stream 0 ends this loop, which in turn makes RunPumpAsync cancel the
                // other one.
                if (frameId == 0)
                {
                    tunnelingHandler?.Invoke(new ProxyHttpException("Fatal reset, id: " + resetReason.ToString(), null, matchTarget));
                    break;
                }
                // Dropping the mapping means later frames on this id create a fresh session.
                streamIdClientSessions.TryRemove(frameId, out _);

                // Error code 0x8 is CANCEL in the HTTP/2 standard and is not reported; every other
                // code is.
                if (resetReason != 0x8)
                {
                    tunnelingHandler?.Invoke(new ProxyHttpException("Connection reset, id: " + resetReason.ToString(), null, matchTarget));
                }
            }

            // At end of stream a buffered message is completed and written out whole; content is
            // non-null here because endStream is only set in the DATA and HEADERS branches, both
            // of which assign it.
            if (endStream && content.writeCompletion != null)
            {
                // Bytes already set on the message are kept; only when none exist is the buffered
                // body used, decompressed first if a content encoding is recorded.
                if (!content.HasBytes())
                {
                    MemoryStream dataBuffer = content.buffer;
                    byte[] buffers = dataBuffer.ToArray();
                    if (content.ContentEncodingValue != null)
                    {
                        using (MemoryStream memoryStreamBuffer = new MemoryStream())
                        {
                            using (Stream decompressionStream = BodyDecompressor.Create(ContentEncodingNames.Resolve(content.ContentEncodingValue), new MemoryStream(buffers), true))
                            {
                                decompressionStream.CopyTo(memoryStreamBuffer);
                            }
                            buffers = memoryStreamBuffer.ToArray();
                        }
                    }

                    // Checked again after decompression, so bytes set in the meantime are not
                    // overwritten.
                    if (!content.HasBytes())
                        content.SetBytes(buffers);
                }

                content.SetBodyRead(true);
                content.SetBodyReceived(true);

                // writeCompletion is cleared before it is completed, so a later end of stream on
                // the same message does not pass the check above again.
                TaskCompletionSource<bool> writeCompletion = content.writeCompletion;
                content.writeCompletion = null;
                if (!writeCompletion.Task.IsCompleted)
                    writeCompletion.SetResult(true);
                content.buffer = null;

                // Waits for the handler before writing, so any change it makes to the message is
                // included in what is sent.
                if (content.readTask != null)
                {
                    await content.readTask;
                }

                // Sends the held-back message as one HEADERS frame followed by DATA frames sized
                // to this loop's buffer.
                await WriteMessageAsync(peerLimits, content, frameHeaderWriter, frameHeader, buffer, toStream);
            }

            // Stream ids are forgotten only when the B side ends them, so the response to a
            // request that ended from A still finds its session.
            if (!isLocalInitiative & endStream)
            {
                streamIdClientSessions.TryRemove(frameId, out _);
                Debug.WriteLine(StringTable.Decode(928527153) + guid.ToString() + StringTable.Decode(928527324) + isLocalInitiative.ToString() + StringTable.Decode(928527339) + frameId.ToString() + StringTable.Decode(928527354) + readFrameType.ToString());
            }

            // Anything still marked for forwarding, such as SETTINGS, RST_STREAM, PING or
            // unbuffered DATA, is written with its original header and payload.
            if (forwardFrame)
            {
                frameHeaderWriter.WriteTo(frameHeader);
                await toStream.WriteAsync(frameHeader, 0, frameHeader.Length);
                await toStream.WriteAsync(buffer, 0, readSize);
            }

            // Checked after each frame so a cancelled loop finishes the frame in hand before it
            // stops.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Encodes one complete header block, with pseudo-headers first and then every stored header,
    /// and writes it as a single frame with EndHeaders set, so no CONTINUATION frames are produced.
    /// </summary>
    private static async Task WriteHeadersFrameAsync(FrameSizeLimits limits, FrameHeaderWriter frameHeaderWriter, byte[] frameHeader, BufferedContent content, bool endStream, Stream toStream, bool isPush)
    {
        // A fresh encoder per call starts with an empty dynamic table sized from the given limits.
        HpackEncoder hpackEncoder = new HpackEncoder(limits.GetBufferSize());
        MemoryStream headerBlock = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(headerBlock);

        // These five bytes come from the priority field read in ProcessingFrameAsync and are
        // written back before the header block, matching the Priority flag set below.
        if (content.knownLength.HasValue)
        {
            long knownLength = content.knownLength.Value;
            writer.Write((byte)(knownLength >> 32));
            writer.Write((byte)(knownLength >> 24));
            writer.Write((byte)(knownLength >> 16));
            writer.Write((byte)(knownLength >> 8));
            writer.Write((byte)knownLength);
        }

        // Requests get method, authority, scheme and path taken from the request and its URI;
        // responses get only the status.
        HttpRequest httpRequest = content as HttpRequest;
        if (httpRequest != null)
        {
            Uri uri = httpRequest.GetUri();
            hpackEncoder.EncodeHeader(writer, HeaderNames.Method, HeaderEncoding.FromText(httpRequest.GetMethod()), false, HeaderFormat.Indexing.Incremental, true);
            hpackEncoder.EncodeHeader(writer, HeaderNames.Authority, HeaderEncoding.FromText(uri.Authority), false, HeaderFormat.Indexing.Incremental, true);
            hpackEncoder.EncodeHeader(writer, HeaderNames.Scheme, HeaderEncoding.FromText(uri.Scheme), false, HeaderFormat.Indexing.Incremental, true);
            // The path is written without indexing, unlike the other pseudo-headers.
            hpackEncoder.EncodeHeader(writer, HeaderNames.Path, httpRequest.GetPath(), false, HeaderFormat.Indexing.WithoutIndexing, false);
        }
        else
        {
            HttpResponse httpResponse = (HttpResponse)content;
            hpackEncoder.EncodeHeader(writer, HeaderNames.Status, HeaderEncoding.FromText(httpResponse.StatusCode.ToString()), false, HeaderFormat.Indexing.Incremental, true);
        }

        // Header order follows the stored collection, and each header is offered to the encoder's
        // dynamic table.
        foreach (HttpHeader header in content.Headers())
        {
            hpackEncoder.EncodeHeader(writer, header.GetName(), header.GetValue(), false, HeaderFormat.Indexing.Incremental, true);
        }

        byte[] responsesFrame = headerBlock.ToArray();

        frameHeaderWriter.Length = responsesFrame.Length;
        // Pushed sessions are sent as PUSH_PROMISE; the promised stream id is not written into the
        // payload here.
        frameHeaderWriter.Type = isPush ? FrameKind.PushPromise : FrameKind.Headers;
        // EndStream is added when the message has no more frames to follow, and Priority when the
        // five bytes were written above.
        FrameFlags flags = FrameFlags.EndHeaders;
        if (endStream)
            flags |= FrameFlags.EndStream;
        if (content.knownLength.HasValue)
            flags |= FrameFlags.Priority;
        frameHeaderWriter.Flags = flags;
        frameHeaderWriter.WriteTo(frameHeader);

        await toStream.WriteAsync(frameHeader, 0, frameHeader.Length);
        await toStream.WriteAsync(responsesFrame, 0, responsesFrame.Length);
    }

    /// <summary>
    /// chunk is the caller's read buffer, so DATA frames are no larger than the maximum frame size
    /// this loop reads with.
    /// </summary>
    private static async Task WriteMessageAsync(FrameSizeLimits limits, BufferedContent content, FrameHeaderWriter frameHeaderWriter, byte[] frameHeader, byte[] chunk, Stream toStream)
    {
        byte[] dataBytes = content.BuildBody();

        // Headers carry EndStream when there is no body to send, so the stream is closed by the
        // headers frame alone.
        await WriteHeadersFrameAsync(limits, frameHeaderWriter, frameHeader, content, !content.HasContent() || !content.IsBodyRead(), toStream, false);

        if (content.HasContent() && content.IsBodyRead())
        {
            int totalProcessedSize = 0;
            while (totalProcessedSize < dataBytes.Length)
            {
                // For a 40000-byte body and a 16384-byte chunk buffer this gives frames of 16384,
                // 16384 and 7232 bytes, and only the last carries EndStream.
                int chunkSize = Math.Min(chunk.Length, dataBytes.Length - totalProcessedSize);
                Buffer.BlockCopy(dataBytes, totalProcessedSize, chunk, 0, chunkSize);
                totalProcessedSize += chunkSize;

                frameHeaderWriter.Length = chunkSize;
                frameHeaderWriter.Type = FrameKind.Data;
                frameHeaderWriter.Flags = totalProcessedSize < dataBytes.Length ? FrameFlags.None : FrameFlags.EndStream;
                frameHeaderWriter.WriteTo(frameHeader);

                await toStream.WriteAsync(frameHeader, 0, frameHeader.Length);
                await toStream.WriteAsync(chunk, 0, chunkSize);
            }
        }
    }

    /// <summary>
    /// Keeps reading until count bytes arrive or the stream reports end of input, so the return
    /// value is below count only when input ended early.
    /// </summary>
    private static async Task<int> ReadFullyAsync(Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        int totalRead = 0;
        while (count > 0)
        {
            int read = await stream.ReadAsync(buffer, offset, count, cancellationToken);
            // A zero-byte read means the stream ended; the partial total is returned for the
            // caller to compare.
            if (read == 0)
            {
                break;
            }
            totalRead += read;
            count -= read;
            offset += read;
        }
        return totalRead;
    }

    #endregion

    /// <summary>
    /// Collects the request and response pseudo-headers from a decoded header block and passes
    /// every other header to a callback.
    /// </summary>
    private sealed class PseudoHeaders : DecoderBase
    {
        /// <summary>
        /// Receives each header that is not one of the recognised pseudo-headers.
        /// </summary>
        private readonly Action<ByteString, ByteString> onHeader;
        private ByteString methodValue;
        private ByteString statusValue;
        private ByteString authorityValue;
        private ByteString schemeValue;
        private ByteString pathValue;

        public PseudoHeaders(Action<ByteString, ByteString> onHeader)
        {
            this.onHeader = onHeader;
        }

        public ByteString GetMethodValue()
        {
            return methodValue;
        }

        public ByteString GetStatusValue()
        {
            return statusValue;
        }

        public ByteString GetAuthorityValue()
        {
            return authorityValue;
        }

        public ByteString GetPathValue()
        {
            return pathValue;
        }

        /// <summary>
        /// Maps the raw scheme bytes to the proxy's scheme strings; any other scheme gives an empty
        /// string.
        /// </summary>
        public string GetProtocolName()
        {
            if (schemeValue.Equals(ProxyServer.HttpSchemeBytes))
                return ProxyServer.HttpScheme;
            if (schemeValue.Equals(ProxyServer.HttpsSchemeBytes))
                return ProxyServer.HttpsScheme;
            return string.Empty;
        }

        /// <summary>
        /// Called once per decoded header; the sensitive flag is ignored.
        /// </summary>
        public void OnHeader(ByteString name, ByteString value, bool sensitive)
        {
            // Names starting with a colon are pseudo-headers and are matched against five known
            // names; a repeated one overwrites the earlier value.
            if (name.GetSpan()[0] == (byte)':')
            {
                string pseudoName = Encoding.ASCII.GetString(name.GetSpan());
                if (pseudoName == StringTable.Decode(928528227))
                {
                    methodValue = value;
                    return;
                }
                if (pseudoName == StringTable.Decode(928528212))
                {
                    authorityValue = value;
                    return;
                }
                if (pseudoName == StringTable.Decode(928528137))
                {
                    schemeValue = value;
                    return;
                }
                if (pseudoName == StringTable.Decode(928528245))
                {
                    pathValue = value;
                    return;
                }
                if (pseudoName == StringTable.Decode(928528155))
                {
                    statusValue = value;
                    return;
                }
            }

            // Regular headers, and pseudo-headers that match none of the known names, reach the
            // callback in decode order.
            onHeader(name, value);
        }

        public Uri BuildUri()
        {
            if (GetAuthorityValue().GetLength() == 0)
            {
                authorityValue = (ByteString)HttpHeader.GetEncoding().GetBytes(StringTable.Decode(928527243));
            }

            byte[] uriBytes = new byte[schemeValue.GetLength() + 3 + GetAuthorityValue().GetLength() + GetPathValue().GetLength()];
            schemeValue.GetSpan().CopyTo(uriBytes);
            int position = schemeValue.GetLength();
            uriBytes[position++] = (byte)':';
            uriBytes[position++] = (byte)'/';
            uriBytes[position++] = (byte)'/';
            GetAuthorityValue().GetSpan().CopyTo(uriBytes.AsSpan(position, GetAuthorityValue().GetLength()));
            position += GetAuthorityValue().GetLength();
            GetPathValue().GetSpan().CopyTo(uriBytes.AsSpan(position, GetPathValue().GetLength()));

            return new Uri(HttpHeader.GetEncoding().GetString(uriBytes));
        }
    }

    /// <summary>
    /// Per-direction limits, starting at 4096 for the header table size and 16384 for the maximum
    /// frame size, the initial values in the HTTP/2 standard, until a SETTINGS frame changes them.
    /// </summary>
    private sealed class FrameSizeLimits
    {
        private int bufferSize = 4096;
        private int largeBufferSize = 16384;

        public int GetBufferSize()
        {
            return bufferSize;
        }

        public void SetBufferSize(int value)
        {
            bufferSize = value;
        }

        public int GetLargeBufferSize()
        {
            return largeBufferSize;
        }

        public void SetLargeBufferSize(int value)
        {
            largeBufferSize = value;
        }
    }
}
