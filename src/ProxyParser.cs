using System;
using System.Text.Json;
using Serilog;

public sealed class ProxyParser
{
	public static RequestRecord ParseEndpoint(RequestRecord oEntity)
	{
		RequestRecord record = new RequestRecord();
		string text;
		int num;
		string host;
		string path;
		string responseBody = oEntity.ResponseBody;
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
			string? @string = rootElement.GetString();
			// The HLS url value is itself a JSON document, so it is parsed a second time to reach
			// cdn.cg.
			using JsonDocument jsonDocument2 = JsonDocument.Parse(@string!, default(JsonDocumentOptions));
			rootElement = jsonDocument2.RootElement;
			rootElement = rootElement.GetProperty("cdn");
			rootElement = rootElement.GetProperty("cg");
			@string = rootElement.GetString();
			text = @string!;
			num = text.LastIndexOf('/');
			if (num == -1)
			{
				// No slash means the record is returned with no fields set.
				return record;
			}
			host = text.Substring(0, num + 1);
			path = text.Substring(num + 1);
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
			// A missing property or malformed JSON is logged, and a blank record is returned
			// instead of an exception.
			Log.Error(exception, "착랩 파서 에러발생");
		}
		return record;
	}
}
