using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

sealed class HttpClientStream : HttpStream {
	readonly TcpClientConnection connection;
	internal HttpClientStream(ProxyServer server, TcpClientConnection connection, Stream stream, IBufferPool bufferPool, CancellationToken cancellationToken) :
		base(server, stream, bufferPool, cancellationToken, false) {
		this.connection = connection;
	}
	public TcpClientConnection GetConnection() {
		return connection;
	}
	/// <summary>
	/// A null or empty read returns a default outcome. Callers must treat that as no request
	/// rather than as a parsed request line.
	/// </summary>
	internal async ValueTask<RequestLine> ReadRequestLineAsync(CancellationToken cancellationToken) {
		string text = await this.ReadLineAsync(cancellationToken);
		if (string.IsNullOrEmpty(text)) {
			return default;
		}
		HttpRequest.ParseRequestLine(text, out string method, out ByteString requestUri, out Version version);
		RequestLine line = default;
		line.SetMethod(method);
		line.SetRequestUri(requestUri);
		line.Version = version;
		return line;
	}
	internal async ValueTask WriteResponseAsync(HttpResponse response, CancellationToken cancellationToken) {
		RecordWriter writer = new RecordWriter();
		// The first line goes into the writer before WriteMessageAsync writes the rest of the response through
		// it.
		writer.WriteStatusLine(response.GetHttpVersion(), response.StatusCode, response.GetStatusDescription());
		await this.WriteMessageAsync(response, writer, cancellationToken);
	}
}
