/*
 * Builds an HttpResponse whose status code and description come either from a caller-given pair or
 * from a lookup that maps listed status codes to strings in StringTable. The HttpStatusCode
 * constructor uses that lookup and substitutes an empty string for codes it does not list, while
 * the int constructor passes its description through unchanged.
 */
using System.Net;

internal sealed class StatusCodeResponse : HttpResponse
{
	public StatusCodeResponse(HttpStatusCode httpStatusCode)
	{
		// Any HttpStatusCode value is accepted, including ones the switch below does not list.
		StatusCode = (int)httpStatusCode;
		// Codes missing from the switch, such as 306, 418 or 509, return null here and end up with
		// an empty description.
		SetStatusDescription(GetReasonPhrase(StatusCode) ?? string.Empty);
	}

	public StatusCodeResponse(int statusCode, string reasonPhrase)
	{
		StatusCode = statusCode;
		// reasonPhrase is used as given, with no lookup and no null replacement in this
		// constructor.
		SetStatusDescription(reasonPhrase);
	}

	internal static string GetReasonPhrase(int statusCode)
	{
		string result;
		switch (statusCode)
		{
		// Cases follow the HTTP status classes: 1xx informational here, then 2xx success, 3xx
		// redirection, 4xx client error and 5xx server error.
		case 100:
			result = StringTable.GetString(928632328);
			break;
		case 101:
			result = StringTable.GetString(928632345);
			break;
		case 102:
			result = StringTable.GetString(928632383);
			break;
		case 103:
			result = StringTable.GetString(928632526);
			break;
		// 2xx success codes; 226 is the only one above 208.
		case 200:
			result = StringTable.GetString(928632540);
			break;
		case 201:
			result = StringTable.GetString(928632531);
			break;
		case 202:
			result = StringTable.GetString(928632549);
			break;
		case 203:
			result = StringTable.GetString(928632566);
			break;
		case 204:
			result = StringTable.GetString(928632466);
			break;
		case 205:
			result = StringTable.GetString(928632481);
			break;
		case 206:
			result = StringTable.GetString(928632141);
			break;
		case 207:
			result = StringTable.GetString(928632151);
			break;
		case 208:
			result = StringTable.GetString(928632164);
			break;
		case 226:
			result = StringTable.GetString(928632077);
			break;
		// 3xx redirection; 306 has no case, so it falls to default.
		case 300:
			result = StringTable.GetString(928632095);
			break;
		case 301:
			result = StringTable.GetString(928632104);
			break;
		case 302:
			result = StringTable.GetString(928632112);
			break;
		case 303:
			result = StringTable.GetString(928632260);
			break;
		case 304:
			result = StringTable.GetString(928632276);
			break;
		case 305:
			result = StringTable.GetString(928632289);
			break;
		case 307:
			result = StringTable.GetString(928632305);
			break;
		case 308:
			result = StringTable.GetString(928632216);
			break;
		// 4xx client errors; the range has gaps, for example 418, 425, 427 and 430 have no case.
		case 400:
			result = StringTable.GetString(928632255);
			break;
		case 401:
			result = StringTable.GetString(928631885);
			break;
		case 402:
			result = StringTable.GetString(928631898);
			break;
		case 403:
			result = StringTable.GetString(928631907);
			break;
		case 404:
			result = StringTable.GetString(928631923);
			break;
		case 405:
			result = StringTable.GetString(928631811);
			break;
		case 406:
			result = StringTable.GetString(928631850);
			break;
		case 407:
			result = StringTable.GetString(928631861);
			break;
		case 408:
			result = StringTable.GetString(928632017);
			break;
		case 409:
			result = StringTable.GetString(928632059);
			break;
		case 410:
			result = StringTable.GetString(928631948);
			break;
		case 411:
			result = StringTable.GetString(928631937);
			break;
		case 412:
			result = StringTable.GetString(928631979);
			break;
		case 413:
			result = StringTable.GetString(928631985);
			break;
		case 414:
			result = StringTable.GetString(928631634);
			break;
		case 415:
			result = StringTable.GetString(928631671);
			break;
		case 416:
			result = StringTable.GetString(928631578);
			break;
		case 417:
			result = StringTable.GetString(928631604);
			break;
		case 421:
			result = StringTable.GetString(928631771);
			break;
		case 422:
			result = StringTable.GetString(928631777);
			break;
		case 423:
			result = StringTable.GetString(928631686);
			break;
		case 424:
			result = StringTable.GetString(928631705);
			break;
		case 426:
			result = StringTable.GetString(928631713);
			break;
		case 428:
			result = StringTable.GetString(928631370);
			break;
		case 429:
			result = StringTable.GetString(928631406);
			break;
		case 431:
			result = StringTable.GetString(928631414);
			break;
		case 451:
			result = StringTable.GetString(928631312);
			break;
		// 5xx server errors up to 511, with 509 absent.
		case 500:
			result = StringTable.GetString(928631500);
			break;
		case 501:
			result = StringTable.GetString(928631504);
			break;
		case 502:
			result = StringTable.GetString(928631546);
			break;
		case 503:
			result = StringTable.GetString(928631432);
			break;
		case 504:
			result = StringTable.GetString(928631470);
			break;
		case 505:
			result = StringTable.GetString(928631480);
			break;
		case 506:
			result = StringTable.GetString(928631127);
			break;
		case 507:
			result = StringTable.GetString(928631161);
			break;
		case 508:
			result = StringTable.GetString(928631070);
			break;
		case 510:
			result = StringTable.GetString(928631082);
			break;
		case 511:
			result = StringTable.GetString(928631095);
			break;
		// Every unlisted code, including negative numbers or values outside 100 to 599, returns
		// null, which the HttpStatusCode constructor turns into an empty string.
		default:
			result = null;
			break;
		}
		return result;
	}
}
