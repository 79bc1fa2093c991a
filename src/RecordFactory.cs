/*
 * Pulls URLs and host names out of text using fixed StringTable markers and regular expressions,
 * and packages the results as FullUrlItem. Resolve is the entry point. It first tries
 * TryCreateLink, which joins a regex capture to the host found by ExtractHost, and then falls back
 * to FindLinkInLines, which takes a URL from a matching line. ExtractEmbeddedUrl and
 * ExtractQueryUrl pass their regex captures through CleanUrl, and GetContentType maps a URL to a
 * type string by substring checks. Most methods swallow exceptions and return an empty string or
 * null.
 */
using System;
using System.Text.RegularExpressions;

public static class RecordFactory
{
    /// <summary>
    /// Patterns are read once, at type initialization. EmbeddedUrlPattern serves
    /// ExtractEmbeddedUrl, and QueryUrlPattern serves both branches of ExtractQueryUrl.
    /// </summary>
    private static string EmbeddedUrlPattern = StringTable.GetString(928532046);
    private static string QueryUrlPattern = StringTable.GetString(928532073);
    private static string CleanPattern = StringTable.GetString(928531997);

    public static string ExtractEmbeddedUrl(string input)
    {
        try
        {
            int index = input.IndexOf(StringTable.GetString(928532026));
            if (index >= 0)
            {
                // Matching starts at the marker, so text before it cannot match. The while loop
                // returns on its first pass, so it acts as a single check.
                Match match = Regex.Match(input.Substring(index), EmbeddedUrlPattern);
                while (match.Success)
                {
                    return CleanUrl(match.Groups[1].Value);
                }
            }
        }
        catch (Exception)
        {
        }
        // Reached when the marker is absent, when the pattern fails, or when anything throws,
        // including on a null input.
        return string.Empty;
    }

    /// <summary>
    /// This method has no try block, so exceptions reach the caller.
    /// </summary>
    public static string ExtractQueryUrl(string input)
    {
        string extracted;
        Match match;
        string queryValue;
        Match queryMatch;
        if (input.Contains(StringTable.GetString(928532172)))
        {
            int index = input.IndexOf(StringTable.GetString(928532172));
            // Skips seven characters from the marker's position before matching.
            string tail = input.Substring(index).Substring(7);
            extracted = string.Empty;
            match = Regex.Match(tail, QueryUrlPattern);
            if (match.Success)
            {
                extracted = match.Groups[1].Value;
                // A leading uppercase letter in the capture is dropped before the length check.
                if (char.IsUpper(extracted[0]))
                {
                    extracted = extracted.Substring(1);
                }
                // Captures of 17 characters or fewer are rejected, and the method falls through to
                // return an empty string.
                if (extracted.Length > 17)
                {
                    return CleanUrl(extracted);
                }
            }
        }
        else if (input.Contains(StringTable.GetString(928532161)))
        {
            int queryIndex = input.IndexOf(StringTable.GetString(928532161));
            // For the second marker, 22 characters are skipped and every occurrence of a
            // StringTable string is removed before the same pattern is applied.
            string queryTail = input.Substring(queryIndex).Substring(22).Replace(StringTable.GetString(928532177), string.Empty);
            queryValue = string.Empty;
            queryMatch = Regex.Match(queryTail, QueryUrlPattern);
            if (queryMatch.Success)
            {
                queryValue = queryMatch.Groups[1].Value;
                if (queryValue.Length > 17)
                {
                    return CleanUrl(queryValue);
                }
            }
        }
        return string.Empty;
    }

