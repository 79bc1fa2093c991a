using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public sealed class RequestRecord : NetworkData
{
	private HttpClientHandle httpClient;

	private string processId = string.Empty;

	private string processName = string.Empty;

	private string requestBody = string.Empty;

	private string responseBody = string.Empty;

	public string ProcessId
	{
		get
		{
			return processId;
		}
		set
		{
			processId = value;
		}
	}

	public string ProcessName
	{
		get
		{
			return processName;
		}
		set
		{
			processName = value;
		}
	}

	public HttpClientHandle HttpClient
	{
		get
		{
			return httpClient;
		}
		set
		{
			httpClient = value;
		}
	}

	public string RequestBody
	{
		get
		{
			return requestBody;
		}
		set
		{
			requestBody = value;
		}
	}

	public string ResponseBody
	{
		get
		{
			return responseBody;
		}
		set
		{
			responseBody = value;
		}
	}

	public async Task ExecuteAsync(SessionEventArgs session)
	{
		try
		{
			HttpRequest request = session.GetExchange().GetRequest();
			HttpResponse response = session.GetExchange().GetResponse();
			// A missing response yields status code zero, which keeps the status text on its
			// fallback value.
			int statusCode = ((response != null) ? response.StatusCode : 0);
			base.Port = request.GetUri().Port;
			base.Host = request.GetUri().Host;
			base.Url = request.Url;
			// HTTP/2 connections get a fixed protocol label instead of the URL scheme.
			base.Protocol = ((request.GetHttpVersion().Major == 2) ? StringTable.las(928560817) : request.GetUri().Scheme);
			// Repeated header names are merged into one entry, their values joined by a separator,
			// so the dictionary never sees duplicate keys.
			base.RequestHeaders = request.Headers().ToLookup((HttpHeader a) => a.Name, (HttpHeader a) => a.Value).ToDictionary((IGrouping<string, string> a) => a.Key, (IGrouping<string, string> a) => string.Join(StringTable.las(928722562), a));
			// Size stays -1 when no length is known: no response, no declared length, or no
			// buffered body.
			long size = -1L;
			if (response != null)
			{
				base.StatusCode = ((statusCode != 0) ? (statusCode + StringTable.las(928700857) + response.GetStatusDescription()) : StringTable.las(928654135));
				base.ResponseHeaders = response.Headers().ToLookup((HttpHeader a) => a.Name, (HttpHeader a) => a.Value).ToDictionary((IGrouping<string, string> a) => a.Key, (IGrouping<string, string> a) => string.Join(StringTable.las(928722562), a));
				base.ContentType = response.ContentType ?? string.Empty;
				// A declared length wins; the buffered body length is used only when no length is
				// declared (-1).
				if (response.GetContentLength() != -1)
				{
					size = response.GetContentLength();
				}
				else if (response.IsBodyRead() && response.GetBytes() != null)
				{
					size = response.GetBytes().Length;
				}
				base.HttpVersion = response.GetHttpVersion().ToString();
			}
			base.Size = size;
			base.Path = request.GetUri().PathAndQuery;
			HttpClient = session.GetExchange();
			// The body is fetched only for a matching request content type and when the response
			// reports the extra condition; both awaits must finish before the request bytes are
			// handed back.
			if (request.ContentType != null && request.ContentType.Contains(StringTable.las(928560453)) && response != null && response.HasContent())
			{
				byte[] compressedRequest = await session.GetRequestBody(default(CancellationToken));
				string decompressedResponse = await session.GetResponseBodyAsString(default(CancellationToken));
				session.SetRequestBody(compressedRequest);
				ResponseBody = decompressedResponse;
			}
		}
		catch (Exception ex)
		{
			Log.Error(StringTable.las(928560474), ex.Message);
		}
	}

	public override void Initialize()
	{
	}

	public override void Reset()
	{
	}
}
