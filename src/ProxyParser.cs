/*
 * Turns a response body into an RTMP request record for a stream. The body's
 * data.stream.url.HLS.url field holds a second JSON document, and that document's cdn.cg string is
 * the stream URL. The URL is split into host and path on port 1935.
 */
using System;
using System.Text.Json;
using Serilog;

public sealed class ProxyParser
{
	public static RequestRecord ParseEndpoint(RequestRecord entity)
	{
		RequestRecord record = new RequestRecord();
		string text;
		int lastSlash;
		string host;
		string path;
		string responseBody = entity.ResponseBody;
		text = string.Empty;
		try
		{
			using JsonDocument jsonDocument = JsonDocument.Parse(responseBody, default(JsonDocumentOptions));
			JsonElement rootElement = jsonDocument.RootElement;
			rootElement = rootElement.GetProperty("data");
			rootElement = rootElement.GetProperty("stream");
			rootElement = rootElement.GetProperty("url");
			rootElement = rootElement.GetProperty("HLS");
			rootElement = rootElement.GetProperty("url");
			string? url = rootElement.GetString();
			using JsonDocument urlDocument = JsonDocument.Parse(url!, default(JsonDocumentOptions));
			rootElement = urlDocument.RootElement;
			rootElement = rootElement.GetProperty("cdn");
			rootElement = rootElement.GetProperty("cg");
			url = rootElement.GetString();
			text = url!;
			// Splits at the last slash, so "a/b/c.m3u8" gives host "a/b/" (slash kept) and path
			// "c.m3u8".
			lastSlash = text.LastIndexOf('/');
			if (lastSlash == -1)
			{
				return record;
			}
			host = text.Substring(0, lastSlash + 1);
			path = text.Substring(lastSlash + 1);
			record.Host = host;
			record.Url = text;
			record.ContentType = "application/x-mpegurl";
			record.Path = path;
			record.Protocol = "RTMP";
			record.HeaderText = string.Empty;
			record.HttpClient = null;
			record.Port = 1935;
			record.Description = "LivePlus - " + host + " - " + path;
		}
		catch (Exception exception)
		{
			// Any parse failure, missing property or null string is logged here. The record is
			// then returned still empty, because its fields are set only after the split.
			Log.Error(exception, "착랩 파서 에러발생");
		}
		return record;
	}
}