    public static string MatchFirstGroup(string input)
    {
        try
        {
            // The regex is built again on every call.
            Regex regex = new Regex(StringTable.GetString(928532200));
            Match match = regex.Match(input);
            while (match.Success)
            {
                return match.Groups[1].Value;
            }
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// 获取Host
    /// </summary>
    public static string ExtractHost(string input)
    {
        try
        {
            if (input.StartsWith(StringTable.GetString(928528173)))
            {
                // StringSplitOptions.None keeps empty entries, so consecutive separators produce
                // empty lines, which the prefix test simply skips.
                string[] lines = input.Split(new string[] { StringTable.GetString(928525296), StringTable.GetString(928536691), StringTable.GetString(928715018) }, StringSplitOptions.None);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.StartsWith(StringTable.GetString(928532211)))
                    {
                        // Returns the text after the first five characters of the first matching
                        // line, trimmed. Later matching lines are ignored.
                        return line.Substring(5).Trim();
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// 获取URL
    /// </summary>
    public static string ParseFirstMatch(string input)
    {
        try
        {
            if (input.StartsWith(StringTable.GetString(928528173)))
            {
                Match match = Regex.Match(input, StringTable.GetString(928532103));
                while (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    public static FullUrlItem TryCreateLink(string input)
    {
        try
        {
            // Requires the same prefix as ExtractHost and ParseFirstMatch. An item is produced
            // only when the pattern matches and a non-empty host is found. The URL is a fixed
            // StringTable prefix, then the host, then capture group 1.
            if (input.StartsWith(StringTable.GetString(928528173)))
            {
                Match match = Regex.Match(input, StringTable.GetString(928532103));
                string host = ExtractHost(input);
                if (match.Success)
                {
                    if (!string.IsNullOrEmpty(host))
                    {
                        string url = StringTable.GetString(928629045) + host + match.Groups[1].Value;
                        FullUrlItem item = new FullUrlItem();
                        item.ContentType = GetContentType(url);
                        item.Url = url;
                        // On this path the protocol is always the same StringTable value, whereas
                        // FindLinkInLines chooses it from the URL's prefix.
                        item.Protocol = StringTable.GetString(928522708);
                        item.Host = host;
                        item.HeaderText = input;
                        return item;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// Removes every CleanPattern match. If text remains and it contains either of two markers,
    /// both markers are removed, and one leading character is dropped if the text begins with
    /// either of two prefixes. The text is then cut at the first occurrence of another marker, and
    /// a single trailing character is dropped if it ends with a further marker. Any exception
    /// yields an empty string.
    /// </summary>
    private static string CleanUrl(string input)
    {
        string result;
        try
        {
            result = Regex.Replace(input, StringTable.GetString(928531997), string.Empty);
            if (!string.IsNullOrWhiteSpace(result))
            {
                if (result.Contains(StringTable.GetString(928532177)) || result.Contains(StringTable.GetString(928532142)))
                {
                    result = result.Replace(StringTable.GetString(928532177), string.Empty).Replace(StringTable.GetString(928532142), string.Empty);
                    if (result.StartsWith(StringTable.GetString(928653800)) || result.StartsWith(StringTable.GetString(928532134)))
                    {
                        result = result.Substring(1);
                    }
                }
            }
            if (result.Contains(StringTable.GetString(928532158)))
            {
                result = result.Substring(0, result.IndexOf(StringTable.GetString(928532158)));
            }
            if (result.EndsWith(StringTable.GetString(928761158)))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// 清除Utm之类的参数
    /// </summary>
    private static string RemoveTrackingParameters(string input)
    {
        string result;
        try
        {
            result = Regex.Replace(input, StringTable.GetString(928532146), string.Empty);
        }
        catch (Exception)
        {
            throw;
        }

        return result;
    }

    /// <summary>
    /// 根据URL返回MIME类型
    /// </summary>
    private static string GetContentType(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return StringTable.GetString(928609032);
        }
        // Lowercasing makes the checks case-insensitive. They run in order, so the first group
        // whose substring appears decides. A URL containing substrings from two groups gets the
        // type of the earlier group.
        string lower = url.ToLower();
        if (lower.Contains(StringTable.GetString(928531836)))
        {
            return StringTable.GetString(928531824);
        }
        if (lower.Contains(StringTable.GetString(928531743)))
        {
            return StringTable.GetString(928531733);
        }
        if (lower.Contains(StringTable.GetString(928531750)))
        {
            return StringTable.GetString(928531771);
        }
        if (lower.Contains(StringTable.GetString(928531915)))
        {
            return StringTable.GetString(928531904);
        }
        if (lower.Contains(StringTable.GetString(928531920)) || lower.Contains(StringTable.GetString(928531940)) || lower.Contains(StringTable.GetString(928531961)) || lower.Contains(StringTable.GetString(928531854)) || lower.Contains(StringTable.GetString(928531843)) || lower.Contains(StringTable.GetString(928531864)) || lower.Contains(StringTable.GetString(928531885)))
        {
            return StringTable.GetString(928531873);
        }
        if (lower.Contains(StringTable.GetString(928531891)) || lower.Contains(StringTable.GetString(928531528)) || lower.Contains(StringTable.GetString(928531548)) || lower.Contains(StringTable.GetString(928531537)))
        {
            return StringTable.GetString(928531558);
        }
        if (lower.Contains(StringTable.GetString(928531578)) || lower.Contains(StringTable.GetString(928531471)) || lower.Contains(StringTable.GetString(928531460)))
        {
            return StringTable.GetString(928531481);
        }
        // The null-or-empty case and the no-match case return the same default.
        return StringTable.GetString(928609032);
    }

    /// <summary>
    /// 处理HTTP链接
    /// </summary>
    public static FullUrlItem FindLinkInLines(string input)
    {
        try
        {
            // The input must start with one of two prefixes and contain at least one of five
            // markers before any line is inspected.
            if (input.StartsWith(StringTable.GetString(928531499)) || input.StartsWith(StringTable.GetString(928632621)))
            {
                if (input.Contains(StringTable.GetString(928531516)) || input.Contains(StringTable.GetString(928531505)) || input.Contains(StringTable.GetString(928531654)) || input.Contains(StringTable.GetString(928531675)) || input.Contains(StringTable.GetString(928531664)))
                {
                    string[] lines = input.Split(new string[] { StringTable.GetString(928525296), StringTable.GetString(928536691), StringTable.GetString(928715018) }, StringSplitOptions.None);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string line = lines[i];
                        if (!string.IsNullOrEmpty(line))
                        {
                            // Line prefixes are compared ignoring case. The URL is whatever
                            // follows the first nine characters, trimmed, and an empty remainder
                            // moves on to the next line.
                            if (line.StartsWith(StringTable.GetString(928531685), StringComparison.OrdinalIgnoreCase) || line.StartsWith(StringTable.GetString(928531701), StringComparison.OrdinalIgnoreCase))
                            {
                                string url = line.Substring(9).Trim();
                                if (!string.IsNullOrEmpty(url))
                                {
                                    string host = GetHostWithPort(url);
                                    FullUrlItem item = new FullUrlItem();
                                    item.ContentType = GetContentType(url);
                                    item.Url = url;
                                    // The protocol is chosen by whether the URL starts with a
                                    // StringTable prefix.
                                    item.Protocol = (url.StartsWith(StringTable.GetString(928629191)) ? StringTable.GetString(928522729) : StringTable.GetString(928522708));
                                    item.Host = host;
                                    item.HeaderText = input;
                                    return item;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// 从URL中获取域名和端口
    /// </summary>
    public static string GetHostWithPort(string url)
    {
        try
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            Uri uri = new Uri(url);
            string host = uri.Host;
            string portSuffix;
            // Ports 80 and 443 are both dropped whatever the scheme, and -1 (no port) also yields
            // the bare host. Any other port is appended after a separator, so a URI on port 8080
            // gives the host, the separator, then 8080.
            if (uri.Port == 80 || uri.Port == 443 || uri.Port == -1)
            {
                portSuffix = string.Empty;
            }
            else
            {
                portSuffix = StringTable.GetString(928737779) + uri.Port;
            }
            return host + portSuffix;
        }
        catch (Exception)
        {
            // When Uri construction throws, for example on a relative or malformed string, a regex
            // capture is tried instead.
            try
            {
                Match match = Regex.Match(url, StringTable.GetString(928531589));
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch (Exception)
            {
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// 统一接口：检测并返回 FullUrlItem（若无结果返回 null）
    /// </summary>
    public static FullUrlItem Resolve(string input)
    {
        // TryCreateLink has priority. FindLinkInLines is tried only when TryCreateLink returns
        // null.
        FullUrlItem item = TryCreateLink(input);
        if (item != null)
        {
            return item;
        }
        FullUrlItem lineItem = FindLinkInLines(input);
        if (lineItem != null)
        {
            return lineItem;
        }
        return null;
    }
}
