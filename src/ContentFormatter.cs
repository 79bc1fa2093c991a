/*
 * Reindents JSON text by parsing it with Json.NET and writing it back indented; null or empty
 * input yields an empty string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class ContentFormatter
{
	public static string FormatJson(string json)
	{
		string result;
		try
		{
			if (string.IsNullOrEmpty(json))
			{
				result = string.Empty;
			}
			else
			{
				result = JToken.Parse(json).ToString();
			}
		}
		catch (Exception)
		{
			throw;
		}
		return result;
	}
}
