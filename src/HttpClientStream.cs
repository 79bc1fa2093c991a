using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

sealed class HttpClientStream : HttpStream {
	readonly TcpClientConnection connectionState;
	internal HttpClientStream(ProxyServer session, TcpClientConnection connectionState, Stream output, IBufferPool buffer, CancellationToken cancellationToken) :
		base(session, output, buffer, cancellationToken, false) {
		this.connectionState = connectionState;
	}
	public TcpClientConnection GetConnectionInfo() {
		return connectionState;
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
		HttpRequest.ParseRequestLine(text, out string name, out HeaderField field, out Version version);
		RequestLine outcome = default;
		outcome.SetMethod(name);
		outcome.SetRequestUri(field);
		outcome.Version = version;
		return outcome;
	}
	internal async ValueTask WriteResponseAsync(HttpResponse response, CancellationToken cancellationToken) {
		RecordWriter writer = new RecordWriter();
		// The first line goes into the writer before WriteMessageAsync writes the rest of the response through
		// it.
		writer.WriteStatusLine(response.GetHttpVersion(), response.StatusCode, response.GetStatusDescription());
		await this.WriteMessageAsync(response, writer, cancellationToken);
	}
}
