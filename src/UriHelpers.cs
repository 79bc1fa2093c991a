using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

internal static class UriHelpers
{
    public static string GetPathAndQuery(this System.Uri uri)
    {
        string authority = uri.GetLeftPart(System.UriPartial.Authority);
        // When the original text starts with the scheme and authority, the remainder is returned
        // exactly as typed, with no escaping or normalisation.
        if (uri.OriginalString.StartsWith(authority))
        {
            return uri.OriginalString[authority.Length..];
        }

        // Otherwise a well-formed string uses the escaped PathAndQuery, and a malformed one uses
        // the unescaped components.
        return uri.IsWellFormedOriginalString() ? uri.PathAndQuery : uri.GetComponents(System.UriComponents.PathAndQuery, System.UriFormat.Unescaped);
    }

    public static ByteString ExtractSchemeAuthority(ByteString url)
    {
        if (url.GetLength() < 3)
            return ByteString.Empty;

        int pos = 0;
        // The scan accepts only ASCII letters before the colon and stops three characters short of
        // the end. This leaves room for "://" plus at least one more character. Any other
        // character, or a field shorter than three, yields Empty.
        while (pos < url.GetLength() - 3)
        {
            var ch = url[pos];
            if (ch == ':')
                break;
            if (((ch < 'A') || (ch > 'z')))
                return ByteString.Empty;
            if((ch > 'Z') && (ch < 'a'))
                return ByteString.Empty;
            pos++;
        }
        if (url[pos++] != ':')
            return ByteString.Empty;
        if (url[pos++] != '/')
            return ByteString.Empty;
        if (url[pos] != '/')
            return ByteString.Empty;
        return new ByteString(url.GetData().Slice(0, pos - 2));
    }
}
